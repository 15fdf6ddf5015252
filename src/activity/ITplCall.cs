namespace draterel.activity {
  /// <summary>
  /// A page that the template manager asks for the value of each ${param} placeholder.
  /// </summary>
  public interface ITplCall
  {
    string TplCall(string param);
  }
}

namespace draterel.activity {
  /// <summary>
  /// Takes messages given as S.GetMessage parts: '#key' parts are string keys, others literal.
  /// </summary>
  public interface IErrorHandler
  {
    void AddError(params string[] sparams);

    void AddInfo(params string[] sparams);
  }
}

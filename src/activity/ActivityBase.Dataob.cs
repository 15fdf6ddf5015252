using draterel.data;
using draterel.http;

namespace draterel.activity {
  /// <summary>
  /// The members of ActivityBase that the screens override.
  /// </summary>
  public partial class ActivityBase
  {
    /// <summary>
    /// Stores the current object; screens that save override it and call Basesave first.
    /// </summary>
    public virtual bool Save(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D("ActivityBase/Save", "v");
      return true;
    }

    /// <summary>
    /// The stored copy of the current object, or null when there is none.
    /// </summary>
    public virtual IDataob GetDbDataob()
    {
      return null;
    }

    /// <summary>
    /// The common report part of a report screen, null elsewhere.
    /// </summary>
    public virtual ActivityReportCommon GetArc()
    {
      return null;
    }
  }
}

using draterel.data;
using draterel.http;

namespace draterel.activity {
  /// <summary>
  /// A screen as ActivityManager, the reports and the templates call it. ActivityBase holds the
  /// common part; each screen adds RePopulate and TplCall.
  /// </summary>
  public interface IActivityob : ITplCall
  {
    /// <summary>
    /// Show the page.
    /// </summary>
    const string AC_S = "s";

    /// <summary>
    /// Returned to from a called screen.
    /// </summary>
    const string AC_RETURN = "return";

    string GetId();

    bool ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac);

    void RePopulate();

    int CheckRequestTokens(HttpReq httpReq);

    void AddError(params string[] sparams);

    void AddInfo(params string[] sparams);

    void AddInfoSmaller(params string[] sparams);

    string GetPt();

    string GetViewFieldNo(string fieldname);

    void SetResponse(HttpResp httpResp, ITplCall activity);

    void SetCurrob(IDataob ob);

    void SetCurrset(BaseDataobSet obset);

    ActivityReportCommon GetArc();
  }
}

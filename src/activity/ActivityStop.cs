using draterel.data;
using draterel.http;
using draterel.util;


namespace draterel.activity
{
  /// <summary>
  /// Activity class to handle exit of the software
  /// </summary>
  public class ActivityStop : ActivityBase, IActivityob, ITplCall
  {
    public const  string   ID = "acstop";
    private static readonly string TAG = "ActivityStop";


    /// <summary>
    /// Constructor
    /// </summary>
    public
    ActivityStop()
      : base(ID, "acstop", "index")
    {
      SetActivity(this);
      RePopulate();
    }


    /// <summary>
    /// RePopulate the activity with new data from db. Clear any cache.
    /// </summary>
    public void
    RePopulate()
    {
      Tclog.D(TAG+"/RePopulate", "v");
      SetCurrset(CompanySet.GetInstance());
      // This uses the same settings copy as the settings page, with GetDbDataob as the save
      // target.
      SetCurrob(CompanySet.GetInstance().GetSettings().GetCopy());
    }


    /// <summary>
    /// Get the copy to save into
    /// </summary>
    /// <returns></returns>
    public override IDataob
    GetDbDataob()
    {
      return CompanySet.GetInstance().GetSettings();
    }


    /// <summary>
    /// Control activity. Handles standard process requests.
    /// </summary>
    /// <param name="callerid"></param>
    /// <param name="httpReq">includes submit button name</param>
    /// <param name="httpResp"></param>
    /// <param name="ac">action command</param>
    /// <returns>true</returns>
    public override bool
    ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac)
    {
      string meth = TAG + "/ProcessReq";
      this.ac = ac;
      Tclog.D(meth, "ac="+ac);

      if(base.ProcessReq(callerid, httpReq, httpResp, ac))
        return true;

      if(IsAcS()) // after database search resultset
      {
        Tclog.D(meth, "s found");

        // Any error recorded in CompanySet is shown on the exit page.
        string res = CompanySet.GetInstance().GetErrorMessage();
        if(res!=null)
          AddError(res);

        SetResponse(httpResp, this);
        return true;
      }

      return AcNotFound(httpResp);
    }




    /// <summary>
    /// Handle template calls
    /// </summary>
    /// <param name="param">"param" in #(param)#</param>
    /// <returns>replacement string</returns>
    public string
    TplCall(string param)
    {
      Tclog.T(TAG+"/TplCall", "param="+param);

      string res;
      if(TplCallBase(param, out res))
        return res;

      if(param.Equals("title"))
        return S.Get("exited");

      return "";
    }






      /// <summary>
      /// Exit the software.
      /// </summary>
      /// <param name="httpReq"></param>
      /// <param name="httpResp"></param>
      public static void
      Exit(HttpReq httpReq, HttpResp httpResp)
      {
        Tclog.D(TAG+"/Exit", "v");

        // A page is forwarded only when both request and response exist; with either null the
        // program exits without rendering.
        if(httpReq!=null && httpResp!=null)
          ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller(ID, "s", null) );
        
        // Exit always runs, after the page has been forwarded.
        Tcsystem.Exit();
      }
  }
}

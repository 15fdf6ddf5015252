/*
 * Backs the login screen, which checks a password against the hash kept in the company set's
 * settings before anything else can be used. A failed or empty password waits ten seconds and
 * shows an error; a correct one marks the login as done and goes either to the main screen or back
 * to the screen that was interrupted. TplCall hides every button but save and cancel.
 */
using System.Threading;
using draterel.data;
using draterel.http;
using draterel.util;

namespace draterel.activity
{
  public class ActivityLogin : ActivityBase, IActivityob, ITplCall
  {
    public const string ID = "aclogin";

    private static readonly string TAG = "ActivityLogin";

    public ActivityLogin() : base("aclogin", "aclogin", "index")
    {
      SetActivity(this);
      RePopulate();
    }

    public void RePopulate()
    {
      Tclog.D(TAG + "/RePopulate", "v");
      SetCurrset( CompanySet.GetInstance() );
      // The screen edits a copy of the settings, while GetDbDataob returns the stored settings.
      SetCurrob( CompanySet.GetInstance().GetSettings().GetCopy() );
    }

    override public IDataob GetDbDataob()
    {
      return CompanySet.GetInstance().GetSettings();
    }

    override public bool ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac)
    {
      string mytag = TAG + "/ProcessReq";
      this.ac = ac;
      Tclog.D(mytag, "ac=" + ac);
      if (base.ProcessReq(callerid, httpReq, httpResp, ac)) return true;
      if (IsAcS())
      {
        Tclog.D(mytag, "s found");
        SetResponse(httpResp, this);
        return true;
      }
      return AcNotFound(httpResp);
    }

    public string TplCall(string param)
    {
      Tclog.T(TAG + "/TplCall", "param=" + param);
      string resp;
      if (TplCallBase(param, out resp)) return resp;
      if (param.Equals("title"))
      {
        return S.Get("login");
      }
      if (IsBBNotSaveCancel(param))
      {
        return DisplayNone();
      }
      return "";
    }

    override public bool Save(HttpReq httpReq, HttpResp httpResp)
    {
      string mytag = TAG + "/Save";
      Tclog.D(mytag, "v");
      string? spassw = httpReq.GetFieldValue("spassw");
      // An empty password fails the same way as a wrong one, with the same ten-second delay.
      if (Tcstr.IsEmpty(spassw))
      {
        Thread.Sleep(10000);
        AddError(["#failed"]);
        SetResponse(httpResp, this);
        return true;
      }
      Settings settings = CompanySet.GetInstance().GetSettings();
      if (!Tcfile.IsPasswordHash(spassw, settings.GetSpassw()))
      {
        Thread.Sleep(10000);
        AddError(["#failed"]);
        SetResponse(httpResp, this);
        return true;
      }
      ActivityManager.SetLoginOk();
      // With no screen on the stack the user goes to the main screen; otherwise back to the screen
      // that led here.
      if (ActivityManager.IsStackEmpty())
      {
        ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller("acmain", "s", null));
      }
      else base.Back(httpReq, httpResp);
      Tclog.D(mytag, "-");
      return true;
    }
  }
}

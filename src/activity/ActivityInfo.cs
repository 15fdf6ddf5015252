/*
 * Backs the info screen, which shows the active company and can check online whether a newer
 * program version exists. The "bcupd" action starts CheckUpdateAsync and then blocks the request,
 * polling the task once a second until it finishes or about eleven seconds pass, and turns its
 * numeric result into an info or error message. TplCall supplies the title, logo path and
 * visibility values, hiding the update check in the Windows Store package.
 */
using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using draterel.data;
using draterel.http;
using draterel.util;

namespace draterel.activity
{
  public class ActivityInfo : ActivityBase, IActivityob, ITplCall
  {
    private static readonly string TAG = "ActivityInfo";

    public const string ID = "acinfo";

    public ActivityInfo() : base("acinfo", null, "info")
    {
      SetActivity(this);
      RePopulate();
    }

    public void RePopulate()
    {
      Tclog.D(TAG + "/RePopulate", "v");
      SetCurrset( CompanySet.GetInstance() );
      SetCurrob( CompanySet.GetActiveCompany() );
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
      if (ac.Equals("bcupd"))
      {
        Tclog.D(mytag, "bcupd found");
        // The request waits for the task here: it sleeps one second per round and checks
        // completion after each sleep.
        Task<int> resultObject = CheckUpdateAsync();
        Tclog.D(mytag, "after CheckUpdateAsync call");
        bool completed = false;
	int round = 0;
        while(!completed)
        {
          Tclog.D(mytag, "round " + round);
          Thread.Sleep(1000);
          round++;
          if (resultObject.IsCompleted)
          {
            Tclog.D(mytag, "IsCompleted");
            Tclog.D(mytag, "result=" + resultObject.Result);
            // Result 0 means a newer version is offered and shows a link to the web site; 1 means
            // no update; -1, -2 and -3 all show a failure.
            if (resultObject.Result == 0)
            {
              AddInfo(["#updavailable", "<a href='" + AppConfig.TCWEBURL + "' target='_blank'>" + AppConfig.TCWEBURL + "</a>"]);
	    }
            else if (resultObject.Result == 1)
            {
              AddInfo(["#noupdate"]);
	    }
	    else
	    {
              AddError(["#failed"]);
	    }
            completed = true;
	  }
	  // After the 11th round, about 11 seconds, the request gives up and reports a failure,
	  // leaving the task unfinished.
	  if (!completed && round > 10)
	  {
	    Tclog.D(mytag, "timeout");
            AddError(["#failed"]);
            completed = true;
	  }
	}
        SetResponse(httpResp, this);
        return true;
      }
      return AcNotFound(httpResp);
    }

    public string TplCall(string param)
    {
      Tclog.D(TAG + "/TplCall", "param=" + param);
      string resp;
      if (TplCallBase(param, out resp)) return resp;
      if (param.Equals("title")) return "Info";
      if (param.Equals("tclogo")) return AppConfig.tplDirStr + Tcp.DS + "tclogo.png";
      if (param.Equals("vis-search")) return DisplayNone();
      // "vis-cupd1" returns the style text directly while "vis-cupd" uses DisplayNone; both hide
      // the update check only in the Windows Store package.
      if (param.Equals("vis-cupd1") && AppConfig.PKG_WINSTORE) return "display:none;";
      if (param.Equals("vis-cupd") && AppConfig.PKG_WINSTORE) return DisplayNone();
      return "";
    }

    /// <summary>
    /// Fetches the update page and compares the version code found there with the running one: 0
    /// means newer, 1 not newer, -1 no "&lt;br&gt;" after the marker or nothing between them, -2 no
    /// marker, -3 request failure.
    /// </summary>
    static private async Task<int> CheckUpdateAsync()
    {
      string mytag = TAG + "/CheckUpdateAsync";
      Tclog.D(mytag, "v");
      try
      {
        HttpClient client = new HttpClient();
        string responseBody = await client.GetStringAsync(AppConfig.TCWEBURL + "/download/updatecheck.html");
	Tclog.D(mytag, "responseBody=" + responseBody);
        if (responseBody.Contains("SWVERSIONCODE="))
        {
          // 14 is the length of "SWVERSIONCODE=", so ix0 points at the first character after the
          // marker; the value runs up to the next "<br>".
          int ix0 = responseBody.IndexOf("SWVERSIONCODE=") + 14;
          int ilen = responseBody.Substring(ix0).IndexOf("<br>");
	  if (ilen < 1)
	  {
	    return -1;
	  }
	  string s = responseBody.Substring(ix0, ilen);
	  Tclog.D(mytag, "vers=" + s);
	  // The version text is parsed with a fallback of 0, and only a code above SWVERSIONCODE
	  // counts as an update.
	  if (Tcint.GetInt(s, 0) > AppConfig.SWVERSIONCODE)
	  {
            return 0;
	  }
	  else
	  {
            return 1;
	  }
	}
	else
	{
          return -2;
	}
      }
      catch (HttpRequestException ex)
      {
        Tclog.E(mytag, "failed", ex);
      }
      return -3;
    }
  }
}

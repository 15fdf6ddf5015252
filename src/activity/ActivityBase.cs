/*
 * Keeps the per-page state for a server-rendered page and turns incoming action codes into handler
 * calls. ProcessReq sends codes that start with "tb" or "bb" through two lookup tables and handles
 * a few fixed codes itself. TplCallBase answers the template's placeholder queries from the page
 * token, the current data object and the collected messages. A request is expected to pass
 * CheckRequestTokens first: it checks the session and page tokens, issues a new page token and
 * clears the info and error lists before the handlers add new messages. SetCurrob takes a copy of
 * each object it sets, and Cancel and ResetCurrentData later restore from that copy.
 */
using System;
using System.Collections.Generic;
using System.Text;

using draterel.data;
using draterel.http;
using draterel.util;

namespace draterel.activity {
  public partial class ActivityBase
  {
    private const string TAG = "ActivityBase";

    /// <summary>
    /// Template callback passed to SetResponse by every handler that re-renders; SetActivity must
    /// be called before any of them runs.
    /// </summary>
    private IActivityob activityob;
    /// <summary>
    /// Page token: the first 8 characters of a new GUID string, replaced on each accepted
    /// CheckRequestTokens call.
    /// </summary>
    private string pt;
    /// <summary>
    /// Page id; it names the template (pg + ".html") and the back button is hidden when it is
    /// "acmain".
    /// </summary>
    private string pg;
    /// <summary>
    /// Action code, "s" from the constructor; IsAcS reads it, and AddError drops messages while it
    /// equals "bbcancel".
    /// </summary>
    protected string ac;
    private string fo;

    /// <summary>
    /// Object being viewed; bvtmob is the copy taken when SetCurrob set it, prevob the one it
    /// replaced.
    /// </summary>
    private draterel.data.IDataob currob;
    private draterel.data.IDataob bvtmob;
    private draterel.data.IDataob prevob;
    /// <summary>
    /// Source for the Fst/Fwd/Bwd/Lst navigation handlers.
    /// </summary>
    private BaseDataobSet currset;

    /// <summary>
    /// Error and info messages are de-duplicated by text and rendered by the "errors" template
    /// parameter.
    /// </summary>
    private List<string> errorList;

    private List<string> infoList;

    /// <summary>
    /// ProcessReq indexes these directly, so a "tb" or "bb" code with no entry throws
    /// KeyNotFoundException instead of returning false.
    /// </summary>
    private Dictionary<string, Func<HttpReq, HttpResp, bool>> tboxMethods;

    private Dictionary<string, Func<HttpReq, HttpResp, bool>> bboxMethods;

    /// <summary>
    /// A menu row: label is shown, value is passed to the click function, style is optional inline
    /// CSS.
    /// </summary>
    public struct PmenuListItem
    {
      public string label;
      public string value;
      public string style;

      public PmenuListItem(string label, string value, string style)
      {
        this.label = label;
        this.value = value;
        this.style = style;
      }

      public PmenuListItem(string label, string value)
      {
        this.label = label;
        this.value = value;
        this.style = null;
      }

      public PmenuListItem(string value)
      {
        this.label = value;
        this.value = value;
        this.style = null;
      }
    }
    /// <summary>
    /// Builds a pick menu as a div holding a one-column table; clicking a row calls the JavaScript
    /// function named by onclick with the menu id and the row value.
    /// </summary>
    public class PickMenu
    {
      public bool hidden = true;
      public string onclick = "pcmc";
      public string id;
      public string title;
      public List<PmenuListItem> rows;
      public bool wide;

      public PickMenu(string id, List<PmenuListItem> rows)
      {
        this.id = id;
        this.rows = rows;
      }

      /// <summary>
      /// With indexAsValue the value is the position as text, e.g. ["red","blue"] gives values "0"
      /// and "1"; otherwise label and value are the option itself.
      /// </summary>
      public PickMenu(string id, List<string> options, bool indexAsValue)
      {
        this.id = id;
        rows = new List<PmenuListItem>();
        int i = 0;
        foreach (string o in options)
        {
          rows.Add(indexAsValue ? new PmenuListItem(o, ("" + i)) : new PmenuListItem(o));
          i++;
        }
      }

      public PickMenu(string id, string[] options, bool indexAsValue)
      {
        this.id = id;
        rows = new List<PmenuListItem>();
        int i = 0;
        foreach (string o in options)
        {
          rows.Add(indexAsValue ? new PmenuListItem(o, ("" + i)) : new PmenuListItem(o));
          i++;
        }
      }

      /// <summary>
      /// Rows from min to max inclusive in steps, e.g. 1,10,3 gives 1, 4, 7, 10; step must be
      /// positive or, with min &lt;= max, the loop never ends.
      /// </summary>
      public PickMenu(string id, int min, int max, int step)
      {
        this.id = id;
        rows = new List<PmenuListItem>();
        for (var i = min; i <= max; i+=step)
        {
          rows.Add(new PmenuListItem("" + i));
        }
      }

      /// <summary>
      /// {0} css class, {1} id suffix, {2} display value, {3} optional title block.
      /// </summary>
      const string PM_START = "<div class=\"{0}\" id=\"pcm-{1}\" style=\"display: {2}\">{3}<table>";
      const string PM_ROW = "<tr><td id=\"pcmtd-{0}\" onclick=\"{1}('{2}', '{3}')\">{4}</td></tr>";
      const string PM_ROWSTYLE = "<tr><td id=\"pcmtd-{0}\" onclick=\"{1}('{2}', '{3}')\" style=\"{4}\">{5}</td></tr>";
      const string PM_END = "</table></div>";

      private string GetRow(int ix, PmenuListItem item)
      {
        if (item.style != null)
        {
          return string.Format(PM_ROWSTYLE, ix, onclick, id, item.value, item.style, item.label);
        }
        else
        {
          return string.Format(PM_ROW, ix, onclick, id, item.value, item.label);
        }
      }

      /// <summary>
      /// wide selects class "pcmw", hidden gives display none, and a non-null title is wrapped in a
      /// pcmtitle div; row ids count from 0.
      /// </summary>
      public string GetContent()
      {
        var sb = new StringBuilder();
        sb.Append(string.Format(PM_START, wide ? "pcmw" : "pcm", id, hidden ? "none" : "block", title == null ? "" : "<div class='pcmtitle'>" + title + "</div>"));
        int i = 0;
        foreach (var pmo in rows)
        {
          sb.Append(GetRow(i++, pmo));
        }
        sb.Append(PM_END);
        return sb.ToString();
      }
    }



    /// <summary>
    /// New means a record not yet stored: IsModified then always reports true and most bottom-bar
    /// buttons are hidden.
    /// </summary>
    public const int VIEWSTATE_NEW = 0;

    public const int VIEWSTATE_OLD = 1;

    private int state;

    private string helpid;

    private string callerid;

    // ---------------------  constructors  ------------------------------

    public ActivityBase(string pg, string backid, string helpid)
    {
      string TAG = "ActivityBase/new";
      this.pg = pg;

      this.helpid = helpid;

      // -------------------------- init values ----------------

      this.pt = System.Guid.NewGuid().ToString().Substring(0,8);
      this.ac = "s";

      errorList = new List<string>();

      infoList = new List<string>();

      tboxMethods = new Dictionary<string, Func<HttpReq, HttpResp, bool>>() {
        { "tbback", Back }, { "tbsearch", Search}, { "tbmenu", Menu}, { "tbhelp", Help }, { "tbrefresh", Refresh }, { "tbinfo", Info }
      };

      bboxMethods = new Dictionary<string, Func<HttpReq, HttpResp, bool>>() {
        { "bbfst", Fst }, { "bbbwd", Bwd }, { "bbfwd", Fwd }, { "bblst", Lst }, { "bbsave", Save }, { "bbcancel", Cancel }, { "bbins", Ins }, { "bbdel", Del }
      };

      // Pages start in the old state; subclasses switch to new when inserting.
      SetStateOld();

      callerid = "";

      Tclog.D(TAG, "pg="+ pg);
    }

    /// <summary>
    /// Returns true when the code was handled, false for unknown codes so an override can try its
    /// own; callerid is stored before dispatching.
    /// </summary>
    public virtual bool ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac)
    {
      string TAG = "ActivityBase/ProcessReq";

      this.callerid = callerid;
      Tclog.D(TAG, "callerid="+ callerid + " ac="+ ac);

      if (ac.StartsWith("tb"))
      {
        return tboxMethods[ac].Invoke(httpReq, httpResp);
      }
      else if (ac.StartsWith("bb"))
      {
        return bboxMethods[ac].Invoke(httpReq, httpResp);
      }
      else if (ac.Equals("dback"))
      {
        Back(httpReq, httpResp);
        httpResp.Clear();
        Back(httpReq, httpResp);
        return true;

      }
      else if (ac.Equals("login"))
      {
        ActivityManager.ForwardToTab (pg, httpReq, httpResp, new ActivityManager.Caller("aclogin", "s", "s"));
        return true;
      }
      else if (ac.Equals("exit"))
      {
        ActivityStop.Exit(httpReq, httpResp);
        return true;
      }

      return false;

    }


    /// <summary>
    /// Returns false with a null result for unknown names so the caller can resolve them itself;
    /// "lbl-" and "fld-" need currob set and a number after the dash, e.g. "fld-3" asks for column
    /// 3, and a non-number throws FormatException.
    /// </summary>
    public bool TplCallBase(string param, out string ret)
    {
      string TAG = "ActivityBase/TplCallBase";
      Tclog.T(TAG, "param="+ param);

      if (param.Equals("st"))
      {
        ret = ActivityManager.GetSt();
        return true;
      }
      else if (param.Equals("pt"))
      {
        ret = pt;
        return true;
      }
      else if (param.Equals("fo"))
      {
        Tclog.D(TAG, "fo=" + fo);
        ret = fo;
        return true;
      }
      else if (param.Equals("appname"))
      {
        ret = AppConfig.APPNAME;
        return true;
      }
      else if (param.Equals("vis-back"))
      {
        ret = pg == "acmain" ? DisplayNone(): "";
        return true;
      }
      else if (param.Equals("vis-login"))
      {
        // Login is shown only when the company settings have a password.
        ret = CompanySet.GetInstance().GetSettings().IsPassw() ? "": DisplayNone();
        return true;
      }

      else if (param.Equals("modified"))
      {
        ret = IsModified() ? "true": "false" ;
        return true;
      }
      else if (param.StartsWith("lbl-"))
      {
        var col = Int32.Parse(param.Split('-')[1]);
        ret = currob.GetViewLabel(col);
        return true;
      }
      else if (param.StartsWith("fld-"))
      {
        var col = Int32.Parse(param.Split('-')[1]);
        ret = currob.GetViewValue(col);
        return true;
      }
      else if (param.Equals("errors"))
      {
        var errbuf = new StringBuilder();
        if (infoList.Count > 0)
        {
          errbuf.Append("<div id=\"infos\" class=\"infos\" onclick=\"clrerr()\">");
          foreach (var msg in infoList)
          {
            errbuf.Append(msg).Append("<br/>");
          }
          errbuf.Append("</div>");
        }
        if (errorList.Count > 0)
        {
          errbuf.Append("<div id=\"errors\" class=\"errors\" onclick=\"clrerr()\">");
          foreach (var msg in errorList)
          {
            errbuf.Append(msg).Append("<br/>");
          }
          errbuf.Append("</div>");
        }
        ret = errbuf.Length > 0 ? errbuf.ToString() : null;
        return true;
      }
      else if (IsBBNotSaveCancel(param) && IsStateNew())
      {
        ret = DisplayNone();
        return true;
      }

      else
      {
        ret = null;
        return false;
      }

    }


    public bool IsAcS()
    {
      return (ac.Equals("s") || ac.Equals("offsync") || ac.Equals("return") || ac.Equals("tbrefresh"));
    }


    /// <summary>
    /// Logs the bad code, adds the "#failed" message and re-renders; returns true so the request
    /// counts as handled.
    /// </summary>
    public bool AcNotFound(HttpResp httpResp)
    {
      string TAG = "ActivityBase/AcNotFound";

      Tclog.E(TAG,"illegal ac="+ ac);
      AddError(new string[1] { "#failed" });

      SetResponse(httpResp, activityob);


      return true;
    }

    public string DisplayNone()
    {
      return "style=\"display: none\" ";
    }

    /// <summary>
    /// Returns -1 with no session token, -2 with the wrong one, -3 with no page token, 1 when the
    /// page token is stale and 0 on a match. Negative results leave pt and the message lists
    /// untouched; otherwise an "su" field starts a new session token, pt is replaced and both lists
    /// are cleared.
    /// </summary>
    public int CheckRequestTokens(HttpReq httpReq)
    {
      string TAG = "ActivityBase/CheckRequestTokens";
      var reqst = httpReq.GetFieldValue("st");
      var ret = 0;

      if (reqst == null)
      {
        Tclog.E(TAG, "no sestoken");
        return -1;
      }
      else if (!reqst.Equals(ActivityManager.GetSt()))
      {
        Tclog.E(TAG, "sestoken illegal");
        return -2;
      }

      var reqpt = httpReq.GetFieldValue("pt");
      if (reqpt == null)
      {
        Tclog.E(TAG, "no pgtoken");
        return -3;
      }
      else if (!reqpt.Equals(pt))
      {
        Tclog.D(TAG, "pgtoken illegal reqpt="+ reqpt + " pt="+ pt);
        ret = 1;
      }

      if (httpReq.GetFieldValue("su") != null)
      {
        ActivityManager.StartNewSt();
      }

      // After rotation a second submit of the same rendered page carries the old token and gets 1.
      pt = System.Guid.NewGuid().ToString().Substring(0, 8);

      Tclog.D(TAG, "ret="+ ret.ToString() + " new pt="+ pt);

      infoList.Clear();
      errorList.Clear();

      return ret;
    }



    /// <summary>
    /// True for vis-bb* names except save, cancel and the bar itself (vis-bbox).
    /// </summary>
    public bool IsBBNotSaveCancel(string param)
    {
      return param.StartsWith("vis-bb")
        && !param.Equals("vis-bbsave") && !param.Equals("vis-bbcancel")
        && !param.Equals("vis-bbox");
    }

    public IDataob GetCurrob()
    {
      return currob;
    }
    /// <summary>
    /// A null object clears currob but keeps the earlier bvtmob copy.
    /// </summary>
    public void SetCurrob(IDataob ob)
    {
      prevob = currob;
      currob = ob;
      if (currob != null)
      {
        bvtmob = currob.GetCopy();
      }
    }
    public IDataobSet GetCurrset()
    {
      return (IDataobSet)currset;
    }
    public void SetCurrset(BaseDataobSet obset)
    {
      currset = obset;
    }

    public IDataob GetPrevob()
    {
      return prevob;
    }


    public void SetActivity(IActivityob ob)
    {
      activityob = ob;
    }

    public string GetPt()
    {
      return pt;
    }

    /// <summary>
    /// Renders pg.html with the given callback object and marks the response complete.
    /// </summary>
    public void SetResponse(HttpResp httpResp, ITplCall activity)
    {
      httpResp.Add(ActivityManager.tplManager.GetTemplateResp(pg + ".html", activity));
      httpResp.SetReady();
    }

    public void AddInfo(params string[] sparams)
    {
      var msg = S.GetMessage(sparams);

      foreach (string s in infoList)
      {
        if (s.Equals(msg))
          return;
      }

      infoList.Add(msg);
    }

    /// <summary>
    /// The span wrapper is part of the stored text, so de-duplication compares wrapped messages.
    /// </summary>
    public void AddInfoSmaller(params string[] sparams)
    {
      var msg = "<span style='font-size:60%;color:black;'>"+ S.GetMessage(sparams) + "</span>";

      foreach (string s in infoList)
      {
        if (s.Equals(msg))
          return;
      }

      infoList.Add(msg);
    }

    /// <summary>
    /// While cancelling, errors are only logged, so validation cannot block the reset.
    /// </summary>
    public void AddError(params string[] sparams)
    {
      if (ac == "bbcancel")
      {
        Tclog.D("AddError", "skipped " + S.GetMessage(sparams));
      }
      else
      {
        var msg = S.GetMessage(sparams);

        foreach (var s in errorList)
        {
          if (s.Equals(msg))
            return;
        }
        errorList.Add(msg);
      }
    }


    //2008-04-03 if errorlist size > 0 ==> return true.
    public bool IsError()
    {
      return errorList.Count > 0;
    }

    public void ClearErrors()
    {
      errorList.Clear();
    }
    public string GetViewFieldNo(string fieldname)
    {
      if (currob == null)
        return null;

      return currob.GetViewFieldNo(currob, fieldname);
    }

    /// <summary>
    /// Writes each request field into currob by name; currob must be set.
    /// </summary>
    public virtual void ViewToModel(HttpReq httpReq)
    {
      string TAG = "ActivityBase/ViewToModel";

      // update currentdata
      Tclog.D(TAG, "v");
      foreach (var field in httpReq.GetFields())
      {
        currob.SetValueByName(field.Key, field.Value);
      }

      Tclog.D(TAG, "ret=" + currob.IsOk());
    }

    /// <summary>
    /// In the new state, or when no stored object is found, the result is true without comparing;
    /// otherwise the current object is compared with the stored one. Both are logged first, which
    /// needs them to be BaseDataob instances.
    /// </summary>
    public virtual bool IsModified()
    {
      string TAG = "ActivityBase/IsModified";

      Tclog.D(TAG, "x");

      if (this.IsStateNew())
      {
        return true;
      }
      IDataob dbDataob = GetDbDataob();
      if (dbDataob != null)
      {
        ((BaseDataob)dbDataob).ToLog(dbDataob, "dataobOld", true);
      }
      IDataob currDataob = GetCurrob();
      ((BaseDataob)currDataob).ToLog(currDataob, "dataobNew", true);

      if (dbDataob == null)
      {
        Tclog.D(TAG, "ret=true");
        return true;
      }
      else if (currDataob.IsModified(dbDataob))
      {
        Tclog.D(TAG, "ret=true");
        return true;
      }

      Tclog.D(TAG, "ret=false");
      return false;
    }

    public bool IsStateOld()
    {
      return state == VIEWSTATE_OLD;
    }
    public bool IsStateNew()
    {
      return state == VIEWSTATE_NEW;
    }

    public void SetStateOld()
    {
      Tclog.D("ActivityBase/setStateOld", "state=old");
      state = VIEWSTATE_OLD;
    }

    public void SetStateNew()
    {
      Tclog.D("ActivityBase/setStateNew", "state=new");
      state = VIEWSTATE_NEW;
    }

    /// <summary>
    /// Formatting uses the company of currob, so currob must be set; GetMoneyAbs negates negative
    /// values first.
    /// </summary>
    public string GetMoney(Int64 value)
    {
      return Tcmoney.GetStrView(currob.GetParentCompany(), value);
    }

    public string GetMoneyAbs(Int64 value)
    {
      return Tcmoney.GetStrView(currob.GetParentCompany(), value >= 0 ? value : -value);
    }

    // COMMON LINK EVENTS

    public virtual bool Back(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D("ActivityBase/Back", "v");

      ActivityManager.Return(pg, httpReq, httpResp);
      return true;
    }

    public virtual bool Search(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D("ActivityBase/Search", "v");
      return true;
    }
    public virtual bool Menu(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D("ActivityBase/Menu", "v");
      return true;
    }

    public virtual bool Help(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D("ActivityBase/Help", "v");

      // e.g. helpid "cust" gives <help dir><separator>cust.html, opened with the system's
      // associated program.
      string fpath = AppConfig.hlpDirStr + Tcp.DS + helpid + ".html";

      Tclog.D("ActivityBase/Help", "fpath="+ fpath);

      Tcsystem.StartByAssoc(fpath);

      SetResponse(httpResp, activityob);

      return true;
    }

    public virtual bool Refresh(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D("ActivityBase/Refresh", "v");

      SetResponse(httpResp, activityob);

      return true;
    }
    public virtual bool Info(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D("ActivityBase/Info", "v");

      ActivityManager.ForwardToTab(pg, httpReq, httpResp, new ActivityManager.Caller("acinfo", "s", "s"));
      return true;
    }

    /// <summary>
    /// The navigation handlers assign currob directly, so prevob and the bvtmob copy stay as
    /// SetCurrob left them.
    /// </summary>
    public virtual bool Fst(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D("ActivityBase/Fst", "v");
      currob = currset.Fst();
      SetResponse(httpResp, activityob);

      return true;
    }
    public virtual bool Fwd(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D("ActivityBase/Fwd", "v");
      // The next object is found from the current object's map key, so currob must be non-null.
      currob = currset.Fwd(currob.GetMapKey());
      SetResponse(httpResp, activityob);

      return true;
    }
    public virtual bool Bwd(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D("ActivityBase/Bwd", "v");
      currob = currset.Bwd(currob.GetMapKey());
      SetResponse(httpResp, activityob);

      return true;
    }
    public virtual bool Lst(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D("ActivityBase/Lst", "v");
      currob = currset.Lst();

      SetResponse(httpResp, activityob);

      return true;
    }


    // COMMON EVENTS

    // called by subclasses!
    public virtual bool Basesave(HttpReq httpReq, HttpResp httpResp)
    {
      string TAG = "ActivityBase/Basesave";
      Tclog.D(TAG, "v");

      if (httpReq != null)
      {
        ViewToModel(httpReq);
      }

      if (IsError())
      {
        Tclog.D(TAG, "found errors (1)");

        return false;
      }

      if (!IsModified())
      {
        if (httpResp != null)
        {
          AddInfo(new string[] { S.GetNotModified() });
        }

        Tclog.D(TAG, "not modified");
        return false;
      }

      if (!currob.IsOk())
      {
        Tclog.D(TAG, "found errors (2)");

        // Validation messages become error entries, de-duplicated by AddError.
        if (currob.ErrorGetMessages() != null)
        {
          foreach (string message in currob.ErrorGetMessages())
          {
            AddError(new string[] { message });
          }
        }

        return false;
      }

      Tclog.D(TAG, "-");

      return true;
    }

    /// <summary>
    /// Restores currob's values from the copy taken in SetCurrob and re-renders; without a copy the
    /// current values stay.
    /// </summary>
    public virtual bool Cancel(HttpReq httpReq, HttpResp httpResp)
    {
      string TAG = "ActivityBase/Cancel";
      Tclog.D(TAG, "v");
      AddInfo(new string[] { S.GetNotModified() });

      if (bvtmob != null)
      {
        Tclog.D(TAG, "reset from bvtmob");
        currob.SetFrom(bvtmob);
      }

      SetResponse(httpResp, activityob);

      return true;
    }

    public virtual bool Ins(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D("ActivityBase/Ins", "v");
      return true;
    }
    public virtual bool Del(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D("ActivityBase/Del", "v");
      return true;
    }

    /// <summary>
    /// Restores from the stored object, else prevob, else the bvtmob copy; when all are null currob
    /// is left as is, but the state always becomes old.
    /// </summary>
    public void ResetCurrentData()
    {
      Tclog.D("ActivityBase/resetCurrentData", "v");
      IDataob dbData = GetDbDataob();

      if (dbData == null)
      {
        dbData = GetPrevob();
      }
      if (dbData == null)
      {
        dbData = bvtmob;
      }
      if (dbData != null)
      {
        currob.SetFrom(dbData);
      }
      SetStateOld();
    }

    public string GetId()
    {
      return pg;
    }

    public string GetCallerId()
    {
      return callerid;
    }

    /// <summary>
    /// Read back through the "fo" template parameter.
    /// </summary>
    public void SetFocus(string fieldid)
    {
      this.fo = fieldid;

      Tclog.D("SetFocus", "fo=" + fo);
    }

  } // end of ActivityBase
}

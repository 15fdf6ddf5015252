using draterel.data;
using draterel.http;
using draterel.util;


namespace draterel.activity
{
  /// <summary>
  /// Activity class to handle user settings
  /// </summary>
  public class ActivitySettings : ActivityBase, IActivityob, ITplCall
  {
    public const  string   ID = "acsettings";
    private static readonly string TAG = "ActivitySettings";


    /// <summary>
    /// Constructor
    /// </summary>
    public
    ActivitySettings()
      : base(ID, "acmaintenance", "settings")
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
      // Form edits go into a copy. The live settings change only on Save, via GetDbDataob.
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
        return S.Get("settings");

      if(param.Equals("vis-search") || param.Equals("vis-menu"))
        return DisplayNone();

      if(IsBBNotSaveCancel(param))
        return DisplayNone();

      if(param.Equals("uselogin"))
      {
        // A non-empty stored hash means a login password is in use.
        if(!Tcstr.IsEmpty(((Settings)GetCurrob()).GetSpassw()))
          return "&#10003;";
        
        return "-";
      }

      if(param.StartsWith("spassw"))
      {
        // The stored hash is never sent to the page. A mask is shown instead, and ViewToModel
        // treats the mask as "unchanged".
        if(!Tcstr.IsEmpty(((Settings)GetCurrob()).GetSpassw()))
          return "*****";
        
        return "";
      }

      if(param.StartsWith("pcm-"))
      {
        if(param.Equals("pcm-slc"))
          return new PickMenu("slc", S.GetLangList(), /* default system */ false).GetContent();

        if(param.Equals("pcm-sdelim"))
          return new PickMenu("sdelim", Settings.DELIMLIST, /* default system */ false).GetContent();

        if(param.Equals("pcm-sblocperiod"))
          return new PickMenu("sblocperiod", 0, 30, 1).GetContent();

        if(param.Equals("pcm-sblocsizemax"))
          return new PickMenu("sblocsizemax",0,1000,100).GetContent();

        if(param.Equals("pcm-sblocnummax"))
          return new PickMenu("sblocnummax",0,365,1).GetContent();

        if(param.Equals("pcm-sbcloudperiod"))
          return new PickMenu("sbcloudperiod", 0, 30, 1).GetContent();

        if(param.Equals("pcm-svui"))
          return new PickMenu("svui", 0, 1, 1).GetContent();
        
      }

      return "";
    }


    /// <summary>
    /// Take form parameters to model and make some adjustments. Handle password.
    /// </summary>
    /// <param name="httpReq">Form parameters</param>
    public override void
    ViewToModel(HttpReq httpReq)
    {
      string meth = TAG + "/ViewToModel";
      
      Tclog.D(meth, "v");

      string spassw1 = httpReq.GetFieldValue("spassw1");
      string spassw2 = httpReq.GetFieldValue("spassw2");

      Settings se = (Settings) GetCurrob();

      // The order matters. Both empty clears the password, both masked keeps it, and a mismatch or
      // a single empty field fails; only then is the new value hashed. A typed password equal to
      // the mask is therefore read as unchanged.
      if(Tcstr.IsEmpty(spassw1) && Tcstr.IsEmpty(spassw2))
      {
        se.SetSpassw(""); // empty means no passw required
      }
      else if("*****".Equals(spassw1) && "*****".Equals(spassw2)) // masked password was not changed
      {
        Tclog.D(meth, "passw skip");
      }
      else if(Tcstr.IsEmpty(spassw1) || Tcstr.IsEmpty(spassw2) || !spassw1.Equals(spassw2))
      {
        // On failure the password in the copy stays as it was, and base.ViewToModel still runs.
        AddError("#lspassw", "#failed");
      }
      else
      {
        Tclog.D(meth, "passw changed");
        se.SetSpassw(Tcfile.GenerateSaltedPasswordHash(spassw1));
        AddInfo("#lspassw", "#set");
      }

      base.ViewToModel(httpReq);
    }


    /// <summary>
    /// Save new settings to database
    /// </summary>
    /// <param name="httpReq"></param>
    /// <param name="httpResp"></param>
    /// <returns></returns>
    public override bool
    Save(HttpReq httpReq, HttpResp httpResp)
    {
      string meth = TAG + "/Save";
      Tclog.D(meth, "v");

      if(Basesave(httpReq, httpResp))
      {
        Settings newSettings = (Settings) GetCurrob();
        Settings oldSettings = CompanySet.GetInstance().GetSettings();

        // This comparison must happen before SaveCopyToDb, after which later code sees the new
        // record.
        bool langChanged = ! oldSettings.GetSlc().Equals(newSettings.GetSlc());

        // The database is encrypted or decrypted only when the flag flips, and before the new
        // settings are saved.
        if(oldSettings.IsSencrypt() != newSettings.IsSencrypt())
        {
          if(newSettings.IsSencrypt())
            Tcfile.EncryptDb();
          else
            Tcfile.DecryptDb();
        }

        GetCurrob().SaveCopyToDb();  // so that all following sees this record
        // Cancel restores the copy taken by SetCurrob: take it again, or a Cancel after this save
        // would bring back the values of before it (password, encryption).
        SetCurrob(GetCurrob());

        if(langChanged)
        {
          // Reload in this order: message strings, field labels, templates, then the phrase
          // activity.
          Tclog.D(meth, "lang changed");

          S.Reinit(); // change language
          CompanySet.GetInstance().RePopulateFieldlabels();
          
          ActivityManager.tplManager.Reparse(); // change language in template
          ActivityManager.GetActivity("acphrase").RePopulate();  // change phrase sentence
        }
      }

      // The response is set and true is returned even when Basesave fails.
      SetResponse(httpResp, this);
      Tclog.D(meth, "-");
      return true;
    }
  }
}

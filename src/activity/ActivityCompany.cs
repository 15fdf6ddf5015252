/*
 * Drives the company screen: it shows one company at a time, lets the user page through, search,
 * edit and save it, and adds new companies or company years, with a small menu for CSV export and
 * a reset. The CompanySet singleton holds the stored companies and the active one, and the screen
 * edits a copy of that stored company, so most handlers end by calling SetCurrent to activate the
 * stored object and reload the copy. Requests enter through ProcessReq or the button overrides,
 * and TplCall supplies the values and pick menus the page template asks for. Ins only sets the
 * insmenu flag, and the next render of "pcm-ins" builds the insert menu and clears it again.
 */
using System.Collections.Generic;
using draterel.data;
using draterel.http;
using draterel.util;

namespace draterel.activity
{
  public class ActivityCompany : ActivityBase, IActivityob, ITplCall
  {
    private static readonly string TAG = "ActivityCompany";

    public const string ID = "accompany";

    /// <summary>
    /// Set by Ins and cleared the first time TplCall renders "pcm-ins", so the insert menu is built
    /// for one page render only.
    /// </summary>
    private bool insmenu = false;

    public ActivityCompany() : base(ID, "acmain", "company")
    {
      SetActivity(this);
      RePopulate();
    }

    public void RePopulate()
    {
      Tclog.D(TAG + "/RePopulate", "v");
      SetCurrset( CompanySet.GetInstance() );
      // The screen starts on whichever company CompanySet reports as active.
      SetCurrent(CompanySet.GetActiveCompany().GetMapKey());
    }

    /// <summary>
    /// Returns the stored company that the edited copy stands for, looked up by the copy's map key.
    /// </summary>
    override public IDataob GetDbDataob()
    {
      return CompanySet.GetInstance().Get(GetCurrob().GetMapKey());
    }

    public void SetCurrent(string mapkey)
    {
      Tclog.D(TAG + "/SetCurrent", "mapkey=" + mapkey);
      // Switches both the active company and the edited object, so navigation and saving always
      // act on the same company; the cast assumes the key names an existing Company.
      CompanySet cset = CompanySet.GetInstance();
      Company cob = (Company)cset.Get(mapkey);
      cset.ActivateCompany(cob);
      // The screen edits a copy, so changes stay out of the stored company until Save writes them
      // back.
      SetCurrob(cob.GetCopy());
    }

    override public bool ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac)
    {
      string mytag = TAG + "/ProcessReq";
      this.ac = ac;
      Tclog.D(mytag, "ac=" + ac);
      // The base class handles the actions it knows first; only the ones it does not handle fall
      // through to the checks below.
      if (base.ProcessReq(callerid, httpReq, httpResp, ac)) return true;
      if (IsAcS())
      {
        Tclog.D(mytag, "s found");
        SetResponse(httpResp, this);
        return true;
      }
      // Return point of the search screen opened by Search: the picked company id comes back as a
      // pass field.
      if (ac.Equals("ret-asc"))
      {
        string? cid = httpResp.PopPassFieldValue("company");
        if (cid != null)
        {
          Tclog.D(mytag, "found " + cid);
          SetCurrent(cid);
        }
        else Tclog.D(mytag, "no pick");
        SetResponse(httpResp, this);
        return true;
      }
      if (ac.StartsWith("ins-"))
      {
        // The action is read by fixed positions: characters 4–6 hold the company id and 8–11 the
        // year, with the character at 7 skipped, so the action must be at least 12 characters
        // long. For "ins-001-2024" this gives newCid 1 and newCyear 2024.
        int newCid = Tcint.GetInt(ac.Substring(4, 3), -1);
        int newCyear = Tcint.GetInt(ac.Substring(8, 4), -1);
        // A negative id or a non-positive year skips the insert and falls through to AcNotFound at
        // the end.
        if (newCid >= 0 && newCyear > 0)
        {
          Tclog.D(mytag, "newCid=" + newCid + " newCyear=" + newCyear);
          CompanySet cset = CompanySet.GetInstance();
          string newMapkey = Company.GetMapKey(newCid, newCyear);
          string fromMapKey = Company.GetMapKey(newCid, newCyear - 1);
          Tclog.D(mytag, "newMapkey=" + newMapkey + " fromMapKey=" + fromMapKey);

          // A new year is copied from the year before it when that exists, otherwise from the year
          // after; with newCyear 2024 the keys are built from 2023 and then 2025.
          Company? fromCompany = cset.GetCompany( fromMapKey );
          if (fromCompany == null)
          {
            fromMapKey = Company.GetMapKey(newCid, newCyear + 1);
            Tclog.D(mytag, "failed, newMapkey=" + newMapkey + " fromMapKey=" + fromMapKey);
            fromCompany = cset.GetCompany( fromMapKey );
          }

	      if (fromCompany != null)
          {
            cset.ActivateCompany( fromCompany );
            // With a neighbouring year found, the new year is built from it; without one, a new
            // company is created from the id alone.
            cset.ActivityInsYear(fromCompany, newCyear);
          }
          else
          {
            Tclog.D(mytag, "fromCompany is null");
            cset.ActivityInsId(newCid, newCyear);
	  }

          // The insert is checked by looking the new key up again; if it is not in the set the
          // user gets a failure message and nothing is saved.
          Company? newCompany = cset.GetCompany( newMapkey );
          if (newCompany == null)
          {
            Tclog.E(mytag, "newCompany is null");
            AddError(["#failed"]);
            SetResponse(httpResp, this);
            return true;
          }

          // Company id 0 is reset, while any other id keeps its accounts from the source year but
          // gets an emptied voucher list with one blank entry and opening balances taken from the
          // source company.
          if (newCid == 0)
          {
            cset.ResetCompany(newCompany);
          }
          else
          {
            newCompany.GetVoucherSet().Clear();
            newCompany.GetVoucherSet().InsertEmpty();
            newCompany.GetAccountSet().SetOpeningBalances(fromCompany);
	  }

          cset.ActivateCompany(newCompany);
          // The new company is activated before saving, and SetCurrent then makes it the edited
          // copy on the page.
          cset.SaveCompanyThread(newCompany);
          SetCurrent(newCompany.GetMapKey());
          Tclog.D(mytag, "ins ok");
          SetResponse(httpResp, this);
          return true;
        }
      }
      if (ac.StartsWith("menu-"))
      {
        // Item "0" exports all companies to company.csv and shows the real path of the written
        // file.
        if (ac.Equals("menu-0"))
        {
          string exportname = CompanySet.GetInstance().ExportCsv("company.csv");
          AddInfoSmaller([AppConfig.GetRealPath(exportname),S.GetSaved()]);
	}
	else
	{
          CompanySet cset = CompanySet.GetInstance();
          // Any other menu item resets the current company; pcm-menu only offers item "1" when the
          // company id is 0. The voucher screen is re-populated so it does not keep showing the
          // old vouchers, and debug logging is switched on.
          Company cob = (Company)cset.Get(GetCurrob().GetMapKey());
          cob.GetVoucherSet().ToLog();
          cset.ResetCompany(cob);
          SetCurrent( cob.GetMapKey() );
          ActivityManager.GetActivity("acvoucher2").RePopulate();
          Tclog.SetDebugOn();
	}
        SetResponse(httpResp, this);
        return true;
      }
      return AcNotFound(httpResp);
    }

    public string TplCall(string param)
    {
      string mytag = TAG + "/TplCall";
      Tclog.T(mytag, "param=" + param);
      string resp = "";
      // Template parameters the base class knows are answered there first.
      if (TplCallBase(param, out resp)) return resp;
      if (param.Equals("title"))
      {
        return S.Get("company");
      }
      else if (param.StartsWith("pcm-"))
      {
        Company cob = (Company)GetCurrob();
	if (param.Equals("pcm-clnum"))
        {
          // The level pick menu starts at the deepest account level already in use, so a lower
          // level than the existing accounts need is not offered.
          return (new PickMenu("clnum", cob.GetAccountSet().GetMaxAlevel(), Account.MAXLEVEL, 1)).GetContent();
	}
	else if (param.Equals("pcm-canumlen"))
	{
          // The account number length menu likewise starts at the longest account number in use,
          // which depends on whether account numbers are numeric.
          return (new PickMenu("canumlen", cob.GetAccountSet().GetMaxAnumLen(cob.IsCanumeric()), Account.MAXLEN, 1)).GetContent();
	}
	else if (param.Equals("pcm-cdecnum"))
	{
          return (new PickMenu("cdecnum", 0, 3, 1)).GetContent();
	}
	else if (param.Equals("pcm-cdecsep"))
	{
          List<PmenuListItem> cdecseps = new List<PmenuListItem>()
	  {
            new PmenuListItem(S.Get("point") + ": " + Company.cdecsep_options[0], Company.cdecsep_options[0]),
            new PmenuListItem(S.Get("comma") + ": " + Company.cdecsep_options[1], Company.cdecsep_options[1]),
            new PmenuListItem(S.Get("apostrophe") + ": " + Company.cdecsep_options[2], Company.cdecsep_options[2])
	  };
          return (new PickMenu("cdecsep", cdecseps)).GetContent();
	}
	else if (param.Equals("pcm-cgrpsep"))
	{
          List<PmenuListItem> cgrpseps = new List<PmenuListItem>()
	  {
            new PmenuListItem(S.Get("point") + ": " + Company.cgrpsep_options[0], Company.cgrpsep_options[0]),
            new PmenuListItem(S.Get("comma") + ": " + Company.cgrpsep_options[1], Company.cgrpsep_options[1]),
            new PmenuListItem(S.Get("blank") + ": " + Company.cgrpsep_options[2], Company.cgrpsep_options[2]),
            new PmenuListItem(S.Get("underscore") + ": " + Company.cgrpsep_options[3], Company.cgrpsep_options[3]),
            new PmenuListItem(S.Get("nothing") + ": " + Company.cgrpsep_options[4], Company.cgrpsep_options[4])
	  };
          return (new PickMenu("cgrpsep", cgrpseps)).GetContent();
	}
	else if (param.Equals("pcm-cgrplen"))
	{
          List<PmenuListItem> cgrplens = new List<PmenuListItem>()
	  {
            new PmenuListItem(Company.cgrplen_options[0]),
            new PmenuListItem(Company.cgrplen_options[1])
	  };
          return (new PickMenu("cgrplen", cgrplens)).GetContent();
	}
	else if (param.Equals("pcm-cdivider"))
	{
          List<PmenuListItem> cdividers = [new PmenuListItem(S.Get("nothing") + ": " + Company.cdivider_options[0], Company.cdivider_options[0])];
	  // Index 0 carries the "nothing" label; indexes 1 to 6 are listed by value only, so
	  // cdivider_options needs at least seven entries.
	  for(int i = 1; i < 7; i++)
	  {
            cdividers.Add(new PmenuListItem(Company.cdivider_options[i]));
	  }
          return (new PickMenu("cdivider", cdividers)).GetContent();
	}
	else if (param.Equals("pcm-cdatsep"))
	{
          List<PmenuListItem> cdatseps = new List<PmenuListItem>()
	  {
            new PmenuListItem(S.Get("hyphen") + ": " + Company.cdatsep_options[0], Company.cdatsep_options[0]),
            new PmenuListItem(S.Get("slash") + ": " + Company.cdatsep_options[1], Company.cdatsep_options[1]),
            new PmenuListItem(S.Get("point") + ": " + Company.cdatsep_options[2], Company.cdatsep_options[2]),
            new PmenuListItem(S.Get("blank") + ": " + Company.cdatsep_options[3], Company.cdatsep_options[3]),
            new PmenuListItem(S.Get("comma") + ": " + Company.cdatsep_options[4], Company.cdatsep_options[4]),
            new PmenuListItem(S.Get("nothing") + ": " + Company.cdatsep_options[5], Company.cdatsep_options[5])
	  };
          return (new PickMenu("cdatsep", cdatseps)).GetContent();
	}
	else if (param.Equals("pcm-cdatylen"))
	{
          List<PmenuListItem> cdatlens = new List<PmenuListItem>()
	  {
            new PmenuListItem(Company.cdatylen_options[0]),
            new PmenuListItem(Company.cdatylen_options[1])
	  };
          return (new PickMenu("cdatylen", cdatlens)).GetContent();
	}
	else if (param.Equals("pcm-cdatorder"))
	{
          List<PmenuListItem> cdatorders = new List<PmenuListItem>();
          for(int i = 0; i < Company.cdatorder_viewoptions.Length; i++)
	  {
            // The label comes from cdatorder_viewoptions and the value from cdatorder_options at
            // the same index, so both arrays must have matching order and the options array at
            // least as many entries.
            cdatorders.Add(new PmenuListItem(Company.cdatorder_viewoptions[i], Company.cdatorder_options[i]));
	  }
          return (new PickMenu("cdatorder", cdatorders) { wide = true }).GetContent();
	}
	else if (insmenu && param.Equals("pcm-ins"))
	{
          Tclog.D(mytag, "insmenu&pcm-ins");
          CompanySet cset = CompanySet.GetInstance();
          int cid = cob.GetCid();
          int newCid = cset.GetNewCid();
          List<PmenuListItem> insoptions = [];
          // The offered keys are, in order: the next free year of this company (full licence),
          // company 0 for two years ago and last year when not yet present, the previous free year
          // of this company (full licence, not for id 0), and either a new company id for last,
          // this and next year (full licence) or company 1 for this year when it is not yet
          // loaded.
          if (AppConfig.IS_FULLLICENSE) insoptions.Add(new PmenuListItem(Company.GetMapKey(cid, cset.GetAvailableYear(cob, 1))));
          if (cset.Get(Company.GetMapKey(0, Tcdate.GetYearNow()-2)) == null) insoptions.Add(new PmenuListItem(Company.GetMapKey(0, Tcdate.GetYearNow()-2)));
          if (cset.Get(Company.GetMapKey(0, Tcdate.GetYearNow()-1)) == null) insoptions.Add(new PmenuListItem(Company.GetMapKey(0, Tcdate.GetYearNow()-1)));
          if (AppConfig.IS_FULLLICENSE && cid != 0) insoptions.Add(new PmenuListItem(Company.GetMapKey(cid, cset.GetAvailableYear(cob, -1))));
          if (AppConfig.IS_FULLLICENSE)
          {
            insoptions.Add(new PmenuListItem(Company.GetMapKey(newCid, Tcdate.GetYearNow()-1)));
            insoptions.Add(new PmenuListItem(Company.GetMapKey(newCid, Tcdate.GetYearNow())));
            insoptions.Add(new PmenuListItem(Company.GetMapKey(newCid, Tcdate.GetYearNow()+1)));
	  }
	  else if (!cset.Is001()) // limited licence without demo already loaded:
	  {
            insoptions.Add(new PmenuListItem(Company.GetMapKey(1, Tcdate.GetYearNow())));
	  }
          // Cleared here so the insert menu disappears on the next render unless Ins is pressed
          // again.
          insmenu = false;
          return (new PickMenu("ins", insoptions) { hidden = false }).GetContent();
	}
	else if (param.Equals("pcm-menu"))
	{
          int cid = cob.GetCid();
          List<PmenuListItem> menu = [
             new PmenuListItem("Csv", "0")
	  ];
	  if (cid == 0)
	  {
            menu.Add(new PmenuListItem(S.GetMessage(["#reset", "#thisx", "#company"]), "1"));
	  }
          return (new PickMenu("menu", menu) { wide = true }).GetContent();
	}
      }
      else if (param.Equals("vis-cname"))
      {
        Company cob = (Company)GetCurrob();
        // The company name field is disabled for company id 0.
        if (cob.GetCid() == 0) return "disabled";
      }
      return "";
    }

    override public bool Back(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D(TAG + "/Back", "v");
      // Leaving the screen activates the stored version of the current company, discarding nothing
      // but switching the active company to the one last shown.
      CompanySet.GetInstance().ActivateCompany((Company)GetDbDataob());
      return base.Back(httpReq, httpResp);
    }

    override public bool Search(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D(TAG + "/Search", "v");
      // Opens the company search screen; its result returns as action "ret-asc", handled in
      // ProcessReq.
      ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller("acscompany", "s", "ret-asc"));
      return true;
    }

    override public bool Menu(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D(TAG + "/Menu", "v");
      base.Menu(httpReq, httpResp);
      return true;
    }

    override public bool Help(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D(TAG + "/Help", "v");
      base.Help(httpReq, httpResp);
      return true;
    }

    override public bool Refresh(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D(TAG + "/Refresh", "v");
      base.Refresh(httpReq, httpResp);
      return true;
    }

    override public bool Fst(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D(TAG + "/Fst", "v");
      // Navigation moves within CompanySet and then calls SetCurrent, so the company reached also
      // becomes the active one.
      SetCurrent(GetCurrset().Fst().GetMapKey());
      SetResponse(httpResp, this);
      return true;
    }

    override public bool Fwd(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D(TAG + "/Fwd", "v");
      string mapkey = GetCurrob().GetMapKey();
      string newmapkey = GetCurrset().Fwd(mapkey).GetMapKey();
      SetCurrent(newmapkey);
      SetResponse(httpResp, this);
      return true;
    }

    override public bool Bwd(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D(TAG + "/Bwd", "v");
      string mapkey = GetCurrob().GetMapKey();
      string newmapkey = GetCurrset().Bwd(mapkey).GetMapKey();
      SetCurrent(newmapkey);
      SetResponse(httpResp, this);
      return true;
    }

    override public bool Lst(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D(TAG + "/Lst", "v");
      SetCurrent(GetCurrset().Lst().GetMapKey());
      SetResponse(httpResp, this);
      return true;
    }

    override public bool Save(HttpReq httpReq, HttpResp httpResp)
    {
      string mytag = TAG + "/Save";
      Tclog.D(mytag, "v");

      // Only when the base save accepts the form is the company checked and stored.
      if (Basesave(httpReq, httpResp))
      {
        // The active company is still the stored object, so oldcob holds the values before this
        // edit while cob holds the edited copy.
        Company oldcob = CompanySet.GetActiveCompany();
        Company cob = (Company)GetCurrob();

        // Switching account numbers to numeric is refused when any existing account number is not
        // numeric; the flag is set back to "-" and the copy is not stored.
        if (cob.IsCanumeric() && !oldcob.IsCanumeric() && !(cob.GetAccountSet().IsAllAnumsNumeric()))
        {
          AddError(["#anumnumeric", ":", "#illegal", "#anum", "#found"]);
          cob.SetCanumericStr("-");
          SetResponse(httpResp, this);
          return true;
        }
        // A change in account number length or in the numeric flag means every stored account
        // number has to be rewritten.
        bool anumchanged = (oldcob.GetCanumlen() != cob.GetCanumlen() || !(oldcob.IsCanumeric() == cob.IsCanumeric()));

        cob.SaveCopyToDb();
        AddInfo([S.GetSaved()]);

        if (anumchanged)
        {
          Tclog.D(mytag, "anum format changed");
          CompanySet cset = CompanySet.GetInstance();
          // Accounts and vouchers are both reformatted, then saved, and the account and voucher
          // screens are re-populated so they show the new format.
          cob.GetAccountSet().ReformatAnum();
          cob.GetVoucherSet().ReformatAnum();
          cset.SaveCompanyThread(cob);
          ActivityManager.GetActivity("acaccount").RePopulate();
          ActivityManager.GetActivity("acvoucher2").RePopulate();
        }
      }
      SetResponse(httpResp, this);
      Tclog.D(mytag, "-");
      return true;
    }

    override public bool Ins(HttpReq httpReq, HttpResp httpResp)
    {
      Tclog.D(TAG + "/Ins", "v");
      // Without a full licence no more than three companies can exist; a fourth insert is refused.
      if (!AppConfig.IS_FULLLICENSE && CompanySet.GetInstance().GetSize() >= 3)
      {
        AddError(["#more", "#onlyfulllic"]);
        SetResponse(httpResp, this);
	return true;
      }
      insmenu = true;
      SetResponse(httpResp, this);
      return true;
    }

    override public bool Del(HttpReq httpReq, HttpResp httpResp)
    {
      string mytag = TAG + "/Del";
      Tclog.D(mytag, "v");
      CompanySet cset = CompanySet.GetInstance();
      // The last remaining company cannot be deleted.
      if (cset.GetSize() == 1) AddError(["#dellastno"]);
      else
      {
        string mapkey = GetCurrob().GetMapKey();
        // The following company is activated before the delete, so the active company never points
        // at the removed one; the page moves to it only if the delete returns a result.
        Company fwdcob = (Company)cset.Fwd(mapkey);
        cset.ActivateCompany(fwdcob);
        if (cset.Del(mapkey) != null)
        {
          SetCurrent(fwdcob.GetMapKey());
          Tclog.D(mytag, "del ok");
        }
      }
      SetResponse(httpResp, this);
      return true;
    }
  }
}

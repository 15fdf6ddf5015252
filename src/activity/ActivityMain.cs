/*
 * Main menu screen that turns each action code into a response. It can show itself, open the
 * company picker and activate the chosen company, or send report actions to the report screen with
 * a numeric report type. It also forwards any other "ac"-prefixed code to the activity with that
 * id, restores a newer cloud backup, or runs a theme menu entry. TplCall fills the template
 * placeholders, and on the first render it may emit a yes/no prompt tied to the "rescloud" action.
 * backCounter makes the back button need two consecutive presses to exit.
 */
using System;
using System.Globalization;
using draterel.data;
using draterel.http;
using draterel.util;

namespace draterel.activity
{
    public class ActivityMain : ActivityBase, IActivityob, ITplCall, IErrorHandler {
	    public const string ID = "acmain";
	    public const string RESETVIEW = "ActivityMain-resetview";
	    private static readonly string TAG = "ActivityMain";

	    /// <summary>
	    /// Counts consecutive back presses. At 0 the next Back only warns; at 1 it exits. Both
	    /// RePopulate and any action other than "tbback" reset it to 0.
	    /// </summary>
	    public int backCounter;
	    /// <summary>
	    /// Stays true until the first "firsttime" template call. The one-off language hint in
	    /// ProcessReq also needs it, so the hint cannot appear after that call has run.
	    /// </summary>
	    private bool firstTime = true;

	    public ActivityMain() : base(ID, null, "main") {
            SetActivity(this);
		    RePopulate();
	    }

	    /// <summary>
	    /// Points the screen at the company set and the active company, and clears the back count.
	    /// ActivityManager.RePopulate calls this on every registered activity.
	    /// </summary>
	    public void RePopulate() {
		    Tclog.D(TAG+"/RePopulate", "v");
		    SetCurrset(CompanySet.GetInstance());
		    SetCurrob(CompanySet.GetActiveCompany());
            backCounter = 0;
	    }

	    public override bool ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac) {
		    string tag = TAG+"/ProcessReq";
		    this.ac = ac;
		    Tclog.D(tag, "ac=" + ac);

            // Clearing the count here means the two Back presses must come one right after the
            // other; any other action in between starts the count over.
            if (!ac.Equals("tbback")) {
                backCounter = 0;
            }

            // The base class gets the action first; when it handles it, none of the branches below
            // run.
            if (base.ProcessReq(callerid, httpReq, httpResp, ac)) {
			    return true;
		    }

		    if (IsAcS()) {
			    Tclog.D(tag, "s found");
			    String er = CompanySet.GetInstance().GetErrorMessage();
			    if (er!=null) {
                    AddError(er);
			    }
                // The hint shows at most once per run, because AppConfig.firstTime is cleared
                // right after the check whether or not the hint was added.
                if (AppConfig.firstTime && firstTime) {
                    // Compares the two-letter code of the installed OS UI culture with "en",
                    // ignoring case; any other language gets the hint.
                    if (!("en".Equals(System.Globalization.CultureInfo.InstalledUICulture.TwoLetterISOLanguageName, StringComparison.CurrentCultureIgnoreCase))) {
                        AddInfo("You can change the language from Maintenance / Settings");
                    }
                    AppConfig.firstTime = false;
                }
                // Slot 0 of versionUpdateTasks asks for a one-time notice about the new interface;
                // it is cleared after the notice is added.
                if (AppConfig.versionUpdateTasks[0]) {
                    Tclog.D(tag, "old UI -> new UI msg");
                    AddInfo(S.Get("msgnewui"));
                    AppConfig.versionUpdateTasks[0] = false;
                }
                SetResponse(httpResp, this);
			    return true;
		    }

		    // Opens the company picker and asks for its result to come back to this screen as the
		    // "ret-asc" action.
		    if (ac.Equals("cid")) {
                ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller("acscompany", IActivityob.AC_S, "ret-asc"));
			    return true;
		    }

		    // Reads the fields the picker passed back. Only a "rowclick" action activates the
		    // chosen company id; anything else leaves the active company unchanged.
		    if (ac.Equals("ret-asc")) {
			    String action = httpResp.PopPassFieldValue("action");
			    if (action!=null && action.Equals("rowclick")) {
				    String bid = httpResp.PopPassFieldValue("company");
				    Tclog.D(tag, "found "+bid);
				    Company company = (Company)CompanySet.GetInstance().Get(bid);
				    CompanySet.GetInstance().ActivateCompany(company);
			    }
			    else {
				    Tclog.D(tag, "no pick");
			    }
			    SetResponse(httpResp, this);
			    return true;
		    }

		    // This branch must stay before the generic "ac" prefix branch, because "acr-" codes
		    // also start with "ac". Each known report gets an rtype pass field: chartofa 5,
		    // journal 0, ledger 1, trialbalance 2, incomest 4, balancesheet 3. An unknown "acr-"
		    // code ends in AcNotFound without forwarding.
		    if (ac.StartsWith("acr-")) {
                if (ac.Equals("acr-chartofa")) {
				    httpResp.AddPassField("rtype", "5");
			    }
			    else if (ac.Equals("acr-journal")) {
				    httpResp.AddPassField("rtype", "0");
			    }
			    else if (ac.Equals("acr-ledger")) {
				    httpResp.AddPassField("rtype", "1");
			    }
			    else if (ac.Equals("acr-trialbalance")) {
				    httpResp.AddPassField("rtype", "2");
			    }
			    else if (ac.Equals("acr-incomest")) {
				    httpResp.AddPassField("rtype", "4");
			    }
			    else if (ac.Equals("acr-balancesheet")) {
				    httpResp.AddPassField("rtype", "3");
			    }
			    else {
				    return AcNotFound(httpResp);
			    }

                ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller("acreport", IActivityob.AC_S, IActivityob.AC_S));
			    return true;
		    }

		    // Any other code starting with "ac" is used directly as an activity id. For example,
		    // "acmaintenance" opens the maintenance screen with the show action.
		    if (ac.StartsWith("ac")) {
                ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller(ac, IActivityob.AC_S, IActivityob.AC_S));
			    return true;
		    }

		    // A local backup is taken first. The cloud restore only runs when that backup returned
		    // a result and a newer cloud backup is found, and the info message then names both.
		    if (ac.Equals("rescloud")) {
			    Tclog.D(tag, "rescloud start");
			    BackstoreSet backstoreSet = CompanySet.GetInstance().GetBackstoreSet();
                string? reslocalbk = backstoreSet.BackupLocal(this);
			    if (reslocalbk!=null) {
				    string? cloudbk = backstoreSet.CheckForNewerCloudbk();
				    if (cloudbk!=null) {
					    backstoreSet.Restore(this, BackstoreSet.RESTORE_CLOUD, cloudbk, false);
                        AddInfo("#backuplocal", reslocalbk, "<br>", "#restorecloud", cloudbk);
				    }
			    }

			    SetResponse(httpResp, this);
			    return true;			
		    }

		    // Theme menu codes go to the theme activity together with the current menu list, and
		    // then the main screen is drawn again.
		    if (ac.StartsWith("menu-")) {
		        ActivityTheme acTheme = (ActivityTheme)ActivityManager.GetActivity("actheme");
			    acTheme.ThemeMenuClick(ac, CompanySet.GetInstance().GetThemeSet().GetMenuList());
			    SetResponse(httpResp, this);
			    return true;			
		    }		    

		    return AcNotFound(httpResp);
	    }

	    /// <summary>
	    /// Fills template placeholders. The base class's placeholders are tried first, and any
	    /// unknown placeholder yields an empty string.
	    /// </summary>
	    public string? TplCall(string param) {
		    String tag = TAG+"/TplCall";
		    Tclog.D(tag, "param="+param);
            if (TplCallBase(param, out string? r))
                return r;

            if (param.Equals("title")) {
			    return S.Get("mainmenu");
		    }

		    if (param.Equals("cid")) {
			    return CompanySet.GetActiveCompany().GetHedStr();
		    }

		    // Only the first call can return something. The flag is cleared before the cloud
		    // check, so later renders never repeat the prompt. When a newer cloud backup exists,
		    // the result is a script defining pginit, which opens a yes/no prompt for the
		    // "rescloud" action.
		    if (param.Equals("firsttime")) {
                if (!firstTime)
                    return "";
                firstTime = false;
                Tclog.D(tag, "first time");
                if (CompanySet.GetInstance().GetBackstoreSet().CheckForNewerCloudbk() != null) {
                string msg = S.GetMessage("#newx", "#cloud", "#backup", "#found", ".", "<br>")+
                             S.GetMessage("#confirmrestore");				
                return "<script>function pginit() {yesnoOpen('rescloud', '" + msg + "');}</script>";
                }
                return "";
            }

            if (param.Equals("pcm-menu")) {
			    ActivityTheme acTheme = (ActivityTheme)ActivityManager.GetActivity("actheme");
                return acTheme.GetThemeMenu(CompanySet.GetInstance().GetThemeSet().GetMenuList());
            }

		    if (param.Equals("swversion")) {
			    return AppConfig.APPNAME + " " + AppConfig.SWVERSIONNAME;
		    }

		    return "";
	    }

        /// <summary>
        /// The first press (count 0) adds a confirm-exit notice and redraws the screen. A second
        /// consecutive press calls ActivityStop.Exit. The method returns true in both cases.
        /// </summary>
        public override bool Back(HttpReq httpReq, HttpResp httpResp) {
            Tclog.D(TAG + "/Back", "v");
            if (backCounter == 0) {
                AddInfo("#confirmexit");
                backCounter++;
                SetResponse(httpResp, this);
            }
            else {
                ActivityStop.Exit(httpReq, httpResp);
            }
            return true;
        }
        
        /// <summary>
        /// After the base search handling, search opens the company picker, with the result coming
        /// back as "ret-asc", the same path as the "cid" action.
        /// </summary>
        public override bool Search(HttpReq httpReq, HttpResp httpResp) {
            Tclog.D(TAG + "/Search", "v");
            base.Search(httpReq, httpResp);
            ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller("acscompany", IActivityob.AC_S, "ret-asc"));
            return true;
        }
    }
}

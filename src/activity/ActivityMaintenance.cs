/*
 * Maintenance screen that handles backups to the local or cloud path, shows the backup list, runs
 * the emergency restore, and forwards other "ac" codes to the activity with that id. After a
 * successful backup, the success message is placed on the backup list screen and that screen is
 * shown. After a failure the maintenance screen redraws with whatever errors were added. TplCall
 * always hides the search box and menu, and shows the admin section only in testing mode without
 * screenshots.
 */
using System;
using draterel.data;
using draterel.http;
using draterel.util;

namespace draterel.activity
{
    public class ActivityMaintenance : ActivityBase, IActivityob, ITplCall, IErrorHandler {
	    public const string ID = "acmaintenance";
	    private static readonly string TAG = "ActivityMaintenance";
	
	    public ActivityMaintenance() : base(ID, null, "index") {
            SetActivity(this);
		    RePopulate();
	    }
	    
	    public void RePopulate() {
		    Tclog.D(TAG+"/RePopulate", "v");
		    SetCurrset(CompanySet.GetInstance());
		    SetCurrob(CompanySet.GetActiveCompany());
	    }

	    public override bool ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac) {
		    string tag = TAG+"/ProcessReq";
		    this.ac = ac;
		    Tclog.D(tag, "ac="+ac);
		    if (base.ProcessReq(callerid, httpReq, httpResp, ac)) {
			    return true;
		    }
		    if (IsAcS()) {
			    Tclog.D(tag, "s found");
			    SetResponse(httpResp, this);
			    return true;			
		    }

		    // "acbklocal" backs up to the local backup directory. Every other "acbk" code is a
		    // cloud backup, which is refused with an error when the cloud path setting is empty.
		    // path is used only in the success message.
		    if (ac.StartsWith("acbk")) {
			    string? result = null;
			    string path;
			    if (ac.Equals("acbklocal")) {
				    path = AppConfig.bkDirStr;
				    result = CompanySet.GetInstance().GetBackstoreSet().BackupLocal(this);
			    }
			    else {
				    path = CompanySet.GetInstance().GetSettings().GetSbcloudbkpath();
				    if (Tcstr.IsEmpty(path)) {
                        AddError("#settings", "#cloud", "#backup", "#path", "#empty");
				    }
				    else {
                        result = CompanySet.GetInstance().GetBackstoreSet().BackupCloud(this);
				    }
			    }
			    // A null result covers both the empty cloud path and a failed backup; the screen
			    // redraws showing the errors added so far.
			    if (result==null) {
				    SetResponse(httpResp, this);
				    return true;
			    }
			    Tclog.D(tag, "bk ok");
			    // The message is added to the backup list activity before forwarding, so it
			    // appears on that screen, with the path resolved through GetRealPath.
			    ActivityManager.GetActivity("acsbackstore").AddInfoSmaller("#backup", "#ok", result, "#path", AppConfig.GetRealPath(path));
                ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller("acsbackstore", IActivityob.AC_S, IActivityob.AC_S));
			    return true;
		    }

		    if (ac.Equals("managebk")) {
			    ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller("acsbackstore", IActivityob.AC_S, IActivityob.AC_S));
			    return true;			
		    }

		    // Without an emergency file, the restore fails at once with an error. Otherwise
		    // Restore runs with its last argument true, and only a non-null result adds a success
		    // notice naming the file without its directory.
		    if (ac.Equals("acreemg")) {
			    BackstoreSet bk = CompanySet.GetInstance().GetBackstoreSet();
			    string? file = bk.GetEmergencyPath();
			    if (file==null) {
                    AddError("#restore", "#failed");
				    SetResponse(httpResp, this);
				    return true;
			    }
			    string? res = bk.Restore(this, BackstoreSet.RESTORE_EMERGENCY, file, true);
			    if (res!=null) {
				    Tclog.D(tag, "restore ok");
                    AddInfo("#restore", "#ok", System.IO.Path.GetFileName(file));
			    }
			    SetResponse(httpResp, this);
			    return true;			
		    }

		    // This branch comes after "acbk" and "acreemg" because those codes also start with
		    // "ac".
		    if (ac.StartsWith("ac")) {
                ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller(ac, IActivityob.AC_S, IActivityob.AC_S));
			    return true;
		    }

		    return AcNotFound(httpResp);	
	    }
	    
	    public string? TplCall(string param) {
		    Tclog.D(TAG+"/TplCall", "param="+param);
            if (TplCallBase(param, out string? r))
                return r;

            if (param.Equals("title")) {
			    return S.Get("maintenance");
		    }

		    if (param.Equals("vis-search") || param.Equals("vis-menu")) {
			    return DisplayNone();
		    }

		    // The admin section stays visible only when IS_TESTING is true and
		    // IS_TESTING_SCREENSHOTS is false; in that case this falls through to an empty string.
		    if (param.Equals("vis-admin")) {
			    if (!AppConfig.IS_TESTING || AppConfig.IS_TESTING_SCREENSHOTS) {
				    return DisplayNone();
			    }
		    }

			if (param.Equals("emgbid")) {
				return CompanySet.GetInstance().GetBackstoreSet().GetEmergencyBid();
			}
	
		    return "";
	    }	    
    }
}

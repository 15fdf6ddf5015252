/*
 * Static request router. It keeps one instance of each screen in a map keyed by page id, a stack
 * of Caller entries recording the navigation path, a session token, and login and start-error
 * flags. Init must run first, because the other methods dereference the map and stack with the
 * null-forgiving operator. Each request is checked, pushed onto the stack when its page is not
 * already on top, and dispatched. Screens move between each other with Forward (push, then call)
 * and Return (pop, then resume the screen below with its return action). Exceptions thrown by a
 * screen become an error shown on the main screen.
 */
using System;
using System.Collections.Generic;
using System.Text;
using draterel.data;
using draterel.http;
using draterel.tpl;
using draterel.util;
using static draterel.activity.ActivityManager;

namespace draterel.activity
{
    public class ActivityManager {
        const string TAG = "ActivityManager";
        /// <summary>
        /// Holds one instance per screen, plus alias keys for list and report item templates that
        /// point at the same instances.
        /// </summary>
        private static Dictionary<string, IActivityob>? activityMap;
        public static TplManager? tplManager;
        private static string? st; //generated at start up or restart
        /// <summary>
        /// Until this is set, requests for any page other than "aclogin" are rejected.
        /// </summary>
        private static bool loginOk;
        private static bool startError;
        /// <summary>
        /// The top entry is the screen currently in use. Each entry's retac is the action the
        /// screen below it receives when this one returns.
        /// </summary>
        private static Stack<Caller>? callStack;

	    public static void Init() {
		    Tclog.D(TAG+"/Init", "v");
		    string tag = TAG+"/Init";
            StartNewSt();

            activityMap = new Dictionary<string, IActivityob> {
                 {"aclogin", new ActivityLogin()},
                 {"acmain", new ActivityMain()},

                 {"acscompany", new ActivitySearchCompany()},
                 {"acsaccount", new ActivitySearchAccount()},
                 {"acsvoucher2", new ActivitySearchVoucher2()},
                 {"acsbackstore", new ActivitySearchBackstore()},
                
                 {"accompany", new ActivityCompany()},
                 {"acaccount", new ActivityAccount()},
                 {"acvoucher2", new ActivityVoucher2()},

                 {"acreport", new ActivityReport()},
                 {"acrprint", new ActivityReportPrint()},

                 {"acrjournal", new ActivityReportJournal()},
                 {"acrledger", new ActivityReportLedger()},
                 {"acrtbalance", new ActivityReportTbalance()},
                 {"acrgroup", new ActivityReportGroup()},
                 {"acrachart", new ActivityReportAchart()},

                 {"acmaintenance", new ActivityMaintenance()},
                 {"acsettings", new ActivitySettings()},
                 {"actheme", new ActivityTheme()},
                 {"acphrase", new ActivityPhrase()},
                 {"acproblem", new ActivityProblem()},
                 {"acadmin", new ActivityAdmin()},

                 {"acstop", new ActivityStop()},
                 {"acinfo", new ActivityInfo()}
                
            };

            // The aliases must be added after the map is built, because GetActivity reads it.
            // Dictionary.Add throws on a duplicate key, so each alias must be new.
            activityMap.Add("acscompany-item", GetActivity("acscompany")!);
            activityMap.Add("acsaccount-item", GetActivity("acsaccount")!);
            activityMap.Add("acsbackstore-hed-item", GetActivity("acsbackstore")!);
            activityMap.Add("acsbackstore-data-item", GetActivity("acsbackstore")!);
            activityMap.Add("acrjournal-voucher-item", GetActivity("acrjournal")!);
            activityMap.Add("acrjournal-entry-item", GetActivity("acrjournal")!);
            activityMap.Add("acrjournal-total-item", GetActivity("acrjournal")!);
            activityMap.Add("acrledger-account-item", GetActivity("acrledger")!);
            activityMap.Add("acrledger-voucher-item", GetActivity("acrledger")!);
            activityMap.Add("acrtbalance-item", GetActivity("acrtbalance")!);
            activityMap.Add("acrgroup-item", GetActivity("acrgroup")!);
            activityMap.Add("acrachart-item", GetActivity("acrachart")!);
            
		    callStack = new Stack<Caller>();
		    tplManager = new TplManager(AppConfig.tplDirStr);
		    Tclog.D(tag, "-");
	    }

         /// <summary>
         /// Reloads every map value. Aliased instances appear several times in Values, so they are
         /// reloaded more than once; for example, acrjournal is reloaded four times (its own key
         /// plus three aliases).
         /// </summary>
         public static void RePopulate()
         {
             Tclog.D(TAG + "/RePopulate", "v");
             foreach (IActivityob activity in activityMap!.Values) {
                 activity.RePopulate();
             }
         }
        
        /// <summary>
        /// Requests without pg, without ac, or sent before login for any page other than "aclogin"
        /// get only the unauthorized heading. The ac/login rejection returns early, so it skips the
        /// final log flush.
        /// </summary>
        public static void ProcessReq(HttpReq httpReq, HttpResp httpResp) {
		    string tag = TAG+"/ProcessReq";
		    string unAuth = GetReqError("#unauthorized");
		    Tclog.D(tag, "v");
		    string? pg = httpReq.GetFieldValue("pg");
		    if (pg==null) {
			    Tclog.E(tag, "pg not found");
			    httpResp.Add(unAuth);
		    }
		    else {
			    string? ac = httpReq.GetFieldValue("ac");
			    if (ac==null || (loginOk==false && pg.Equals("aclogin")==false)) {
				    Tclog.E(tag, "ac/pg failed");
				    httpResp.Add(unAuth);
				    return;			   
			    }
			    Tclog.D(tag, "---------- pg="+pg+" ac="+ac+" ----------");

			    if (activityMap!.TryGetValue(pg, out IActivityob? activity)) {
				    // A negative result rejects the request. A result of 1 marks a repeated or
				    // out-of-sync request: its action becomes "offsync", a recovering notice is
				    // added, and the stack is cut back to this page.
				    int repeat = activity.CheckRequestTokens(httpReq);
				    if (repeat < 0) {
					    httpResp.Add(unAuth);
				    }
				    else {
					    if (repeat == 1) {
						    ac = "offsync";
						    Tclog.D(tag, "ac -> offsync");
						    activity.AddInfo("#recovering", " - ", "#redo");
						    RecoverStack(pg);
					    }
					    // Pushing only when the page is not already on top keeps repeated actions
					    // on one screen from growing the stack. These entries have a null retac,
					    // so returning from them sends AC_RETURN.
					    if (callStack!.Count==0 || pg.Equals(callStack.Peek().targetid)==false) {
						    callStack.Push(new Caller(pg, ac, null));
						    Tclog.D(tag, "push"+callStack.Peek().GetLogStr());
					    }
					    try {
						    activity.ProcessReq(null, httpReq, httpResp, ac);
					    }
					    catch(Exception e) {
						    Tclog.E(tag, "ProcessReq failed", e);
						    ActivityError(activity, httpReq, httpResp, e);
					    }
				    }
			    }
			    else {
				    Tclog.E(tag, "Cannot find activity "+pg);
				    httpResp.Add(GetReqError("#notfound"));
			    }
		    }
		    Tclog.Flush();
	    }
         
         /// <summary>
         /// Puts the message and stack trace on the main screen's error list and forwards there.
         /// Forward pushes main onto the stack. When the main screen failed while showing itself,
         /// the message is the whole answer, since forwarding there would fail again.
         /// </summary>
         private static void ActivityError(IActivityob activity, HttpReq httpReq, HttpResp httpResp, Exception e) {
            StringBuilder bu = new StringBuilder();
            bu.Append("Activity failed: please, report this bug to ").Append(AppConfig.EMAIL_TO_BUGREPORT).Append("<br><br>");
            bu.Append("Check ").Append(AppConfig.TCWEBURL).Append(" / Versions and Issues<br><br>");
            bu.Append(activity.GetId()).Append(": ").Append(e.Message).Append("<br><br>");
            bu.Append(e.StackTrace);
            if (activity.GetId().Equals("acmain") && ((ActivityBase)activity).IsAcS()) {
                httpResp.Add(bu.ToString());
                return;
            }
            GetActivity("acmain")!.AddError(bu.ToString());
            // The failed activity's id is passed as callerid because ForwardDo refuses a null
            // callerid and would only write "failed".
            Forward(activity.GetId(), httpReq, httpResp, new Caller("acmain", IActivityob.AC_S, null));
        }
         
         /// <summary>
         /// Pops entries until the top entry is pg or the stack is empty. For example, a stack of
         /// acmain, acmaintenance, acsbackstore with pg "acmaintenance" loses only acsbackstore. If
         /// pg is not on the stack at all, the stack empties and ProcessReq then pushes pg.
         /// </summary>
         private static void RecoverStack(string pg) {
		    string tag = TAG+"/RecoverStack";
		    if (callStack!.Count > 0) {
			    Caller p = callStack.Peek();
			    while (callStack.Count > 0 && p.targetid.Equals(pg)==false) {
				    p = callStack.Pop();
				    Tclog.D(tag, "popped: "+p.GetLogStr());
				    if (callStack.Count > 0) {
					    p = callStack.Peek();
				    }				
			    }
		    }
	    }
	    
	    private static string GetReqError(params string[] sparams) {
		    return "<h1>"+S.GetMessage(sparams)+"</h1>";
	    }

	    /// <summary>
	    /// An unknown id is logged and gives null. A null id reaches Dictionary.TryGetValue, which
	    /// throws on a null key.
	    /// </summary>
	    public static IActivityob? GetActivity(string? ac) {
		    string tag = TAG+"/GetActivity";
		    if (activityMap!.TryGetValue(ac!, out IActivityob? res))
                return res;
		    Tclog.D(tag, "no activity for "+ac);
		    return null;
	    }
         
        public static void OpenUI() {
            Tclog.D(TAG + "/OpenUI", "v");
            Tcsystem.StartUrl(GetStartUrl());
        }

        public static string GetStartUrl() {
	        Tclog.D("ActivityManager/GetStartUrl", "v");
	        StartNewSt();
	        StringBuilder bu = new StringBuilder();
	        bool hasPassw = Tcstr.IsNotEmpty(CompanySet.GetInstance().GetSettings().GetSpassw());
	        if (!hasPassw) {
		        SetLoginOk();
	        }
	        
	        string ac = startError 
                        ? "acstop" : hasPassw 
                        ? "aclogin" 
                        : ActivityMain.ID;
	        bu.Append("http://").Append("127.0.0.1").Append(":").Append(Netapp.port).Append("/tcrq?pg=").Append(ac).Append("&ac=s");
	        // The indexer throws if ac is missing; all three possible page ids are registered in
	        // Init.
	        bu.Append("&st=").Append(st).Append("&pt=").Append(activityMap![ac].GetPt());
	        bu.Append("&su=").Append(Guid.NewGuid().ToString().Substring(0,8));
	        bu.Append("&rq=eof");
	        return bu.ToString();
        }

        /// <summary>
        /// The token is the first eight characters of a new GUID string, that is, eight hex digits.
        /// </summary>
        public static void StartNewSt() {
	        st = Guid.NewGuid().ToString().Substring(0,8);
        }
        
        public static string? GetSt() {
	        return st;
        }

        /// <summary>
        /// Forward records the target on the stack so Return can come back. ForwardToTab calls the
        /// target without adding history.
        /// </summary>
        public static void Forward(string? callerid, HttpReq httpReq, HttpResp httpResp, Caller caller) {
            ForwardDo(callerid, httpReq, httpResp, caller, true);
	    }
	    
	    public static void ForwardToTab(string? callerid, HttpReq httpReq, HttpResp httpResp, Caller caller) {
		    ForwardDo(callerid, httpReq, httpResp, caller, false);
	    }
	    
	    /// <summary>
	    /// The target is called only when it exists and callerid is not null; otherwise the
	    /// response gets the localized "failed" text. The push happens before the call, so the
	    /// target is already on top of the stack while it runs.
	    /// </summary>
	    private static void ForwardDo(string? callerid, HttpReq httpReq, HttpResp httpResp, Caller caller, bool setHistory) {
		    string tag = TAG+"/Forward";
		    string msg = "callerid=" + callerid + " "+caller.GetLogStr();
		    Tclog.D(tag, msg);
            IActivityob? target = GetActivity(caller.targetid);

            if (target != null) {
                if (callerid != null) {
                    if (setHistory) {
                        callStack!.Push(caller);
                        Tclog.D(tag, "push" + callStack.Peek().GetLogStr());
                    }
                    try {
                        target.ProcessReq(callerid, httpReq, httpResp, caller.targetac);
                    }
                    catch (Exception e) {
                        Tclog.E(tag, "ProcessReq failed", e);
                        ActivityError(target, httpReq, httpResp, e);
                    }
                }
                else {
                    Tclog.E(tag, "callerid is null " + msg);
                    httpResp.Add(S.Get("failed"));
                }
            }
            else {
                Tclog.E(tag, "cannot find targetid=" + caller.targetid + msg);
                httpResp.Add(S.Get("failed"));
            }
	    }
	    
	    /// <summary>
	    /// Pops the current screen. If nothing remains, the main screen is shown through Forward,
	    /// which pushes main again. Otherwise the screen now on top gets the popped entry's retac,
	    /// or AC_RETURN when that is null. For example, the main screen's "cid" pushes
	    /// Caller(acscompany, AC_S, "ret-asc"), so returning from the picker calls acmain with
	    /// "ret-asc".
	    /// </summary>
	    public static void Return(string callerid, HttpReq httpReq, HttpResp httpResp) {
		    string tag = TAG+"/Return";
		    if (callStack!.Count == 0) {
			    ShowMain(httpReq, httpResp);
			    return;
		    }
		    Tclog.D(tag, "pop"+callStack.Peek().GetLogStr());
		    Caller currCaller = callStack.Pop();
		    if (callStack.Count==0) {
			    ShowMain(httpReq, httpResp);
			    return;
		    }
		    Caller nextCaller = callStack.Peek();
		    Tclog.D(tag, "callerid="+callerid + " current:"+currCaller.GetLogStr()+" next:"+nextCaller.GetLogStr());
            // Every stacked targetid was pushed only after its activity was found in the map, so
            // this lookup finds it.
            IActivityob nextActivity = GetActivity(nextCaller.targetid)!;
		    try {
			    nextActivity.ProcessReq(callerid, httpReq, httpResp, currCaller.retac ?? IActivityob.AC_RETURN);
		    }
		    catch (Exception e) {
			    Tclog.E(tag, "ProcessReq failed", e);
			    ActivityError(nextActivity, httpReq, httpResp, e);
		    }
	    }
	    
	    /// <summary>
	    /// Stack.Peek throws on an empty stack, so this needs at least one entry.
	    /// </summary>
	    public static IActivityob GetActiveActivity() {
            return GetActivity(callStack!.Peek().targetid)!;
	    }
	    
	    /// <summary>
	    /// Uses the main screen's own id as callerid so that Forward's null check passes.
	    /// </summary>
	    private static void ShowMain(HttpReq httpReq, HttpResp httpResp) {
		    Tclog.D(TAG+"/Return", "v");
		    Forward(ActivityMain.ID, httpReq, httpResp, new Caller(ActivityMain.ID, IActivityob.AC_S, IActivityob.AC_S));
	    }
	    
	    public static void SetLoginOk() {
		    Tclog.D(TAG+"/SetLoginOk", "v");
		    loginOk = true;
	    }
	    
	    public static bool IsStackEmpty() {
            return callStack!.Count == 0;
	    }
	    
	    /// <summary>
	    /// While set, GetStartUrl points the browser at "acstop" instead of the login or main
	    /// screen.
	    /// </summary>
	    public static void SetStartError(bool b) {
		    startError = b;
	    }
	    
	    public static bool IsStartError() {
		    return startError;
	    }

        /// <summary>
        /// One navigation step: the screen to call, the action it receives, and the action the
        /// screen below it receives when this one returns (null means AC_RETURN). As a struct, a
        /// Caller is copied on assignment and when pushed or popped.
        /// </summary>
        public struct Caller {
	        public string targetid;
	        public string targetac;
	        public string? retac;
	    
	        public Caller(string targetid, string targetac, string? retac) {
		        this.targetid = targetid;
		        this.targetac = targetac;
		        this.retac = retac;
	        }
	    
	        public string GetLogStr() {
		        return " targetid=" + targetid + " targetac=" + targetac + " retac=" + retac;
	        }
        }
    }
}

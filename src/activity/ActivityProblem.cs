/*
 * Serves the problem and help page, which offers trace and debug logging switches, a copied start
 * URL, local and web help, and bug-report instructions. ProcessReq turns button and menu actions
 * into calls on the Tclog logger and the system helpers. TplCall renders the page placeholders,
 * including numbered how-to and bug-report tables. The debug log follows a cycle: bdebug opens it
 * with debug on, and a second bdebug or a bsend turns debug off, while AttachDebugLog closes and
 * zips the log and opens its folder.
 */
using System.Collections.Generic;
using System.IO;

namespace draterel.activity
{
    using data;
    using http;
    using util;

    public class ActivityProblem : ActivityBase, IActivityob, ITplCall
    {
        private static readonly string TAG = "ActivityProblem";

        public const string ID = "acproblem";

        public ActivityProblem() : base(ID, null, "problem")
        {
            SetActivity(this);
            RePopulate();
        }

        public void RePopulate()
        {
            Tclog.D(TAG + "/RePopulate", "v");
            // The current object is the active company, taken from the company set.
            SetCurrset(CompanySet.GetInstance());
            SetCurrob(CompanySet.GetActiveCompany());
        }

        public override bool ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac)
        {
            string TAGG = TAG + "/ProcessReq";
            this.ac = ac;
            Tclog.D(TAGG, "ac=" + ac);

            // The base class handles the action first, and only actions it leaves unhandled reach
            // the checks below.
            if (base.ProcessReq(callerid, httpReq, httpResp, ac))
                return true;

            // -------
            if (IsAcS())
            {
                Tclog.D(TAGG, "s found");
                SetResponse(httpResp, this);
                return true;
            }

            //
            // menu-

            if (ac.StartsWith("menu-"))
            {
                if (ac.Equals("menu-0"))
                {
                    // The log is opened first if it is closed, and then trace is switched on; any
                    // other menu id only redraws the page.
                    if (!Tclog.IsOpen())
                        Tclog.Open();
                    Tclog.SetTraceOn();
                    AddInfo(new string[] { "Trace is on" });
                }
                SetResponse(httpResp, this);
                return true;
            }

            // bsturl
            if (ac.Equals("bsturl"))
            {
                Tcstr.CopyToClipboard(null, ActivityManager.GetStartUrl());
                AddInfo(new string[] { "#copytocb" });
                SetResponse(httpResp, this);
                return true;
            }

            // -help
            if (ac.Equals("blochelp"))
            {
                // Help is handed the response itself, so SetResponse is not called here.
                Help(httpReq, httpResp);
                return true;
            }

            // -help
            if (ac.Equals("bwebhelp"))
            {
                Tcsystem.StartUrl(AppConfig.TCWEBURL);
                SetResponse(httpResp, this);
                return true;
            }

            // -how to
            if (ac.Equals("bhow"))
            {
                // This action only redraws the page.
                SetResponse(httpResp, this);
                return true;
            }

            if (ac.Equals("bdebug"))
            {
                // The toggle follows whether the log is open, not the debug flag. An open log has
                // debug switched off and is zipped and shown; a closed log has debug switched on,
                // is opened, and an info message is added.
                if (Tclog.IsOpen())
                {
                    Tclog.SetDebugOff();
                    AttachDebugLog();
                }
                else
                {
                    Tclog.SetDebugOn();
                    Tclog.Open();
                    AddInfo(new string[] { "#make", "#bugrep", "#action" });
                }

                SetResponse(httpResp, this);
                return true;
            }

            if (ac.Equals("bsend"))
            {
                // Turns debug off, copies the email details to the clipboard, then zips and shows
                // the log in that order.
                Tclog.SetDebugOff();
                BugReportInstructionsToCb();
                AttachDebugLog();
                SetResponse(httpResp, this);
                return true;

            }

            return AcNotFound(httpResp);
        }

        public string TplCall(string param)
        {
            string TAGG = TAG + "/TplCall";
            Tclog.D(TAGG, "param=" + param);

            string replace;
            if (TplCallBase(param, out replace))
                return replace;

            if (param.Equals("title"))
                return S.Get("problemmaint");

            if (param.Equals("vis-search"))
                return DisplayNone();

            if (param.Equals("pcm-menu"))
            {
                Tclog.D(TAGG, "pcm-menu found");
                List<PmenuListItem> items = new List<PmenuListItem>
                {
                    new PmenuListItem(S.GetMessage(new string[] { "#set", "trace on" }), "0"),
                };
                PickMenu menu = new PickMenu("menu", items);
                menu.wide = true;
                return menu.GetContent();
            }

            // Like tdebug below, this follows the log's open state: a cross entity while closed
            // and a check mark while open.
            if (param.Equals("sdebug"))
            {
                if (!Tclog.IsOpen())
                    return "&#215;";
                return "&#10003;";
            }

            if (param.Equals("tdebug"))
            {
                if (!Tclog.IsOpen())
                    return S.Get("debugoff");
                return S.Get("debugon");
            }

            // -debug zip link
            if (param.Equals("debugfile"))
                return Tclog.GetDebugFileZipPath();

            // howto
            if (param.Equals("howto-row"))
                return S.GetMessage(new string[] { "#howto", "#make", "#bugrep" });

            // The steps mirror the bdebug and bsend cycle, and step 5 shows the zip path that
            // AttachDebugLog produces.
            if (param.Equals("howto-box"))
                return "<table>"
                    + "<tr><td>1. " + S.GetMessage(new string[] { "#set", "#debugon" }) + "</td></tr>"
                    + "<tr><td>2. " + S.GetMessage(new string[] { "#make", "#bugrep", "#action" }) + "</td></tr>"
                    + "<tr><td>3. " + S.GetMessage(new string[] { "#set", "#debugoff" }) + "</td></tr>"
                    + "<tr><td>4. " + S.GetMessage(new string[] { "#send", "#bugrep" }) + "</td></tr>"
                    + "<tr><td>5. " + S.GetMessage(new string[] { "#attachment", ": " }) + Tclog.GetDebugFileZipPath() + "</td></tr>"
                    + "</table>";

            // bugrep
            if (param.Equals("bugrep-row"))
                return S.GetMessage(new string[] { "#send", "#bugrep" });

            // The recipient comes from AppConfig, the subject and body are fixed text, and the
            // attachment is the debug zip path.
            if (param.Equals("bugrep-box"))
                return "<table>"
                    + "<tr><td>1. " + S.GetMessage(new string[] { "#emailto" }) + ":</td><td>" + AppConfig.EMAIL_TO_BUGREPORT + "</td></tr>"
                    + "<tr><td>2. " + S.GetMessage(new string[] { "#emailsubject" }) + ":</td><td>Draterel bug report</td></tr>"
                    + "<tr><td>3. " + S.GetMessage(new string[] { "#emailbody" }) + ":</td><td>Here is the description of the bug:...</td></tr>"
                    + "<tr><td>4. " + S.GetMessage(new string[] { "#attachment" }) + ":</td><td>" + Tclog.GetDebugFileZipPath() + "</td></tr>"
                    + "</table>";

            return "";
        }

        // copy email to cb
        private void BugReportInstructionsToCb()
        {
            // Holds the same recipient, subject, body and attachment path as the bugrep-box table,
            // joined by newlines.
            string s = AppConfig.EMAIL_TO_BUGREPORT + "\n" + "Draterel bug report\nHere is the description of the bug:...\n" + Tclog.GetDebugFileZipPath();
            Tcstr.CopyToClipboard(null, s);
            AddInfo(new string[] { "email", "#data", "#copytocb" });
        }

        // open debug.zip file outside of webview
        private void AttachDebugLog()
        {
            string TAGG = TAG + "/AttachDebugLog";

            // The log is closed before zipping, so the zip is built from a file no longer being
            // written; if the log is already closed, any zip already on disk is used.
            if (Tclog.IsOpen())
            {
                Tclog.D(TAGG, "closing");
                Tclog.Close();
                Tclog.ZipDebugLog();
            }
            // The debug folder is opened with the zip path only if the zip exists; otherwise an
            // info message is added.
            if (File.Exists(Tclog.GetDebugFileZipPath()))
            {
                Tclog.D(TAGG, "zip found");
                Tcsystem.OpenFolder(AppConfig.debDirStr, Tclog.GetDebugFileZipPath());
            }
            else
            {
                AddInfo(new string[] { "debug.zip", "#notfound" });
                Tclog.D(TAGG, "zip not found");
            }
        }
    }
}

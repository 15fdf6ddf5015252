/*
 * Serves a page for editing user translations of phrases, one phrase at a time, from a list of all
 * phrases. The constructor loads a fresh PhraseSet and makes its first phrase current. ProcessReq
 * handles row clicks, edits, CSV export and import, and TplCall fills template placeholders from
 * the current phrase and set. Edits stay in memory until Save writes the whole set to the company
 * phrase store. SaveNeeded links ProcessReq, Save and Cancel, while ReinitNeeded holds back the
 * reload of strings and templates until Back leaves the page.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace draterel.activity
{
    using data;
    using http;
    using util;

    public class ActivityPhrase : ActivityBase, IActivityob, ITplCall
    {
        private static readonly string TAG = "ActivityPhrase";

        public const string ID = "acphrase";
        /// <summary>
        /// Set when the current set holds a user value that has not been written yet, either by a
        /// pok action or by Save itself; Save clears it after writing.
        /// </summary>
        private bool SaveNeeded;
        /// <summary>
        /// Set after a save or a successful import, so that Back reloads strings, templates and
        /// field labels once, on leaving the page rather than after every change.
        /// </summary>
        private bool ReinitNeeded;
        /// <summary>
        /// True after a first Cancel has only asked for confirmation; the next Cancel then discards
        /// the edits, while Save and Back reset it.
        /// </summary>
        private bool CancelInProgress;

        /// <summary>
        /// One-shot flag: menu item 2 sets it and the vis-ibox placeholder reads and clears it, so
        /// the import box is shown on the next rendering only.
        /// </summary>
        private bool visibox = false;

        public ActivityPhrase() : base(ID, "acmaintenance", "translation")
        {
            SetActivity(this);
            RePopulate();
        }

        public void RePopulate()
        {
            Tclog.D(TAG + "/RePopulate", "v");
            // Builds a new set from scratch, so user values edited in the previous set are
            // dropped; both the confirmed Cancel and a successful import rely on this.
            PhraseSet phraseSet = new PhraseSet();
            phraseSet.Create();
            SetCurrset(phraseSet);
            SetCurrob(phraseSet.Fst());
        }

        // IDB
        public override IDataob GetDbDataob()
        {
            return GetCurrob();
        }

        public override bool ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac)
        {
            string TAGG = TAG + "/ProcessReq";
            this.ac = ac;
            Tclog.D(TAGG, "ac=" + ac);

            // The base class gets the first chance at the action, and only actions it does not
            // consume reach the checks below.
            if (base.ProcessReq(callerid, httpReq, httpResp, ac))
                return true;

            // -------
            if (IsAcS())
            {
                Tclog.D(TAGG, "s found");
                SetResponse(httpResp, this);
                return true;
            }

            // -path-clicked
            if (ac.StartsWith("lrow-"))
            {
                // The number after lrow- is the row's position in the set's list, as written by
                // PhraseList.GetRow; for example, lrow-3 selects the fourth phrase.
                int ix = Tcint.GetInt(ac.Substring(5));
                SetCurrob((Phrase)GetCurrset().GetList()[ix]);
                SetResponse(httpResp, this);
                return true;
            }

            // -save
            if (ac.Equals("pok"))
            {
                // The submitted value is stored without being compared to the old one, so every
                // pok marks the set as needing a save; nothing reaches the store until Save.
                Phrase phrase = (Phrase)GetCurrob();
                string phrPuvalue = httpReq.GetFieldValue("uvalue");
                phrase.SetPuvalue(phrPuvalue);

                SaveNeeded = true;
                SetResponse(httpResp, this);
                return true;
            }

            // -menu
            if (ac.StartsWith("menu-"))
            {
                // Menu ids match the values given to PmenuListItem for pcm-menu in TplCall: 0
                // exports to tphrase.csv, 1 exports to tphraseall.csv with the settings' Slc
                // value, and 2 only opens the import box.
                if (ac.Equals("menu-0"))
                {
                    string fn = CompanySet.GetInstance().GetTphraseSet().ExportCsv("tphrase.csv");
                    // The returned file name is turned into a full path for the info message.
                    AddInfoSmaller(new string[] { AppConfig.GetRealPath(fn), "#saved" });
                }
                else if (ac.Equals("menu-1"))
                {
                    string fn = CompanySet.GetInstance().GetTphraseSet().ExportCsvAll("tphraseall.csv"
                        , CompanySet.GetInstance().GetSettings().GetSlc());
                    AddInfoSmaller(new string[] { AppConfig.GetRealPath(fn), "#saved" });
                }
                else if (ac.Equals("menu-2"))
                {
                    visibox = true;
                }
                SetResponse(httpResp, this);
                return true;
            }

            // -import
            if (ac.Equals("import"))
            {
                string fpath = httpReq.GetFieldValue("fpath");
                Tclog.D(TAGG, "fpath=" + fpath);
                // The path comes from a form field and is checked on disk before the import is
                // attempted.
                if (!File.Exists(fpath))
                {
                    Tclog.D(TAGG, "not found");
                    AddError(new string[] { "#notfound" });
                }
                else
                {
                    // On success the in-memory set is rebuilt from the store and the string and
                    // template reload waits for Back; on failure only an error message is added.
                    if (CompanySet.GetInstance().GetTphraseSet().ImportCsv(this, fpath))
                    {
                        Tclog.D(TAGG, "ok");
                        RePopulate();
                        ReinitNeeded = true;
                    }
                    else
                    {
                        Tclog.D(TAGG, "errors found");
                        AddError(new string[] { "#failed" });
                    }
                }
                SetResponse(httpResp, this);
                return true;
            }

            return AcNotFound(httpResp);
        }

        /// <summary>
        /// Returns the text that replaces one template placeholder. The base handler is tried
        /// first, and any placeholder not matched here yields an empty string.
        /// </summary>
        public string TplCall(string param)
        {
            string TAGG = TAG + "/TplCall";
            Tclog.T(TAGG, "param=" + param);

            string replace;
            if (TplCallBase(param, out replace))
                return replace;

            if (param.Equals("title"))
                return CompanySet.GetActiveCompany().GetHedStr2();

            if (param.Equals("vis-search"))
                return DisplayNone();

            if (IsBBNotSaveCancel(param))
                return DisplayNone();

            if (param.Equals("pcm-menu"))
            {
                Tclog.D(TAGG, "pcm-menu found");
                // The second argument of each item is the id that comes back as the menu-N action
                // handled in ProcessReq.
                List<PmenuListItem> items = new List<PmenuListItem>
                {
                    new PmenuListItem(S.GetMessage(new string[] { "#export", "csv", "#modified" }), "0"),
                    new PmenuListItem(S.GetMessage(new string[] { "#export", "csv" }), "1"),
                    new PmenuListItem(S.GetMessage(new string[] { "#importx", "csv" }), "2"),
                };
                PickMenu menu = new PickMenu("menu", items);
                menu.wide = true;
                return menu.GetContent();
            }

            // -evalue
            if (param.Equals("evalue"))
                return ((Phrase)GetCurrob()).GetPevalue();

            // -ovalue/olang
            if (param.Equals("olang") || param.Equals("ulang"))
                return CompanySet.GetInstance().GetSettings().GetSlc();

            if (param.Equals("ovalue"))
                return ((Phrase)GetCurrob()).GetPovalue();

            if (param.Equals("uvalue"))
                return WebUtility.HtmlEncode(((Phrase)GetCurrob()).GetPuvalue());

            if (param.Equals("list"))
            {
                PhraseSet phrSet = (PhraseSet)GetCurrset();
                // The current row is found by comparing each phrase's GetIndex value with the
                // current phrase's, while ix numbers the rows by list position.
                int currIx = GetCurrob().GetIndex();
                StringBuilder sb = new StringBuilder();

                sb.Append(PhraseList.GetStart());

                // -rows
                int ix = 0;
                foreach (Phrase phrase in phrSet.GetList())
                    sb.Append(PhraseList.GetRow(ix++, phrase, phrase.GetIndex() == currIx));

                sb.Append(PhraseList.GetEnd(currIx));

                return sb.ToString();
            }

            if (param.Equals("vis-ibox"))
            {
                // The flag is read and cleared in one step, so the box shows once and is hidden
                // again on the following page.
                bool result = this.visibox;
                this.visibox = false;
                if (!result)
                    return DisplayNone();
                return "";
            }


            return "";
        }

        /// <summary>
        /// Writes the set only when something changed: either the submitted uvalue differs from the
        /// stored one, or an earlier pok left SaveNeeded set. The whole current set is passed to
        /// the company phrase store, and ReinitNeeded makes Back reload the strings.
        /// </summary>
        public override bool Save(HttpReq httpReq, HttpResp httpResp)
        {
            Tclog.D(TAG + "/Save", "v");
            CancelInProgress = false;

            Phrase phrase = (Phrase)GetCurrob();
            string phrPuvalue = httpReq.GetFieldValue("uvalue");

            // -changed?
            if (!phrPuvalue.Equals(phrase.GetPuvalue()))
            {
                phrase.SetPuvalue(phrPuvalue);
                SaveNeeded = true;
            }

            if (SaveNeeded)
            {
                CompanySet.GetInstance().GetTphraseSet().Save((PhraseSet)GetCurrset());
                AddInfo(new string[] { S.GetSaved() });
                SaveNeeded = false;
                ReinitNeeded = true;

            }
            else
                AddInfo(new string[] { S.GetNotModified() });

            SetResponse(httpResp, this);
            return true;
        }

        public override bool Cancel(HttpReq httpReq, HttpResp httpResp)
        {
            Tclog.D(TAG + "/Cancel", "v");

            // With unsaved edits, the first call only asks for confirmation and the second
            // rebuilds the set to discard them. With nothing unsaved, the page is just redrawn.
            if (SaveNeeded)
            {
                if (CancelInProgress)
                {
                    RePopulate();
                    AddInfo(new string[] { S.GetCanceled() });
                    CancelInProgress = false;
                }
                else
                {
                    AddInfo( new string[] { "#confirmcancel", "#redo" } );
                    CancelInProgress = true;
                }
            }
            SetResponse(httpResp, this);
            return true;
        }

        public override bool Back(HttpReq httpReq, HttpResp httpResp)
        {
            string TAGG = TAG + "/Back";
            Tclog.D(TAGG, "v");
            CancelInProgress = false;

            // The reload runs once for any number of saves or imports since the last Back, and
            // then the flag is cleared before the base class navigates back.
            if (ReinitNeeded)
            {
                Tclog.D(TAGG, "reinit");
                // reInit strings, templates
                S.Reinit();
                ActivityManager.tplManager.Reparse();
                CompanySet.GetInstance().RePopulateFieldlabels();
                ReinitNeeded = false;
            }
            return base.Back(httpReq, httpResp);
        }

        // ===========================================
        //
        // Inner class PhraseList
        //
        private class PhraseList
        {
            private static readonly string ROWEND = "</div><hr class=\"px1\" />" + Tcp.NL;
            private const string START = "<div id=\"lbox\" class=\"lbox\" style=\"height: 70%;\">";
            /// <summary>
            /// In ROWSTART, {0} and {2} are the row position used in the element id and in the
            /// lrow- action sent by sbm, and {1} is 0 or 1 for alternating row styles.
            /// </summary>
            private const string ROWSTART = "<div id=\"lrow-{0}\" class=\"lrow vrow{1}\" onclick=\"sbm('lrow-{2}')\">";
            private const string LVALUE = "<div id=\"lvalue\" class=\"ltxt\" style=\"color: {0}\">{1}</div>";
            private const string END = "</div>";
            /// <summary>
            /// Literal braces are passed in as {0} and {2} because braces written directly in a
            /// format string would be read as placeholders; {1} is the id of the row to scroll to.
            /// </summary>
            private const string SCROLL = "<script>document.addEventListener(\"DOMContentLoaded\", function() {0}"
               + "bx = document.getElementById('lbox'); "
               + "bxsize = lbox.getBoundingClientRect().bottom - lbox.getBoundingClientRect().top; "
               + "row = document.getElementById('{1}'); "
               + "rowpos = row.getBoundingClientRect().top;"
               + "bx.scrollTop = rowpos - bxsize;{2});</script>";

            //--------
            public static string GetStart()
            {
                return START;
            }

            public static string GetRow(int ix, Phrase phrase, bool isCurrent)
            {
                StringBuilder sb = new StringBuilder();

                // Even positions get vrow0 and odd positions vrow1; for example, ix 3 gives vrow1.
                string vx = ix % 2 == 0 ? "0" : "1";
                sb.Append(string.Format(ROWSTART, ix, vx, ix));

                // A phrase with a user value shows that value HTML-encoded behind a check mark;
                // any other phrase shows its original value.
                string valstr = phrase.IsPuvalue() ? "&#10003; " + WebUtility.HtmlEncode(phrase.GetPuvalue()) : phrase.GetPovalue();
                string colr = isCurrent ? Colr.accenttc1 : Colr.menutc;
                sb.Append(string.Format(LVALUE, colr, valstr));

                sb.Append(ROWEND);
                return sb.ToString();
            }

            public static string GetEnd(int currentIx)
            {
                // For example, currentIx 5 yields a script that, once the DOM has loaded, sets the
                // list box scroll from the top position of row lrow-5 and the box height.
                return END + string.Format(SCROLL, "{", "lrow-" + currentIx.ToString(), "}");
            }
        }
    }
}

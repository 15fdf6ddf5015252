using draterel.data;
using draterel.http;
using draterel.report;
using draterel.util;
using System;
using System.Collections.Generic;
using System.Text;

namespace draterel.activity
{

    /// <summary>
    /// One instance serves every request of the screen, so the fields below carry state from one
    /// request to the next. ProcessReq changes that state and TplCall reads it while the page is
    /// rendered.
    /// </summary>
    public class ActivityVoucher2 : ActivityBase, IActivityob, ITplCall
    {

        private static readonly string TAG = "ActivityVoucher2";
        /// <summary>
        /// Passed to ActivityManager.Forward as the caller id, so the search and pick screens can
        /// return here with the "ret-..." actions handled in ProcessReq.
        /// </summary>
        public const string ID = "acvoucher2";
        /// <summary>
        /// Handed to the base constructor along with ID.
        /// </summary>
        public const string BACKID = "acmain";

        /// <summary>
        /// Rows of the voucher list, filled by each voucher's AddToItemList, so it can hold Entry
        /// items as well as Voucher items (GetVoucherOf and ViewListVoucher.GetRow handle both).
        /// "lrow-N" and "lpls-N" index into it directly.
        /// </summary>
        List<IDataob> itemList;
        /// <summary>
        /// The entries of ui2currVoucher in set order, refilled by RebuildEntryList; "elrow-N"
        /// indexes into it.
        /// </summary>
        List<Entry> entryList;

        // filter
        public class Filter
        {
            /// <summary>
            /// Criteria for the voucher list, read from the filter fields of the form and applied
            /// by RebuildItemList. currentYear supplies the year, because the date field carries
            /// only a month and maybe a day.
            /// </summary>
            public int currentYear;
            /// <summary>
            /// Upper bound on the voucher number: RebuildItemList skips every voucher whose number
            /// is larger. Empty means no bound.
            /// </summary>
            public string fvnum = "";
            /// <summary>
            /// The date text as typed, either "MM-DD" or "MM"; cleared by the constructor when it
            /// cannot be turned into a date.
            /// </summary>
            public string fvdatestr = "";
            /// <summary>
            /// Parsed form of fvdatestr and an upper bound on the voucher date; DateTime.MinValue
            /// when there is no usable date.
            /// </summary>
            public DateTime fvdate;
            /// <summary>
            /// Text matched case-insensitively against the voucher note or the search note of any
            /// of its entries.
            /// </summary>
            public string fvnote = "";
            /// <summary>
            /// When set, only vouchers with IsVrecur true stay in the list.
            /// </summary>
            public bool fvrecur;

            /// <summary>
            /// Leaves every text field empty and fvrecur false, so IsFilterOn returns false until
            /// Set or the request constructor fills it.
            /// </summary>
            public Filter() { }

            /// <summary>
            /// Builds a filter from the fields "fvnum", "fvdate", "fvnote" and "fvrecur" of the
            /// request. Invalid criteria are blanked rather than reported, so a mistyped value just
            /// drops out of the filter.
            /// </summary>
            public Filter(HttpReq httpReq, int curryear)
            {
                this.currentYear = curryear;
                fvnum = httpReq.GetFieldValue("fvnum");
                fvdatestr = httpReq.GetFieldValue("fvdate");
                fvnote = httpReq.GetFieldValue("fvnote");
                fvrecur = Tcbool.GetBoolean(httpReq.GetFieldValue("fvrecur"));
                // A voucher number that is not an integer, such as "12a", is cleared, so
                // RebuildItemList never gets text it cannot parse as a number.
                if (!Tcstr.IsEmpty(fvnum) && !Tcint.IsInt(fvnum))
                {
                    fvnum = "";
                }
                // The date is parsed after currentYear is set, because GetDateFromFvdatestr builds
                // it in that year.
                fvdate = GetDateFromFvdatestr();
                // A date that cannot be parsed also blanks fvdatestr, so IsFilterOn and
                // RebuildItemList ignore the date.
                if (fvdate == DateTime.MinValue)
                {
                    fvdatestr = "";
                }
            }

            /// <summary>
            /// "03-15" splits into month 3 and day 15 and becomes Tcdate.GetDateYMD(currentYear, 3,
            /// 15). "03" has no dash and takes the month-only branch with day 99. Text with more
            /// than one dash, such as "2024-03-15", also goes to the month-only branch and is
            /// parsed whole as a month.
            /// </summary>
            private DateTime GetDateFromFvdatestr()
            {
                string TAGX = TAG + "/GetDateFromFvdatestr";
                Tclog.D(TAGX, "value=" + fvdatestr);
                if (Tcstr.IsEmpty(fvdatestr))
                {
                    return DateTime.MinValue;
                }
                int month;
                int day;
                string[] dateSplit = fvdatestr.Split('-');
                if (dateSplit.Length == 2)
                {
                    month = Tcint.GetInt(dateSplit[0], 1);
                    day = Tcint.GetInt(dateSplit[1], 1);
                    // The day is checked only against 1..31, not against the length of the month,
                    // so "02-30" passes here and is handed to GetDateYMD as it is.
                    if (month < 1 || month > 12 || day < 1 || day > 31)
                    {
                        return DateTime.MinValue;
                    }
                }
                else
                {
                    month = Tcint.GetInt(fvdatestr, 1);
                    if (month < 1 || month > 12)
                    {
                        return DateTime.MinValue;
                    }
                    // A month with no day passes day 99 to Tcdate.GetDateYMD; how that is resolved
                    // is decided there.
                    day = 99;
                }
                DateTime datex = Tcdate.GetDateYMD(currentYear, month, day);
                Tclog.D(TAGX, "xdate=" + Tcdate.GetDateStr(datex));
                return datex;
            }

            /// <summary>
            /// Compares only the text fields and fvrecur. fvdate is derived from fvdatestr, so
            /// comparing fvdatestr is enough. "fgo" calls this with the filter built from the
            /// request before Set copies it over.
            /// </summary>
            public bool IsModified(Filter filter)
            {
                return !filter.fvnum.Equals(fvnum) ||
                    !filter.fvdatestr.Equals(fvdatestr) ||
                    !filter.fvnote.Equals(fvnote) ||
                        filter.fvrecur != fvrecur;
            }

            /// <summary>
            /// Set(null) clears the criteria for the list actions and the copy actions. fvdate is
            /// left unchanged, but RebuildItemList reads it only when fvdatestr is non-empty.
            /// </summary>
            public void Set(Filter filter)
            {
                if (filter == null)
                {
                    fvnum = "";
                    fvdatestr = "";
                    fvnote = "";
                    fvrecur = false;
                    return;
                }
                // Copies every criterion including the parsed fvdate; currentYear is not copied.
                fvnum = filter.fvnum;
                fvdatestr = filter.fvdatestr;
                fvdate = filter.fvdate;
                fvnote = filter.fvnote;
                fvrecur = filter.fvrecur;
            }

            /// <summary>
            /// True when any criterion is active. The "vlist" placeholder then rebuilds the list on
            /// each render.
            /// </summary>
            public bool IsFilterOn()
            {
                return (!Tcstr.IsEmpty(fvnum) ||
                    !Tcstr.IsEmpty(fvdatestr) ||
                    !Tcstr.IsEmpty(fvnote) || fvrecur);
            }

        }
        /// <summary>
        /// The filter in force. It starts empty, is replaced on "fgo" and is cleared by month jumps
        /// and copy actions.
        /// </summary>
        Filter currFilter = new Filter();

        // end of filter

        string recurCopyOriginKey;
        /// <summary>
        /// Set by the row-plus (copy) actions. While it is set, Save does not route a filled entry
        /// form through EokClick; after a successful save, Save switches back to the old state and
        /// clears it.
        /// </summary>
        bool isRowPlusCopyOn;

        /// <summary>
        /// One-shot flag for the import box: "menu-1" sets it and the "vis-ibox" placeholder resets
        /// it while it reads it, so the box shows on the next render only.
        /// </summary>
        bool visibox;

        /// <summary>
        /// startDate and endDate are set by the "vdate" placeholder and read by the "vdplus" action
        /// and the "vis-vdplus" placeholder, so they hold the bounds of the last rendered page.
        /// </summary>
        private DateTime startDate;
        private DateTime endDate;

        // Voucher ui2
        Voucher ui2currVoucher;
        /// <summary>
        /// Set by entry edits and cleared whenever RebuildVoucherList runs. It switches the
        /// back band between save/cancel and the normal buttons.
        /// </summary>
        bool ui2modified;

        // sigma
        bool sigmaOn;

        // search parameters
        int searchEanum;
        /// <summary>
        /// Counter-entry account number. When it is non-empty, EokClick and ErowDelClick call
        /// SetCounterEntry with it after each entry change.
        /// </summary>
        string ceanum;
        /// <summary>
        /// Default for ceanum: the account marked with ASPEC_SIGMA when RePopulate runs, later
        /// replaced by any counter account typed while sigma is on.
        /// </summary>
        string defceanum;

        /// <summary>
        /// The lists are created before RePopulate runs, because RePopulate selects the first
        /// voucher through SetCurrent, which refills entryList.
        /// </summary>
        public ActivityVoucher2() : base(ID, BACKID, "voucher")
        {
            // Registers this instance with the base class before any selection happens.
            SetActivity(this);
            itemList = new List<IDataob>();
            entryList = new List<Entry>();
            RePopulate();
            isRowPlusCopyOn = false;
            ui2modified = false;
        }

        #region RePopulate
        /// <summary>
        /// Starts over from the active company: it installs a copy of its voucher set as the
        /// working set, selects the first voucher, empties itemList (refilled by Rebuild, for
        /// example on the "s" action) and turns sigma on with the company's sigma account as
        /// default.
        /// </summary>
        public void RePopulate()
        {
            Tclog.D(TAG + "/RePopulate", "v");
            Company company = CompanySet.GetActiveCompany();
            // The working set comes from GetCopy, while GetDbDataob and the save methods read the
            // company's own set; changes pass from one to the other only through the save and
            // reset methods.
            VoucherSet set = company.GetVoucherSet().GetCopy();
            SetCurrset(set);
            // With an empty set nothing is selected, and GetCurrob stays as it was.
            if (set.GetSize() > 0)
            {
                SetCurrent(set.Fst());
            }
            if (itemList != null)
            {
                itemList.Clear();
            }
            sigmaOn = true;
            // GetAspec returns null when no account has the sigma role; "" is stored then, so the
            // string checks and the "ceanum" placeholder never see null.
            defceanum = company.GetAccountSet().GetAspec(Account.ASPEC_SIGMA);
            if (defceanum == null)
            {
                defceanum = "";
            }
        }

        /// <summary>
        /// Finds the stored counterpart of the current voucher by its map key in the company's set.
        /// A voucher that was never inserted has no counterpart, and SaveCurrentOldToDb reports
        /// that case as an error.
        /// </summary>
        public override IDataob GetDbDataob()
        {
            return CompanySet.GetActiveCompany().GetVoucherSet().Get(GetCurrob().GetMapKey());
        }

        // called by tpls on key click
        Voucher GetVoucherOf(IDataob dataob)
        {
            // List rows and template calls can hand over either a Voucher or an Entry. An entry is
            // mapped to its voucher through the voucher key it carries, looked up in the working
            // set.
            if (dataob is Voucher)
            {
                return (Voucher)dataob;
            }
            Entry entry = (Entry)dataob;
            return (Voucher)GetCurrset().Get(entry.GetMapKeyVoucher());
        }
        #endregion RePopulate

        #region ProcessReq

        /// <summary>
        /// Dispatches one request action. The base class gets the first chance; each branch here
        /// renders through SetResponse and returns true, and false comes back only when AcNotFound
        /// also declines. Branches that may change the voucher read the form with ViewToModel
        /// first, so edits still in the browser are kept.
        /// </summary>
        public override bool ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac)
        {
            string TAGX = TAG + "/ProcessReq";
            // Stored because ViewToModel reads it: for "bsigma" and "bbsave" an entry with no
            // amount is not an error.
            this.ac = ac;
            Tclog.D(TAGX, "ac=" + ac);

            if (base.ProcessReq(callerid, httpReq, httpResp, ac))
            {
                return true;
            }

            // Screen start. The lists are built on first use. When the company holds only its
            // default voucher, the screen opens directly in the adding (new) state.
            if (IsAcS())
            {
                Tclog.D(TAGX, "s found");
                if (GetCurrob() == null || itemList.Count == 0)
                {
                    Rebuild();
                    SetCurrent((Voucher)GetCurrset().Fst());
                }
                if (((VoucherSet)GetCurrset()).IsOnlyDefault())
                {
                    SetStateNew();
                }
                SetResponse(httpResp, this);
                return true;
            }

            // Jump from another screen: "vkey" names the voucher and an optional "ekey" names one
            // of its entries, both popped from the pass fields so they are used once.
            if (ac.Equals("goto"))
            {
                Tclog.D(TAGX, "callerid=" + callerid);
                if (GetCurrob() == null || itemList.Count == 0)
                {
                    Rebuild();
                }
                string vkey = httpResp.PopPassFieldValue("vkey");
                string ekey = httpResp.PopPassFieldValue("ekey");
                if (ekey == null) //voucher
                {
                    SetCurrent(GetCurrset().Get(vkey));
                }
                else
                {
                    Voucher voucher = (Voucher)GetCurrset().Get(vkey);
                    SetCurrent(voucher.GetEntrySet().Get(ekey));
                }
                SetResponse(httpResp, this);
                return true;
            }

            // "ins-" actions only re-render the page.
            if (ac.StartsWith("ins-"))
            {
                SetResponse(httpResp, this);
                return true;
            }

            // Actions from the pick menu built by the "pcm-menu" placeholder, whose items carry
            // the values 0 to 3.
            if (ac.StartsWith("menu-"))
            {
                if (ac.Equals("menu-0")) //export
                {
                    // Exports the working set to a CSV file named after the company key and
                    // reports its full path with the "saved" message.
                    string rpath = ((VoucherSet)GetCurrset()).ExportCsv("voucher-" + CompanySet.GetActiveCompany().GetMapKey() + ".csv"); // "vouchers to company.csv" doesn't work (Android write error)
                    AddInfoSmaller(new string[] { AppConfig.GetRealPath(rpath), S.GetSaved() });
                }
                else if (ac.Equals("menu-1")) //import
                {
                    // Import is two steps: this shows the import box, and its submit arrives as
                    // the "import" action.
                    visibox = true;
                }
                else if (ac.Equals("menu-2")) //copy vouchers to
                {
                    // Sends the current company's key as "excludekey" and forwards to the company
                    // picker, which returns with "ret-mcv".
                    httpResp.AddPassField("excludekey", GetCurrset().GetParentCompany().GetMapKey());
                    ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller("acscompany", "s", "ret-mcv"));
                    return true;
                }
                else if (ac.Equals("menu-3")) // delete all vouchers
                {
                    // Empties the company's set, inserts one empty voucher, saves, and then
                    // reloads the working set from it with the first voucher selected.
                    VoucherSet voucherSet = CompanySet.GetActiveCompany().GetVoucherSet();
                    voucherSet.Clear();
                    voucherSet.InsertEmpty();
                    CompanySet.GetInstance().SaveVouchers(CompanySet.GetActiveCompany());
                    ResetVoucherSet(null);
                }
                SetResponse(httpResp, this);
                return true;
            }

            // The path typed in the import box must name an existing file. On success the working
            // set is rebuilt from the company set through ResetVoucherSet; on failure a "failed"
            // error is shown.
            if (ac.Equals("import"))
            {
                string fpath = httpReq.GetFieldValue("fpath");
                Tclog.D(TAGX, "fpath=" + fpath);
                if (!System.IO.File.Exists(fpath))
                {
                    Tclog.D(TAGX, "not found");
                    AddError(new string[] { "#notfound" });
                }
                else
                {
                    if (((VoucherSet)GetCurrset()).ImportCsv(this, fpath, CompanySet.GetActiveCompany().GetAccountSet()))
                    {
                        Tclog.D(TAGX, "ok");
                        ResetVoucherSet(null);
                    }
                    else
                    {
                        Tclog.D(TAGX, "errors found");
                        AddError(new string[] { "#failed" });
                    }
                }
                SetResponse(httpResp, this);
                return true;
            }

            // Moves the current voucher one day later, but only inside the bounds computed by the
            // last "vdate" placeholder. Example: neighbours dated 03-08 and 03-12 give those
            // bounds, so 03-10 can move to 03-11.
            if (ac.Equals("vdplus"))
            {
                Voucher curr = (Voucher)GetCurrob();
                DateTime newdate = Tcdate.AddDateByDays(curr.GetVdate(), 1);
                if (Tcdate.Between(newdate, startDate, endDate))
                {
                    curr.SetVdate(newdate);
                }
                else
                {
                    AddError(new string[] { "#notpossible" });
                }
                SetResponse(httpResp, this);
                return true;
            }

            // searchEanum records where the chosen account goes when the account search returns
            // with "ret-asa": 0 for the current entry, 1 for the counter account.
            if (ac.Equals("beanum") || ac.Equals("bceanum"))
            {
                searchEanum = ac.Equals("beanum") ? 0 : 1;
                // The form is taken over before leaving so typed values survive the trip, and
                // errors from a half-filled entry are cleared so they do not block the search.
                ViewToModel(httpReq);
                ClearErrors();
                // The search lists the active company's accounts, not a set it was given earlier.
                ActivityManager.GetActivity("acsaccount").SetCurrset(CompanySet.GetActiveCompany().GetAccountSet());
                ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller("acsaccount", "s", "ret-asa"));
                return true;
            }

            // Toggles sigma mode; turning it on restores the default counter account and turning
            // it off clears it. ViewToModel does not demand an amount for this action.
            if (ac.Equals("bsigma"))
            {
                ViewToModel(httpReq);
                ClearErrors();
                sigmaOn = !sigmaOn;
                ceanum = sigmaOn ? defceanum : "";
                SetResponse(httpResp, this);
                return true;
            }

            if (ac.Equals("eok")) 
            {
                EokClick(httpReq);
                SetResponse(httpResp, this);
                return true;
            }

            // Builds the filter from the request in the company's current year and rebuilds the
            // lists only if a criterion changed.
            if (ac.Equals("fgo"))
            {
                Filter filter = new Filter(httpReq, GetCurrset().GetParentCompany().GetCyear());
                bool modified = currFilter.IsModified(filter);
                currFilter.Set(filter);
                if (modified)
                {
                    Rebuild();
                }
                SetResponse(httpResp, this);
                return true;
            }

            // Month jumps clear the filter first, so JumpMonth searches the whole working set from
            // the current voucher; when it finds nothing the selection stays as it was and
            // "nodata" is shown.
            if (ac.Equals("fbwd") || ac.Equals("ffwd"))
            {
                currFilter.Set(null);
                Rebuild();
                Voucher vv = ((VoucherSet)GetCurrset()).JumpMonth((Voucher)GetCurrob(), ac.Equals("fbwd") ? VoucherSet.JUMPBWD : VoucherSet.JUMPFWD);
                if (vv == null)
                {
                    AddInfo(new string[] { "#nodata" });
                }
                else
                {
                    SetCurrent(vv);
                }
                SetResponse(httpResp, this);
                return true;
            }

            // Replaces this company's vouchers with those of the company picked. Copying from
            // itself is refused; every account number used by the source entries must exist in
            // this company, otherwise the first missing one is reported and nothing changes.
            if (ac.Equals("ret-mcv")) // return from pick company for 'copy to others'
            {
                string action = httpResp.PopPassFieldValue("action");
                if (action != null && action.Equals("rowclick"))
                {
                    string companykey = httpResp.PopPassFieldValue("company");
                    Tclog.D(TAGX, "found " + companykey);
                    Company coFrom = (Company)CompanySet.GetInstance().Get(companykey);
                    Company coToCurr = CompanySet.GetActiveCompany();
                    if (coFrom.GetMapKey().Equals(coToCurr.GetMapKey()))
                    {
                        AddError(new string[] { "#notpossible" }); // to same
                        SetResponse(httpResp, this);
                        return true;
                    }
                    Tclog.D(TAGX, "from " + coFrom.GetMapKey() + " to " + coToCurr.GetMapKey());
                    // The source company is loaded before the accounts of its vouchers are checked
                    // against the target's accounts.
                    CompanySet.GetInstance().PopulateCompany(coFrom);
                    // CheckEntryAnums returns the first account number not found in this company's
                    // accounts, or null when all are present.
                    string anum = coToCurr.GetAccountSet().CheckEntryAnums(coFrom.GetVoucherSet());
                    if (anum != null)
                    {
                        AddError(new string[] { "#anum", anum, "#notfound", "#fromvouchers" });
                    }
                    else
                    {
                        // After Replace, each voucher date is given the current company's year
                        // through Tcdate.SetYearTo, then the set is saved and the working set
                        // reloaded from it.
                        coToCurr.GetVoucherSet().Replace(coFrom.GetVoucherSet(), coToCurr);
                        foreach (Voucher voucher in coToCurr.GetVoucherSet().GetList())
                        {
                            voucher.SetVdate(Tcdate.SetYearTo(voucher.GetVdate(), coToCurr.GetCyear()));
                        }
                        CompanySet.GetInstance().SaveVouchers(coToCurr);
                        ResetVoucherSet(null);
                    }
                }
                else
                {
                    Tclog.D(TAGX, "no pick");
                }
                SetResponse(httpResp, this);
                return true;
            }
            else if (ac.Equals("ret-asv")) // return from voucher search
            {
                // Return from the voucher search. "rowclick" selects the voucher. "copyclick"
                // starts a copy of the picked voucher through RowPlusClick with fromSearch set,
                // which skips reading the form.
                string action = httpResp.PopPassFieldValue("action");
                if (action != null)
                {
                    if (action.Equals("rowclick"))
                    {
                        SetCurrent(GetCurrset().Get(httpResp.PopPassFieldValue("voucher")));
                    }
                    else if (action.Equals("copyclick"))
                    {
                        // A copy cannot start while a new voucher is still unsaved; the user is
                        // asked to save or cancel first.
                        if (IsStateNew())
                        {
                            AddInfo(new string[] { "#save", "#or", "#cancel", "#first" });
                        }
                        else
                        {
                            Voucher currVoucher = (Voucher)GetCurrob();
                            Voucher pickedVoucher = (Voucher)httpResp.PopPassObjectValue("voucher");
                            // Only a voucher of the same year becomes the current one and can be a
                            // recurring origin; a voucher of another year is only logged, and the
                            // copy still goes ahead below.
                            if (Tcdate.GetYearInt(currVoucher.GetVdate()) == Tcdate.GetYearInt(pickedVoucher.GetVdate()))
                            {
                                Tclog.D(TAGX, "same year");
                                if (pickedVoucher.IsVrecur())
                                {
                                    // Remembered so that Save can clear the recurring flag on the
                                    // original once the copy is saved.
                                    recurCopyOriginKey = pickedVoucher.GetMapKey();
                                }
                                SetCurrent(pickedVoucher);
                            }
                            else
                            {
                                Tclog.D(TAGX, "voucher from different year");
                            }
                            if (!CheckLicense())
                            {
                                SetResponse(httpResp, this);
                                return true;
                            }
                            RowPlusClick(httpReq, httpResp, pickedVoucher, true);
                        }
                    }
                }
                SetResponse(httpResp, this);
                return true;
            }
            else if (ac.Equals("ret-asa")) // return from account search
            {
                // Only accounts for which IsTypeAccount is true are taken over; any other pick is
                // ignored.
                string action = httpResp.PopPassFieldValue("action");
                if (action != null && action.Equals("rowclick"))
                {
                    Account account = (Account)CompanySet.GetActiveCompany().GetAccountSet().Get(httpResp.PopPassFieldValue("account"));
                    if (account != null && account.IsTypeAccount())
                    {
                        Voucher voucher = (Voucher)GetCurrob();
                        if (searchEanum == 0)
                        {
                            voucher.GetCurrEntry().SetEanum(account.GetAnum()); // current entry
                        }
                        else
                        {
                            ceanum = account.GetAnum(); // counter anum
                        }
                    }
                }
                SetResponse(httpResp, this);
                return true;
            }

            else if (ac.StartsWith("elrow-")) // row at entrylist clicked (entry edit mode)
            {
                // The index follows the "elrow-" prefix, so "elrow-2" selects entryList[2]. A
                // filled entry form is first read and accepted if it changed, and the switch
                // happens only when that produced no error, so an invalid entry stays on screen.
                int index = Tcint.GetInt(ac.Substring(6));
                Tclog.D(TAGX, "elrow " + index + " click");
                Entry clickob = entryList[index];
                Tclog.D(TAGX, "clickob=" + clickob.GetMapKey());
                if (IsEntryFormNotEmpty(httpReq))
                {
                    ViewToModel(httpReq);
                    if (IsModified())
                    {
                        EokClick(httpReq);
                    }
                }
                if (!IsError())
                {
                    SetCurrent(clickob);
                }
                SetResponse(httpResp, this);
                return true;
            }

            else if (ac.StartsWith("lrow-")) // row at voucherlist clicked
            {
                // Voucher rows cannot be clicked while a new voucher is being added.
                if (IsStateNew())
                {
                    AddError(new string[] { "#illegal" });
                    SetResponse(httpResp, this);
                    return true;
                }
                // The index follows the "lrow-" prefix and refers to itemList. Moving to another
                // voucher first saves the current one through SaveOnVoucherChange; a click on the
                // same voucher only accepts the entry form.
                int index = Tcint.GetInt(ac.Substring(5));
                Tclog.D(TAGX, "row " + index + " click");
                IDataob clickob = itemList[index];
                Voucher clickVoucher = GetVoucherOf(clickob);
                Voucher currVoucher = (Voucher)GetCurrob();
                if (!clickVoucher.GetMapKey().Equals(currVoucher.GetMapKey()))
                {
                    SaveOnVoucherChange(httpReq, httpResp);
                }
                else
                {
                    ViewToModel(httpReq);
                    if (IsModified())
                    {
                        EokClick(httpReq);
                    }
                }
                if (!IsError())
                {
                    SetCurrent(clickob);
                    // RebuildVoucherList also clears ui2modified, so the back band returns to its
                    // normal buttons.
                    RebuildVoucherList();
                }
                SetResponse(httpResp, this);
                return true;
            }

            // ROWPLUS (copy) click
            else if (ac.StartsWith("elpls-"))
            {
                // Inserts a new entry after the current one; the row passed in is used only for
                // logging.
                int index = Tcint.GetInt(ac.Substring(6));
                Tclog.D(TAGX, "row " + index + " epls click");
                if (!CheckLicense())
                {
                    SetResponse(httpResp, this);
                    return true;
                }
                ErowPlusClick(httpReq, httpResp, itemList[index], false);
                SetResponse(httpResp, this);
                return true;
            }

            else if (ac.StartsWith("eldel-"))
            {
                // The index is only logged: ErowDelClick always deletes the current entry of the
                // edited voucher.
                int index = Tcint.GetInt(ac.Substring(6));
                Tclog.D(TAGX, "row " + index + " edel click");
                ErowDelClick(httpReq);
                SetResponse(httpResp, this);
                return true;
            }

            else if (ac.StartsWith("lpls-"))
            {
                // Starts a copy of the voucher in that row as a new voucher, subject to the
                // license limit.
                int index = Tcint.GetInt(ac.Substring(5));
                Tclog.D(TAGX, "row " + index + " pls click");
                if (!CheckLicense())
                {
                    SetResponse(httpResp, this);
                    return true;
                }
                RowPlusClick(httpReq, httpResp, itemList[index], false);
                SetResponse(httpResp, this);
                return true;
            }

            else if (AcNotFound(httpResp))
            {
                return true;
            }

            return false;
        }

        #endregion ProcessReq

        #region TplCall
        /// <summary>
        /// Answers the placeholders of the page template. "fo" (which field gets focus) is answered
        /// before the base class sees the parameter; every other parameter goes to TplCallBase
        /// first and then to the checks below; anything unknown returns "". "vdate" also stores
        /// startDate and endDate, which later placeholders and the "vdplus" action read.
        /// </summary>
        public string TplCall(string param)
        {
            string TAGX = TAG + "/TplCall";
            Tclog.T(TAGX, "param=" + param);

            // Focus: in the new state the date field unless there are already two or more entries.
            // Otherwise the date field when the current entry has an account, and the account
            // field when it does not. With no current voucher or entry the parameter falls through
            // to the base class.
            if (param.Equals("fo"))
            {
                Voucher currVoucher = (Voucher)GetCurrob();
                if (currVoucher != null)
                {
                    if (IsStateNew())
                    {
                        if (currVoucher.GetEntrySetSize() > 1)
                        {
                            return "eanum";
                        }
                        return "vdate";
                    }
                    else
                    {
                        Entry currentEntry = currVoucher.GetCurrEntry();
                        if (currentEntry != null)
                        {
                            if (!Tcstr.IsEmpty(currentEntry.GetEanum()))
                            {
                                return "vdate";
                            }
                            return "eanum";
                        }
                    }
                }
            }

            string rets;
            if (TplCallBase(param, out rets)) // checkout
            {
                return rets;
            }

            if (param.Equals("title"))
            {
                return CompanySet.GetActiveCompany().GetHedStr2();
            }

            else if (param.Equals("vdate"))
            {
                Voucher currVouc = (Voucher)GetCurrob();
                VoucherSet currs = (VoucherSet)GetCurrset();
                // As in IsDateOrderOk, the result of Fwdnoloop is taken as the preceding voucher
                // and that of Bwdnoloop as the following one. Their dates bound the date field;
                // without a neighbour the bounds fall back to Tcdate.GetJan1 and
                // Tcdate.GetDec31NextYear of the current date.
                Voucher preVouc = (Voucher)currs.Fwdnoloop(currVouc.GetMapKey());
                if (preVouc == null)
                {
                    startDate = Tcdate.GetJan1(currVouc.GetVdate());
                }
                else
                {
                    startDate = preVouc.GetVdate();
                }
                Voucher postVouc = (Voucher)currs.Bwdnoloop(currVouc.GetMapKey());
                if (postVouc == null)
                {
                    endDate = Tcdate.GetDec31NextYear(currVouc.GetVdate());
                }
                else
                {
                    endDate = postVouc.GetVdate();
                }

                string currDateString = Tcdate.GetDateStr(currVouc.GetVdate());
                string startDateString = Tcdate.GetDateStr(startDate);
                string endDateString = Tcdate.GetDateStr(endDate);
                Tclog.D(TAGX, "currDate=" + currDateString + " startDate=" + startDateString + " endDate=" + endDateString);

                // Returns attributes for a date input: value="current" min="start" max="end", each
                // produced by Tcdate.GetDateStr.
                return "value=\"" + currDateString + "\" min=\"" + startDateString + "\" max=\"" + endDateString + "\"";
            }

            else if (param.StartsWith("e")) // entry
            {
                Entry entry = ((Voucher)GetCurrob()).GetCurrEntry();
                if (entry == null)
                {
                    return "";
                }
                if (param.Equals("eonum"))
                {
                    return entry.GetViewValue(Entry.vi_eonum);
                }
                else if (param.Equals("eanum"))
                {
                    return entry.GetViewValue(Entry.vi_eanum);
                }
                else if (param.Equals("edebit"))
                {
                    return entry.GetViewValue(Entry.vi_edebit);
                }
                else if (param.Equals("ecredit"))
                {
                    return entry.GetViewValue(Entry.vi_ecredit);
                }
                else if (param.Equals("enote"))
                {
                    return entry.GetViewValue(Entry.vi_enote);
                }
            }

            // filter
            else if (param.Equals("fvnum"))
            {
                return currFilter.fvnum;
            }
            else if (param.Equals("fvdate"))
            {
                return currFilter.fvdatestr;
            }
            else if (param.Equals("fvnote"))
            {
                return currFilter.fvnote;
            }
            else if (param.Equals("fvrecur"))
            {
                // Shows an HTML character entity while the recurring filter is on and "-" when it
                // is off.
                return currFilter.fvrecur ? "&#128472;" : "-";
            }

            // PICKCOMPANYMENU
            if (param.Equals("pcm-menu"))
            {
                Tclog.D(TAGX, "pcm-menu found");
                List<PmenuListItem> li = new List<PmenuListItem>();
                li.Add(new PmenuListItem(S.GetMessage(new string[] { "#export", "csv" }), "0"));
                li.Add(new PmenuListItem(S.GetMessage(new string[] { "#importx", "csv" }), "1"));
                li.Add(new PmenuListItem(S.GetMessage(new string[] { "#copy", "#vouchers" }), "2"));
                li.Add(new PmenuListItem(S.GetMessage(new string[] { "#delete", "#vouchers" }), "3"));
                return (new PickMenu("menu", li) { wide = true }).GetContent();
            }

            
            // Visibility answers: "" shows an element and DisplayNone() hides it, except
            // "vis-vdplus" and "vis-sigma", which return "none" or "block".
            if (param.StartsWith("vis-"))
            {
                if (param.StartsWith("vis-bb")) // back_button / backband
                {
                    if (param.Equals("vis-bbox"))
                    {
                        return "";
                    }
                    // With unsaved entry changes only the save and cancel buttons of the back band
                    // are shown.
                    if (ui2modified)
                    {
                        if (param.Equals("vis-bbsave") || param.Equals("vis-bbcancel"))
                        {
                            return "";
                        }
                        return DisplayNone();
                    }
                    // button not modified
                    if (param.Equals("vis-bbdel"))
                    {
                        VoucherSet set = (VoucherSet)GetCurrset();
                        Voucher first = GetCurrentListVoucher();
                        if (first != null && set.IsFirst(first))
                        {
                            return "";
                        }
                        return DisplayNone();
                    }
                    return "";
                }
                else if (param.Equals("vis-ibox")) // import box
                {
                    // Reads and clears the one-shot flag in the same call, so a later render hides
                    // the box again.
                    bool v = visibox;
                    visibox = false;
                    if (!v)
                    {
                        return DisplayNone();
                    }
                    return "";
                }
                else if (param.Equals("vis-vdplus"))
                {
                    // Uses the bounds stored by "vdate", so the template must ask for "vdate"
                    // before "vis-vdplus" during the same render. The button is hidden in the old
                    // state and when the next day falls outside the bounds.
                    if (IsStateOld())
                    {
                        return "none";
                    }
                    Voucher curr = (Voucher)GetCurrob();
                    if (!Tcdate.Between(Tcdate.AddDateByDays(curr.GetVdate(), 1), startDate, endDate))
                    {
                        return "none";
                    }
                    return "block";
                }
                else if (param.Equals("vis-sigma"))
                {
                    // The sigma button appears only while the voucher's entries do not balance.
                    if (((Voucher)GetCurrob()).GetBalance() == 0)
                    {
                        return "none";
                    }
                    return "block";
                }
                else if (param.Equals("vis-ceanum"))
                {
                    if (!IsStateNew())
                    {
                        return DisplayNone();
                    }
                    return "";
                }
            }

            else if (param.Equals("elist")) // entry list
            {
                // currFound stays true for every row after the current entry, but
                // ViewListEntry.GetRow highlights only the row whose entry number equals the
                // voucher's current entry, so exactly that row gets the colour and the plus/delete
                // buttons.
                Tclog.D(TAGX, "elist start");
                Voucher vouchervx = GetVoucherOf(GetCurrob());
                StringBuilder bufh = new StringBuilder();
                bufh.Append(ActivityVoucher2.ViewListEntry.GetStart(60));

                int ix = 0;
                int currIx = 0;
                bool currFound = false;
                foreach (Entry entry in entryList)
                {
                    if (vouchervx.IsCurrEntry(entry))
                    {
                        currFound = true;
                        currIx = ix;
                    }
                    bufh.Append(ActivityVoucher2.ViewListEntry.GetRow(ix++, entry, currFound, vouchervx, IsStateOld(), false));
                }
                bufh.Append(ActivityVoucher2.ViewListEntry.GetEnd(currIx, false));
                Tclog.D(TAGX, "elist end");
                return bufh.ToString();
            }

            else if (param.Equals("vlist")) // voucher list
            {
                Tclog.D(TAGX, "vlist start");
                // The current voucher is recognised by its voucher number, not by object identity,
                // because the list holds working-set objects while the current object is the
                // separate copy in ui2currVoucher.
                Voucher currVoucher = GetVoucherOf(GetCurrob());
                int currVnum = currVoucher.GetVnum();
                Tclog.D(TAGX, "currVnum=" + currVnum);
                StringBuilder bufv = new StringBuilder();

                int cesize = currVoucher.GetEntrySetSize();
                int height = 35;
                if (cesize > 2)
                {
                    height = height - (cesize - 2) * 2;
                }
                Tclog.D(TAGX, "height=" + height);
                bufv.Append(ActivityVoucher2.ViewListVoucher.GetStart(35));

                int ix = 0;
                int currentIx = 0;
                Voucher vobj = null;
                bool currFound = false;
                // With a filter on, the list is rebuilt on every render so it follows edits made
                // since the filter was applied. The modified state of the save band is kept.
                if (currFilter.IsFilterOn())
                {
                    RebuildItemList(itemList, currFilter, GetCurrset());
                    RebuildEntryList();
                }
                // vobj keeps the last voucher seen, so entry items that follow a voucher in
                // itemList are drawn with that voucher and its currFound flag.
                foreach (IDataob ob in itemList)
                {
                    if (ob is Voucher)
                    {
                        vobj = (Voucher)ob;
                        currFound = (vobj.GetVnum() == currVnum);
                        if (currFound)
                        {
                            currentIx = ix;
                        }
                    }
                    bufv.Append(ActivityVoucher2.ViewListVoucher.GetRow(ix++, ob, currFound, vobj, IsStateOld(), false));
                }
                Tclog.D(TAGX, "currIx=" + currentIx);
                // GetEnd adds the script that sizes the list box and scrolls row "lrow-" +
                // currentIx into view.
                bufv.Append(ActivityVoucher2.ViewListVoucher.GetEnd(currentIx, false));
                Tclog.D(TAGX, "vlist end");
                return bufv.ToString();
            }

            else if (param.Equals("skipcheck"))
            {
                // "true" only while adding and when the current voucher holds nothing but its
                // default content.
                Voucher curr = (Voucher)GetCurrob();
                if (!IsStateNew() || !curr.IsOnlyDefault())
                {
                    return "false";
                }
                return "true";
            }

            else if (param.Equals("bbtxt1"))
            {
                // Band texts: the current mode, how to accept changes, how to switch mode (the key
                // shown is "x" while adding and "+" otherwise) and, while adding, a note about
                // what happens to entries on save.
                string mode = IsStateNew() ? "#adding" : "#bandedit";
                return S.GetMessage(new string[] { "#modeis", S.Get(mode) });
            }
            else if (param.Equals("bbtxt2"))
            {
                return S.GetMessage(new string[] { "#accept", "#changes", "#bypressing", "&#10003;" });
            }
            else if (param.Equals("bbtxt3"))
            {
                string mode = IsStateNew() ? "#bandedit" : "#adding";
                return S.GetMessage(new string[] { "#changeto", S.Get(mode), "#bypressing", " ", S.Get(IsStateNew() ? "x" : "+") });
            }
            else if (param.Equals("bbtxt4"))
            {
                // Outside the adding state this falls through to the final return and yields "".
                if (IsStateNew())
                {
                    string cs0entries = "0-" +  S.Get("entries").ToLower();
                    return S.GetMessage(new string[] { cs0entries, "#deleted", "#when", "#saved" });
                }
            }
            else if (param.Equals("emode"))
            {
                return S.GetMessage(new string[] { "#save", "#entry", "#tolist", "#bypressing" });
            }
            else if (param.Equals("balance"))
            {
                // Balance of the voucher being edited, formatted by GetMoney; empty before any
                // voucher is selected.
                if (ui2currVoucher != null)
                {
                    return GetMoney(ui2currVoucher.GetBalance());
                }
                return "";
            }
            else if (param.Equals("ceanum"))
            {
                return ceanum;
            }
            else if (param.Equals("ceanum-dis"))
            {
                // The counter-account field is disabled while sigma is off.
                return sigmaOn ? "" : "disabled";
            }
            else if (param.Equals("sigmaon"))
            {
                return sigmaOn ? "&#931;" : "-";
            }

            return "";
        }
        #endregion  TplCall

        #region sigmaClick
        /// <summary>
        /// Balances the current voucher with an entry on the sigma account: the account comes from
        /// the form or, when it is empty, from the account marked ASPEC_SIGMA. A missing current
        /// entry makes AddSigma create one; otherwise UpdateSigma adjusts it. The voucher is then
        /// stored and a fresh empty voucher started.
        /// </summary>
        private void SigmaClick(HttpReq httpReq, HttpResp httpResp)
        {
            string TAGX = TAG + "/SigmaClick";
            Tclog.D(TAGX, "v");

            Voucher voucher = (Voucher)GetCurrob(); // current voucher
            Entry currEntry = voucher.GetCurrEntry(); // current entry // can be null

            AccountSet aset = voucher.GetParentCompany().GetAccountSet();

            string sigAnum = httpReq.GetFieldValue("eanum");
            if (Tcstr.IsEmpty(sigAnum))
            {
                sigAnum = aset.GetAspec(Account.ASPEC_SIGMA);
                if (sigAnum == null)
                {
                    Tclog.D(TAGX, "cannot find sigma account");
                    AddError(new string[] { "#sigmaacc", "#notfound" });
                    return;
                }
                // Put into the request so the ViewToModel call below reads the sigma account as
                // the entry's account.
                httpReq.AddField("eanum", sigAnum);
            }

            ViewToModel(httpReq); // validate
            DelEmptyEntries();
            // The order check runs after empty entries are dropped and before anything changes, so
            // a wrongly dated voucher is left as it was.
            if (!IsDateOrderOk())
            {
                return;
            }
            if (currEntry == null)
            {
                currEntry = voucher.AddSigma(sigAnum);
                if (currEntry == null)
                {
                    Tclog.D(TAGX, "failed");
                    AddError(new string[] { "#failed" });
                    return;
                }
            }
            else
            {
                voucher.UpdateSigma(currEntry);
            }
            // The lists are rebuilt before the entry is selected, so SetCurrent finds it in the
            // rebuilt voucher.
            Rebuild();
            SetCurrent(currEntry);
            SaveCurrentToDb();
            InsEmpty();
            Tclog.D(TAGX, "-");
        }
        #endregion sigmaClick

        #region EokClick
        /// <summary>
        /// Accepts the entry form into ui2currVoucher. A validation error restores the entry to its
        /// state before the form was read. When the voucher differs from its stored counterpart and
        /// the date order holds, a valid entry is kept, the counter entry is refreshed and
        /// ui2modified is set.
        /// </summary>
        private void EokClick(HttpReq httpReq)
        {
            string TAGX = TAG + "/eokClick";
            Tclog.D(TAGX, "x");

            Voucher currVoucher = ui2currVoucher;

            Entry currentEntry = currVoucher.GetCurrEntry(); // can be null

            Tclog.D(TAGX, "currentVoucher=" + currVoucher.GetMapKey() + " currentEntry=" + currentEntry?.GetMapKey());

            // A copy taken before ViewToModel overwrites the entry, so SetFrom can undo the form
            // on error.
            Entry beforeEntry = (Entry)currentEntry?.GetCopy(); // need to restore if error

            ViewToModel(httpReq);

            if (IsError()) // validate found error
            {
                Tclog.D(TAGX, "Error found");
                currentEntry?.SetFrom(beforeEntry);
                return;
            }

            Tclog.D(TAGX, "currentEntry=" + (currentEntry != null ? currentEntry.GetMapKey() : "null"));

            // Compared with the stored voucher from GetDbDataob, so an accepted entry counts as a
            // change until the voucher is saved.
            if (currVoucher.IsModified(GetDbDataob()))
            {
                if (!IsDateOrderOk())
                {
                    return;
                }
                if (currentEntry != null && currentEntry.IsOk())
                {
                    long balance = currVoucher.GetBalance();
                    Tclog.D(TAGX, "balance=" + balance + " stateNew=" + IsStateNew() + " IsLastEntry=" + currVoucher.IsLastEntry(currentEntry));
                    if (Tcstr.IsNotEmpty(ceanum))
                    {
                        currVoucher.SetCounterEntry(ceanum);
                    }
                    // Example: debit 100 and credit 100 give balance 0, so in the old state the
                    // cursor stays on the current entry. Debit 100 and credit 60 leave 40 open,
                    // and InsEntry adds a new entry on the opposite side after the current one,
                    // ready for the rest.
                    if (IsStateOld() && currVoucher.GetBalance() == 0)
                    {
                        Tclog.D(TAGX, "state old and balance 0");
                        SetCurrent(currVoucher.GetCurrEntry());
                    }
                    else
                    {
                        Tclog.D(TAGX, "state new or balance != 0");
                        Entry newEntry = InsEntry(currVoucher);
                        SetCurrent(newEntry);
                    }
                    ui2modified = true;
                }
            }
            else
            {
                // An unchanged voucher is reported as "not modified".
                AddInfo(new string[] { S.GetNotModified() });
            }
            Tclog.D(TAGX, "end");
        }
        #endregion EokClick

        #region ErowPlusClick

        // do not save current entry
        // rebuild ui2
        private void ErowPlusClick(HttpReq httpReq, HttpResp httpResp, IDataob clickob, bool fromSearch)
        {
            // ViewToModel runs before InsEntry so the form lands in the entry that was current;
            // the new entry then becomes current, and entryList is refilled so the new row is
            // included.
            string TAGX = TAG + "/ErowPlusClick";
            Tclog.D(TAGX, "clickob=" + clickob.GetMapKey());
            ViewToModel(httpReq);
            Entry newEntry = InsEntry(ui2currVoucher);
            RebuildEntryList();
            SetCurrent(newEntry);
            ui2modified = true;
            // Makes the next Save skip EokClick, so the new blank entry is not validated as a
            // submitted entry.
            this.isRowPlusCopyOn = true;
            Tclog.D(TAGX, "-");
        }
        #endregion ErowPlusClick

        #region RowPlusClick

        // row click in normal mode
        private void RowPlusClick(HttpReq httpReq, HttpResp httpResp, IDataob clickob, bool fromSearch)
        {
            // For a voucher, starts a new voucher as a copy of it, with the next voucher number
            // and a date from GetNextVdate, added to the working set and opened in the new state.
            // For an entry, inserts a new entry into the current voucher. A modified voucher
            // (unless coming from the search) is cancelled instead of copied.
            string TAGX = TAG + "/RowPlusClick";

            Tclog.D(TAGX, "clickob=" + clickob.GetMapKey());
            Voucher currVoucher = (Voucher)GetCurrob();
            VoucherSet currVset = (VoucherSet)GetCurrset();

            // The filter is cleared so the copy, with its new number and date, cannot be hidden
            // from the list.
            currFilter.Set(null);

            if (clickob is Voucher)
            {
                Tclog.D(TAGX, "Voucher found");
                if (IsStateNew())
                {
                    AddInfo(new string[] { "#save", "#or", "#cancel", "#first" });
                }
                else
                {
                    if (!fromSearch)
                    {
                        ViewToModel(httpReq);
                    }
                    if (!fromSearch && IsModified())
                    {
                        Cancel(httpReq, httpResp);
                    }
                    else
                    {
                        Voucher cloneVoucher = (Voucher)clickob.GetCopy();
                        // A voucher with fewer than two entries is not copied; for example one
                        // with a single entry returns here without changing anything.
                        if (cloneVoucher.GetEntrySetSize() < 2)
                        {
                            AddInfo(new string[] { "#notpossible" });
                            return;
                        }
                        if (cloneVoucher.IsVrecur())
                        {
                            recurCopyOriginKey = clickob.GetMapKey();
                        }
                        cloneVoucher.SetVnum(currVset.GetNextVnum());
                        cloneVoucher.SetVdate(currVset.GetNextVdate(cloneVoucher));
                        cloneVoucher.ToLog(cloneVoucher, "newVoucher");
                        // Added only to the working set; the company set receives it when Save
                        // inserts it.
                        currVset.PutActivityNoError(cloneVoucher);
                        currVset.Reset();
                        currFilter.fvrecur = false;
                        Rebuild();
                        SetStateNew();
                        SetCurrent(cloneVoucher);
                        Tclog.D(TAGX, "end");
                    }
                }
            }
            else // button click for entry from search
            {
                Tclog.D(TAGX, "Entry found");
                ViewToModel(httpReq);
                Entry insEntry = InsEntry(currVoucher);
                Rebuild();
                SetCurrent(insEntry);
            }
            // Reached on every path except the early return for too few entries.
            this.isRowPlusCopyOn = true;
            Tclog.D(TAGX, "-");
        }
        #endregion RowPlusClick

        #region ErowDelClick

        // backband delete button click when modified
        private void ErowDelClick(HttpReq httpReq)
        {
            // Deletes the current entry of the edited voucher and moves the cursor to a neighbour:
            // Fwdnoloop first, Bwdnoloop when there is none. When no neighbour exists, a new entry
            // is inserted so the voucher keeps an entry to edit.
            string TAGX = TAG + "/ErowDelClick";

            Voucher currentVoucher = ui2currVoucher;
            Entry currEntry = currentVoucher.GetCurrEntry();

            Tclog.D(TAGX, "currEntry=" + currEntry.GetMapKey());
            EntrySet curr = currentVoucher.GetEntrySet();
            // The neighbour is looked up before the deletion, because the lookup uses the key of
            // the entry that is about to be removed.
            Entry swEntry = (Entry)curr.Fwdnoloop(currEntry.GetMapKey());

            if (swEntry == null)
            {
                Tclog.D(TAGX, "fwd null -> bwd");
                swEntry = (Entry)curr.Bwdnoloop(currEntry.GetMapKey());
            }
            else
            {
                Tclog.D(TAGX, "fwd found");
            }

            // The form is read only when it names an account, so an empty form does not add errors
            // before the deletion.
            if (IsEntryFormNotEmpty(httpReq))
            {
                ViewToModel(httpReq);
            }


            currentVoucher.DelCurrentEntry();
            if (Tcstr.IsNotEmpty(ceanum))
            {
                currentVoucher.SetCounterEntry(ceanum);
            }

            if (swEntry == null)
            {
                swEntry = InsEntry(currentVoucher); // insert new for new default
            }

            // entryList is refilled before SetCurrent, so the row numbers match the entries that
            // remain.
            RebuildEntryList();
            SetCurrent(swEntry);

            ui2modified = true; // trigger changes saveband
            Tclog.D(TAGX, "-");
        }
        #endregion ErowDelClick

        #region rebuild
        /// <summary>
        /// Refills both lists. Every caller must have ui2currVoucher set, because RebuildEntryList
        /// reads it.
        /// </summary>
        private void Rebuild()
        {
            string TAGX = TAG + "/Rebuild";
            Tclog.D(TAGX, "v");
            RebuildVoucherList();
            RebuildEntryList();
            Tclog.D(TAGX, "-");
        }

        public void RebuildEntryList()
        {
            Tclog.D(TAG + "/RebuildEntryList", "v");
            this.entryList.Clear();
            // Holds the same entry objects as ui2currVoucher, so changes to them show in the list
            // without another rebuild.
            foreach (Entry itemx in ui2currVoucher.GetEntrySet().GetList())
            {
                this.entryList.Add(itemx);
            }
        }

        public void RebuildVoucherList()
        {
            Tclog.D(TAG + "/RebuildVoucherList", "v");
            this.ui2modified = false;
            RebuildItemList(itemList, currFilter, GetCurrset());
        }

        /// <summary>
        /// Static so that other code can filter a voucher set into its own list. Each criterion is
        /// an upper bound or a match: number &lt;= fvnum, date &lt;= fvdate, note text found in the
        /// voucher note or in any entry's search note, and vrecur when fvrecur is set. Example:
        /// fvnum "12" and fvdatestr "03" keep vouchers numbered up to 12 and dated up to the date
        /// built for March.
        /// </summary>
        public static void RebuildItemList(List<IDataob> itmList, Filter filter, IDataobSet currset)
        {
            string TAGX = TAG + "/rebuildItemList";
            Tclog.D(TAGX, "v");
            itmList.Clear();
            bool checkVnum = !Tcstr.IsEmpty(filter.fvnum);
            // The Filter constructor has already blanked any non-integer fvnum, so the number read
            // here comes from validated text.
            int vnum = checkVnum ? Tcint.GetInt(filter.fvnum) : 0;
            bool checkVdate = !Tcstr.IsEmpty(filter.fvdatestr);
            bool checkVnote = !Tcstr.IsEmpty(filter.fvnote);
            // The search text is trimmed and lower-cased once; the voucher and entry notes are
            // only lower-cased, so "  Rent " finds "monthly rent".
            string vnote = checkVnote ? filter.fvnote.Trim().ToLower() : "";
            Tclog.D(TAGX, "bvnum=" + checkVnum + " bvdate=" + checkVdate + " bvnote=" + checkVnote + " fvrecur=" + filter.fvrecur);
            foreach (Voucher voucherx in currset.GetList())
            {
                if (checkVnum && voucherx.GetVnum() > vnum)
                {
                    continue;
                }
                if (checkVdate && voucherx.GetVdate() > filter.fvdate)
                {
                    continue;
                }
                if (checkVnote && !voucherx.GetVnote().ToLower().Contains(vnote))
                {
                    bool foundEnote = false;
                    foreach (Entry entry in voucherx.GetEntrySet().GetList())
                    {
                        if (entry.GetEnoteSearch().ToLower().Contains(vnote))
                        {
                            foundEnote = true;
                            break;
                        }
                    }
                    if (!foundEnote)
                    {
                        continue;
                    }
                }
                // With fvrecur off every voucher that got this far is added; with it on only
                // recurring ones.
                if (!filter.fvrecur || voucherx.IsVrecur())
                {
                    voucherx.AddToItemList(itmList);
                }
            }
            Tclog.D(TAGX, "count=" + itmList.Count);
        }
        #endregion rebuild

        #region search

        /// <summary>
        /// Hands a copy of the working set to the voucher search and forwards there; the result
        /// comes back as "ret-asv".
        /// </summary>
        public override bool Search(HttpReq httpReq, HttpResp httpResp)
        {
            Tclog.D(TAG + "/Search", "v");
            ActivityManager.GetActivity("acsvoucher2").SetCurrset(((VoucherSet)GetCurrset()).GetCopy());
            ActivityManager.Forward(ActivityVoucher2.ID, httpReq, httpResp, new ActivityManager.Caller("acsvoucher2", "s", "ret-asv"));
            return true;
        }

        #endregion search

        #region menu help refresh

        public override bool Menu(HttpReq httpReq, HttpResp httpResp)
        {
            Tclog.D(TAG + "/Menu", "v");
            // Menu, Help and Refresh return true regardless of what the base call returns, which
            // marks the request as handled.
            base.Menu(httpReq, httpResp);
            return true;
        }

        public override bool Help(HttpReq httpReq, HttpResp httpResp)
        {
            Tclog.D(TAG + "/Help", "v");
            base.Help(httpReq, httpResp);
            return true;
        }

        public override bool Refresh(HttpReq httpReq, HttpResp httpResp)
        {
            Tclog.D(TAG + "/Refresh", "v");
            base.Refresh(httpReq, httpResp);
            return true;
        }

        #endregion menu help refresh

        #region basicbrowsing fst fwd bwd lst

        /// <summary>
        /// Each browse action first saves the current voucher, when the base save check passes, and
        /// then selects the target voucher in the working set.
        /// </summary>
        public override bool Fst(HttpReq httpReq, HttpResp httpResp)
        {
            Tclog.D(TAG + "/Fst", "v");
            SaveOnVoucherChange(httpReq, httpResp);
            SetCurrent((Voucher)GetCurrset().Fst());
            SetResponse(httpResp, this);
            return true;
        }

        public override bool Fwd(HttpReq httpReq, HttpResp httpResp)
        {
            Tclog.D(TAG + "/Fwd", "v");
            SaveOnVoucherChange(httpReq, httpResp);
            // Fwd and Bwd move relative to the map key of the current voucher.
            SetCurrent((Voucher)GetCurrset().Fwd(GetCurrob().GetMapKey()));
            SetResponse(httpResp, this);
            return true;
        }

        public override bool Bwd(HttpReq httpReq, HttpResp httpResp)
        {
            Tclog.D(TAG + "/Bwd", "v");
            SaveOnVoucherChange(httpReq, httpResp);
            SetCurrent((Voucher)GetCurrset().Bwd(GetCurrob().GetMapKey()));
            SetResponse(httpResp, this);
            return true;
        }

        public override bool Lst(HttpReq httpReq, HttpResp httpResp)
        {
            Tclog.D(TAG + "/Lst", "v");
            SaveOnVoucherChange(httpReq, httpResp);
            SetCurrent((Voucher)GetCurrset().Lst());
            SetResponse(httpResp, this);
            return true;
        }
        #endregion basicbrowsing

        #region save

        #region xbasesave
        private bool Xbasesave(HttpReq httpReq, HttpResp httpResp)
        {
            string TAGX = TAG + "/Xbasesave";
            Tclog.D(TAGX, "v");
            // Save passes a null request because it has already read the form, and a null response
            // so that "not modified" is not reported from here.
            if (httpReq != null)
            {
                ViewToModel(httpReq);
            }
            if (IsError())
            {
                Tclog.D(TAGX, "found errors (1)");
                return false;
            }
            // Returns false on a form error, on an unchanged voucher with no entries in entryList,
            // or when the voucher's IsOk fails; in the last case each of the voucher's messages is
            // turned into an error.
            if (entryList.Count == 0 && !IsModified())
            {
                if (httpResp != null)
                {
                    AddInfo(new string[] { S.GetNotModified() });
                }
                Tclog.D(TAGX, "not modified");
                return false;
            }
            Voucher voucher = (Voucher)GetCurrob();
            if (!voucher.IsOk())
            {
                Tclog.D(TAGX, "found errors (2)");
                if (voucher.ErrorGetMessages() != null)
                {
                    foreach (string message in voucher.ErrorGetMessages())
                    {
                        AddError(new string[] { message });
                    }
                }
                return false;
            }
            Tclog.D(TAGX, "-");
            return true;
        }
        #endregion xbasesave

        /// <summary>
        /// Accepts the entry form (or just reads it), requires the entries to balance, drops empty
        /// entries and validates. It then updates the stored voucher (old state) or inserts the new
        /// one (new state), clears the recurring flag of a copy origin and reports the voucher
        /// number. Returns false only on errors that stop the save; other outcomes render and
        /// return true.
        /// </summary>
        public override bool Save(HttpReq httpReq, HttpResp httpResp)
        {
            string TAGX = TAG + "/save";
            Tclog.D(TAGX, "v");

            // A filled entry form goes through EokClick like a press of the accept button, except
            // after a row-plus copy, when the form is only read.
            if (IsEntryFormNotEmpty(httpReq) && !isRowPlusCopyOn)
            {
                Tclog.D(TAGX, "process view first");
                this.EokClick(httpReq);
                Tclog.D(TAGX, "back");
            }
            else
            {
                // The form is read here, while its entry is still the current one.
                ViewToModel(httpReq);
            }

            VoucherSet vouchset = (VoucherSet)GetCurrset();
            Voucher currVoucher = (Voucher)GetCurrob();

            // Example: debit 100 against credit 60 stops the save here with a non-zero total
            // error, before anything is written.
            if (currVoucher.GetBalance() != 0)
            {
                AddError(new string[] { "#totalofentries", "#nonzeroerror" });
                return false;
            }
            DelEmptyEntries();

            // The form was read above: DelEmptyEntries may have moved the current entry, and
            // reading it again would write the form's entry fields into another entry.
            if (Xbasesave(null, httpResp))
            {
                string saveVnum = currVoucher.GetVnum().ToString();
                Tclog.D(TAGX, "saveVnum=" + saveVnum);
                
                // When the company holds only its default voucher, the current voucher is written
                // over it without the date-order and insert checks, and a fresh empty voucher is
                // started.
                if (CompanySet.GetActiveCompany().GetVoucherSet().IsOnlyDefault())
                {
                    Tclog.D(TAGX, "old");
                    SaveCurrentOldToDb();
                    if (IsError())
                    {
                        return false;
                    }
                    InsEmpty();
                    SetResponse(httpResp, this);
                    return true;
                }

                // new and old
                if (!IsDateOrderOk()) // needs data(Vouchersset)
                {
                    return false;
                }
                if (IsStateOld())
                {
                    Tclog.D(TAGX, "old");
                    SaveCurrentOldToDb();
                    if (IsError())
                    {
                        return false;
                    }
                }
                else
                {
                    Tclog.D(TAGX, "inserting " + currVoucher.GetMapKey());
                    // A voucher whose map key already exists in the company set is not inserted a
                    // second time.
                    if (CompanySet.GetActiveCompany().GetVoucherSet().Get(currVoucher.GetMapKey()) != null)
                    {
                        AddError(new string[] { "#noins" });
                        return false;
                    }
                    Tclog.D(TAGX, "currVoucher sortkey=" + currVoucher.GetSortKey());
                    currVoucher.ToLog();
                    SaveCurrentToDb();
                    // After a plain insert a new empty voucher is opened right away; after a
                    // row-plus copy the saved voucher stays on screen.
                    if (!this.isRowPlusCopyOn)
                    {
                        InsEmpty();
                        SetStateNew();
                    }
                    // InsEmpty may have changed the current object, so it is read again for the
                    // SetCurrent call below.
                    currVoucher = (Voucher)GetCurrob();
                }

                // take care of recurrent
                if (recurCopyOriginKey != null)
                {
                    Tclog.D(TAGX, "found recurCopyOriginKey=" + recurCopyOriginKey);
                    ((Voucher)vouchset.Get(recurCopyOriginKey)).SetVrecur(false);
                    // The flag is cleared both in the working set (above) and in the company set,
                    // and the stored voucher is saved, so the copy takes over as the recurring
                    // voucher.
                    Voucher dbOriginVoucher = (Voucher)CompanySet.GetActiveCompany().GetVoucherSet().Get(recurCopyOriginKey);
                    dbOriginVoucher.SetVrecur(false);
                    dbOriginVoucher.Save();
                    recurCopyOriginKey = null;
                }

                SetCurrent(currVoucher);

                AddInfo(new string[] { saveVnum, S.GetSaved() });

                // A saved row-plus copy becomes an ordinary stored voucher, so the screen leaves
                // the adding state.
                if (isRowPlusCopyOn)
                {
                    SetStateOld();
                    isRowPlusCopyOn = false;
                }
            }
            else
            {
                Tclog.D(TAGX, "nogo");
            }

            SetResponse(httpResp, this);
            return true;
        }

        /// <summary>
        /// Compares only with the preceding voucher (Fwdnoloop of the current key). Example:
        /// current 03-05 after a voucher dated 03-07 adds "date order illegal" and returns false;
        /// equal dates pass. A voucher with no predecessor always passes.
        /// </summary>
        private bool IsDateOrderOk()
        {
            string TAGX = TAG + "/IsDateOrderOk";
            Tclog.D(TAGX, "v");
            VoucherSet vouchers = (VoucherSet)GetCurrset();
            Voucher current = (Voucher)GetCurrob();
            Voucher previous = (Voucher)vouchers.Fwdnoloop(current.GetMapKey());
            if (previous != null)
            {
                Tclog.D(TAGX, "prevVoucher found " + previous.GetMapKey());
                Tclog.D(TAGX, "currdate=" + Tcdate.GetDateStr(current.GetVdate()) + " prevdate=" + Tcdate.GetDateStr(previous.GetVdate()));
                if (current.GetVdate().CompareTo(previous.GetVdate()) < 0)
                {
                    Tclog.D(TAGX, "date order illegal");
                    AddError(new string[] { "#datorder", "#illegal" });
                    return false;
                }
            }
            return true;
        }


        /// <summary>
        /// Used when switching (previousVoucher)
        /// </summary>
        private bool SaveOnVoucherChange(HttpReq httpReq, HttpResp httpResp)
        {
            // The base save check reads and validates the form; only when it passes is the voucher
            // written and reported by number. Used before moving to another voucher.
            if (base.Basesave(httpReq, null))
            {
                SaveCurrentOldToDb();
                if (!IsError())
                {
                    Voucher currVoucher = (Voucher)GetCurrob();
                    AddInfo(new string[] { currVoucher.GetVnum().ToString(), S.GetSaved() });
                }
                return true;
            }
            return false;
        }

        private void SaveCurrentOldToDb()
        {
            // Copies date, note, recurring flag, current entry and entries from the edited copy
            // onto the stored voucher and saves it, then mirrors the result into the working set.
            // A voucher missing from the company set gets the "save or cancel first" error and
            // nothing is written.
            Tclog.D(TAG + "/SaveCurrentOldToDb", "v");

            Voucher currVoucher = (Voucher)GetCurrob();
            Entry currEntry = currVoucher.GetCurrEntry();

            Voucher dbVoucher = (Voucher)GetDbDataob();

            if (dbVoucher == null)
            {
                AddError(new string[] { "#save", "#or", "#cancel", "#first" });
                return;
            }

            dbVoucher.SetVdate(currVoucher.GetVdate());
            dbVoucher.SetVnote(currVoucher.GetVnote());
            dbVoucher.SetVrecur(currVoucher.IsVrecur());
            dbVoucher.SetCurrEntry(currEntry);

            dbVoucher.UpdateEntrySet(currVoucher.GetEntrySet());
            dbVoucher.Save();

            SaveCurrentToVlist(currVoucher);
        }

        private void SaveCurrentToDb()
        {
            string TAGX = TAG + "/SaveCurrentToDb";
            Tclog.D(TAGX, "v");
            // In the new state a copy of the voucher is inserted into the company set and the
            // edited voucher itself is saved, then added to the working set.
            if (IsStateOld())
            {
                this.SaveCurrentOldToDb();
            }
            else
            {
                Voucher currVoucher = (Voucher)GetCurrob();
                CompanySet.GetActiveCompany().GetVoucherSet().Insert((Voucher)currVoucher.GetCopy());
                currVoucher.Save();
                SaveCurrentToVlist(currVoucher);
            }
            Tclog.D(TAGX, "-");
        }

        void SaveCurrentToVlist(Voucher currVoucher)
        {
            string TAGX = TAG + "/SaveCurrentToVlist";
            Tclog.D(TAGX, "v " + currVoucher.GetMapKey());
            VoucherSet vouchers = (VoucherSet)GetCurrset();
            // An existing working-set voucher takes over the edited values with SetFrom; a new one
            // is added and the set reset. RebuildVoucherList then refreshes the rows and clears
            // ui2modified.
            Voucher voucher = (Voucher)vouchers.Get(currVoucher.GetMapKey());
            if (voucher != null)
            {
                Tclog.D(TAGX, "old");
                voucher.SetFrom(currVoucher);
            }
            else
            {
                Tclog.D(TAGX, "new");
                vouchers.PutActivityNoError(currVoucher);
                vouchers.Reset();
            }
            RebuildVoucherList();
            Tclog.D(TAGX, "-");
        }
        #endregion save

        #region ins
        public override bool Ins(HttpReq httpReq, HttpResp httpResp)
        {
            string TAGX = TAG + "/Ins";
            Tclog.D(TAGX, "v");
            // With unsaved changes the Ins action cancels them instead of adding, so a second
            // press is needed to start a new voucher.
            ViewToModel(httpReq);
            if (IsModified())
            {
                Cancel(httpReq, httpResp);
            }
            else
            {
                if (!CheckLicense())
                {
                    SetResponse(httpResp, this);
                    return true;
                }
                InsEmpty();
            }
            SetResponse(httpResp, this);
            Tclog.D(TAGX, "-");
            return true;
        }

        private bool CheckLicense()
        {
            // Without a full license, once the working set holds 99 vouchers no more can be added:
            // at 98 this passes, at 99 it fails.
            if (!AppConfig.IS_FULLLICENSE && ((VoucherSet)GetCurrset()).GetSize() >= 99)
            {
                AddError(new string[] { "#more", "#onlyfulllic" });
                return false;
            }
            return true;
        }

        private void InsEmpty()
        {
            // Starts a new voucher from a copy of the current one: entries cleared, next voucher
            // number, a date from GetNextVdate, empty note, not recurring, one new entry. The
            // counter account goes back to the default while sigma is on. The voucher goes only to
            // the screen, not to any set; Save inserts it later.
            string TAGX = TAG + "/InsEmpty";
            Tclog.D(TAGX, "v");
            VoucherSet vouchers = (VoucherSet)GetCurrset();
            Voucher currVoucher = (Voucher)GetCurrob().GetCopy();
            currVoucher.GetEntrySet().Clear();

            currVoucher.SetVnum(vouchers.GetNextVnum());
            currVoucher.SetVdate(vouchers.GetNextVdate(currVoucher));
            currVoucher.SetVnote("");
            currVoucher.SetVrecur(false);

            // sigma
            ceanum = sigmaOn ? defceanum : "";

            InsEntry(currVoucher);
            currVoucher.ToLog(currVoucher, "newVoucher");
            RebuildEntryList();
            SetStateNew();
            SetCurrent(currVoucher);
            Tclog.D(TAGX, "-");
        }
        #endregion ins

        #region cancel
        public override bool Cancel(HttpReq httpReq, HttpResp httpResp)
        {
            string TAGX = TAG + "/Cancel";
            Tclog.D(TAGX, "v");
            // The voucher number is taken before any reset, so the message names the voucher being
            // cancelled.
            string currVnum = ui2currVoucher == null ? "" : ui2currVoucher.GetVnum().ToString();
            // Cancelling an addition drops the working set for a fresh copy of the company's set
            // and reselects the voucher that was first before the reset, found again by its key in
            // the new copy.
            if (IsStateNew())
            {
                Tclog.D(TAGX, "state new");
                Voucher first = (Voucher)GetCurrset().Fst();
                AddInfo(new string[] { S.GetCanceled() + " " + currVnum });
                SetStateOld();
                ResetVoucherSet(first);
            }
            else
            {
                Tclog.D(TAGX, "state old");
                // In the old state the form is read first so that IsModified sees pending edits;
                // unchanged data only reports "not modified".
                ViewToModel(httpReq);
                if (IsModified())
                {
                    Tclog.D(TAGX, "modified");
                    ResetCurrentData();
                    DelEmptyEntries();
                    // A voucher that is only its default content after the reset is deleted,
                    // through the same Del used by the delete button.
                    if (((Voucher)GetCurrob()).IsOnlyDefault())
                    {
                        Del(httpReq, httpResp); // delete auto Voucher
                    }
                    SetCurrent(GetCurrob());
                    Rebuild();
                    AddInfo(new string[] { S.GetCanceled() + " " + currVnum });
                }
                else
                {
                    AddInfo(new string[] { S.GetNotModified() });
                }
            }
            // Any pending recurring-copy origin is forgotten, so a later save cannot clear its
            // flag.
            recurCopyOriginKey = null;
            SetResponse(httpResp, this);
            return true;
        }
        #endregion cancel

        #region del

        // old only, stateNew is always for adding
        public override bool Del(HttpReq httpReq, HttpResp httpResp) // Voucher is the only rootob !
        {
            // Deletion is allowed only when the current voucher is in the working set and IsFirst
            // holds for it. The voucher is then removed from the company set, which is reset and
            // saved, and the screen reloads with the voucher at the same position selected.
            Tclog.D(TAG + "/Del", "v");
            Voucher curr = (Voucher)GetCurrob();
            VoucherSet set = (VoucherSet)GetCurrset();
            Voucher first = GetCurrentListVoucher(); // can be null

            if (first != null && set.IsFirst(first))
            {
                AddInfo(new string[] { curr.GetVnum().ToString(), S.GetDeleted() });
                CompanySet.GetActiveCompany().GetVoucherSet().Del(GetCurrob().GetMapKey());
                ResetAndSave();

            }
            else
            {
                AddError(new string[] { "#delete", "#illegal" });
            }
            SetResponse(httpResp, this);
            return true;
        }

        private Voucher GetCurrentListVoucher()
        {
            // Returns the working-set voucher with the current object's key; null when the edited
            // voucher has not been inserted yet.
            string TAGX = TAG + "/GetCurrentListVoucher";
            Tclog.D(TAGX, "v");
            Voucher currVoucher = (Voucher)GetCurrob();
            Voucher listVoucher = (Voucher)((VoucherSet)GetCurrset()).Get(currVoucher.GetMapKey()); // can be null
            if (listVoucher == null)
            {
                Tclog.D(TAGX, "listVoucher is null for " + currVoucher.GetMapKey());
            }
            return listVoucher;
        }

        private void ResetAndSave()
        {
            string TAGX = TAG + "/resetAndSave";
            Tclog.D(TAGX, "v");

            // The position is read before the reload, because ResetVoucherSet replaces the working
            // set with a new copy.
            int ix = GetCurrentListVoucher().GetIndex();

            CompanySet.GetActiveCompany().GetVoucherSet().Reset();
            CompanySet.GetInstance().SaveVouchers(CompanySet.GetActiveCompany());
            ResetVoucherSet(null);

            VoucherSet vouchers = (VoucherSet)GetCurrset();
            // Selects the voucher now at the old position, or the last one when the list has
            // become shorter. Example: deleting the last of 5 vouchers (index 4) leaves 4, so Lst
            // is taken.
            IDataob dataob = (ix >= vouchers.GetList().Count) ? vouchers.Lst() : vouchers.GetList()[ix];

            SetCurrent(dataob);
            Tclog.D(TAGX, "-");
        }
        #endregion del

        #region InsEntry
        // current not new (old)
        private Entry InsEntry(Voucher currVoucher)
        {

            // Adds a blank entry to the given voucher right after its current entry and makes it
            // current. Its entry number is one past the current entry's, or GetNextEonum when
            // there is no current entry; example: current entry 2 gives 3. Its side is the
            // opposite of the current entry's, so a debit is followed by a credit.
            string TAGX = TAG + "/insEntry";
            Tclog.D(TAGX, "x");

            Entry currEntry = currVoucher.GetCurrEntry();
            Tclog.D(TAGX, "currVoucher=" + currVoucher.GetMapKey());

            // create new Entry
            Entry entry = new Entry(currVoucher.GetParentCompany());
            entry.SetEvnum(currVoucher.GetVnum());
            entry.SetEonum(currEntry == null ? currVoucher.GetNextEonum() : currEntry.GetEonum() + 1);

            // sequence is crucial (next mapkey)
            currVoucher.InsEntry(entry);

            if (currEntry != null)
            {
                Tclog.D(TAGX, "currEntry=" + currEntry.GetMapKey());
                entry.SetIsDebit(!currEntry.IsDebitEntry());
            }

            currVoucher.SetCurrEntry(entry);
            Tclog.D(TAGX, "-");

            return entry;
        }
        #endregion InsEntry

        #region SetCurrent
        /// <summary>
        /// Makes a voucher or an entry current. The choice is mirrored into the working set, the
        /// voucher copy in ui2currVoucher is replaced when the voucher changes, that copy becomes
        /// the current object, and entryList is refilled. Null is ignored and leaves everything as
        /// it was.
        /// </summary>
        private void SetCurrent(IDataob dataob)
        {
            string TAGX = TAG + "/setCurrent";
            if (dataob == null)
            {
                Tclog.D(TAGX, "dataob is null");
                return;
            }
            Tclog.D(TAGX, "for " + dataob.GetMapKey());
            VoucherSet curr = (VoucherSet)GetCurrset();
            Voucher vv;
            Entry ee;

            if (dataob is Voucher)
            {
                vv = (Voucher)dataob;
                ee = vv.GetCurrEntry();
                // A voucher with no current entry opens on its last entry when nothing was
                // selected before, and on its first entry otherwise.
                if (ee == null)
                {
                    if (GetCurrob() == null)
                    {
                        ee = (Entry)vv.GetEntrySet().Lst();
                    }
                    else
                    {
                        ee = (Entry)vv.GetEntrySet().Fst();
                    }
                }
            }
            else // Entry
            {
                ee = (Entry)dataob;
                // An entry of the voucher being edited is resolved to ui2currVoucher, not to the
                // working set, so unsaved entry changes stay in place.
                if (ui2currVoucher != null && ui2currVoucher.GetMapKey().Equals(ee.GetMapKeyVoucher()))
                {
                    vv = ui2currVoucher;
                }
                else
                {
                    vv = (Voucher)curr.Get(ee.GetMapKeyVoucher());
                }
            }
            // The working set gets the same selection, so its current voucher and entry follow the
            // screen.
            Voucher xv = (Voucher)curr.Get(vv.GetMapKey());
            if (xv != null)
            {
                curr.SetCurrentVoucher(xv);
                xv.SetCurrEntry(ee);
            }

            SetUi2voucher(vv); //clone

            ui2currVoucher.SetCurrEntry(ee);
            SetCurrob(ui2currVoucher);
            if (GetPrevob() != null)
            {
                Voucher prevx = (Voucher)GetPrevob();
                // The voucher that was current before loses its current entry only when the
                // selection moved to a different voucher.
                if (!prevx.GetMapKey().Equals(vv.GetMapKey()))
                {
                    prevx.SetCurrEntry(null);
                }
            }
            Tclog.D(TAGX, "currentry=" + ui2currVoucher.GetCurrEntry()?.GetMapKey());
            RebuildEntryList();
            Tclog.D(TAGX, "-");
        }

        private void SetUi2voucher(Voucher currentVoucher)
        {
            // A new copy is taken only when the voucher key changes. Reselecting the same voucher
            // keeps the existing copy with its unsaved edits, and newer data in the passed voucher
            // is not picked up.
            string TAGX = TAG + "/SetUi2voucher";
            Tclog.D(TAGX, "x");
            if (ui2currVoucher != null && ui2currVoucher.GetMapKey().Equals(currentVoucher.GetMapKey()))
            {
                Tclog.D(TAGX, "already same");
                return;
            }
            ui2currVoucher = (Voucher)currentVoucher.GetCopy(); // store currVoucher into ui2 (clone)
            Tclog.D(TAGX, "ui2currVoucher set to " + ui2currVoucher.GetMapKey());
            Tclog.D(TAGX, "-");
        }

        #endregion SetCurrent

        #region DelEmptyEntries
        /// <summary>
        /// two entries must not be empty, not really necessary (done in Voucher->Ok), but helps to direct towards checkout
        /// </summary>
        private void DelEmptyEntries()
        {
            // Removes entries with no account or with zero debit and zero credit, but always keeps
            // at least one entry. Example: three empty entries, the loop deletes the first two and
            // stops at the third because only one would remain. With [empty, filled, empty] both
            // empty entries go.
            string TAGX = TAG + "/delEmptyEntries";
            Tclog.D(TAGX, "x");
            Voucher currVoucher = ui2currVoucher;
            int ct = 0;
            int bs = currVoucher.GetEntrySetSize();
            // Keys are collected in the loop and deleted afterwards, so the entry list is not
            // changed while it is being enumerated.
            List<string> listDel = new List<string>(bs); // initial capacity
            bool delCurr = false;
            foreach (IDataob innob in currVoucher.GetEntrySet().GetList())
            {
                if (bs - ct == 1) // minimum 1 entry, could be visibility at tpl
                {
                    break;
                }
                Entry entry = (Entry)innob;
                if (Tcstr.IsEmpty(entry.GetEanum()) || (entry.GetEdebit() == 0 && entry.GetEcredit() == 0)) // two entries both empty will return Error at EokClick Validate
                {
                    listDel.Add(entry.GetMapKey());
                    ct++;
                    if (currVoucher.IsCurrEntry(entry))
                    {
                        delCurr = true;
                    }
                }
            }
            if (ct > 0)
            {
                foreach (string key in listDel)
                {
                    currVoucher.DelEntry(key);
                }
                Tclog.SetTraceOn();
                currVoucher.GetEntrySet().Reset();
                Tclog.SetDebugOn();
                RebuildEntryList();
            }
            // When the current entry was among the deleted ones, the first remaining entry becomes
            // current.
            if (delCurr)
            {
                SetCurrent(currVoucher.GetEntrySet().Fst());
            }
            Tclog.D(TAGX, "-");
        }
        #endregion DelEmptyEntries

        #region ViewToModel

        /// <summary>
        /// The entry part of the form counts as filled when it names an account.
        /// </summary>
        public bool IsEntryFormNotEmpty(HttpReq httpReq)
        {
            return Tcstr.IsNotEmpty(httpReq.GetFieldValue("eanum"));
        }

        /// <summary>
        /// Writes the form into the current object. Voucher date, note and recurring flag are
        /// always taken; account, amount and counter account only when an account is given. The
        /// entry note is taken either way. Problems are added as errors and IsOk is only logged.
        /// </summary>
        public override void ViewToModel(HttpReq httpReq)
        {
            string TAGX = TAG + "/ViewToModel";
            Tclog.D(TAGX, "v");

            Voucher currVoucher = (Voucher)GetCurrob();

            currVoucher.SetViewValue(Voucher.vi_vdate, httpReq.GetFieldValue("vdate"));
            currVoucher.SetViewValue(Voucher.vi_vnote, httpReq.GetFieldValue("vnote"));
            currVoucher.SetViewValue(Voucher.vi_vrecur, httpReq.GetFieldValue("vrecur"));

            if (Tcstr.IsEmpty(httpReq.GetFieldValue("eanum")))
            {
                Tclog.D(TAGX, "no entry in form");
            }
            else
            {
                Tclog.D(TAGX, "update entry from form");
                currVoucher.SetViewValue(Entry.vi_eanum, httpReq.GetFieldValue("eanum"));
                string debit = httpReq.GetFieldValue("edebit");
                string crdit = httpReq.GetFieldValue("ecredit");

                // Each submitted entry form replaces ceanum, even with an empty value; while sigma
                // is on a non-empty value also becomes the new default for later vouchers.
                ceanum = httpReq.GetFieldValue("ceanum");
                if (Tcstr.IsNotEmpty(ceanum) && sigmaOn)
                {
                    defceanum = ceanum;
                }

                // Exactly one of debit and credit must be filled: "100" and "" sets the debit, ""
                // and "60" sets the credit, both filled is an error, and neither is an error
                // except for the "bsigma" and "bbsave" actions.
                if (Tcstr.IsNotEmpty(debit))
                {
                    if (Tcstr.IsEmpty(crdit))
                    {
                        currVoucher.SetViewValue(Entry.vi_edebit, debit);
                    }
                    else
                    {
                        AddError(new string[] { "Dr & Cr", "#is", "#illegal" });
                    }
                }
                else if (Tcstr.IsNotEmpty(crdit))
                {
                    if (Tcstr.IsEmpty(debit))
                    {
                        currVoucher.SetViewValue(Entry.vi_ecredit, crdit);
                    }
                    else
                    {
                        AddError(new string[] { "Dr & Cr", "#is", "#illegal" });
                    }
                }
                else if (!ac.Equals("bsigma") && !ac.Equals("bbsave")) // sigmamode entries can be empty
                {
                    AddError(new string[] { "#no", "#money", "#is", "#illegal" });
                }
            }
            currVoucher.SetViewValue(Entry.vi_enote, httpReq.GetFieldValue("enote"));
            Tclog.D(TAGX, "ret=" + currVoucher.IsOk());
        }
        #endregion ViewToModel

        #region ResetVoucherSet
        /// <summary>
        /// 1. ResetActivityData : currVoucherset=copyof(dbset)
        /// 2. IterResetParameters currVoucherset
        /// 3. rebuild (include rebuildentrylist)
        /// 4. setCurrent
        /// 5. stateOld
        /// used in delete, cancel
        /// </summary>
        private void ResetVoucherSet(Voucher currVoucher)
        {
            // The voucher passed in is looked up again by key in the new copy, so the selection
            // points into the new set; with null the first voucher is selected.
            string TAGX = TAG + "/resetVoucherSet";
            Tclog.D(TAGX, "x");
            VoucherSet copy = CompanySet.GetActiveCompany().GetVoucherSet().GetCopy();
            SetCurrset(copy);
            copy.Reset();
            Rebuild();
            if (currVoucher != null)
            {
                currVoucher = (Voucher)copy.Get(currVoucher.GetMapKey());
            }
            else
            {
                currVoucher = (Voucher)GetCurrset().Fst();
            }
            SetCurrent(currVoucher);
            SetStateOld();
            Tclog.D(TAGX, "-");
        }
        #endregion ResetVoucherSet

        #region ismodified
        /// <summary>
        /// A set that holds only its default voucher is never reported as modified, so Ins, Cancel
        /// and the save checks leave it alone.
        /// </summary>
        public override bool IsModified()
        {
            string TAGX = TAG + "/IsModified";
            Tclog.D(TAGX, "v");
            // check isOnlyDefault
            if (((VoucherSet)GetCurrset()).IsOnlyDefault()) // need to check because date and balance are same
            {
                Tclog.D(TAGX, "only default");
                return false;
            }
            return base.IsModified();
        }
        #endregion ismodified

        #region back
        public override bool Back(HttpReq httpReq, HttpResp httpResp)
        {
            string TAGX = TAG + "/Back";
            Tclog.D(TAGX, "v");
            // Leaving the screen discards an untouched default voucher when other vouchers exist,
            // returns to the old state and saves the company's vouchers when
            // SaveVouchersIfUpdateExists finds updates.
            VoucherSet currs = (VoucherSet)GetCurrset();
            Voucher currVoucher = (Voucher)GetCurrob();

            if (currs.GetSize() > 1 && currVoucher.IsOnlyDefault())
            {
                currs.Del(currVoucher.GetMapKey());
                Tclog.D(TAGX, "deleted " + currVoucher.GetMapKey());
                SetCurrob(currs.Fst());
                Rebuild();
            }

            SetStateOld();
            CompanySet.GetInstance().SaveVouchersIfUpdateExists(CompanySet.GetActiveCompany());

            return base.Back(httpReq, httpResp);
        }


        #endregion back

        #region ViewList

        /// <summary>
        /// ViewListVoucher
        /// </summary>
        public class ViewListVoucher
        {
            /// <summary>
            /// The list box; its height is given in percent and later replaced by the script in
            /// SCROLL.
            /// </summary>
            private const string START = "<div id=\"lboxv\" class=\"u2lbox\" style=\"height:{0}%\">";
            /// <summary>
            /// Each row submits "lrow-N" through sbmnc, which ProcessReq maps back to itemList[N];
            /// the class is vrow1 for voucher rows and vrow0 for entry rows.
            /// </summary>
            private const string ROWSTART = "<div id=\"lrow-{0}\" class=\"lrow vrow{1}\" onclick=\"sbmnc('lrow-{2}')\">";
            private const string ELEM = "<div class=\"u2ltxt\" style=\"width: {0}%;{1}{2}\">{3}</div>";
            /// <summary>
            /// Copy button of a row, submitting "lpls-N".
            /// </summary>
            private const string LPLUS = "<div class=\"u2lbut\" onclick=\"sbm('lpls-{0}')\" {1}>{2}</div>";
            private const string END = "</div>";
            private static readonly string ROWEND = "</div>" + Tcp.NL;
            /// <summary>
            /// String.Format treats braces as placeholders, so the opening and closing braces of
            /// the JavaScript function are passed in as arguments {0} and {3}. The script sizes the
            /// box to the window height below its top (minus 20 pixels) and scrolls the row with id
            /// {1} into view.
            /// </summary>
            private const string SCROLL = "<script>document.addEventListener(\"DOMContentLoaded\", function() {0}" +
                "lboxv = document.getElementById('lboxv'); h = window.innerHeight - lboxv.getBoundingClientRect().top - 20; lboxv.style.height = h + 'px';" + // dynamic size
                "row = document.getElementById('{1}'); row.scrollIntoView();" + // element scrolling
                "{3});</script>"; // block end + ')'

            public static string GetStart(int height)
            {
                return String.Format(START, height);
            }

            // voucher or entry
            public static string GetRow(int ix, IDataob ob, bool isCurrent, Voucher voucher, bool isStateOld, bool isSearch)
            {
                // Column widths add up to 100 percent (10+10+10+5+15+50), followed by a 34-pixel
                // button column. Voucher rows show number, month-day date and note with blank
                // middle columns; entry rows show "voucher-entry" number, account, side, amount
                // and note.
                StringBuilder buf = new StringBuilder();
                if (ob is Voucher) // voucher
                {
                    buf.Append(String.Format(ROWSTART, ix, "1", ix));
                    string p = isCurrent ? "color:" + Colr.accenttc1 + ";" : "";
                    buf.Append(String.Format(ELEM, 10, p, "", Tcint.GetStr(voucher.GetVnum())));
                    buf.Append(String.Format(ELEM, 10, p, "", voucher.GetVdateMMDD()));
                    buf.Append(String.Format(ELEM, 10, p, "", Html.SPACE));
                    buf.Append(String.Format(ELEM, 5, p, "", Html.SPACE));
                    buf.Append(String.Format(ELEM, 15, p, "text-align: right;", Html.SPACE));
                    buf.Append(String.Format(ELEM, 50, p, "", Html.GetVors(voucher.GetVnote())));
                    // The copy button appears on every row in the search list, and otherwise only
                    // on the current voucher when the screen is in the old state.
                    if (isSearch || (isCurrent && isStateOld)) // sbm for voucher copy is in searching
                    {
                        buf.Append("<div style=\"width: 34px;display: flex;\">");
                        buf.Append(String.Format(LPLUS, ix, Tooltip.GetToolTipHtml("bvrowcopy"), "&#129137;"));
                        buf.Append(END);
                    }
                    else
                    {
                        buf.Append("<div style=\"width: 34px;display: flex;\"></div>");
                    }
                }
                else // entry
                {
                    buf.Append(String.Format(ROWSTART, ix, "0", ix));
                    Entry entry = (Entry)ob;
                    string p = "";
                    bool currFound = false;
                    if (isCurrent)
                    {
                        Entry currEntry = voucher.GetCurrEntry();
                        if (currEntry != null)
                        {
                            // Entries are matched to the voucher's current entry by entry number,
                            // so only that row is coloured.
                            if (currEntry.GetEonum() == entry.GetEonum())
                            {
                                currFound = true;
                                p = "color:" + Colr.accenttc1 + ";";
                            }
                        }
                    }
                    buf.Append(String.Format(ELEM, 10, p, "", Tcint.GetStr(entry.GetEvnum()) + "-" + entry.GetEonum()));
                    buf.Append(String.Format(ELEM, 10, p, "", Html.SPACE));
                    buf.Append(String.Format(ELEM, 10, p, "", Html.GetVors(entry.GetEanum())));
                    buf.Append(String.Format(ELEM, 5, p, "", entry.GetCrDr()));
                    buf.Append(String.Format(ELEM, 15, p, "text-align: right;", entry.GetMoney()));
                    buf.Append(String.Format(ELEM, 50, p, "", Html.GetVors(entry.GetEnote())));
                    if (isSearch && isCurrent && currFound) // sbm for entry copy
                    {
                        buf.Append("<div style=\"width: 34px;display: flex;\">");
                        buf.Append(END);
                    }
                    else
                    {
                        buf.Append("<div style=\"width: 34px;display: flex;\"></div>");
                    }
                }

                buf.Append(ROWEND);
                return buf.ToString();
            }

            public static string GetEnd(int currentIx, bool fromSearch)
            {
                string osearch = fromSearch ? "/2" : "";
                // Closes the box and appends the scroll script aimed at "lrow-" + currentIx.
                return END + String.Format(SCROLL, '{', "lrow-" + currentIx, osearch, '}');
            }
        }

        /// <summary>
        /// ViewListEntry
        /// </summary>
        private class ViewListEntry
        {
            private const string START = "<div id=\"lboxe\" class=\"u2lbox\">";
            /// <summary>
            /// Rows submit "elrow-N", mapped back to entryList[N]; debit entries get class vrow0
            /// and credit entries vrow1.
            /// </summary>
            private const string ROWSTART = "<div id=\"elrow-{0}\" class=\"lrow vrow{1}\" onclick=\"sbmnc('elrow-{2}')\">"; //1 is debit = !1
            private const string ELEM = "<div class=\"u2ltxt\" style=\"width: {0}%;{1}{2}\">{3}</div>";
            /// <summary>
            /// Plus and delete buttons submit "elpls-N" and "eldel-N"; ProcessReq treats N as a
            /// position and deletes the current entry.
            /// </summary>
            private const string LPLUS = "<div class=\"u2lbut\" onclick=\"sbm('elpls-{0}')\" {1}>{2}</div>";
            private const string LDEL = "<div class=\"u2lbut\" onclick=\"sbmnc('eldel-{0}')\" {1}>{2}</div>";
            private const string END = "</div>";
            private static readonly string ROWEND = "</div>" + Tcp.NL;

            // height not used
            public static string GetStart(int height)
            {
                return String.Format(START, height);
            }

            public static string GetRow(int ix, IDataob ob, bool isCurrent, Voucher voucher, bool isStateOld, bool isSearch)
            {
                StringBuilder buf = new StringBuilder();
                Entry entry = (Entry)ob;
                // Columns take 90 percent (10+10+5+20+45) plus a 65-pixel column that holds the
                // plus and delete buttons on the current entry only.
                buf.Append(String.Format(ROWSTART, ix, entry.IsDebitEntry() ? 0 : 1, ix));
                string p = "";
                bool currFound = false;
                if (isCurrent)
                {
                    Entry currEntry = voucher.GetCurrEntry();
                    if (currEntry != null)
                    {
                        if (currEntry.GetEonum() == entry.GetEonum())
                        {
                            currFound = true;
                            p = "color:" + Colr.accenttc1 + ";";
                        }
                    }
                }
                buf.Append(String.Format(ELEM, 10, p, "", Tcint.GetStr(entry.GetEvnum()) + "-" + entry.GetEonum()));
                buf.Append(String.Format(ELEM, 10, p, "", Html.GetVors(entry.GetEanum())));
                buf.Append(String.Format(ELEM, 5, p, "", entry.GetCrDr()));
                buf.Append(String.Format(ELEM, 20, p, "text-align: right;", entry.GetMoney()));
                buf.Append(String.Format(ELEM, 45, p, "", Html.GetVors(entry.GetEnote())));
                if (isCurrent && currFound)
                {
                    buf.Append("<div style=\"width: 65px;display: flex;\">");
                    buf.Append(String.Format(LPLUS, ix, Tooltip.GetToolTipHtml("berowplus"), "+"));
                    buf.Append(String.Format(LDEL, ix, Tooltip.GetToolTipHtml("berowdel"), "&#128465;"));
                    buf.Append(END);
                }
                else
                {
                    buf.Append("<div style=\"width: 65px;display: flex;\"></div>");
                }
                buf.Append(ROWEND);
                return buf.ToString();
            }

            public static string GetEnd(int currentIx, bool fromSearch)
            {
                // The entry list ends without a scroll script, and both arguments are ignored.
                return END;
            }
        }
        #endregion ViewList

    }

}

/*
 * Drives the report-parameter form. It loads an editable copy of the stored Rparam for the chosen
 * report type and applies form actions to that copy: month stepping, a lines-per-page reset and
 * the this-year comparison toggle. On a bgo- action it validates and saves the copy, builds the
 * report object, and forwards either to the print activity or to the view activity for that report
 * type. TplCall answers the form template's placeholders from the same current Rparam and the
 * active company's fiscal year, and some of its branches change the Rparam as they render.
 * SetCurrent sets the current set and object that the other handlers read through GetCurrob.
 * Returning from a forwarded activity drops the report and reloads the saved parameters.
 */
namespace draterel.activity
{
    using draterel.data;
    using draterel.http;
    using draterel.report;
    using draterel.util;

    public class ActivityReport : ActivityBase, IActivityob, ITplCall
    {
        /// <summary>
        /// Report type taken from the s action. SetCurrent turns it into the RparamSet key, so it
        /// stays in force across later actions until the next s.
        /// </summary>
        private int rtype;
        /// <summary>
        /// Report built by the last bgo- action; the return action clears it.
        /// </summary>
        private IReportob reportob = null;
        /// <summary>
        /// Common part of the view activity that received the report; return drops it together with
        /// the report.
        /// </summary>
        private ActivityReportCommon activityReportCommon = null;

        private static readonly string TAG = "ActivityReport";

        public const string ID = "acreport";

        /// <summary>
        /// Loads the current Rparam at once so GetCurrob works before the first request. rtype is
        /// still 0 at this point.
        /// </summary>
        public ActivityReport() : base("acreport", "acmain", "report")
        {
            SetActivity(this);
            RePopulate();
        }

        public void RePopulate()
        {
            Tclog.D(TAG + "/RePopulate", "v");
            SetCurrent();
        }

        /// <summary>
        /// Looks up the stored data object in the company set by the current Rparam's map key.
        /// </summary>
        public override IDataob GetDbDataob()
        {
            var rparam = (Rparam)GetCurrob();
            return CompanySet.GetInstance().Get(rparam.GetMapKey());
        }

        /// <summary>
        /// The base gets the first chance to handle the request. Each ac recognised below answers
        /// the request itself and returns true, and anything unmatched goes to AcNotFound.
        /// </summary>
        public override bool ProcessReq(string? callerid, HttpReq httpReq, HttpResp httpResp, string ac)
        {
            string TAGx = TAG + "/ProcessReq";
            this.ac = ac;
            Tclog.D(TAGx, "ac=" + ac);
            if (base.ProcessReq(callerid, httpReq, httpResp, ac))
            {
                return true;
            }
            if (ac.Equals("s"))
            {
                // The report type arrives as a pass field and is popped, so this request consumes
                // it. SetCurrent then loads a fresh copy of that type's parameters.
                rtype = Tcint.GetInt(httpResp.PopPassFieldValue("rtype"));
                Tclog.D(TAGx, "s found rtype=" + rtype);
                SetCurrent();
                SetResponse(httpResp, this);
                return true;
            }
            if (ac.Equals("offsync"))
            {
                SetCurrent();
                SetResponse(httpResp, this);
                return true;
            }
            // Reached when a forwarded view or print activity comes back, since both are forwarded
            // with return as their return action. The form restarts from the parameters that bgo-
            // saved before running the report.
            if (ac.StartsWith("return"))
            {
                if (callerid != null)
                {
                    Tclog.D(TAGx, "back from report");
                }
                reportob = null;
                activityReportCommon = null;
                SetCurrent();
                SetResponse(httpResp, this);
                return true;
            }
            // Month-step buttons. The form is copied into the model first so pending edits
            // survive. Numbers 1–4 come from the start-date row and 5–8 from the end-date row (see
            // vis-bm-). Numbers 5–8 set half to 1 and are shifted down by 4, so bm-6 gives half 1,
            // ix 2 and an amount of +1. Any other number leaves the amount at 0.
            if (ac.StartsWith("bm-"))
            {
                Tclog.D(TAGx, "add/sub month found");
                ViewToModel(httpReq);
                Rparam rparam = (Rparam)GetCurrob();
                int ix = Tcint.GetInt(ac[3..]);
                int half = ix >= 5 ? 1 : 0;
                if (half == 1)
                {
                    ix -= 4;
                }
                int amount = 0;
                switch (ix)
                {
                    case 1: amount = -1; break;
                    case 2: amount = 1; break;
                    case 3: amount = -12; break;
                    case 4: amount = 12; break;
                };
                rparam.XdateChange(half, amount);
                SetResponse(httpResp, this);
                return true;
            }
            // Restores the default lines per page after reading the form.
            if (ac.Equals("refresh-rlpp"))
            {
                ViewToModel(httpReq);
                Rparam rparam = (Rparam)GetCurrob();
                rparam.SetDefRlpp();
                SetResponse(httpResp, this);
                return true;
            }
            // Toggle: an active comparison is switched off; otherwise CtySetDefaultOn fills in
            // default comparison dates and switches it on.
            if (ac.Equals("cty-comp"))
            {
                ViewToModel(httpReq);
                Rparam rparam = (Rparam)GetCurrob();
                if (rparam.IsCtycomp())
                {
                    rparam.SetCtycomp(false);
                    SetResponse(httpResp, this);
                    return true;
                }
                if (!CtySetDefaultOn(rparam))
                {
                    AddError("#notpossible", ":", "#compto");
                }

                SetResponse(httpResp, this);
                return true;
            }
            // Runs the report. Each failed check adds an error and re-renders the form without
            // saving. The parameters are saved and the report built only when every check passes.
            // The text after bgo- selects print when it is exactly print; anything else gives the
            // view format.
            if (ac.StartsWith("bgo-"))
            {
                ViewToModel(httpReq);
                if (IsError())
                {
                    SetResponse(httpResp, this);
                    return true;
                }
                Rparam rparam = (Rparam)GetCurrob();
                rparam.ToLog(rparam, ID, true);
                if (!CtyIsOk(rparam))
                {
                    AddError("#notpossible", ":", "#compto");
                    SetResponse(httpResp, this);
                    return true;
                }
                if (rparam.IsFromTo())
                {
                    // From–to mode needs both dates set and the start not after the end; other
                    // modes need only the end date. A missing date also restores both dates from
                    // the saved parameters.
                    if (rparam.GetRsdate() == DateTime.MinValue || rparam.GetRedate() == DateTime.MinValue)
                    {
                        AddError("#illegal", "#date");
                        ResetDates();
                        SetResponse(httpResp, this);
                        return true;
                    }

                    DateTime fd = rparam.GetRsdate();
                    if (fd.CompareTo(rparam.GetRedate()) > 0)
                    {
                        AddError("#fromdate", "#greater", "#than", "#todate");
                        SetResponse(httpResp, this);
                        return true;
                    }
                }
                else
                {
                    if (rparam.GetRedate() == DateTime.MinValue)
                    {
                        AddError("#illegal", "#date");
                        ResetDates();
                        SetResponse(httpResp, this);
                        return true;
                    }
                }
                // Saved only after validation, so rejected dates are never stored.
                SaveRparam();
                // Previous-year comparison needs a previous-year company. Without one the flag is
                // cleared; otherwise that company is populated before the report is built.
                if (rparam.IsRcomp())
                {
                    Company company = CompanySet.GetPrevYear(CompanySet.GetActiveCompany());
                    if (company == null)
                    {
                        rparam.SetRcomp(false);
                    }
                    else
                    {
                        CompanySet.GetInstance().PopulateCompany(company);
                    }
                }

                reportob = GetNewReport();

                if (ac[4..].Equals("print"))
                {
                    reportob.SetRformat(Report.RFORMAT_PRINT);
                }
                else
                {
                    reportob.SetRformat(Report.RFORMAT_VIEW);
                }
                reportob.Run();
                // Print output goes to acrprint. The report is handed over before Forward, and
                // acrprint is entered with s and comes back with return.
                if (reportob.IsPrint())
                {
                    Tclog.D(TAGx, "print");
                    var activityReportPrint = (ActivityReportPrint)ActivityManager.GetActivity("acrprint");
                    activityReportPrint.SetReport(reportob);
                    ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller("acrprint", "s", "return"));
                    Tclog.D(TAGx, "back from acrprint");
                    return true;
                }
                else
                {
                    Tclog.D(TAGx, "view");

                    // View output picks the activity by report id, with balance sheet and income
                    // statement sharing acrgroup. The chosen activity's common part receives the
                    // report and is remembered so that return can drop it.
                    string id = null;
                    switch (rparam.GetRid())
                    {
                        case Rparam.RID_JOURNAL: id = "acrjournal"; break;
                        case Rparam.RID_LEDGER: id = "acrledger"; break;
                        case Rparam.RID_TBALANCE: id = "acrtbalance"; break;
                        case Rparam.RID_BSHEET:
                        case Rparam.RID_INCOMEST:
                            id = "acrgroup";
                            break;
                        case Rparam.RID_CHARTOFA: id = "acrachart"; break;
                    }

                    var activity = ActivityManager.GetActivity(id);
                    activityReportCommon = activity.GetArc();
                    activityReportCommon.SetReport(reportob);

                    ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller(id, "s", "return"));
                    Tclog.D(TAGx, "back from report");

                    return true;
                }
            }
            return AcNotFound(httpResp);
        }

        /// <summary>
        /// Resolves one template placeholder to text. Base placeholders are tried first, and
        /// unknown names yield an empty string. Several branches change the current Rparam while
        /// rendering, so the order of placeholders in the template can matter.
        /// </summary>
        public string? TplCall(string param)
        {
            string TAGx = TAG + "/TplCall";
            Tclog.T(TAGx, "param=" + param);
            if (TplCallBase(param, out string? str))
                return str;
            if (param.Equals("errors"))
            {
                return "";
            }
            if (param.Equals("title"))
            {
                return CompanySet.GetActiveCompany().GetHedStr();
            }
            // Labels come from the Rparam view field with the same name. A trial balance relabels
            // rpacc as a print-name option.
            if (param.StartsWith("lb-"))
            {
                Rparam rparam = (Rparam)GetCurrob();
                if (param.Equals("lb-rpacc") && rparam.IsTbalance())
                {
                    return S.GetMessage("#print", "#name");
                }
                string str2 = param[3..];
                return rparam.GetViewLabel(Tcint.GetInt(rparam.GetViewFieldNo(rparam, str2)));
            }
            // Field values come from the Rparam view field with the same name, except for the
            // special cases below.
            if (param.StartsWith("fl-"))
            {
                var str2 = param[3..];
                Rparam rparam = (Rparam)GetCurrob();
                // Date fields return HTML attributes rather than a bare value: the date, plus min
                // and max set to the active fiscal year's start and end, which keeps the date
                // input inside that year.
                if (str2.Equals("rsdate") || str2.Equals("redate"))
                {
                    var valueDate = Tcdate.GetDateStr(str2.Equals("rsdate") ? rparam.GetRsdate() : rparam.GetRedate());
                    var vset = CompanySet.GetActiveCompany().GetVoucherSet();
                    var startDate = Tcdate.GetDateStr(vset.GetFYStartDate());
                    var endDate = Tcdate.GetDateStr(vset.GetFYEndDate());
                    Tclog.D(TAGx, "valueDate=" + valueDate + " startDate=" + startDate + " endDate=" + endDate);
                    return string.Format("value=\"{0}\" min=\"{1}\" max=\"{2}\"", valueDate, startDate, endDate);
                }
                // Clears the previous-year comparison whenever the active company has no previous
                // year, so a stale flag never shows as set.
                if (str2.Equals("rcomp"))
                {
                    if (!CompanySet.IsPrevYear(CompanySet.GetActiveCompany()))
                    {
                        rparam.SetRcomp(false);
                    }
                    return rparam.GetViewValue(Rparam.vi_rcomp);
                }
                // Clamps the level to the company's level count before rendering; the pcm-rtolevel
                // menu uses the same count.
                if (str2.Equals("rtolevel"))
                {
                    var clevel = CompanySet.GetActiveCompany().GetClnum();
                    if (rparam.GetRtolevel() > clevel)
                    {
                        rparam.SetRtolevel(clevel);
                    }
                    return rparam.GetViewValue(Rparam.vi_rtolevel);
                }
                return rparam.GetViewValue(Tcint.GetInt(rparam.GetViewFieldNo(rparam, str2)));
            }
            // Builds the month-step buttons for one date row: suffix s gives the start row
            // (numbers 1–4) and anything else the end row (5–8). Only the ±1 buttons are emitted;
            // 3, 4, 7 and 8 add nothing. A button is enabled while stepping stays inside the
            // fiscal year, compared as YYYYMM integers. With the start at 202401 and the year
            // starting at 202401, button 1 (−1) is rendered disabled.
            if (param.StartsWith("vis-bm-"))
            {
                Rparam rparam = (Rparam)GetCurrob();
                VoucherSet vset = CompanySet.GetActiveCompany().GetVoucherSet();
                int fromFY = vset.GetFYStartYYYYMM();
                int toFY = vset.GetFYEndYYYYMM();
                int fromr = Tcdate.GetYYYYMM(rparam.GetRsdate());
                int tor = Tcdate.GetYYYYMM(rparam.GetRedate());
                int k = param[7..].Equals("s") ? 1 : 5;
                var sb = new System.Text.StringBuilder();
                for (int ix = 0; ix < 4; ++k, ++ix)
                {
                    switch (k)
                    {
                        case 7:
                        case 8:
                            continue;
                        case 1:
                            sb.Append(fromr > fromFY ? BmEnabled(k) : BmDisabled());
                            continue;
                        case 2:
                            sb.Append(fromr < toFY ? BmEnabled(k) : BmDisabled());
                            continue;
                        case 5:
                            sb.Append(tor > fromFY ? BmEnabled(k) : BmDisabled());
                            continue;
                        case 6:
                            sb.Append(tor < toFY ? BmEnabled(k) : BmDisabled());
                            continue;
                    }
                }
                return sb.ToString();
            }
            // Numeric pick menus. The upper value of the rtolevel menu tracks the company's level
            // count.
            if (param.Equals("pcm-rtolevel"))
            {
                var clevel = CompanySet.GetActiveCompany().GetClnum();
                return new PickMenu("rtolevel", 1, clevel, 1).GetContent();
            }
            if (param.Equals("pcm-rfont"))
            {
                return new PickMenu("rfont", 6, 40, 1).GetContent();
            }
            if (param.Equals("pcm-rlpp"))
            {
                return new PickMenu("rlpp", 5, 100, 1).GetContent();
            }
            // In from mode the start date is forced to GetJan1 and its row is hidden; this happens
            // on every render.
            if (param.Equals("vis-rsdate"))
            {
                Rparam rparam = (Rparam)GetCurrob();
                if (rparam.IsFrom())
                {
                    rparam.SetRsdate(rparam.GetJan1());
                    return DisplayNone();
                }
                return "";
            }
            if (param.Equals("vis-rpacc"))
            {
                Rparam rparam = (Rparam)GetCurrob();
                if (rparam.IsJournal() || rparam.IsLedger() || rparam.IsChartofa())
                {
                    return DisplayNone();
                }
                return "";
            }
            // The previous-year comparison row shows only for balance sheet and income statement,
            // and only when the active company has a previous year.
            if (param.Equals("vis-rcomp"))
            {
                Rparam rparam = (Rparam)GetCurrob();
                if (rparam.IsJournal() || rparam.IsLedger() || rparam.IsTbalance() || rparam.IsChartofa())
                {
                    return DisplayNone();
                }
                if (!CompanySet.IsPrevYear(CompanySet.GetActiveCompany()))
                {
                    return DisplayNone();
                }
                return "";
            }
            // Hidden for journal, ledger, trial balance and chart of accounts.
            if (param.Equals("vis-rtolevel") || param.Equals("vis-rpacc") || param.Equals("vis-rpzero")
                       || param.Equals("vis-rcomp"))
            {
                Rparam rparam = (Rparam)GetCurrob();
                if ((rparam.IsJournal() || rparam.IsLedger() || rparam.IsTbalance() || rparam.IsChartofa()))
                {
                    return DisplayNone();
                }
                return "";
            }
            // This-year comparison placeholders. The whole block shows for income statement and
            // balance sheet. The income statement shows a start and an end comparison date, the
            // balance sheet only an end date. Unmatched cty- names return the hide style.
            if (param.StartsWith("cty-"))
            {
                Tclog.D(TAGx, "param=" + param);
                Rparam rparam = (Rparam)GetCurrob();
                if (param.Equals("cty-vis"))
                {
                    if (!rparam.IsIncomest() && !rparam.IsBsheet())
                    {
                        return DisplayNone();
                    }
                    return "";
                }
                if (param.Equals("cty-label"))
                {
                    return S.GetMessage("#compto", "#thisx", "#year");
                }
                // Shows a check mark as an HTML entity when the comparison is on, and a dash when
                // it is off.
                if (param.Equals("cty-comp"))
                {
                    if (!rparam.IsCtycomp())
                    {
                        return "-";
                    }
                    return "&#10003;";
                }
                if (param.StartsWith("cty-i"))
                {
                    if (param.Equals("cty-ivis"))
                    {
                        if (rparam.IsIncomest() && rparam.IsCtycomp())
                        {
                            return "";
                        }
                        return DisplayNone();
                    }
                    if (param.Equals("cty-isdate"))
                    {
                        var dateValue = rparam.GetCtysdate();
                        return GetCtyDateFld(rparam, dateValue);
                    }
                    if (param.Equals("cty-iedate"))
                    {
                        var dateValue = rparam.GetCtyedate();
                        return GetCtyDateFld(rparam, dateValue);
                    }
                }
                else if (param.StartsWith("cty-b"))
                {
                    if (param.Equals("cty-bvis"))
                    {
                        if (rparam.IsBsheet() && rparam.IsCtycomp())
                        {
                            return "";
                        }
                        return DisplayNone();
                    }
                    if (param.Equals("cty-bedate"))
                    {
                        var dateValue = rparam.GetCtyedate();
                        return GetCtyDateFld(rparam, dateValue);
                    }
                }
                return DisplayNone();
            }
            return "";
        }

        /// <summary>
        /// Same attribute string as the fl- date fields: the value, plus min and max set to the
        /// fiscal year bounds.
        /// </summary>
        private string GetCtyDateFld(Rparam rparam, DateTime valueDate)
        {
            string TAGx = TAG + "/GetCtyDateFld";
            var valueDateStr = Tcdate.GetDateStr(valueDate);
            var vset = CompanySet.GetActiveCompany().GetVoucherSet();
            var startDate = Tcdate.GetDateStr(vset.GetFYStartDate());
            var endDate = Tcdate.GetDateStr(vset.GetFYEndDate());
            Tclog.D(TAGx, "valueDate=" + valueDateStr + " startDate=" + startDate + " endDate=" + endDate);
            return string.Format("value=\"{0}\" min=\"{1}\" max=\"{2}\"", valueDateStr, startDate, endDate);
        }

        /// <summary>
        /// Shown for a step that would leave the fiscal year: it has no id and no click action.
        /// </summary>
        private string BmDisabled()
        {
            var title = S.Get("nothing");
            return "<div class=\"circle cs36 fs16\" title=\"" + title + "\">x</div>";
        }

        /// <summary>
        /// Clickable step button whose id and onclick value are bm-N, the form the bm- branch of
        /// ProcessReq parses. The label shows the month change that branch applies for the same
        /// number.
        /// </summary>
        private string BmEnabled(int bnum)
        {
            var val = "";
            switch (bnum)
            {
                case 1: val = "-1"; break;
                case 2: val = "+1"; break;
                case 3: val = "-12"; break;
                case 4: val = "+12"; break;
                case 5: val = "-1"; break;
                case 6: val = "+1"; break;
                case 7: val = "-12"; break;
                case 8: val = "+12"; break;
            }
            return $"<div class=\"circle cs36 fs16\" id=\"bm-{bnum}\" onclick=\"sbmnc('bm-{bnum}')\">{val}</div>";
        }

        /// <summary>
        /// Works on a copy so form edits leave the stored Rparam unchanged until SaveRparam. A
        /// trial balance with rpacc set and more than 40 lines per page is reset to the default
        /// lines per page.
        /// </summary>
        private void SetCurrent()
        {
            Tclog.D(TAG + "/SetCurrent", "v");
            RparamSet rparamSet = CompanySet.GetActiveCompany().GetRparamSet();
            SetCurrset(rparamSet);
            Rparam rparam = (Rparam)rparamSet.Get(Rparam.GetMapKey(rtype)).GetCopy();
            if (rparam.IsTbalance() && rparam.IsRpacc() && rparam.GetRlpp() > 40)
            {
                rparam.SetDefRlpp();
            }
            SetCurrob(rparam);
        }

        /// <summary>
        /// Restores both report dates from the stored Rparam with the same key, undoing the edits
        /// the form made to the copy.
        /// </summary>
        private void ResetDates()
        {
            Tclog.D(TAG + "/ResetDates", "v");
            RparamSet rparamSet = (RparamSet)GetCurrset();
            Rparam rparam = (Rparam)GetCurrob();
            Rparam drparam = (Rparam)rparamSet.Get(rparam.GetMapKey());
            rparam.SetRsdate(drparam.GetRsdate());
            rparam.SetRedate(drparam.GetRedate());
        }

        /// <summary>
        /// Copies the edited parameters into the stored Rparam with the same key and saves it.
        /// </summary>
        private void SaveRparam()
        {
            Tclog.D(TAG + "/SaveRparam", "v");
            RparamSet rparamSet = (RparamSet)GetCurrset();
            Rparam rparam = (Rparam)GetCurrob();
            Rparam drParam = (Rparam)rparamSet.Get(rparam.GetMapKey());
            drParam.SetFrom(rparam);
            drParam.Save();
        }

        /// <summary>
        /// Maps the report kind to its report class; balance sheet and income statement both use
        /// Group. Logs and returns null when nothing matches.
        /// </summary>
        private IReportob GetNewReport()
        {
            string TAGx = TAG + "/getNewReport";
            var rparam = (Rparam)GetCurrob();
            if (rparam.IsJournal())
            {
                return new Journal(this, rparam);
            }
            if (rparam.IsLedger())
            {
                return new Ledger(this, rparam);
            }
            if (rparam.IsTbalance())
            {
                return new Tbalance(this, rparam);
            }
            if (rparam.IsBsheet() || rparam.IsIncomest())
            {
                return new Group(this, rparam);
            }
            if (rparam.IsChartofa())
            {
                return new Achart(this, rparam);
            }
            else
            {
                Tclog.E(TAGx, "failed");
                return null;
            }
        }

        /// <summary>
        /// Delegates to the base and always reports the request as handled.
        /// </summary>
        public override bool Help(HttpReq httpReq, HttpResp httpResp)
        {
            Tclog.D(TAG + "/Help", "v");
            base.Help(httpReq, httpResp);
            return true;
        }

        /// <summary>
        /// Delegates to the base and always reports the request as handled.
        /// </summary>
        public override bool Refresh(HttpReq httpReq, HttpResp httpResp)
        {
            Tclog.D(TAG + "/Refresh", "v");
            base.Refresh(httpReq, httpResp);
            return true;
        }

        /// <summary>
        /// Fills in default comparison dates and turns the this-year comparison on. It also turns
        /// the previous-year comparison off, since CtyIsOk rejects the two together. Months come
        /// from GetMonthInt112 for the report start and end, and range is their difference.
        /// </summary>
        private bool CtySetDefaultOn(Rparam rparam)
        {
            string TAGx = TAG + "/CtySetDefaultOn";
            Tclog.D(TAGx, "v");
            DateTime sdate = rparam.GetRsdate();
            DateTime edate = rparam.GetRedate();
            Tclog.D(TAGx, "sdate=" + Tcdate.GetDateStr(sdate) + " edate=" + Tcdate.GetDateStr(edate));

            int ix0 = Tcdate.GetMonthInt112(sdate);
            int ix1 = Tcdate.GetMonthInt112(edate);
            int range = ix1 - ix0;

            if (rparam.IsIncomest())
            {
                // The default comparison runs from GetJan1 to the end of that month.
                DateTime ctysdate = rparam.GetJan1();
                DateTime ctyedate = Tcdate.GetLastOfMonth(ctysdate);
                // When both months are after January and the start month minus the range is above
                // 1, the comparison covers the same span just before the report. Months 7 to 9
                // give range 2 and 7−2=5, so it ends the day before the start and begins on the
                // first of the month two months earlier: April through June.
                if (Tcdate.GetMonthInt112(sdate) > 1 && Tcdate.GetMonthInt112(edate) > 1 && (ix0 - range) > 1)
                {
                    ctyedate = Tcdate.AddDateByDays(sdate, -1);
                    ctysdate = Tcdate.GetFirstDayOfMonth(Tcdate.AddDateByMonths(ctyedate, -range));
                }
                Tclog.D(TAGx, "ctysdate=" + Tcdate.GetDateStr(ctysdate) + " ctyedate=" + Tcdate.GetDateStr(ctyedate));
                rparam.SetRcomp(false);
                rparam.SetCtycomp(true);
                rparam.SetCtysdate(ctysdate);
                rparam.SetCtyedate(ctyedate);
            }
            else
            {
                // Balance sheet: the end date's month-day part, the date string from position 5,
                // decides. A quarter end moves the comparison end back three months to that
                // month's last day, so 06-30 gives 03-31. Otherwise the comparison end is the last
                // day of the previous month, or GetJan1 when the end is in January. The comparison
                // start is the report start.
                var y = Tcdate.GetDateStr(edate).Substring(5);
                if (y.Equals("12-31") || y.Equals("09-30") || y.Equals("06-30") || y.Equals("03-31"))
                {
                    rparam.SetCtyedate(Tcdate.GetLastOfMonth(Tcdate.AddDateByMonths(edate, -3)));
                }
                else
                {
                    if (ix1 == 1)
                    {
                        rparam.SetCtyedate(rparam.GetJan1());
                    }
                    else
                    {
                        rparam.SetCtyedate(Tcdate.GetLastOfMonth(Tcdate.AddDateByMonths(edate, -1)));
                    }
                }
                rparam.SetCtysdate(sdate);
                Tclog.D(TAGx, "ctysdate=" + Tcdate.GetDateStr(rparam.GetCtysdate()) + " ctyedate=" + Tcdate.GetDateStr(rparam.GetCtyedate()));

                rparam.SetRcomp(false);
                rparam.SetCtycomp(true);
            }
            return true;
        }

        /// <summary>
        /// Only income statement and balance sheet with the this-year comparison on are checked,
        /// and combining it with the previous-year comparison fails. An income statement needs
        /// comparison start ≤ comparison end &lt; report start ≤ report end, so the comparison lies
        /// wholly before the report. A balance sheet needs only the comparison end before the
        /// report end.
        /// </summary>
        private bool CtyIsOk(Rparam rparam)
        {
            Tclog.D(TAG + "/CtyIsOk", "v");
            if (!rparam.IsIncomest() && !rparam.IsBsheet())
            {
                return true;
            }
            if (!rparam.IsCtycomp())
            {
                return true;
            }
            if (rparam.IsRcomp())
            {
                return false;
            }
            DateTime rsdate = rparam.GetRsdate();
            DateTime redate = rparam.GetRedate();

            DateTime sdate = rparam.GetCtysdate();
            DateTime edate = rparam.GetCtyedate();

            if (rparam.IsIncomest())
            {
                return sdate.CompareTo(edate) <= 0 && edate.CompareTo(rsdate) < 0 && rsdate.CompareTo(redate) <= 0;
            }
            else
            {
                return edate.CompareTo(redate) < 0;
            }
        }

        /// <summary>
        /// Comparison dates are parsed before the base copies the rest of the form, and only for
        /// the comparison fields the current report type shows.
        /// </summary>
        public override void ViewToModel(HttpReq httpReq)
        {
            Tclog.D(TAG + "/ViewToModel", "v");
            var rparam = (Rparam)GetCurrob();
            if (rparam.IsCtycomp())
            {
                if (rparam.IsIncomest())
                {
                    ParseCtyDate(rparam, httpReq, "ctyisdate", "ctysdate");
                    ParseCtyDate(rparam, httpReq, "ctyiedate", "ctyedate");
                }
                else if (rparam.IsBsheet())
                {
                    ParseCtyDate(rparam, httpReq, "ctybedate", "ctyedate");
                }
            }
            base.ViewToModel(httpReq);
        }

        /// <summary>
        /// An absent field leaves the Rparam untouched, and an empty or unparsable one adds an
        /// error and also leaves it untouched. A target name starting with ctys sets the start
        /// date; any other name sets the end date.
        /// </summary>
        private void ParseCtyDate(Rparam rparam, HttpReq httpReq, string fieldname, string toname)
        {
            string str = httpReq.GetFieldValue(fieldname);
            if (str != null)
            {
                DateTime dateValue = DateTime.MinValue;
                if (!Tcstr.IsEmpty(str))
                {
                    dateValue = Tcdate.ParseDate(str);
                }
                if (dateValue == DateTime.MinValue)
                {
                    AddError("#illegal", "#compto", "#date");
                    return;
                }
                if (toname.StartsWith("ctys"))
                {
                    rparam.SetCtysdate(dateValue);
                }
                else
                {
                    rparam.SetCtyedate(dateValue);
                }
            }
        }
    }
}

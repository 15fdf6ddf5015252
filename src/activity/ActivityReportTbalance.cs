/*
 * Displays a trial balance as a header row followed by one template row per report row. Clicking
 * an account row builds a ledger for that account and hands it to the ledger activity. TplCall
 * "rowlist" first renders the item template with isHeader set, so the item calls return column
 * titles. It then renders the same template once per row with tbalanceRow and itemix set. Other
 * ActivityReportCommon actions and template values are delegated to arc before the local checks
 * run.
 */
using System.Text;
using draterel.data;
using draterel.http;
using draterel.report;
using draterel.util;

namespace draterel.activity;

public class ActivityReportTbalance : ActivityBase, IActivityob, ITplCall
{
    public const string ID = "acrtbalance";
    private static readonly string TAG = "ActivityReportTbalance";

    private readonly ActivityReportCommon arc;

    public const string ITEMID = "acrtbalance-item";
    private int itemix;

    private TbalanceRow tbalanceRow;
    /// <summary>
    /// True only while the header row renders. It makes the same item template return column titles
    /// instead of row values.
    /// </summary>
    private bool isHeader;

    private IReportob Reportob { get { return arc.Reportob; } }

    //====
    public ActivityReportTbalance() : base(ID, "acreport", "report")
    {
        SetActivity(this);
        arc = new ActivityReportCommon(this);
        this.RePopulate();
    }

    //====
    public void RePopulate()
    {
        Tclog.D(TAG + "/RePopulate", "v");
    }

    //====
    public override IDataob GetDbDataob()
    {
        return CompanySet.GetInstance().Get(GetCurrob().GetMapKey());
    }

    //====
    public override bool ProcessReq(string callerid, HttpReq httpReq, HttpResp httpResp, string ac)
    {
        string TAG2 = TAG + "/ProcessReq";
        this.ac = ac;
        Tclog.D(TAG2, "ac=" + ac);

        // first check base.ProcessReq for ac handling in baseclass
        if (base.ProcessReq(callerid, httpReq, httpResp, ac)) return true;

        // check if ac handled by ActivityReportCommon
        if (arc.ProcessReq(callerid, httpReq, httpResp, ac)) return true;

        if (IsAcS())
        {
            SetResponse(httpResp, this);
            return true;
        }

        if (ac.Equals("ret-voucher"))
        {
            SetResponse(httpResp, this);

            arc.returnInProgress = false;
            return true;
        }

        if (ac.StartsWith("row-"))
        {
            // A bare "row-" with no number does not drill down. It only redisplays this page.
            if (ac.Length > 4)
            {
                int ix = Tcint.GetInt(ac.Substring(4));
                tbalanceRow = (TbalanceRow)Reportob.GetRows()[ix];
                Tclog.D(TAG2, "ix=" + ix.ToString());
                Account account = tbalanceRow.GetAccount();
                // Rows without an account (such as the total row) are not drill-down targets.
                if (account != null)
                {
                    Tclog.D(TAG2, "account=" + account.GetMapKey());
                    // Starts from the active company's stored ledger parameters, taken with
                    // GetCopy. The date range and sub-type are then overridden for this one
                    // account.
                    Rparam lparam = (Rparam)CompanySet.GetActiveCompany().GetRparamSet().Get(Rparam.GetMapKey(Rparam.RID_LEDGER)).GetCopy();
                    // The ledger runs from the trial balance's GetJan1 date to its end date, so
                    // its entries lead up to the clicked balance.
                    lparam.SetRsdate(Reportob.GetRparam().GetJan1());
                    lparam.SetRedate(Reportob.GetRparam().GetRedate());
                    lparam.SetSubType(2);
                    // The sub-data text is what ActivityReportLedger appends to its "title2" for
                    // ledger sub-type reports.
                    lparam.SetSubData(account.GetAname() + " " + GetMoney(tbalanceRow.GetBalance()));
                    Ledger led = new Ledger(this, lparam);
                    Tclog.D(TAG2, "view");
                    led.SetRformat(Report.RFORMAT_VIEW);
                    account.AddRepAlist(account);
                    led.Run(Reportob, account);
                    // Gives the new ledger to the ledger activity's shared state so its rowlist
                    // renders it. The Caller's "grpl" starts that activity's view branch.
                    ActivityManager.GetActivity(ActivityReportLedger.ID).GetArc().SetReport(led);
                    ActivityManager.ForwardToTab(ID, httpReq, httpResp, new ActivityManager.Caller(ActivityReportLedger.ID, "grpl", "return"));
                    // After the forward returns, the response is cleared, and this activity is set
                    // as the response below.
                    httpResp.Clear();
                    Tclog.D(TAG2, "back from ledger");
                }
            }
            SetResponse(httpResp, this);
            return true;
        }

        return AcNotFound(httpResp);
    }

    //====
    public string TplCall(string param)
    {
        string TAG2 = TAG + "/TplCall";
        Tclog.T(TAG2, "param=" + param);
        string result;

        if (TplCallBase(param, out result)) return result;

        result = arc.TplCall(param);
        if (result != null) return result;

        if (param.Equals("rowlist"))
        {
            StringBuilder sb = new StringBuilder();
            isHeader = true;
            // A horizontal rule goes above the header row.
            sb.Append("<hr id=\"hr1\" />");
            sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID + ".html", this));
            isHeader = false;

            itemix = 0;
            while (itemix < Reportob.GetRows().Count)
            {
                Tclog.D(TAG2, "itemix=" + itemix.ToString());
                tbalanceRow = (TbalanceRow)Reportob.GetRows()[itemix];
                sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID + ".html", this));
                itemix++;
            }
            return sb.ToString();
        }

        if (param.StartsWith("item-"))
        {
            if (isHeader)
            {
                if (param.Equals("item-vrowno")) return "0";
                if (param.Equals("item-anum")) return S.Get("account");
                if (param.Equals("item-aname")) return S.Get("name");
                if (param.Equals("item-debit")) return S.Get("debit");
                if (param.Equals("item-credit")) return S.Get("credit");
                if (param.Equals("item-balance")) return S.Get("balance");
            }
            else
            {
                // Row number comes from the row's own index, not from itemix. It is returned only
                // when a row has been set.
                if (param.Equals("item-rowno") && tbalanceRow != null) return Tcint.GetStr(tbalanceRow.GetIndex());
                // Shading comes from the row's IsEven. Odd rows give "1", even rows "0".
                if (param.Equals("item-vrowno")) { if (!tbalanceRow.IsEven()) return "1"; else return "0"; }
                // Non-account rows show Σ in the number column and the "total" text in the name
                // column.
                if (param.Equals("item-anum")) { if (!tbalanceRow.IsAccountRow()) return "&#931;"; else return tbalanceRow.GetAccount().GetAnum(); }
                if (param.Equals("item-aname")) { if (!tbalanceRow.IsAccountRow()) return S.Get("total"); else return tbalanceRow.GetAccount().GetAname(); }
                if (param.Equals("item-debit")) return GetMoney(tbalanceRow.GetDebit());
                if (param.Equals("item-credit")) return GetMoney(tbalanceRow.GetCredit());
                if (param.Equals("item-balance")) return GetMoney(tbalanceRow.GetBalance());
            }
        }

        // Hides the account name column unless the current object, cast to Rparam, has IsRpacc
        // set.
        if (param.Equals("vis-aname"))
        {
            if (!((Rparam)GetCurrob()).IsRpacc())
                return DisplayNone();
            else
                return "";
        }
        return "";
    }

    //====
    public override ActivityReportCommon GetArc()
    {
        return arc;
    }

    //====
    public override bool Help(HttpReq httpReq, HttpResp httpResp)
    {
        Tclog.D(TAG + "/Help", "v");
        base.Help(httpReq, httpResp);
        return true;
    }

    //====
    public override bool Refresh(HttpReq httpReq, HttpResp httpResp)
    {
        Tclog.D(TAG + "/Refresh", "v");
        base.Refresh(httpReq, httpResp);
        return true;
    }
}

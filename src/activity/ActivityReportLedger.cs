/*
 * Displays a ledger report as HTML rows and turns a click on an entry row into a jump to the
 * voucher that row came from. Each request goes first to the base class, then to the shared
 * ActivityReportCommon, and only then to the actions handled here. TplCall "rowlist" walks the
 * report rows and asks the template manager for one item template per row. While each template
 * renders, it calls back into TplCall with "item-" parameters. Those calls read the fields
 * ledgerRow, itemix, vrowno and isBalanceRow, so the fields hold the row that is being rendered at
 * that moment.
 */
using System.Text;
using draterel.data;
using draterel.http;
using draterel.report;
using draterel.util;

namespace draterel.activity;

public class ActivityReportLedger : ActivityBase, IActivityob, ITplCall
{
    public const string ID = "acrledger";
    private static readonly string TAG = "ActivityReportLedger";

    private readonly ActivityReportCommon arc;

    /// <summary>
    /// Template for account opening rows and for the total opening row. ITEMID2 is the template for
    /// every other kind of row.
    /// </summary>
    public const string ITEMID1 = "acrledger-account-item";
    public const string ITEMID2 = "acrledger-voucher-item";
    /// <summary>
    /// Index of the row being rendered. It is written into each entry row's onclick as
    /// "row-&lt;itemix&gt;", so a later click can find the same element in Reportob.GetRows().
    /// </summary>
    private int itemix;
    /// <summary>
    /// Shading value that alternates by account block rather than by row. Every row of the first
    /// account gets 0, every row of the second gets 1, and so on.
    /// </summary>
    private int vrowno;

    private LedgerRow ledgerRow;
    /// <summary>
    /// A voucher balance row is rendered twice. False selects the first pass (▲ with the debit and
    /// credit sums), true selects the second (Σ with their difference).
    /// </summary>
    private bool isBalanceRow;

    private IReportob Reportob { get { return arc.Reportob; } }

    //====
    public ActivityReportLedger() : base(ID, "acreport", "report")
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

        // Marks this activity as the response, then passes the file path returned by WriteViewFile
        // to Tcsystem.StartByAssoc.
        if (ac.Equals("grpl"))
        {
            SetResponse(httpResp, this);

            Tcsystem.StartByAssoc(Reportob.WriteViewFile(httpResp));
            return true;
        }

        if (ac.Equals("ret-voucher"))
        {
            SetResponse(httpResp, this);

            // The voucher activity comes back here with this action, which ends the return state
            // set by the "row-" branch.
            arc.returnInProgress = false;
            return true;
        }

        if (ac.StartsWith("row-"))
        {
            // Before leaving, stores the form's "bst" value in the shared report state, with 0
            // passed to Tcint.GetInt as the fallback.
            arc.scrollPos = Tcint.GetInt(httpReq.GetFieldValue("bst"), 0);
            arc.returnInProgress = true;
            Tclog.D(TAG2, "scrollPos=" + arc.scrollPos.ToString());

            // Takes the number after "row-". For "row-12", Substring(4) gives "12", which is used
            // as an index into the same row list that rowlist rendered.
            int ix = Tcint.GetInt(ac.Substring(4));
            ledgerRow = (LedgerRow)Reportob.GetRows()[ix];
            // Only entry rows lead to a voucher. Opening, balance and total rows simply redisplay
            // this page.
            if (ledgerRow.IsEntryRow())
            {
                httpResp.AddPassField("vkey", ledgerRow.GetVoucher().GetMapKey());
                httpResp.AddPassField("ekey", ledgerRow.GetEntry().GetMapKey().ToString());
                // The voucher and entry keys travel as pass fields. The Caller's "ret-voucher" is
                // the action that brings control back to the branch above.
                ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller("acvoucher2", "goto", "ret-voucher"));
                return true;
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

        // For ledger sub-type reports, the sub-data (for example the account name and balance set
        // by the trial balance drill-down) is appended to the "title2" text returned by arc.
        if (Reportob.GetRparam().IsSubTypeLedger() && param.Equals("title2"))
            result = result + " / " + Reportob.GetRparam().GetSubData();

        if (result != null) return result;

        if (param.Equals("rowlist"))
        {
            StringBuilder sb = new StringBuilder();
            // Counts account blocks, including the total block. Each opening row reads the count
            // for vrowno and then increments it: first block 0, second 1, third 0.
            int accountix = 0;
            itemix = 0;
            while (itemix < Reportob.GetRows().Count)
            {
                Tclog.T(TAG2, "itemix=" + itemix.ToString());
                ledgerRow = (LedgerRow)Reportob.GetRows()[itemix];
                // Rows split into per-account rows and grand-total rows. Each group has its own
                // opening, entry and balance variants.
                if (!ledgerRow.IsTotalRow())
                {
                    if (ledgerRow.IsAccountOpenRow())
                    {
                        vrowno = ((accountix++ % 2 != 0) ? 1 : 0);
                        sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID1 + ".html", this));
                    } else if (ledgerRow.IsEntryRow())
                    {
                        sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID2 + ".html", this));
                    } else  // voucher balance row
                    {
                        // Renders ITEMID2 twice for the same row, first the ▲ sums and then the Σ
                        // difference. isBalanceRow tells the two item passes apart.
                        isBalanceRow = false;
                        sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID2 + ".html", this));
                        isBalanceRow = true;
                        sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID2 + ".html", this));
                    }
                }
                else
                {
                    if (ledgerRow.IsTotalOpenRow())
                    {
                        vrowno = ((accountix++ % 2 != 0) ? 1 : 0);
                        sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID1 + ".html", this));
                    } else if (ledgerRow.IsTotalEntryRow())
                    {
                        sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID2 + ".html", this));
                    } else  // balance row
                    {
                        sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID2 + ".html", this));

                        // After the total balance row, a horizontal rule closes the report body.
                        sb.Append("<hr id=\"hr2\" />");
                    }
                }
                itemix++;
            }
            return sb.ToString();
        }

        if (param.StartsWith("item-"))
        {
            if (param.Equals("item-vrowno")) return vrowno.ToString();
            if (param.Equals("item-rowno")) return itemix.ToString();

            // The branch chosen here must match the one rowlist chose for the same row, because
            // both test the same ledgerRow.
            if (!ledgerRow.IsTotalRow()) // Open or Entry or balance
            {
                if (ledgerRow.IsAccountOpenRow()) // account row
                {
                    if (param.Equals("item-anum")) return ledgerRow.GetAccount().GetAnum();
                    if (param.Equals("item-aname")) return ledgerRow.GetAccount().GetAname();
                    if (param.Equals("item-dr")) return arc.GetMoney(ledgerRow.GetAccount().GetCdebit());
                    if (param.Equals("item-cr")) return arc.GetMoney(ledgerRow.GetAccount().GetCcredit());
                    // Item parameters an opening row does not handle fall through to the empty
                    // string at the end of this branch.
                    if (param.Equals("item-note")) return ""; // no comment for open rows
                }
                else if (ledgerRow.IsEntryRow())
                {
                    Voucher voucher = ledgerRow.GetVoucher();
                    Entry entry = ledgerRow.GetEntry();
                    // Template onclick that submits "row-<itemix>", the action handled in
                    // ProcessReq.
                    if (param.Equals("item-onclick")) return "onclick=\"sbmnc('row-" + itemix.ToString() + "')\"";
                    if (param.Equals("item-id")) return voucher.GetVnum().ToString();
                    if (param.Equals("item-dr")) return GetMoney(entry.GetEdebit());
                    if (param.Equals("item-cr")) return GetMoney(entry.GetEcredit());
                    // Printed output uses the shorter month/day form, and the screen view uses the
                    // full date string.
                    if (param.Equals("item-date")) { if (arc.printInProgress) return Tcdate.GetMMDD(voucher.GetVdate()); else return Tcdate.GetDateStr(voucher.GetVdate()); }
                    if (param.Equals("item-note"))
                    {
                        // Joins the two notes. With voucher note "Rent" and entry note "March" the
                        // result is "Rent/March". If either note is empty, only the other one is
                        // shown.
                        if (Tcstr.IsEmpty(voucher.GetVnote())) return entry.GetEnote();
                        if (Tcstr.IsEmpty(entry.GetEnote())) return voucher.GetVnote();
                        return voucher.GetVnote() + "/" + entry.GetEnote();
                    }
                }
                else // voucher balance row
                {
                    if (!isBalanceRow)
                    {
                        // First pass: ▲ marker with the debit and credit totals in their own
                        // columns.
                        if (param.Equals("item-id")) return "&#9650;"; // ▲
                        if (param.Equals("item-dr")) return GetMoney(ledgerRow.GetDebit());
                        if (param.Equals("item-cr")) return GetMoney(ledgerRow.GetCredit());
                        return "";
                    }
                    else
                    {
                        if (param.Equals("item-id")) return "&#931;"; // Σ
                        // Second pass: the net amount goes in the credit column. Debit 500 and
                        // credit 300 give 200.
                        if (param.Equals("item-cr")) return GetMoney(ledgerRow.GetDebit() - ledgerRow.GetCredit());
                        return "";
                    }
                }
                return "";
            }
            else // Total rows
            {
                if (ledgerRow.IsTotalOpenRow())
                {
                    if (param.Equals("item-anum")) return S.Get("total");
                    if (param.Equals("item-dr")) return GetMoney(ledgerRow.GetDebit());
                    if (param.Equals("item-cr")) return GetMoney(ledgerRow.GetCredit());
                    if (param.Equals("item-note")) return S.Get("openingbalance");
                }
                else if (ledgerRow.IsTotalEntryRow())
                {
                    if (param.Equals("item-dr")) return GetMoney(ledgerRow.GetDebit());
                    if (param.Equals("item-cr")) return GetMoney(ledgerRow.GetCredit());
                    if (param.Equals("item-note")) return S.Get("entries");
                }
                else
                { // TotalBalanceRow
                    if (param.Equals("item-id")) return "&#9650;"; // ▲
                    if (param.Equals("item-dr")) return GetMoney(ledgerRow.GetDebit());
                    if (param.Equals("item-cr")) return GetMoney(ledgerRow.GetCredit());
                    if (param.Equals("item-note"))
                    {
                        // The closing balance note depends on how the ledger was opened. From a
                        // group, its sign follows the type of the clicked account. From the trial
                        // balance, it is always debit minus credit.
                        if (Reportob.GetRparam().IsSubTypeLedgerFromGroup())
                        {
                            Account account = ((Ledger)Reportob).GetClickedAccount();
                            // For liability or IsIncomest accounts the balance is credit minus
                            // debit: credit 900 and debit 400 give 500. For every other account it
                            // is debit minus credit.
                            long bal = account.IsLiability() || account.IsIncomest() ? ledgerRow.GetCredit() - ledgerRow.GetDebit() : ledgerRow.GetDebit() - ledgerRow.GetCredit();
                            return "<b>" + S.Get("closingbalance") + " " + GetMoney(bal) + "</b>";
                        }
                        else if (Reportob.GetRparam().IsSubTypeLedgerFromTbalance())
                        {
                            long bal = ledgerRow.GetDebit() - ledgerRow.GetCredit();
                            return "<b>" + S.Get("closingbalance") + " " + GetMoney(bal) + "</b>";
                        }
                        else
                            return S.Get("closingbalance");
                    }
                }
                return "";
            }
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

/*
 * Produces a ledger report. Each account gets an opening row, one row per entry whose voucher date
 * lies in the report range, and a closing row; three total rows for opening, entries and closing
 * follow. Run copies the company's accounts and vouchers and attaches entries to the accounts.
 * ResetDateRange then computes period balances, builds the rows and renders them as print lines
 * and CSV lines. The two-argument Run builds rows for one clicked account's list instead, reusing
 * the calling report's vouchers, and renders nothing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using draterel.activity;
using draterel.data;

using draterel.util;

namespace draterel.report;

public class Ledger : Report, IReportob
{
    private static readonly String TAG = "Ledger";
    /// <summary>
    /// Set only by the two-argument Run and read back through GetClickedAccount.
    /// </summary>
    Account clickedAccount;

    public Ledger(IActivityob activity, Rparam rparam)
        : base(activity, rparam)
    {
    }
    
    public void Run()
    {
        Tclog.D(TAG + "/run", "v");
        InitCompany(GetRparam());
        ResetDateRange();
    }

    /// <summary>
    /// Each account in ixaccount.GetRepAlist() first gets its C balances copied from its A
    /// balances. It is listed when it has a non-empty entry list or a non-zero A debit or credit. A
    /// null list still produces the three total rows.
    /// </summary>
    public void Run(IReportob callreportob, Account ixaccount)
    {
        String _TAG = TAG + "/run2";
        Tclog.D(_TAG, "v");
        this.clickedAccount = ixaccount;
        this.voucherSet = callreportob.GetVoucherSet();
        SetRparam(GetRparam());
        RowsStart();
        if (ixaccount.GetRepAlist() != null)
        {
            foreach (Account account in ixaccount.GetRepAlist())
            {
                // The opening row in print and CSV reads GetCdebit and GetCcredit, so the A values
                // are copied there.
                account.SetCdebit(account.GetAdebit());
                account.SetCcredit(account.GetAcredit());
                List<Entry> elist = account.GetRepElist();
                if ((elist != null && elist.Count != 0) || (account.GetAdebit() != 0 || account.GetAcredit() != 0))
                {
                    ToggleEven();
                    LedgerRow accountRow = (LedgerRow)sum.OnAccountOpen(new
                        LedgerRow(this, LedgerRow.ROWTYPE_ACCOUNTOPEN, account, null, null));
                    if (elist != null)
                    {
                        accountRow.SetEntryList(elist);
                        foreach (Entry entry in elist)
                        {
                            Voucher voucher = entry.GetVoucher(voucherSet);
                            sum.OnEntry(new LedgerRow(this, LedgerRow.ROWTYPE_ENTRY, account, voucher, entry));
                        }
                    }

                    sum.OnAccountClose(new LedgerRow(this, LedgerRow.ROWTYPE_ACCOUNTCLOSE, account, null, null));
                }
            }
        }

        ToggleEven();
        sum.OnTotalOpen(new LedgerRow(this, LedgerRow.ROWTYPE_TOTALOPEN, null, null, null));
        sum.OnTotalEntry(new LedgerRow(this, LedgerRow.ROWTYPE_TOTALENTRY, null, null, null));
        sum.OnTotalClose(new LedgerRow(this, LedgerRow.ROWTYPE_TOTALCLOSE, null, null, null));
        RowsEnd();
        Tclog.D(_TAG, "-");
    }

    public Account GetClickedAccount()
    {
        return clickedAccount;
    }
    
    public void InitCompany(Rparam rparam)
    {
        String _TAG = TAG + "/reinit";
        Tclog.D(_TAG, "x");
        SetRparam(rparam);

        Company company = GetRparam().GetParentCompany();
        // Both sets are copied. AddEntries runs after sorting, so it receives the vouchers in
        // ascending order.
        this.accountSet = company.GetAccountSet().GetCopy();
        this.voucherSet = company.GetVoucherSet().GetCopy();
        this.voucherSet.SetReverseOrder(false);
        this.voucherSet.Sort(); // since copy VoucherSet is unsorted

        this.accountSet.AddEntries(voucherSet);
        Tclog.D(_TAG, "voucherSet size=" + voucherSet.GetSize());
    }

    public void ResetDateRange()
    {
        Tclog.D(TAG + "/reset", "x");

        // Balances are recalculated for the current range before the rows are built, because the
        // inclusion test and the opening row read GetCdebit and GetCcredit.
        accountSet.CalcCbalances(GetRparam(), voucherSet);

        CreateRows();
        if (IsPrint())
        {
            Print();
        }
        else
        {
            View();
        }

        Csv();
    }

    private void CreateRows()
    {
        String _TAG = TAG + "/createRows";
        Tclog.D(_TAG, "x");
        RowsStart();
        foreach (Account account in accountSet.GetList())
        {
            List<Entry> entryList = GetEntryList(account.GetEntrySet(), voucherSet);

            // A null entryList means no entries fall in the range. An account is therefore skipped
            // only when it has no such entries and both C balances are zero. An account whose
            // entries all lie outside the range but whose C debit is 100 still gets opening and
            // closing rows.
            if ((entryList != null) || (account.GetCdebit() != 0 || account.GetCcredit() != 0))
            {
                ToggleEven();
                LedgerRow accountRow = (LedgerRow)sum.OnAccountOpen(new
                    LedgerRow(this, LedgerRow.ROWTYPE_ACCOUNTOPEN, account, null, null));
                if (entryList != null)
                {
                    accountRow.SetEntryList(entryList);
                    foreach (Entry entry in entryList)
                    {
                        Voucher voucher = entry.GetVoucher(voucherSet);
                        sum.OnEntry(new LedgerRow(this, LedgerRow.ROWTYPE_ENTRY, account, voucher, entry));
                    }
                }

                sum.OnAccountClose(new LedgerRow(this, LedgerRow.ROWTYPE_ACCOUNTCLOSE, account, null, null));
            }
        }

        ToggleEven();
        sum.OnTotalOpen(new LedgerRow(this, LedgerRow.ROWTYPE_TOTALOPEN, null, null, null));
        sum.OnTotalEntry(new LedgerRow(this, LedgerRow.ROWTYPE_TOTALENTRY, null, null, null));
        sum.OnTotalClose(new LedgerRow(this, LedgerRow.ROWTYPE_TOTALCLOSE, null, null, null));
        RowsEnd();
        Tclog.D(_TAG, "-");
    }

    /// <summary>
    /// Returns null, not an empty list, for a missing or empty entry set and when no entry's
    /// voucher date falls in the range; CreateRows tests for exactly this null.
    /// </summary>
    private List<Entry> GetEntryList(EntrySet entrySet, VoucherSet voucherSet)
    {
        if (entrySet == null || entrySet.GetSize() == 0)
        {
            return null;
        }

        List<Entry> entryList = new List<Entry>();
        foreach (Entry entry in entrySet.GetList())
        {
            if (Tcdate.Between(entry.GetVoucher(voucherSet).GetVdate(), GetRparam().GetRsdate(),
                    GetRparam().GetRedate()))
            {
                entryList.Add(entry);
            }
        }

        return (entryList.Count == 0) ? null : entryList;
    }

    private void Csv()
    {
        String _TAG = TAG + "/csv";
        Tclog.D(_TAG, "x");
        if (GetCsvLines().Count > 0)
        {
            Tclog.D(_TAG, "already done");
            return;
        }

        // Line codes: "A" for opening (account number and C balances), plain entry values for
        // entries, and "C" for closing (account number, debit and credit). The three total rows
        // use "TO", "TE" and "TC", each with debit and credit.
        foreach (LedgerRow row in GetRows())
        {
            if (row.IsAccountOpenRow())
            {
                AddLineCsv(new String[][]
                {
                    new String[] { "A", row.GetAccount().GetAnum(), GetMoneyCsv(row.GetAccount().GetCdebit()),
                        GetMoneyCsv(row.GetAccount().GetCcredit()) }
                });
            }
            else if (row.IsEntryRow())
            {
                AddLineCsv(new String[][] { row.GetEntry().GetCsvValues() });
            }
            else if (row.IsAccountCloseRow())
            {
                AddLineCsv(new String[][]
                {
                    new String[] { "C", row.GetAccount().GetAnum(), GetMoneyCsv(row.GetDebit()), GetMoneyCsv(row.GetCredit()) }
                });
            }
            else if (row.IsTotalOpenRow())
            {
                AddLineCsv(new String[][] { new String[] { "TO", GetMoneyCsv(row.GetDebit()), GetMoneyCsv(row.GetCredit()) } });
            }
            else if (row.IsTotalEntryRow())
            {
                AddLineCsv(new String[][] { new String[] { "TE", GetMoneyCsv(row.GetDebit()), GetMoneyCsv(row.GetCredit()) } });
            }
            else // TotalCLoseRow
            {
                AddLineCsv(new String[][] { new String[] { "TC", GetMoneyCsv(row.GetDebit()), GetMoneyCsv(row.GetCredit()) } });
            }
        }
    }

    private void View()
    {
    }

    private void Print()
    {
        String _TAG = TAG + "/print";
        Tclog.D(_TAG, "x");
        LinesStart();
        foreach (LedgerRow row in GetRows())
        {
            if (row.IsAccountOpenRow())
            {
                // Passes 2 plus the number of in-range entries stored on the opening row. Accounts
                // listed only for their balance pass 2.
                PageControl(2 + row.GetEntryListSize());
                PrintAccountOpen(row);
            }
            else if (row.IsEntryRow())
            {
                PrintEntry(row);
            }
            else if (row.IsAccountCloseRow())
            {
                PrintAccountClose(row);
            }
            else if (row.IsTotalOpenRow())
            {
                PrintTotalOpen(row);
            }
            else if (row.IsTotalEntryRow())
            {
                PrintTotalEntry(row);
            }
            else // TOTALCLOSE
            {
                PrintTotalClose(row);
            }
        }

        LinesEnd();
        Tclog.D(_TAG, "lines.Count=" + GetLines().Count);
    }

    public override void Header()
    {
        AddPrintLine(Html.TitleRow1(GetRparam(), GetPagecount()));
        AddPrintLine(Html.TitleRow2(GetRparam()));
        AddPrintLine(Html.Tr(""));
    }

    public override void ColumnHeader()
    {
        AddPrintLine(Html.Tr(Html.Th(activity.S.Get("id"), "al"), Html.Th(activity.S.Get("date"), "al"),
            Html.Th(activity.S.Get("debit"), "ar"), Html.Th(activity.S.Get("credit"), "ar"),
            Html.Th(activity.S.Get("note"), "al")));
    }

    private void PrintAccountOpen(LedgerRow row)
    {
        Account account = row.GetAccount();
        // The second cell is a header cell holding the "open" label. The amounts are the account's
        // C balances.
        AddPrintLine(Html.Trtopb(Html.Td(account.GetAnum(), "al"), Html.Th(activity.S.Get("open"), "al"),
            Html.Tdm(GetMoney(account.GetCdebit())), Html.Tdm(GetMoney(account.GetCcredit())),
            Html.Td(account.GetAname(), "nw")));
    }

    private void PrintEntry(LedgerRow row)
    {
        Voucher voucher = row.GetVoucher();
        Entry entry = row.GetEntry();
        AddPrintLine(Html.Tr(Html.Td(Tcint.GetStr(entry.GetEvnum()), "al"),
            Html.Td(Tcdate.GetDateStrUsr(voucher.GetVdate()), "nw"),
            Html.Tdm(GetMoney(entry.GetEdebit())), Html.Tdm(GetMoney(entry.GetEcredit())),
            Html.Td(GetNote(voucher, entry), "nw")));
    }

    /// <summary>
    /// Joins the voucher note and the entry note with "/", adding the slash only when the voucher
    /// note is non-empty. "Rent" and "May" give "Rent/May". An empty voucher note with "May" gives
    /// "May", and an empty entry note leaves only the voucher note.
    /// </summary>
    private String GetNote(Voucher voucher, Entry entry)
    {
        StringBuilder b = new StringBuilder();
        b.Append(voucher.GetVnote());
        if (!Tcstr.IsEmpty(entry.GetEnote()))
        {
            if (b.Length > 0)
            {
                b.Append("/");
            }

            b.Append(entry.GetEnote());
        }

        return b.ToString();
    }

    private void PrintAccountClose(LedgerRow row)
    {
        // Shows the row's debit and credit, and its balance in the note column.
        AddPrintLine(Html.Tr(Html.Td(row.GetAccount().GetAnum(), "al"),
            Html.Td(activity.S.Get("close"), "al"), Html.Tdm(GetMoney(row.GetDebit())),
            Html.Tdm(GetMoney(row.GetCredit())), Html.Td(activity.S.Get("balance") + ": " + GetMoney(row.GetBalance()), "nw")));
    }

    private void PrintTotalOpen(LedgerRow row)
    {
        // The top border marks the start of the three total rows.
        AddPrintLine(Html.Trtopb(
            Html.Td("", "al"), Html.Td(activity.S.Get("total"), "al"), Html.Tdm(GetMoney(row.GetDebit())),
            Html.Tdm(GetMoney(row.GetCredit())), Html.Td( activity.S.Get("openingbalance"), "nw")));
    }

    private void PrintTotalEntry(LedgerRow row)
    {
        AddPrintLine(Html.Tr(Html.Td("", "al"), Html.Td("", "al"),
            Html.Tdm(GetMoney(row.GetDebit())), Html.Tdm(GetMoney(row.GetCredit())),
            Html.Td(activity.S.Get("entries"), "nw")
        ));
    }

    private void PrintTotalClose(LedgerRow row)
    {
        AddPrintLine(Html.Tr(Html.Td("", "al"), Html.Td("", "al"),
            Html.Tdm(GetMoney(row.GetDebit())), Html.Tdm(GetMoney(row.GetCredit())),
            Html.Td(activity.S.Get("closingbalance"), "nw")
        ));
    }
}

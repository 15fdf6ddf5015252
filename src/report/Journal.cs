/*
 * Produces a journal report from the company's vouchers. It copies and sorts them, then turns each
 * voucher inside the report date range into a voucher row followed by one row per entry, and ends
 * with a total row. The rows are then rendered as printed HTML lines or a view, and afterwards as
 * CSV lines. Run must come first, because InitCompany sets the voucher set that ResetDateRange
 * reads; ResetDateRange can later run again over the same copy.
 */
using System;
using draterel.activity;
using draterel.data;
using draterel.util;

namespace draterel.report;

/**
 * Class that manages a journal (a voucher list).
 */
public class Journal : Report, IReportob
{
    private static readonly String TAG = "Journal";

    public Journal(IActivityob activity, Rparam rparam)
        : base(activity, rparam)
    {
    }

    public void Run()
    {
        Tclog.D(TAG + "/run", "x");
        InitCompany(GetRparam());
        ResetDateRange();
    }

    public void InitCompany(Rparam rparam)
    {
        Tclog.D(TAG + "/reinit", "x");
        SetRparam(rparam);

        // Sorting is applied to the copy returned by GetCopy, in non-reversed order.
        this.voucherSet = GetRparam().GetParentCompany().GetVoucherSet().GetCopy();
        this.voucherSet.SetReverseOrder(false);
        this.voucherSet.Sort(); // since copy VoucherSet is unsorted
    }

    public void ResetDateRange()
    {
        Tclog.D(TAG + "/reset", "x");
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

    /// <summary>
    /// Rows go to sum in a fixed order: a voucher row, then its entries, and after all vouchers one
    /// total row. Vouchers outside the range produce no rows, and the total row is added even when
    /// no voucher matches.
    /// </summary>
    private void CreateRows()
    {
        String _TAG = TAG + "/createRows";
        Tclog.D(_TAG, "x");
        RowsStart();
        foreach (Voucher voucher in voucherSet.GetList())
        {
            if (Tcdate.Between(voucher.GetVdate(), GetRparam().GetRsdate(), GetRparam().GetRedate()))
            {
                ToggleEven();
                sum.OnVoucherOpen(new JournalRow(this, JournalRow.ROWTYPE_VOUCHER, null, voucher, null));
                foreach (Entry entry in voucher.GetEntrySet().GetList())
                {
                    sum.OnEntry(new JournalRow(this, JournalRow.ROWTYPE_ENTRY, null, voucher, entry));
                }
            }
        }

        ToggleEven();
        sum.OnTotalClose(new JournalRow(this, JournalRow.ROWTYPE_TOTAL, null, null, null));
        RowsEnd();
        Tclog.D(_TAG, "-");
    }

    private void Csv()
    {
        String _TAG = TAG + "/csv";
        Tclog.D(_TAG, "x");
        // Once any CSV line exists, later calls return without adding lines.
        if (GetCsvLines().Count > 0)
        {
            Tclog.D(_TAG, "already done");
            return;
        }

        foreach (JournalRow row in GetRows())
        {
            if (row.IsVoucherRow())
            {
                AddLineCsv(new String[][] { row.GetVoucher().GetCsvValues() });
            }
            else if (row.IsEntryRow())
            {
                AddLineCsv(new String[][] { row.GetEntry().GetCsvValues() });
            }
            else // total row
            {
                // The total line is "T" followed by the row's debit and credit, formatted by
                // GetMoneyCsv.
                AddLineCsv(new String[][]
                {
                    new String[] { "T", GetMoneyCsv(row.GetDebit()), GetMoneyCsv(row.GetCredit()) }
                });
            }
        }
    }

    private void View()
    {
    }

    private void Print()
    {
        Tclog.D(TAG + "/print", "x rlpp=" + GetRparam().GetRlpp() + " rows.count=" + GetRows().Count);
        LinesStart();
        foreach (JournalRow row in GetRows())
        {
            if (row.IsVoucherRow())
            {
                // Passes 2 plus the voucher's entry count before its block; a voucher with 3
                // entries passes 5.
                PageControl(2 + row.GetVoucher().GetEntrySet().GetSize());
                Voucher(row.GetVoucher());
            }
            else if (row.IsEntryRow())
            {
                Entry(row.GetEntry());
            }
            else // total row
            {
                Total();
            }
        }

        LinesEnd();
    }

    public override void Header()
    {
        AddPrintLine(Html.TitleRow1(GetRparam(), GetPagecount()));
        AddPrintLine(Html.TitleRow2(GetRparam()));
        AddPrintLine(Html.Tr(""));
    }

    public override void ColumnHeader()
    {
        // Writes five header columns, matching the five cells that Voucher, Entry and Total each
        // write.
        AddPrintLine(Html.Tr(Html.Th(activity.S.Get("id"), "al"),
            Html.Th(activity.S.Get("date") + "/" + activity.S.Get("account"), "al"),
            Html.Th(activity.S.Get("debit"), "ar"), Html.Th(activity.S.Get("credit"), "ar"),
            Html.Th(activity.S.Get("note"), "al")));
    }

    private void Voucher(Voucher voucher)
    {
        // The voucher row has a top border, the voucher number, date and note, and two empty cells
        // under the debit and credit headers.
        AddPrintLine(Html.Trtopb(Html.Td(Tcint.GetStr(voucher.GetVnum()), "al"),
            Html.Td(Tcdate.GetDateStrUsr(voucher.GetVdate()), "nw"), Html.Td(""),
            Html.Td(""), Html.Td(voucher.GetVnote(), "nw")));
    }

    private void Entry(Entry entry)
    {
        AddPrintLine(Html.Tr(Html.Td(Tcint.GetStr(entry.GetEonum()), "al"), Html.Td(entry.GetEanum()),
            Html.Tdm(GetMoney(entry.GetEdebit())), Html.Tdm(GetMoney(entry.GetEcredit())),
            Html.Td(entry.GetEnote(), "nw")));
    }

    private void Total()
    {
        // Amounts come from sum.closeDebitTotal and sum.closeCreditTotal, not from the total row
        // itself.
        AddPrintLine(Html.Trtopb(Html.Td(activity.S.Get("total"), "al"),
            Html.Td(""),
            Html.Tdm(GetMoney(sum.closeDebitTotal)), Html.Tdm(GetMoney(sum.closeCreditTotal)), Html.Td("")));
    }
}

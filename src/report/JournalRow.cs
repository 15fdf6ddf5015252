/*
 * Journal report row with three types (voucher, entry and total), tested by the Is...Row methods.
 */
using System;
using draterel.data;

namespace draterel.report;

/**
 * "Struct" that represents a row in a journal (voucher list) report table.
 */
public class JournalRow : ReportRow
{
    public static readonly int ROWTYPE_VOUCHER = 0;
    public static readonly int ROWTYPE_ENTRY = 1;
    public static readonly int ROWTYPE_TOTAL = 2;

    public JournalRow(IReportob reportob, int rowtype, Account account, Voucher voucher, Entry entry)
        : base(reportob, rowtype, account, voucher, entry)
    {
    }

    /// <summary>
    /// True for the row at index 0, and for any entry whose eonum is 1.
    /// </summary>
    public override Boolean IsFirstEntry()
    {
        return (GetIndex() == 0)
               || (GetEntry() != null && GetEntry().GetEonum() == 1);
    }

    public Boolean IsVoucherRow()
    {
        return rowtype == ROWTYPE_VOUCHER;
    }

    public Boolean IsEntryRow()
    {
        return rowtype == ROWTYPE_ENTRY;
    }

    public Boolean IsTotalRow()
    {
        return rowtype == ROWTYPE_TOTAL;
    }
}

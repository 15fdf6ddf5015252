/*
 * Ledger report row with six types. Account-opening rows also carry the list of in-range entries
 * that Print uses for page control.
 */
using System;
using System.Collections.Generic;
using draterel.data;

namespace draterel.report;

public class LedgerRow : ReportRow
{
    public static readonly int ROWTYPE_ACCOUNTOPEN = 0;
    public static readonly int ROWTYPE_ENTRY = 1;
    public static readonly int ROWTYPE_ACCOUNTCLOSE = 2;
    public static readonly int ROWTYPE_TOTALOPEN = 3;
    public static readonly int ROWTYPE_TOTALENTRY = 4;
    public static readonly int ROWTYPE_TOTALCLOSE = 5;

    private List<Entry> entryList;
    
    public LedgerRow(IReportob reportob, int rowtype, Account account, Voucher voucher, Entry entry)
        : base(reportob, rowtype, account, voucher, entry)
    {
    }
    
    public Boolean IsAccountOpenRow()
    {
        return rowtype == ROWTYPE_ACCOUNTOPEN;
    }

    public Boolean IsEntryRow()
    {
        return rowtype == ROWTYPE_ENTRY;
    }

    public Boolean IsAccountCloseRow()
    {
        return rowtype == ROWTYPE_ACCOUNTCLOSE;
    }

    /// <summary>
    /// Covers types 3 to 5, that is, all three total rows.
    /// </summary>
    public Boolean IsTotalRow()
    {
        return rowtype >= ROWTYPE_TOTALOPEN;
    }

    public Boolean IsTotalOpenRow()
    {
        return rowtype == ROWTYPE_TOTALOPEN;
    }

    public Boolean IsTotalEntryRow()
    {
        return rowtype == ROWTYPE_TOTALENTRY;
    }

    public Boolean IsTotalCloseRow()
    {
        return rowtype == ROWTYPE_TOTALCLOSE;
    }

    public List<Entry> GetEntryList()
    {
        return entryList;
    }

    public void SetEntryList(List<Entry> entryList)
    {
        this.entryList = entryList;
    }

    /// <summary>
    /// Returns zero when no list was set. SetEntryList is called only on opening rows that have
    /// in-range entries.
    /// </summary>
    public int GetEntryListSize()
    {
        return entryList == null ? 0 : entryList.Count;
    }
}

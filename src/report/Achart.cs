/*
 * Builds a chart-of-accounts report listing every account of the parent company with its group
 * info, name and an indent that grows with the account's level. Run calls InitCompany, which fills
 * accountSet from the company, and then ResetDateRange, which builds the rows and then either
 * prints them or calls the empty View. ResetDateRange then writes one CSV column per row.
 * CreateRows reads accountSet, so InitCompany has to run before ResetDateRange.
 */
#pragma warning disable IDE0017 // Simplify object initialization
using draterel.activity;
using draterel.data;
using draterel.util;
using System;

namespace draterel.report;

public class Achart : Report, IReportob
{
    static readonly String TAG = "Achart";

    //                                                      Constructors
	//======================================================================================================

    
    public Achart(IActivityob activity, Rparam rparam) : base(activity, rparam)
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
        Tclog.D(TAG + "/InitCompany", "x");
        SetRparam(rparam);
        Company company = GetRparam().GetParentCompany();
        // CreateRows iterates this field, so it must be set before ResetDateRange runs.
        this.accountSet = company.GetAccountSet().GetCopy();
    }


    public void ResetDateRange()
    {
        Tclog.D(TAG + "/ResetDateRange", "x");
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


    void CreateRows()
    {
        string TAGG = TAG + "/createRows";
        Tclog.D(TAGG, "x");
        RowsStart();
        // No account is filtered out: every entry in the set produces a row, in list order.
        foreach (Account account in accountSet.GetList())
        {
            ToggleEven();
            // Each row has row type 0 and no voucher or entry, and it is handed to
            // sum.OnAccountClose instead of being added to the rows here.
            sum.OnAccountClose(new AchartRow(this, 0, account, null, null));
        }
        ToggleEven();
        RowsEnd();
        Tclog.D(TAGG, "-");
    }


    void Csv()
    {
        string TAGG = TAG + "/csv";
        Tclog.D(TAGG, "x");
        // CSV lines are built only once, so a later ResetDateRange leaves any existing lines
        // unchanged.
        if (GetCsvLines().Count > 0)
        {
            Tclog.D(TAGG, "already done");
            return;
        }
        foreach (AchartRow row in GetRows())
        {
            AddLineCsv(new string[][]
            {
                [ row.GetPrintName() ]
            });
        }
    }

    
    void View()
    {
    }
    
    
    void Print()
    {
        string TAGG = TAG + "/print";
        LinesStart();
        foreach (AchartRow row in GetRows())
        {
            // Each row prints a single line, and PageControl(2) runs before every row.
            PageControl(2);
            Account(row);
        }
        LinesEnd();
    }


    public override void Header()
    {
        AddPrintLine(Html.TitleRow1(GetRparam(), GetPagecount()));
        AddPrintLine(Html.TitleRow2(GetRparam()));
        AddPrintLine(Html.Tr(new String[] { "" }));
    }


    public override void ColumnHeader()
    {
    }
    
    
    void Account(AchartRow row)
    {
        string name = row.GetPrintName();
        int margin = row.GetMargin();
        Tclog.T(TAG + "/Account", "margin=" + margin + " " + name);
        // The margin becomes a padding class such as "pl-4" on the single left-aligned cell.
        AddPrintLine(Html.Tr(new String[] { Html.Td(name, new String[] { "al", "pl-" + margin }) }));
    }
}




public class AchartRow : ReportRow
{
    public AchartRow(IReportob reportob, int rowtype, Account account, Voucher voucher, Entry entry) : base(reportob, rowtype, account, voucher, entry) { }


    public string GetPrintName()
    {
        Account account = GetAccount();
        // The group info comes first, so rows of the same group share a visible prefix.
        return account.GetGroupInfo() + " " + account.GetAname();
    }


    public int GetMargin()
    {
        Account account = GetAccount();
        // Plain accounts indent at their own level and every other type indents one level less,
        // then the level is doubled. For example, a level-3 account gives 6, while a level-3 group
        // header gives 4.
        int level = account.IsTypeAccount() ? account.GetAlevel() : account.GetAlevel() - 1;
        return 2 * level;
    }
}

/*
 * Builds a grouped balance sheet or income statement, optionally with a second column for a
 * comparison period. That period is either the previous year's company or another date range of
 * the same company. InitCompany prepares the account and voucher sets and decides whether to
 * compare, and ResetDateRange computes balances for both sets, builds the filtered rows, prints
 * them or calls the empty View, and writes CSV once. Rows are dropped by level, print flags, zero
 * balances, lonely single-account rows and GroupRow.IsSimilar. The comparison fields are set in
 * InitCompany and read later, and glevel and gprevRow carry state from one Grp call to the next
 * while printing.
 */
#pragma warning disable IDE0017 // Simplify object initialization
using draterel.activity;
using draterel.data;
using draterel.util;
using System;
using System.Collections.Generic;

namespace draterel.report;

public class Group : Report, IReportob    
{
    static readonly String TAG = "Grpreport";
                                    
    //                                                      Constructors
	//======================================================================================================

    bool isComp = false;
    /// <summary>
    /// Stays null unless isComp is true, and is the lookup table for each row's comparison account.
    /// </summary>
    AccountSet? compAccountSet = null;
    VoucherSet? compVoucherSet = null;
    /// <summary>
    /// Level of the last group header printed by Grp; plain account rows are indented one level
    /// past it.
    /// </summary>
    int glevel = 0;
    /// <summary>
    /// Last row passed to Grp, used to decide whether a group header needs a blank line before it.
    /// </summary>
    GroupRow? gprevRow = null;


    public Group(IActivityob activity, Rparam rparam) : base(activity, rparam)
    {
        // constructor stuff handled by super
    }


    public void Run()
    {
        Tclog.D(TAG + "/run", "x");
        InitCompany(GetRparam());
        ResetDateRange();
    }


    public void InitCompany(Rparam rparam)
    {
        String TAGG = TAG + "/initCompany";
        Tclog.D(TAGG, "sdate=" + Tcdate.GetDateStr(rparam.GetRsdate()) + " edate=" + Tcdate.GetDateStr(rparam.GetRedate()));
        SetRparam(rparam);
        // A "from" report always starts on the year's first day, whatever start date was passed
        // in.
        if (rparam.IsFrom()) rparam.SetRsdate(rparam.GetJan1());
        Company company = GetRparam().GetParentCompany();
        this.accountSet = company.GetAccountSet().GetCopy();
        this.voucherSet = company.GetVoucherSet().GetCopy();
        // Vouchers are put into forward order and sorted before their entries are attached to the
        // accounts.
        this.voucherSet.SetReverseOrder(false);
        this.voucherSet.Sort();
        this.accountSet.AddEntries(voucherSet);
        // Previous-year comparison is switched off when no previous-year company exists, so
        // ResetDateRange never looks one up.
        if (CompanySet.GetPrevYear(rparam.GetParentCompany()) == null) rparam.SetRcomp(false);
        // Comparison within the same company is kept only for income statements and balance
        // sheets.
        if (!rparam.IsIncomest() && !rparam.IsBsheet()) rparam.SetCtycomp(false);
        // Previous-year comparison is tested first, so it wins when both flags are set.
        if (rparam.IsRcomp())
        {
            Tclog.D(TAGG, "init for compCompany pyear");
            isComp = true;
            Company compCompany = CompanySet.GetPrevYear(CompanySet.GetActiveCompany());
            compAccountSet = compCompany.GetAccountSet().GetCopy();
            compVoucherSet = compCompany.GetVoucherSet().GetCopy();
            compVoucherSet.SetReverseOrder(false);
            compVoucherSet.Sort();
            compAccountSet.AddEntries(compVoucherSet);
        }
        else if (rparam.IsCtycomp())
        {
            Tclog.D(TAGG, "init for compCompany this year");
            isComp = true;
            // The comparison sets come from the same company; they differ from the main sets only
            // in the dates ResetDateRange applies to them later.
            Company compCompany = company;
            compAccountSet = compCompany.GetAccountSet().GetCopy();
            compVoucherSet = compCompany.GetVoucherSet().GetCopy();
            compVoucherSet.SetReverseOrder(false);
            compVoucherSet.Sort();
            compAccountSet.AddEntries(compVoucherSet);
        }
        else
        {
            isComp = false;
            compAccountSet = null;
            compVoucherSet = null;
        }
        Tclog.D(TAGG, "voucherSet size=" + voucherSet.GetSize());
    }


    public void ResetDateRange()
    {
        Tclog.D(TAG + "/resetDateRange", "x");
        // Account balances are computed first, and group balances are then derived for the same
        // parameters.
        accountSet.CalcCbalances(GetRparam(), voucherSet);
        accountSet.CalcGroupBalances(GetRparam());
        if (isComp)
        {
            Rparam rparam = GetRparam();
            // As in InitCompany, the previous-year comparison takes precedence.
            if (rparam.IsCtycomp() && !rparam.IsRcomp())
            {
                // Same-company comparison uses a copy of the report parameters with the comparison
                // start and end dates.
                Rparam compRparam = (Rparam)rparam.GetCopy();
                SetCompRparam(compRparam);
                compRparam.SetRsdate(rparam.GetCtysdate());
                compRparam.SetRedate(rparam.GetCtyedate());
            }
            else
            {
                // Previous-year comparison takes the previous company's stored parameters with the
                // same rid and moves both dates back one year.
                Rparam compRparam = (Rparam)CompanySet.GetPrevYear(CompanySet.GetActiveCompany()).GetRparamSet().Get(Rparam.GetMapKey(rparam.GetRid())).GetCopy();
                SetCompRparam(compRparam);
                compRparam.SetRsdate(Tcdate.AddDateByYears(rparam.GetRsdate(), -1));
                compRparam.SetRedate(Tcdate.AddDateByYears(rparam.GetRedate(), -1));
            }
            compAccountSet.CalcCbalances(GetCompRparam(), compVoucherSet);
            compAccountSet.CalcGroupBalances(GetCompRparam());
            // Pairing runs only after both sets have their balances for their own periods.
            accountSet.Pair(compAccountSet);
        }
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
        // The report type flag alone picks which builder runs.
        if (GetRparam().IsBsheet())
        {
            CreateRowsBsheet();
        }
        else
        {
            CreateRowsIncomest();
        }
    }

    
    void CreateRowsBsheet()
    {
        string TAGG = TAG + "/createRowsBsheet";
        Tclog.D(TAGG, "x");
        // The first level-2 total in list order becomes the assets total, and any later one
        // overwrites the liabilities total.
        Account? accountAssetsT = null;
        Account? accountLiabilitiesT = null;
        RowsStart();
        GroupRow? prevRow = null;
        int maxLevel = GetRparam().GetRtolevel();
        foreach (Account account in accountSet.GetList())
        {
            if (account.GetAlevel() == 2 && account.IsTypeTotal())
            {
                if (accountAssetsT == null)
                {
                    accountAssetsT = account;
                }
                else
                {
                    accountLiabilitiesT = account;
                }
            }
            // The balance sheet part ends at the first income statement account, so this depends
            // on the list order.
            if (account.GetAsg() == Account.ASG_INCOMESTATEMENT) break;
            // Group headers at level 1, or deeper than the requested level, never get a row of
            // their own.
            if (account.IsTypeGroupheader() && (account.GetAlevel() == 1 || account.GetAlevel() > maxLevel)) continue;
            // Individual accounts appear only when the report asks for them.
            if (!GetRparam().IsRpacc() && account.IsTypeAccount()) continue;
            Account? compAccount = null;
            if (isComp)
            {
                // Plain accounts are matched by their own key, while other rows are matched only
                // through a positive compasnum with the same type; otherwise there is no
                // comparison account.
                if (account.IsTypeAccount()) compAccount = (Account?)compAccountSet.Get(account.GetMapKey());
                else if (account.GetCompasnum() > 0) compAccount = (Account?)compAccountSet.Get(account.GetMapKey(account.GetCompasnum(), account.GetAtype()));
            }
            // Without a comparison account, a row is skipped if it is never printed or if it is
            // optional with a zero balance (unless zeros are requested). With one, a row is
            // skipped only when both accounts meet the condition.
            if (compAccount == null)
            {
                if (account.IsAprintNever()) continue;
                if (account.IsAprintOptional() && !GetRparam().IsRpzero() && account.GetCbalance() == 0) continue;
            }
            else
            {
                if (account.IsAprintNever() && compAccount.IsAprintNever()) continue;
                if (account.IsAprintOptional() && !GetRparam().IsRpzero() && account.GetCbalance() == 0 && compAccount.GetCbalance() == 0) continue;
            }
            GroupRow row = new GroupRow(this, 0, account, null, null, compAccount);
            // If the previous row was a lonely account and got removed, prevRow becomes the new
            // last row so the similarity test compares against what actually remains.
            if (CheckLonelyAccountRow(row)) prevRow = (GroupRow)GetRows()[GetRows().Count - 1];
            // A similar row is dropped without advancing prevRow, so the next row is still
            // compared with the kept one.
            if (row.IsSimilar(prevRow)) continue;
            GetRows().Add(row);
            prevRow = row;
            // Only non-account rows flip the even/odd shading, and GroupRow.IsEven never shades
            // account rows.
            if (!account.IsTypeAccount()) ToggleEven();
        }
        // The difference row is added only in view mode and only when both totals were found and
        // do not cancel. For example, assets at 1000 and liabilities at -1000 give -1000 on both
        // sides, so no row is added.
        if (IsView() && GetRparam().IsBsheet() && accountAssetsT != null && accountLiabilitiesT != null && -accountAssetsT.GetCbalance() != accountLiabilitiesT.GetCbalance())
        {
            CreateDiffRow(accountAssetsT, accountLiabilitiesT);
        }
        RowsEnd();
        RowsToLog();
        Tclog.D(TAGG, "-");
    }


    void CreateRowsIncomest()
    {
        string TAGG = TAG + "/createRowsIncomest";
        Tclog.D(TAGG, "v");
        RowsStart();
        List<IDataob> list = accountSet.GetList();
        int index;
        int size = list.Count;
        // Rows start at the first income statement account; if there is none, index equals size
        // and no rows are added.
        for (index = 0; index < size; index++)
        {
            if (((Account)list[index]).GetAsg() == Account.ASG_INCOMESTATEMENT) break;
        }
        if (index == size)
        {
            Tclog.E(TAGG, "cannot find ASG_INCOMESTATEMENT");
        }
        int maxLevel = GetRparam().GetRtolevel();
        GroupRow? prevRow = null;
        while (index < size)
        {
            Account account = (Account)list[index++];
            if (account.IsTypeGroupheader() && (account.GetAlevel() == 1 || account.GetAlevel() > maxLevel)) continue;
            if (!GetRparam().IsRpacc() && account.IsTypeAccount()) continue;
            // Never-print rows are skipped here even when a comparison account exists, which
            // differs from the balance sheet rule.
            if (account.IsAprintNever()) continue;
            Account? compAccount = null;
            if (isComp)
            {
                if (account.IsTypeAccount()) compAccount = (Account?)compAccountSet.Get(account.GetMapKey());
                else if (account.GetCompasnum() > 0) compAccount = (Account?)compAccountSet.Get(account.GetMapKey(account.GetCompasnum(), account.GetAtype()));
            }
            if (compAccount == null)
            {
                if (account.IsAprintOptional() && !GetRparam().IsRpzero() && account.GetCbalance() == 0) continue;
            }
            else
            {
                if (account.IsAprintOptional() && !GetRparam().IsRpzero() && account.GetCbalance() == 0 && compAccount.GetCbalance() == 0) continue;
            }
            GroupRow row = new GroupRow(this, 0, account, null, null, compAccount);
            if (CheckLonelyAccountRow(row)) prevRow = (GroupRow)GetRows()[GetRows().Count - 1];
            if (row.IsSimilar(prevRow)) continue;
            GetRows().Add(row);
            prevRow = row;
            if (!account.IsTypeAccount()) ToggleEven();
        }
        RowsEnd();
        RowsToLog();
        Tclog.D(TAGG, "-");
    }


    void CreateDiffRow(Account accountAssetsT, Account accountLiabilitiesT)
    {
        Tclog.D("CreateDiffRow", "v");

        string TAGG = "CreateDiffRow";

        // The difference row starts as a copy of the liabilities total, with the negated assets
        // balance as debit and the liabilities balance as credit, and is typed as a total.
        Account diffAccount = (Account)accountLiabilitiesT.GetCopy();
        diffAccount.SetCdebit(-accountAssetsT.GetCbalance());
        diffAccount.SetCcredit(accountLiabilitiesT.GetCbalance());
        diffAccount.SetAtype('T');
        diffAccount.SetAname(accountAssetsT.GetAname() + " - " + accountLiabilitiesT.GetAname());

        Account? compDiffAccount = null;

        // A comparison value exists only when both totals have a compasnum and both are found in
        // the comparison set; otherwise the comparison column is empty.
        if (isComp && accountAssetsT.GetCompasnum() > 0)
        {
            Account ? compAccountAssetsT = (Account?)compAccountSet.Get(accountAssetsT.GetMapKey(accountAssetsT.GetCompasnum(), accountAssetsT.GetAtype()));
            if (compAccountAssetsT != null && accountLiabilitiesT.GetCompasnum() > 0)
            {
                Account ? compAccountLiabilitiesT = (Account?)compAccountSet.Get(accountLiabilitiesT.GetMapKey(accountLiabilitiesT.GetCompasnum(), accountLiabilitiesT.GetAtype()));
                if (compAccountLiabilitiesT != null)
                {
                    compDiffAccount = (Account)compAccountLiabilitiesT.GetCopy();
                    compDiffAccount.SetCdebit(-compAccountAssetsT.GetCbalance());
                    compDiffAccount.SetCcredit(compAccountLiabilitiesT.GetCbalance());
                    compDiffAccount.SetAtype('T');
                }
            }
        }
        
        GroupRow diffRow = new GroupRow(this, 0, diffAccount, null, null, compDiffAccount);
        // Appended after all other balance sheet rows, so it always comes last.
        GetRows().Add(diffRow);

        Tclog.D(TAGG, "-");
    }


    bool CheckLonelyAccountRow(GroupRow nextRow)
    {
        string TAGG = "CheckLonelyAccountRow";

        // With fewer than two rows there is no header-account pair to inspect.
        if (GetRows().Count < 2) return false;
        GroupRow currentRow = (GroupRow)GetRows()[GetRows().Count - 1];
        GroupRow prevRow = (GroupRow)GetRows()[GetRows().Count - 2];

        Account? account = currentRow.GetAccount();
        if (account == null) return false;
        if (account.IsAprintAlways()) return false;
        if (!account.IsTypeAccount()) return false;

        Account? prevAccount = prevRow.GetAccount();
        if (prevAccount == null) return false;
        if (prevAccount.IsTypeAccount()) return false;

        // The last account in the whole set is never removed.
        if (account.GetIndex() == accountSet.GetSize() - 1) return false;

        Account? nextAccount = nextRow.GetAccount();
        if (nextAccount == null) return false;
        if (nextAccount.IsTypeAccount()) return false;
        Tclog.D(TAGG, "skip " + prevAccount.GetLogStr() + " -> " + account.GetLogStr() + " <- " + nextAccount.GetLogStr());

        // The last row is removed when it is a plain account (not always-print) sitting between a
        // non-account row before it and a non-account row coming next. An example is a single
        // account between its group header and a subtotal.
        GetRows().RemoveAt(GetRows().Count - 1);
        return true;
    }



    /// <summary>
    /// Writes one debug line per row with a non-null account, showing both balances.
    /// </summary>
    private void RowsToLog()
    {
        string TAGG = TAG + "/rowsToLog";
        Tclog.D(TAGG, "x");
        foreach (GroupRow row in GetRows())
        {
            Account? account = row.GetAccount();
            if (account == null) continue;
            Tclog.D(TAGG, "type=" + account.GetAtype() + " level=" + account.GetAlevel() + " anum=" + account.GetAnum() + " cprint=" + account.IsCprint()
                + " cbalance=" + GetMoney(account.GetCbalance())
                + " compBalance=" + row.GetCompBalanceMoney()
                + " name=" + account.GetAname());

        }
    }


    void Csv()
    {
        string TAGG = TAG + "/csv";
        Tclog.D(TAGG, "x");
        // CSV lines are built only once per report.
        if (GetCsvLines().Count > 0)
        {
            Tclog.D(TAGG, "already done");
            return;
        }
        foreach (GroupRow row in GetRows())
        {
            Account? account = row.GetAccount();
            if (account == null) continue;
            // With comparison, every row has four columns, and the comparison name and balance are
            // empty strings when no comparison account exists. Without comparison there are two
            // columns. CSV uses the raw balances, not the sign-switched GetBalance.
            if (isComp)
            {
                Account? compAccount = row.GetCompAccount();
                if (compAccount == null)
                {
                    AddLineCsv(new string[][]
                    {
                        [ account.GetAname(), GetMoneyCsv(account.GetCbalance()), "", "" ]
                    });
                }
                else
                {
                    AddLineCsv(new string[][]
                    {
                        [ account.GetAname(), GetMoneyCsv(account.GetCbalance()), compAccount.GetAname(), GetMoneyCsv(compAccount.GetCbalance()) ]
                    });
                }
            }
            else
            {
                AddLineCsv(new string[][]
                {
                    [ account.GetAname(), GetMoneyCsv(account.GetCbalance()) ]
                });
            }
        }
    }

    
    void View()
    {
    }
    
    
    void Print()
    {
        Rparam rparam = GetRparam();
        Html.StartReport(rparam);        
        LinesStart();
        // The page-group flag is saved here and then overwritten per row once at least one page
        // exists. On the balance sheet it is true for liability rows; on the income statement it
        // is true for group headers below level 3. The saved value is restored after the loop.
        bool priorPageGroup = rparam.IsRppg();
        foreach (GroupRow row in GetRows())
        {
            if (priorPageGroup && GetPagecount() > 0)
            {
                if (rparam.IsBsheet())
                {
                    rparam.SetRppg(row.GetAccount().GetAsg() == Account.ASG_LIABILITY);
                }
                else
                {
                    Account account = row.GetAccount();
                    rparam.SetRppg(account.IsTypeGroupheader() && account.GetAlevel() < 3);
                }
            }
            PageControl(2); // assume two lines will be printed before they are needed
            Grp(row);
        }
        rparam.SetRppg(priorPageGroup);
        LinesEnd();
        Html.EndReport(rparam);
    }


    public override void Header()
    {
        AddPrintLine(Html.TitleRow1(GetRparam(), GetPagecount()));
        AddPrintLine(Html.TitleRow2(GetRparam()));
        AddPrintLine(Html.Tr(new String[] { "" }));
    }


    public override void ColumnHeader()
    {
        AddPrintLineEmpty(1);
        // A "from" report shows a single row of end dates, while other reports show one row of
        // start dates and one of end dates. The comparison cell is empty when not comparing.
        if (GetRparam().IsFrom())
        {
            String s = isComp ? Tcdate.GetDateStrUsr(GetCompRparam().GetRedate()) : "";
            AddPrintLine(Html.Tr(new String[]
            {
                Html.Th("", new String[] { "al" }),
                Html.Thm(Tcdate.GetDateStrUsr(GetRparam().GetRedate()), new String[] { "ar" }),
                Html.Thm(s, new String[] { "ar" })
                    }));
        }
        else
        {
            String s1 = isComp ? Tcdate.GetDateStrUsr(GetCompRparam().GetRsdate()) : "";
            String s2 = isComp ? Tcdate.GetDateStrUsr(GetCompRparam().GetRedate()) : "";
            AddPrintLine(Html.Tr(new String[]
            {
                Html.Th("", new String[] { "al" }),
                Html.Thm(Tcdate.GetDateStrUsr(GetRparam().GetRsdate()), new String[] { "ar" }),
                Html.Thm(s1, new String[] { "ar" })
                    }));
            AddPrintLine(Html.Tr(new String[]
            {
                Html.Th("", new String[] { "al" }),
                Html.Thm(Tcdate.GetDateStrUsr(GetRparam().GetRedate()), new String[] { "ar" }),
                Html.Thm(s2, new String[] { "ar" })
                    }));
        }
        AddPrintLineEmptyTophr();
        AddPrintLineEmpty(1);
    }


    void Grp(GroupRow row)
    {
        Account? account = row.GetAccount();
        // A row without an account prints just a blank line.
        if (account == null)
        {
            AddPrintLineEmpty(1);
            gprevRow = row;
            return;
        }

        String balanceStr, compBalanceStr;
        bool showMoney;
        // Money is hidden when the account is not printed, or when it is a group header without
        // its own balance print flag, because the && is evaluated before the ||.
        if (!account.IsAprint() || account.IsTypeGroupheader() && !account.IsCprint())
        {
            balanceStr = compBalanceStr = "";
            showMoney = false;
        }
        else
        {
            balanceStr = GetMoney(row.GetBalance());
            compBalanceStr = isComp ? GetMoney(row.GetCompBalance()) : "";
            showMoney = true;
        }
        if (account.IsTypeGroupheader())
        {
            this.glevel = account.GetAlevel();
            // Level-2 balance sheet headers are bold and followed by two blank lines.
            if (GetRparam().IsBsheet() && account.GetAlevel() == 2)
            {
                AddPrintLine(Html.Tr(new String[] {
                    Html.Td(account.GetAname(), new String[] { "al", "bold", GetPl(account.GetAlevel()) } ),
                    Html.Tdm(balanceStr, new String[] { "bold" }),
                    Html.Tdm(compBalanceStr, new String[] { "bold" })
                        }));
                AddPrintLineEmpty(2);
            }
            else
            {
                // Other headers get a blank line only when the previously printed row was a plain
                // account and this header shows money.
                if ((gprevRow != null && gprevRow.GetAccount() != null && gprevRow.GetAccount().IsTypeAccount()) && showMoney) AddPrintLineEmpty(1);
                AddPrintLine(Html.Tr(new String[] {
                    Html.Td(account.GetAname(), new String[] { "al", GetPl(account.GetAlevel()) } ),
                    Html.Tdm(balanceStr),
                    Html.Tdm(compBalanceStr)
                        }));
            }
        }
        else if (account.IsTypeSubtotal() || account.IsTypeTotal())
        {
            // The top total is level 2 on a balance sheet and level 1 on an income statement. It
            // is printed bold with a double underline, plus a top border on the income statement,
            // and its comparison cell is empty when there is nothing to compare.
            if (account.IsTypeTotal() && account.GetAlevel() == (GetRparam().IsBsheet() ? 2 : 1))
            {
                AddPrintLineEmpty(2);
                String s = GetRparam().IsIncomest() ? "topb" : "";
                AddPrintLine(Html.Tr(new String[] {
                    Html.Td(account.GetAname(), new String[] { "al", "bold", GetPl(account.GetAlevel()) }),
                    Html.Tdm(balanceStr, new String[] { "bold", "dul", s } ),
                    compBalanceStr.Equals("") ? Html.Td("") : Html.Tdm(compBalanceStr, new String[] { "bold", "dul", s })
                        }));
                // Two blank lines follow the asset total to separate it from the liabilities
                // section.
                if (GetRparam().IsBsheet() && account.GetCsg() == Account.ASG_ASSET) AddPrintLineEmpty(2);
            }
            else
            {
                // Other totals and subtotals are surrounded by two blank lines and get a top
                // border on both money cells.
                AddPrintLineEmpty(2);
                AddPrintLine(Html.Tr(new String[] {
                    Html.Td(account.GetAname(), new String[] { "al", GetPl(account.GetAlevel()) }),
                    Html.Tdm(balanceStr, new String[] { "topb" }),
                    Html.Tdm(compBalanceStr, new String[] { "topb" })
                        }));
                AddPrintLineEmpty(2);
            }
        }
        else
        {
            // Plain accounts are italic and indented one level past the last printed group header.
            AddPrintLine(Html.Tr(new String[] {
                Html.Td(account.GetAname(), new String[] { "italic", "al", GetPl(glevel + 1) } ),
                Html.Tdm(balanceStr, new String[] { "italic" }),
                Html.Tdm(compBalanceStr, new String[] { "italic" })
                    }));
        }
        gprevRow = row;
    }


    /// <summary>
    /// Levels 1 and 2 get no padding, and deeper levels get level minus 2. For example, level 5
    /// gives "pl-3".
    /// </summary>
    String GetPl(int level)
    {
        if (level < 3) 
        {
            level = 0;
        }
        else 
        {
            level = level - 2;
        }
        return "pl-" + level;
    }


    void AddPrintLineEmpty(int n)
    {
        for (int i = 0; i < n; i++)
        {
            // An empty row always has three cells, so the table keeps its column count even
            // without comparison.
            AddPrintLine(Html.Tr(new String[] { Html.Td(""), Html.Tdm(""), Html.Tdm("") }));
        }
    }


    void AddPrintLineEmptyTophr()
    {
        // The top border over the comparison column appears only when comparing.
        String s2 = isComp ? Html.Tdm("", new String[] { "topb" }) : Html.Tdm("");
        AddPrintLine(Html.Tr(new String[] { Html.Td(""), Html.Tdm("", new String[] { "topb" }), s2 }));
    }


    public bool IsComp()
    {
        return isComp;
    }
}


public class GroupRow : ReportRow
{
    Account? compAccount;
    bool switchBalance;


    public GroupRow(IReportob reportob, int rowtype, Account account, Voucher? voucher, Entry? entry, Account? compAccount)
         : base(reportob, rowtype, account, voucher, entry)
    {
        this.compAccount = compAccount;
        // Decided once per row: every income statement row and every liability row has its sign
        // flipped. For example, a liability with a cbalance of -500 displays 500.
        this.switchBalance = reportob.GetRparam().IsIncomest() || (account != null && account.IsLiability());
    }


    public override long GetBalance()
    {
        // GetAccount is used without a null check, so this is only called for rows that have an
        // account.
        Tclog.D("GetBalance", "anum=" + GetAccount().GetAnum() + " switchBalance=" + switchBalance + " cbalance=" + GetAccount().GetCbalance());
        if (!switchBalance)
        {
            return GetAccount().GetCbalance();
        }
        return -GetAccount().GetCbalance();
    }


    public Account? GetCompAccount()
    {
        return compAccount;
    }


    public long GetCompBalance()
    {
        // A missing comparison account counts as zero here, while GetCompBalanceMoney returns an
        // empty string instead.
        if (compAccount == null) return 0;
        if (!switchBalance)
        {
            return compAccount.GetCbalance();
        }
        return -compAccount.GetCbalance();
    }


    public String GetCompBalanceMoney()
    {
        if (compAccount == null) return "";
        return GetReportob().GetMoney(switchBalance ? -compAccount.GetCbalance() : compAccount.GetCbalance());
    }


    //
    // Determines if this row results in extraneous output
    // by comparing it to the previous row.
    //
    public bool IsSimilar(GroupRow? prevRow)
    {
        String TAGG = "IsSimilar";
        Account? account = GetAccount();
        // A true result means the row is dropped, so a missing previous row or an always-print
        // account keeps it.
        if (account == null || prevRow == null) return false;
        if (account.IsAprintAlways()) return false;

        Account? prevAccount = prevRow.GetAccount();
        Account? prevCompAccount = prevRow.GetCompAccount();

        if (account == null || prevAccount == null) return false;
        // Two plain accounts are never merged, and any other pair must have equal balances.
        if (account.IsTypeAccount() && prevAccount.IsTypeAccount()) return false; // no need to check accounts
        if (account.GetCbalance() != prevAccount.GetCbalance()) return false;

        if (account.IsTypeGroupheader())
        {
            // A header that follows a total or subtotal is always kept.
            if (prevAccount.IsTypeTotal() || prevAccount.IsTypeSubtotal()) return false;
        }

        // Both rows must either have or lack a comparison account, and comparison balances must
        // match unless both are plain accounts.
        if (compAccount == null && prevCompAccount != null) return false;
        if (compAccount != null && prevCompAccount == null) return false;
        if (compAccount != null) {
            if (compAccount.IsTypeAccount() && prevCompAccount.IsTypeAccount()) return false; // no need to check accounts
            if (compAccount.GetCbalance() != prevCompAccount.GetCbalance()) return false;
        }
        String TAGGG = "skip: " + account.GetLogStr() + " <- " + prevAccount.GetLogStr();
        if (account.IsTypeST() && prevAccount.IsTypeST())
        {
            Tclog.D(TAGG, TAGGG + " - C1");
            return true;
        }
        if (account.IsTypeST() && account.GetCbalance() == prevAccount.GetCbalance())
        {
            Tclog.D(TAGG, TAGGG + " - C2");
            return true;
        }
        // In the remaining cases the row is dropped only when its name starts with the previous
        // row's name, such as "Sales total" after "Sales".
        if (!account.GetAname().StartsWith(prevAccount.GetAname())) return false;

        Tclog.D(TAGG, "skip: " + account.GetLogStr() + " <- " + prevAccount.GetLogStr());
        return true;
    }


    /// <summary>
    /// Plain account rows are never shaded, while other rows follow the base toggling.
    /// </summary>
    public override bool IsEven()
    {
        Account? account = GetAccount();
        if (account != null && account.IsTypeAccount()) {
            return false;
        }
        return base.IsEven();
    }
}

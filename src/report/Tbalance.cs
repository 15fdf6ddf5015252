/*
 * Builds a report with one row per account whose computed debit or credit is non-zero, plus a
 * closing total row, and renders it as print HTML and as CSV. Run loads the company's accounts and
 * vouchers and attaches entries. ResetDateRange computes balances for the range and rebuilds rows
 * and output, so it can run again after the range changes. TbalanceRow marks each row as an
 * account or a total.
 */
using draterel.activity;
using draterel.data;
using draterel.util;

namespace draterel.report
{
    public class Tbalance : Report, IReportob
    {
		private static readonly string TAG = "Tbalance";

		public Tbalance(IActivityob activity, Rparam rparam)
            : base(activity, rparam)
		{
		}

		public void Run()
        {
			Tclog.D(TAG + "/run", "x");
			InitCompany(GetRparam());
			ResetDateRange();
		}

		/// <summary>
		/// Moves the start date to GetJan1 when IsFrom is set, replaces accountSet and voucherSet
		/// with GetCopy results from the company, and sorts vouchers forward before their entries
		/// are added to the accounts.
		/// </summary>
		public void InitCompany(Rparam rparam)
		{
			string name = TAG + "/reinit";
			Tclog.D(name, "sdate=" + 
			        Tcdate.GetDateStr(rparam.GetRsdate()) + 
			        " edate=" +
			        Tcdate.GetDateStr(rparam.GetRedate()));
			SetRparam(rparam);
			if (rparam.IsFrom())
			{
				rparam.SetRsdate(rparam.GetJan1());
			}
			Company company = GetRparam().GetParentCompany();
			accountSet = company.GetAccountSet().GetCopy();
			voucherSet = company.GetVoucherSet().GetCopy();
            voucherSet.SetReverseOrder(false);
            voucherSet.Sort();
            accountSet.AddEntries(voucherSet);
            Tclog.D(name, "voucherSet size=" + voucherSet.GetSize().ToString());
		}
		
		/// <summary>
		/// Balances must be computed before CreateRows reads them, and CSV runs last so that on the
		/// print path LinesStart has already cleared earlier CSV lines.
		/// </summary>
		public void ResetDateRange()
        {
			Tclog.D(TAG + "/reset", "x");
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
            string name = TAG + "/createRows";
            Tclog.D(name, "x");
            RowsStart();
			foreach (Account item in accountSet.GetList())
            {
                // balances can be 0 in report periods outside activity period
                if (item.GetCdebit() != 0 || item.GetCcredit() != 0)
				{
                    // An account opens and closes with no entries, so its row carries exactly its
                    // computed debit and credit, and these are added to the close totals.
                    sum.OnAccountOpen(item);
					// Toggled before each row, so rows alternate, starting with false after
					// RowsStart.
					ToggleEven();
					sum.OnAccountClose(new TbalanceRow(this, 
						TbalanceRow.ROWTYPE_ACCOUNT, item, null, null));
				}
            }
			ToggleEven();
			sum.OnTotalClose(new TbalanceRow(this, TbalanceRow.ROWTYPE_TOTAL,
						null, null, null));
            RowsEnd();
            Tclog.D(name, "-");
        }

		private void Csv()
        {
			string name = TAG + "/csv";
			Tclog.D(name, "x");
			// Skips when CSV lines already exist; LinesStart, reached here only through Print, is
			// what clears them.
			if (GetCsvLines().Count > 0)
			{
				Tclog.D(name, "already done");
				return;
			}
			// Each row is cast to TbalanceRow; account rows give "A", number, name, debit, credit
			// and balance, and the total row gives "T" with its three amounts, all formatted by
			// GetMoneyCsv.
			foreach (TbalanceRow row in GetRows())
			{
                if (row.IsAccountRow())
                {
                    AddLineCsv
                    (
                        new string[] { "A",
                            row.GetAccount().GetAnum(),
                            row.GetAccount().GetAname(),
                            GetMoneyCsv(row.GetDebit()),
                            GetMoneyCsv(row.GetCredit()),
                            GetMoneyCsv(row.GetBalance()) }
                    );
                }
                else
                {
                    AddLineCsv
                    (
                        new string[] { "T",
                            GetMoneyCsv(row.GetDebit()),
                            GetMoneyCsv(row.GetCredit()),
                            GetMoneyCsv(row.GetBalance()) }
                    );
                }
			}
		}
		
		private void View()
        {
		}

		private void Print()
        {
			LinesStart();
			foreach (TbalanceRow row in GetRows())
			{
				if (row.IsAccountRow())
                {
                    // Asks for room for two lines before each account row; the total row prints
                    // without a page check.
                    PageControl(2);
                    Account(row);
				}
				else
                {
					Total(row);
				}
			}
			LinesEnd();
        }

		/// <summary>
		/// Called by PageStart for each page, so the first title row shows the current page number.
		/// </summary>
		public override void Header()
		{
			AddPrintLine(Html.TitleRow1(GetRparam(), GetPagecount()));
			AddPrintLine(Html.TitleRow2(GetRparam()));
			AddPrintLine(Html.Tr(""));
		}

		/// <summary>
		/// The name column appears only with IsRpacc, and Account and Total follow the same rule so
		/// that the cells line up.
		/// </summary>
		public override void ColumnHeader()
		{
			AddPrintLine(Html.Tr(
				Html.Th(S.Get("account"), "al"),
				GetRparam().IsRpacc() ? Html.Th(S.Get("name"), "al") : "",
				Html.Th(S.Get("debit"), "ar"),
				Html.Th(S.Get("credit"), "ar"),
				Html.Th(S.Get("balance"), "ar")));
		}

		private void Account(TbalanceRow row)
        {
			AddPrintLine(Html.Trtopb
			(
				Html.Td(row.GetAccount().GetAnum(), "al"),
				GetRparam().IsRpacc() ? Html.Td(row.GetAccount().GetAname(), "al") : "",
				Html.Tdm(GetMoney(row.GetDebit())),
				Html.Tdm(GetMoney(row.GetCredit())),
				Html.Tdm(GetMoney(row.GetBalance()))
			));
        }

		private void Total(TbalanceRow row)
        {
			// With IsRpacc set, an empty cell fills the name column.
			AddPrintLine(Html.Trtopb
			(
				Html.Td(S.Get("total"), "al"),
				GetRparam().IsRpacc() ? Html.Td("") : "",
				Html.Tdm(GetMoney(row.GetDebit())),
				Html.Tdm(GetMoney(row.GetCredit())),
				Html.Tdm(GetMoney(row.GetBalance()))
			));
		}
	}

	/// <summary>
	/// The row type is fixed at construction: ROWTYPE_ACCOUNT for one account's amounts and
	/// ROWTYPE_TOTAL for the sum.
	/// </summary>
	public class TbalanceRow : ReportRow
    {
		public static readonly int ROWTYPE_ACCOUNT = 0;
		public static readonly int ROWTYPE_TOTAL   = 1;

		public TbalanceRow(IReportob reportob,
			int rowtype, Account account, Voucher voucher, Entry entry)
            : base(reportob, rowtype, account, voucher, entry)
		{
		}

		public bool IsAccountRow()
        {
			return rowtype == ROWTYPE_ACCOUNT;
        }

		public bool IsTotalRow()
        {
			return rowtype == ROWTYPE_TOTAL;
        }
	}
}

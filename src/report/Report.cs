/*
 * Base for reports that build a list of rows, render them as print HTML lines and CSV lines, and
 * write these to files in the report folder. A subclass calls RowsStart, creates rows and feeds
 * them through the Sum callbacks, which add each row to the list and keep running debit and credit
 * totals, then calls RowsEnd to renumber them. Rendering runs LinesStart, then AddPrintLine or
 * AddLineCsv per row with PageControl deciding page breaks, then LinesEnd. The subclass supplies
 * Header and ColumnHeader, which PageStart calls for each page, and the format from SetRformat
 * picks the page layout, file extension and MIME type.
 */
using System.Text;
using draterel.activity;
using draterel.data;
using draterel.http;
using draterel.util;

namespace draterel.report
{
	public abstract class Report
    {
		private static readonly string TAG = "Report";

		/// <summary>
		/// The default rformat is 0, so a report is a view until SetRformat sets another format.
		/// </summary>
		public static readonly int RFORMAT_VIEW  = 0;
		public static readonly int RFORMAT_PRINT = 1;
		public static readonly int RFORMAT_CSV   = 2;

		protected AccountSet accountSet;
		protected VoucherSet voucherSet;

		private readonly IActivityob activity;
		private Rparam rparam;
		private Rparam compRparam;
		private List<ReportRow> rows;
		private List<string> lines;
		private List<string> csvlines;
		private int rformat;
		/// <summary>
		/// pagecount counts pages opened by PageStart; linecount counts lines added since the last
		/// page start, including break and header lines.
		/// </summary>
		private int pagecount;
		private int linecount;
		/// <summary>
		/// index and even are read by each ReportRow as it is built: Nextindex gives a provisional
		/// index and IsEven gives the shading flag.
		/// </summary>
		private int index;
		private bool even;
		/// <summary>
		/// Null until RowsStart creates it, and replaced on every RowsStart.
		/// </summary>
		public Sum sum;

        abstract public void Header();
        abstract public void ColumnHeader();

        /// <summary>
        /// Running totals for one pass of rows. Open totals take each account's opening amounts,
        /// entry totals take each entry, and close totals take both, while the per-account close
        /// pair restarts at each OnAccountOpen. For an account opening at debit 100 and credit 40
        /// with one entry of debit 30, the account closes at 130 and 40, the open totals grow by
        /// 100 and 40, the entry totals by 30 and 0, and the close totals by 130 and 40.
        /// </summary>
        public class Sum
        {
			public long closeDebitAccount;
			public long closeCreditAccount;

			public long openDebitTotal;
			public long openCreditTotal;

			public long entryDebitTotal;
			public long entryCreditTotal;

			public long closeDebitTotal;
			public long closeCreditTotal;

			/// <summary>
			/// Only records the row; voucher rows change no total.
			/// </summary>
			public ReportRow OnVoucherOpen(ReportRow openRow)
			{
				openRow.GetReportob().GetRows().Add(openRow);
				return openRow;
			}

			/// <summary>
			/// Must come before OnEntry and OnAccountClose for the same account, because it
			/// overwrites the account pair instead of adding to it.
			/// </summary>
			public void OnAccountOpen(Account account)
			{
				long debit  = account.GetCdebit();
				long credit = account.GetCcredit();
				closeDebitAccount = debit;
				closeCreditAccount = credit;
				openDebitTotal += debit;
				openCreditTotal += credit;
				closeDebitTotal += debit;
				closeCreditTotal += credit;
			}

			public ReportRow OnAccountOpen(ReportRow openRow)
			{
				openRow.GetReportob().GetRows().Add(openRow);
				OnAccountOpen(openRow.GetAccount());
				return openRow;
			}

			public void OnEntry(Entry entry)
			{
				long debit  = entry.GetEdebit();
				long credit = entry.GetEcredit();
				closeDebitAccount += debit;
				closeCreditAccount += credit;
				entryDebitTotal += debit;
				entryCreditTotal += credit;
				closeDebitTotal += debit;
				closeCreditTotal += credit;
			}

			public ReportRow OnEntry(ReportRow entryRow)
			{
				entryRow.GetReportob().GetRows().Add(entryRow);
				OnEntry(entryRow.GetEntry());
				return entryRow;
			}

			/// <summary>
			/// Copies the account's running close amounts onto the row; the pair is reset only by
			/// the next OnAccountOpen.
			/// </summary>
			public ReportRow OnAccountClose(ReportRow closeRow)
			{
                closeRow.GetReportob().GetRows().Add(closeRow);
                closeRow.SetDebit(closeDebitAccount);
                closeRow.SetCredit(closeCreditAccount);
                return closeRow;
            }

			/// <summary>
			/// This and the next two total callbacks copy the totals as they stand at call time, so
			/// they belong after all account rows.
			/// </summary>
			public ReportRow OnTotalOpen(ReportRow totalRow)
			{
                totalRow.GetReportob().GetRows().Add(totalRow);
                totalRow.SetDebit(openDebitTotal);
                totalRow.SetCredit(openCreditTotal);
                return totalRow;
			}

			public ReportRow OnTotalEntry(ReportRow totalRow)
			{
                totalRow.GetReportob().GetRows().Add(totalRow);
                totalRow.SetDebit(entryDebitTotal);
                totalRow.SetCredit(entryCreditTotal);
                return totalRow;
			}
			
			public ReportRow OnTotalClose(ReportRow totalRow)
			{
                totalRow.GetReportob().GetRows().Add(totalRow);
                totalRow.SetDebit(closeDebitTotal);
                totalRow.SetCredit(closeCreditTotal);
                return totalRow;
			}
		}

		public Report(IActivityob activity, Rparam rparam)
        {
            this.activity = activity;
			this.rparam = rparam;
			lines = new List<string>();
			csvlines = new List<string>();
			rows = new List<ReportRow>();
			Tclog.D(TAG + "/Report", "x");
		}

		public int Nextindex()
        {
            return index++;
        }

		public void ToggleEven()
        {
            even = !even;
        }

		public bool IsEven()
        {
            return even;
        }

		/// <summary>
		/// Resets the row list, index, shading and totals; even starts true, so the first
		/// ToggleEven gives false.
		/// </summary>
		public void RowsStart()
        {
			string name = TAG + "/rowsStart";
			Tclog.D(name, "x");
			rows.Clear();
			index = 0;
			even = true;
			sum = new Sum();
		}

		/// <summary>
		/// Renumbers every row to its list position, replacing the index taken from Nextindex when
		/// the row was built.
		/// </summary>
		public void RowsEnd()
        {
			Tclog.D(TAG + "/RowsEnd", "size=" + rows.Count.ToString());
			for (int c = 0; c < rows.Count; c++)
            {
                rows[c].SetIndex(c);
            }
		}

		/// <summary>
		/// For print without IsRppg the first page opens here; with IsRppg set, pages open only
		/// through PageControl, and only when IsRpbrks is also set.
		/// </summary>
		public void LinesStart()
        {
			Tclog.D(TAG + "/linesStart", "x");
			lines.Clear();
			csvlines.Clear();
			pagecount = 0;
			linecount = 0;
			if (rformat == RFORMAT_PRINT && !rparam.IsRppg())
            {
				PageStart();
            }
		}

		/// <summary>
		/// Closes the table left open by the last page start; nothing is added for view or CSV.
		/// </summary>
		public void LinesEnd()
        {
			string name = TAG + "/linesEnd";

			if (rformat == RFORMAT_PRINT)
            {
				AddPrintLine(Html.EndTable());
            }
			
			Tclog.D(name, "size=" + lines.Count.ToString());
        }

		/// <summary>
		/// Before every page but the first, closes the current table and adds a page break;
		/// pagecount is raised before Header runs, so Header sees 1 on the first page.
		/// </summary>
		private void PageStart()
        {
			Tclog.D(TAG + "/basePageStart", "pagecount=" + pagecount.ToString());
			linecount = 0;
			if (pagecount > 0)
            {
				PageBreak();
            }
            pagecount++;
			Header();
			AddPrintLine(Html.StartTable("0"));
			ColumnHeader();
		}

        /// <summary>
        /// Called before a group of grouplines rows. With IsRpbrks off it does nothing, and with
        /// IsRppg on every call opens a page. Otherwise a page opens when the group would pass
        /// GetRlpp: 49 lines used, a group of 2 and 50 lines per page give 51 &gt; 50, so a new
        /// page starts.
        /// </summary>
        public void PageControl(int grouplines)
        {
            if (rparam.IsRpbrks())
            {
                if (rparam.IsRppg())
                {
                    PageStart();
                }
                else if (linecount + grouplines > rparam.GetRlpp())
                {
                    PageStart();
                }
            }
        }

		public void PageBreak()
        {
            Tclog.D(TAG + "/basePageBreak", "x");
            AddPrintLine(Html.EndTable());
            AddPrintLine(Html.PageBreak());
        }

		/// <summary>
		/// Every print line goes through here, which keeps linecount in step for PageControl.
		/// </summary>
		public void AddPrintLine(string str)
        {
            lines.Add(str);
            linecount++;
        }

		/// <summary>
		/// Flattens all arrays in order into one line joined by the company's delimiter, with
		/// values added as given; with ";" as the delimiter, {"A","1000"} and {"Cash"} give
		/// "A;1000;Cash".
		/// </summary>
		public void AddLineCsv(params string[][] values)
        {
			string name = TAG + "/addLineCsv";
			StringBuilder builder = new StringBuilder();
			string sdelim = CompanySet.GetInstance().GetSettings().GetSdelim();
            int count = 0;
			foreach (string[] par in values)
            {
				foreach (string item in par)
                {
                    if (count > 0)
                    {
                        builder.Append(sdelim);
                    }
                    builder.Append(item);
                    count++;
				}
            }
            csvlines.Add(builder.ToString());
			Tclog.D(name, builder.ToString());
		}

		/**
		 * Write "print" html file to disk, then return path
		 * to it.
		 */
		public string WritePrintFile(bool openPrintDialog)
        {
			// Wraps the print lines in Html.Head and Html.End, writes them to the HTML path and
			// returns that path.
			string name = TAG + "/WritePrintFile";
			Tclog.D(name, "x");
			string path = GetHtmlFpath();
			List<string> list = new List<string>();
			list.Add(Html.Head(GetRparam(), openPrintDialog));
			list.AddRange(lines);
			list.Add(Html.End());
            Tcfile.WriteLines(path, list, false);
			Tclog.D(name, "wrote html to " + path);
			return path;
		}
		
        /// <summary>
        /// Writes the finished response text to the same HTML path that a print file uses.
        /// </summary>
        public string WriteViewFile(HttpResp httpResp)
		{
            string name = TAG + "/WriteViewFile";
            Tclog.D(name, "x");
            string path = GetHtmlFpath();
            Tcfile.WriteString(path, httpResp.GetResponse(), false);
			Tclog.D(name, "wrote html to " + path);
			return path;
		}

		/// <summary>
		/// Writes the CSV lines twice, wrapped in a pre block to the HTML path, which it returns,
		/// and unchanged to the CSV path.
		/// </summary>
		public string WriteViewCsvFile()
		{
			string name = TAG + "/WriteViewCsvFile";
            Tclog.D(name, "x");
            string path = GetHtmlFpath();
			List<string> list = new List<string>();
			list.Add("<html><head></head><body><pre>");
			list.AddRange(csvlines);
			list.Add("</pre></body></html>");
            Tcfile.WriteLines(path, list, false);
			list.Clear();
			list.AddRange(csvlines);
            Tcfile.WriteLines(GetCsvFpath(), list, false);
			Tclog.D(name, "wrote viewcsv to " + path);
			return path;
		}

		public string WriteCsvFile()
		{
			string name = TAG + "/WriteCsvFile";
            Tclog.D(name, "x");
            string path = GetCsvFpath();
            Tcfile.WriteLines(path, csvlines, false);
			Tclog.D(name, "wrote csv to " + path);
			return path;
		}

		public AccountSet GetAccountSet()
		{
			return accountSet;
		}

		public VoucherSet GetVoucherSet()
		{
            return voucherSet;
		}

		public string GetContent()
		{
			string tag = TAG + "/GetContent";
			Tclog.D(tag, "v");
			StringBuilder builder = new StringBuilder();
			foreach (string item in lines) {
				builder.AppendLine(item);
			}
            Tclog.D(tag, "lines.count=" + lines.Count.ToString());
			return builder.ToString();
		}

		/// <summary>
		/// The HTML, CSV and save paths share one base name in the report folder and differ only by
		/// extension.
		/// </summary>
		public string GetHtmlFpath()
        {
            return AppConfig.repDirStr + Tcp.DS + GetBaseFileName() + ".html";
		}

		public string GetRepFolder()
        {
			return AppConfig.repDirStr;
        }
		
        public string GetCsvFpath()
        {
            return AppConfig.repDirStr + Tcp.DS + GetBaseFileName() + ".csv";
		}
		
        /// <summary>
        /// View and CSV formats both save as .csv and only print saves as .html, which matches
        /// GetSaveMimeType.
        /// </summary>
        public string GetSaveFpath()
        {
            return AppConfig.repDirStr + Tcp.DS + GetBaseFileName() + "." + GetFtype();
        }

		public string GetSaveMimeType()
        {
			if (IsPrint())
			{
				return "text/html";
			}
			return "text/csv";
        }

        /// <summary>
        /// Puts a newline after each CSV line, the last one included.
        /// </summary>
        public void CopyToClipboard()
        {
            var tag = TAG + "/copyToClipboard";
            Tclog.D(tag, "csvlines.size=" + csvlines.Count.ToString());
            var builder = new StringBuilder();
			foreach (string item in csvlines)
			{
				builder.Append(item + "\n");
			}
			Tcstr.CopyToClipboard(null, builder.ToString());
			Tclog.D(tag, "-");
        }

		/// <summary>
		/// Joins file name, company id, start date and end date with hyphens; the date text comes
		/// from Tcdate.GetDateStr.
		/// </summary>
		public String GetBaseFileName()
        {
			var builder = new StringBuilder();
			builder.Append(rparam.GetFilename()).Append("-");
			builder.Append(rparam.GetParentCompany().GetCid()).Append("-");
			builder.Append(Tcdate.GetDateStr(rparam.GetRsdate())).Append("-");
			builder.Append(Tcdate.GetDateStr(rparam.GetRedate()));
			return builder.ToString();
		}

		private string GetFtype()
        {
			return rformat == RFORMAT_PRINT ? "html" : "csv";
		}

		public IActivityob GetActivity()
		{
			return activity;
		}

		public Rparam GetRparam()
        {
			return rparam;
        }
		
		public Rparam GetCompRparam()
        {
			return compRparam;
		}

		public void SetRparam(Rparam rparam)
        {
			this.rparam = rparam;
		}
		
		public void SetCompRparam(Rparam rparam)
        {
			compRparam = rparam;
		}

		public List<string> GetLines()
        {
			return lines;
        }
		
		public List<string> GetCsvLines()
        {
			return csvlines;
		}

		public List<ReportRow> GetRows()
        {
			return rows;
        }

		public void SetRformat(int rformat)
        {
			this.rformat = rformat;
        }

		public bool IsCsv()
        {
			return rformat == RFORMAT_CSV;
        }
		
		public bool IsPrint()
        {
			return rformat == RFORMAT_PRINT;
        }
		
		public bool IsView()
        {
			return rformat == RFORMAT_VIEW;
        }

		public int GetLinecount()
        {
			return linecount;
        }

		public int GetPagecount()
        {
			return pagecount;
        }

		public Company GetCompany()
        {
			return rparam.GetParentCompany();
        }

		public int GetRformat()
        {
            return rformat;
        }

		/// <summary>
		/// Amounts are longs formatted for the report's company, in one form for display and
		/// another for CSV.
		/// </summary>
		public string GetMoney(long x)
		{
			return Tcmoney.GetStrView(GetCompany(), x);
		}

		public string GetMoneyCsv(long x)
		{
			return Tcmoney.GetStrCsv(GetCompany(), x);
		}
    }
}

/*
 * Holds the report shown by a report activity and handles the request actions and template calls
 * that all such activities share. The owning activity passes its requests and template parameters
 * here first. ProcessReq returns false, and TplCall returns null, when the action or parameter is
 * not a shared one, so the owner then handles it. The three InProgress flags and scrollPos are
 * state read during rendering: a caller sets a flag, renders the page through SetResponse, and
 * TplCall("repcss") emits different head content while the flag is set. SetReport must run before
 * any report-dependent action or template call, because reportob starts null.
 */
using System;
using System.Text;
using draterel.data;
using draterel.http;
using draterel.report;

namespace draterel.activity {
public class ActivityReportCommon {
	
	private const String TAG = "ActivityReportCommon";

	/// <summary>
	/// Set only around a print render, which makes repcss emit a pginit script that calls
	/// window.print().
	/// </summary>
	public bool printInProgress;
	public bool saveInProgress;
	/// <summary>
	/// Set by an owner before it forwards away from the report, and cleared by the owner after the
	/// return render. While it is set, repcss emits a script that restores scrollPos.
	/// </summary>
	public bool returnInProgress;
	public int scrollPos;
	
	private IActivityob activityob;
	private IReportob reportob;
	
	public IReportob Reportob { get { return reportob; }}
	
	public ActivityReportCommon(IActivityob activityob) {
		this.activityob = activityob;
		reportob = null;
		
		printInProgress=false;
		saveInProgress=false;
		returnInProgress=false;
		scrollPos = 0;
	}

	/// <summary>
	/// Also makes the report's parameters the activity's current object, so activity-level code
	/// works on the same Rparam that the report reads.
	/// </summary>
	public void SetReport(IReportob ob) {
		reportob = ob;
		activityob.SetCurrob(reportob.GetRparam());
	}

	public bool ProcessReq(String callerid, HttpReq httpReq, HttpResp httpResp, String ac){
		String tag = TAG + "/ProcessReq";
		Tclog.D(tag, "ac=" + ac);

		// A response that is already filled ends handling here with success.
		if (httpResp.IsReady()) {
			Tclog.D(tag,"already ready");
			return true;
		}

		if (ac.Equals("bprint")) {
			// The flag is true only while SetResponse renders, so only that render gets the print
			// script.
			printInProgress = true;
			activityob.SetResponse(httpResp, activityob);
			printInProgress = false;
			return true;
		}
		
		if (ac.Equals("bsave")) {
			// Renders once with the CSS inlined and writes that HTML to the report's file, then
			// opens its folder. It then clears the response and renders again with the flag off,
			// so the browser gets the normal page.
			saveInProgress = true;
			activityob.SetResponse(httpResp, activityob);
			saveInProgress = false;
			String dirPath = Reportob.GetHtmlFpath();
			System.IO.File.WriteAllText(dirPath, httpResp.GetResponse());
			
			draterel.util.Tcsystem.OpenFolder(AppConfig.repDirStr, dirPath);
			
			httpResp.Clear();
			activityob.SetResponse(httpResp, activityob);
			
			return true;
		}
		
		if (ac.Equals("bcsv")) {	
			// The result of WriteCsvFile is handed to StartByAssoc, and the page is then rendered
			// again.
			draterel.util.Tcsystem.StartByAssoc(Reportob.WriteCsvFile());
			activityob.SetResponse(httpResp, activityob);
			return true;
		}

		if (ac.Equals("bclbrd")) {
			Reportob.CopyToClipboard();
			
			// The info message is added before rendering so that the page shows it.
			activityob.AddInfo(new String[] {"csv","#copytocb"});
			activityob.SetResponse(httpResp, activityob);
			
			return true;
		}

		// Every action starting with bm is a month button; MonthButtonClick decides which way it
		// steps.
		if (ac.StartsWith("bm")) {
			MonthButtonClick(ac);
			activityob.SetResponse(httpResp, activityob);
			return true;
		}
		
		return false;
	}
	

	public String TplCall(String param){
		String tag = TAG + "/TplCall";
		
		if (param.Equals("tabtitle")) {
			return Reportob.GetRparam().GetRname();
		}

		//update title header
		if (param.Equals("title")) {
			return CompanySet.GetActiveCompany().GetHedStr();
		}
		
		if (param.Equals("title2")) {
			StringBuilder sb = new StringBuilder();
			sb.Append(Reportob.GetRparam().GetRname()).Append(" ");
			// From-to reports show "start - end"; other reports show only the end date.
			if (Reportob.GetRparam().IsFromTo()) {
				sb.Append(draterel.util.Tcdate.GetDateStr(Reportob.GetRparam().GetRsdate())).Append(" - ");
				sb.Append(draterel.util.Tcdate.GetDateStr(Reportob.GetRparam().GetRedate()));
			} else {
				sb.Append(draterel.util.Tcdate.GetDateStr(Reportob.GetRparam().GetRedate()));
			}
			
			return sb.ToString();
		}
		
		// The checks run in this order and the first match wins, so a report with IsPrint ignores
		// the save, print and return flags. If none match and the report is not a ledger subtype,
		// control falls through and null is returned.
		if (param.Equals("repcss")) {
			Tclog.D(tag, "found " + param);
			if (reportob.IsPrint()) {
				Tclog.D(tag, "IsPrint");
				return Html.GetCss(reportob.GetRparam());
			}
			if (saveInProgress) {
				Tclog.D(tag, "saveInProgress");
				StringBuilder sb = new StringBuilder();
				sb.Append("<style>");
				sb.Append(ActivityManager.tplManager.GetTemplateResp("com.css", activityob));
				sb.Append(ActivityManager.tplManager.GetTemplateResp("report.css", activityob));
				sb.Append("</style>");
				return sb.ToString();
			}
			if (printInProgress) {
				Tclog.D(tag,"printInProgress");
				return GetPgInit("window.print();");
			}
			if (returnInProgress) {
				Tclog.D(tag,"returnInProgress");
				return GetPgInit("scrlBst(" + scrollPos.ToString() + ");");
			}
			if (Reportob.GetRparam().IsSubTypeLedger()) {
				StringBuilder sb = new StringBuilder();
				sb.Append("<style>");
				sb.Append(ActivityManager.tplManager.GetTemplateResp("com.css", activityob));
				sb.Append(ActivityManager.tplManager.GetTemplateResp("report.css", activityob));
				sb.Append("</style>");
				sb.Append(Html.GetCss(reportob.GetRparam()));
				return sb.ToString();
			}
		}
		
		if (param.StartsWith("vis-bm")) {
			// The first four characters are dropped, so vis-bmm1 is checked as bmm1.
			return MonthButtonVisibility(param.Substring(4));
		}
		
		return null;
	}
	
	/// <summary>
	/// Only bmm1 steps back one month; any other name steps forward.
	/// </summary>
	public void MonthButtonClick(String bname) {
		if (GetMonthFromName(bname) == -1) {
			MonthClickBwd();
		} else {
			MonthClickFwd();
		}
	}

	private void MonthClickBwd() {
		String tag = TAG + "/MonthClickBwd";
		Tclog.D(tag, "v");
		StepMonths(-1);
	}

	private void MonthClickFwd() {
		String tag = TAG + "/MonthClickFwd";
		Tclog.D(tag, "v");
		StepMonths(1);
	}

	/// <summary>
	/// Journals and ledgers shift both ends of their range, while other reports shift only the end
	/// date. In both cases the end date is then set to the last day of its month.
	/// </summary>
	private void StepMonths(int month) {
		Rparam rparam = reportob.GetRparam();
		if (rparam.IsJournal() || rparam.IsLedger()) {
			rparam.SetRsdate(draterel.util.Tcdate.AddDateByMonths(rparam.GetRsdate(), month));
			rparam.SetRedate(draterel.util.Tcdate.SetDayToLast(draterel.util.Tcdate.AddDateByMonths(rparam.GetRedate(), month)));
		} else {
			rparam.SetRedate(draterel.util.Tcdate.SetDayToLast(draterel.util.Tcdate.AddDateByMonths(rparam.GetRedate(), month)));
		}
		// Dates must be normalized before the report recomputes its range. The CSV lines of the
		// old range are dropped, since the reports build them only when there are none.
		SetRangeToMonth();
		((Report)reportob).GetCsvLines().Clear();
		reportob.ResetDateRange();
	}
	
	/// <summary>
	/// Only from-to ranges are widened to whole months, from the first day to the last; other
	/// reports keep their start date.
	/// </summary>
	private void SetRangeToMonth() {
		String tag = TAG + "/setRangeToMonth";
		Rparam rparam = reportob.GetRparam();
		if (rparam.IsFromTo()) {
			rparam.SetRsdate(draterel.util.Tcdate.SetDayTo(rparam.GetRsdate(), 1));
			rparam.SetRedate(draterel.util.Tcdate.SetDayToLast(rparam.GetRedate()));
		}
		
		Tclog.D(tag, "rsdate=" + draterel.util.Tcdate.GetDateStr(rparam.GetRsdate()) +
				" redate=" + draterel.util.Tcdate.GetDateStr(rparam.GetRedate()));
	}
	
	/// <summary>
	/// Returns an empty string to show the button, or a display: none style to hide it. The
	/// comparisons use YYYYMM integers. For example, with a fiscal year starting 202304 and a range
	/// starting 202304, the back button is hidden because 202304 is not greater than 202304. The
	/// forward button shows while the end month is before the fiscal year's end month.
	/// </summary>
	public String MonthButtonVisibility(String bname) {
		String tag = TAG + "/MonthButtonsVisibility";
		Tclog.D(tag, "v");
		Rparam rparam = reportob.GetRparam();
		// Income statements and balance sheets with IsCtycomp set get no month buttons.
		if (rparam.IsIncomest() || rparam.IsBsheet()) {
			if (rparam.IsCtycomp()) {
				return DisplayNone();
			}
		}
		
		VoucherSet vset=reportob.GetVoucherSet();
		// Falls back to the active company's voucher set when the report has none.
		if (vset == null) {
			vset = CompanySet.GetActiveCompany().GetVoucherSet();
		}
		int startYYYYMM = vset.GetFYStartYYYYMM();
		int endYYYYMM = vset.GetFYEndYYYYMM();
		
		int sdateYYYYMM = draterel.util.Tcdate.GetYYYYMM(rparam.GetRsdate());
		int edateYYYYMM = draterel.util.Tcdate.GetYYYYMM(rparam.GetRedate());

		bool display;
		if (bname.Equals("bmm1")) {
			// From-to reports test their start month against the fiscal start; other reports test
			// their end month.
			if (rparam.IsFromTo()) {
				display = sdateYYYYMM > startYYYYMM;
			} else {
				display = edateYYYYMM > startYYYYMM;
			}
		} else {
			display = edateYYYYMM < endYYYYMM;
		}
		
		if (!display) return DisplayNone();
		return "";
	}

	private String DisplayNone() {
		return "style=\"display: none\" ";
	}

	private int GetMonthFromName(String bname) {
		if (bname.Equals("bmm1")) {
			return -1;
		}
		return 1;
	}
	

	/// <summary>
	/// Wraps the given JavaScript as the body of a function named pginit inside a script element.
	/// </summary>
	public String GetPgInit(String content) {
		StringBuilder sr = new StringBuilder();
		sr.Append("<script>");
		sr.Append("function pginit() {");
		sr.Append(content);
		sr.Append("}");
		sr.Append("</script>");
		return sr.ToString(); 
	}
	
	public String GetMoney(long value) {
		// Formats through the company that the report parameters belong to.
		return draterel.util.Tcmoney.GetStrView(reportob.GetRparam().GetParentCompany(), value);
	}
}
}

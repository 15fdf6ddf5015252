/*
 * Renders a grouped account report whose header row names it a balance sheet or an income
 * statement, and lets the user open a ledger from a group header row. Requests go to the base
 * activity first, then to the shared ActivityReportCommon, then to the actions handled here.
 * Rendering works through template callbacks. The rowlist parameter walks the report rows and sets
 * groupRow and isHeader before each template render, and each item- parameter that the row
 * template asks for is answered from those fields. glevel carries the level of the last group
 * header whose name was rendered, and it indents the account rows that follow that header.
 */
using System;
using System.Text;
using draterel.data;
using draterel.http;
using draterel.report;
using draterel.util;

namespace draterel.activity {
public class ActivityReportGroup : ActivityBase, IActivityob, ITplCall {
	private static readonly String TAG = "ActivityReportGroup";

	public const String ID = "acrgroup";
	/// <summary>
	/// The single row template, rendered for the header row and for every data row.
	/// </summary>
	public const String ITEMID = ID + "-item";
	
	private readonly ActivityReportCommon arc;
	
	private int itemix=0;
	private GroupRow groupRow;
	/// <summary>
	/// True only while the header row renders. The item- parameters then describe the report
	/// columns instead of an account.
	/// </summary>
	private bool isHeader;
	/// <summary>
	/// Set when a group header's item-name renders, and read by GetMargin for later account rows.
	/// </summary>
	private int glevel;

	private IReportob Reportob { get { return arc.Reportob; }}

	public ActivityReportGroup():base (ID, "acreport", "report"){
		SetActivity(this);
		arc = new ActivityReportCommon(this);
		
		RePopulate();
	}
	
	public void RePopulate() {
		Tclog.D(TAG + "/RePopulate", "v");
	}
	
	public override IDataob GetDbDataob() {
		return CompanySet.GetInstance().Get(GetCurrob().GetMapKey());
	}
	
	public override bool ProcessReq(String callerid, HttpReq httpReq, HttpResp httpResp, String ac){
		String tag = TAG + "/ProcessReq";
		this.ac = ac;
		Tclog.D(tag, "ac=" + ac);
		
		if (base.ProcessReq(callerid, httpReq, httpResp, ac)) {
			return true;
		}
		
		if (arc.ProcessReq(callerid, httpReq, httpResp, ac)) {
			return true;
		}

		// These actions only render the page again with the current report.
		if (ac.Equals("s") || ac.Equals("return") || ac.Equals("offsync")) {
			SetResponse(httpResp, this);
			return true;
		}
		
		if (ac.Equals("ret-voucher")) {
			SetResponse(httpResp, this);
			// Reset after the render, so that render still sees the flag.
			arc.returnInProgress = false;
			
			return true;
		}

		// The text after "row-" is an index into the report's rows. Only a group header row opens
		// a ledger; any other row just renders the page again.
		if (ac.StartsWith("row-")) {
			if (ac.Length > 4) {
				int ix = Tcint.GetInt(ac.Substring(4));
				groupRow = (GroupRow)Reportob.GetRows()[ix];
				Tclog.D(tag, "ix=" + ix.ToString());
				Account account = groupRow.GetAccount();
				if (account != null) {
					if (account.IsTypeGroupheader()) {
						Tclog.D(tag, "printing GroupLedger");
						account.ReportListsToLog();
						// Starts from GetCopy of the company's ledger parameters. It then gets
						// this report's date range, subtype 1 and a caption made of the group name
						// and its formatted balance.
						Rparam rparam = (Rparam)(CompanySet.GetActiveCompany().GetRparamSet().Get(Rparam.GetMapKey(Rparam.RID_LEDGER)).GetCopy());
						rparam.SetRsdate(Reportob.GetRparam().GetRsdate());
						rparam.SetRedate(Reportob.GetRparam().GetRedate());
						rparam.SetSubType(1);
						rparam.SetSubData(account.GetAname() + " " + GetMoney(groupRow.GetBalance()));
						Ledger ledger = new Ledger(this, rparam);
		
						Tclog.D(tag, "view");
						ledger.SetRformat(Report.RFORMAT_VIEW);
						// Runs the ledger in view format over this group report for the chosen
						// header account.
						ledger.Run(Reportob, account);
					
						// The ledger activity's shared helper takes the ledger, so its page shows
						// it.
						ActivityManager.GetActivity("acrledger").GetArc().SetReport(ledger);
			
						// Shows the ledger tab with "return" as the action to come back with.
						// Whatever the forward left in httpResp is cleared before this page
						// renders again.
						ActivityManager.ForwardToTab(ID, httpReq, httpResp, new ActivityManager.Caller("acrledger", "grpl", "return"));
						
						httpResp.Clear();
						Tclog.D(tag, "back from ledger");
					}
				}
			}
			SetResponse(httpResp, this);
			return true;
		}
		
		return AcNotFound(httpResp);
	}
	
	public String TplCall(String param){
		String tag = TAG + "/TplCall";
		Tclog.T(tag, "param=" + param);
		
		String ret;
		if (TplCallBase(param, out ret)) {
			return ret;
		}
		
		ret = arc.TplCall(param);
		if (ret != null) {
			return ret;
		}

		// Emits the hr and the header row first, then one row per report row. After each row whose
		// account IsTypeST, an extra row with a null account is added. With a null account, every
		// item- parameter except item-rowno renders empty, which produces a blank line.
		if (param.Equals("rowlist")) {
			StringBuilder sb = new StringBuilder();
			isHeader = true;

			//this header and hr separates print herader from data
			sb.Append("<hr id=\"hr1\" />");
			sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID + ".html", this));
			

			isHeader = false;
			for (itemix=0;itemix<Reportob.GetRows().Count;itemix++) {
				Tclog.T(tag, "itemix=" + itemix.ToString());
				groupRow = (GroupRow)Reportob.GetRows()[itemix];
				sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID + ".html", this));
				if (groupRow.GetAccount().IsTypeST()) {
					groupRow = new GroupRow(Reportob, 0, null, null, null, null);
					sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID + ".html", this));
				}
			}
			return sb.ToString();
		}
		
		if (param.StartsWith("item-")) {
			// Answered for header, data and blank rows alike, from the current groupRow.
			if (param.Equals("item-rowno") && groupRow != null) {
				return Tcint.GetStr(groupRow.GetIndex());
			}
			
			if (isHeader) {
				if (param.Equals("item-vrowno")) {	return "0";}
				
				if (param.Equals("item-name")) {
					return Reportob.GetRparam().IsBsheet() ? S.Get("balancesheet") : S.Get("incomest");
				}
				
				if (param.Equals("item-cbalance")) {	return GetTitleDateRange(Reportob.GetRparam(), Reportob.GetRparam().GetRsdate(), Reportob.GetRparam().GetRedate());}
				// The comparison column is filled only when the group report IsComp, and its dates
				// come from the comparison parameters.
				if (param.Equals("item-pbalance")) {
					Group group = (Group)Reportob;
					if (!group.IsComp()) return "";
					return GetTitleDateRange(Reportob.GetRparam(), group.GetCompRparam().GetRsdate(), group.GetCompRparam().GetRedate());
				}
				if (param.Equals("item-rowstyle")) {	return "style=\"background-color: " + Colr.grlistvrow1 + "\"";}
				// This is a prefix match, so item-txstylen and item-txstyleb are also answered
				// here for the header row. A range that crosses a year uses "reptext fs90";
				// GetTitleDateRange prints both full dates in that case.
				if (param.StartsWith("item-txstyle")) {
					if (Tcdate.GetYearInt(Reportob.GetRparam().GetRsdate()) == Tcdate.GetYearInt(Reportob.GetRparam().GetRedate())) {
						return "reptext";
					} else {
						return "reptext fs90";
					}
				}
				if (param.Equals("item-namestyle")) {	return GetStyle(null);}
			} else {
				Account account = groupRow.GetAccount();
				if (account == null) return "";
				
				if (param.Equals("item-txstylen")) {
					if (account.IsTypeAccount()) {
						return "reptext reptext1";
					} else {
						return "reptext";
					}
				}
				
				if (param.StartsWith("item-txstyleb")) {
					if (account.IsTypeAccount()) {
						return "reptext reptext1";
					} else if (account.IsTypeST()) {
						// Rows with IsTypeST get "reptext topb2" for item-txstylebc, and for every
						// txstyleb parameter when the report is Rcomp or Ctycomp.
						if (param.Equals("item-txstylebc") || Reportob.GetRparam().IsRcomp() || Reportob.GetRparam().IsCtycomp()) {
							return "reptext topb2";
						} else {
							return "reptext";
						}
					} else {
						return "reptext";
					}
				}
				
				if (param.Equals("item-vrowno")) {
					return groupRow.IsEven() ? "1" : "0";
				}

				if (account.IsTypeGroupheader()) {
					if (param.Equals("item-name")) {
						glevel = account.GetAlevel();
						return account.GetAname();
					}
					if (param.Equals("item-cbalance")) {	
						// Group headers without IsCprint show no amounts.
						if (!account.IsCprint()) {
							return "";
						}
						
						return GetMoney(groupRow.GetBalance());}
					if (param.Equals("item-pbalance")) {	
						if (!account.IsCprint()) {
							return "";
						}
						if (!((Group)Reportob).IsComp()) return "";
						return groupRow.GetCompBalanceMoney();}
					if (param.Equals("item-namestyle")) {	return GetStyle(account);}
				} else if (account.IsTypeAccount()) {
					if (param.Equals("item-name")) {
						return account.GetAname();
					}
					
					if (param.Equals("item-cbalance")) {	
						return GetMoney(groupRow.GetBalance());}
					
					if (param.Equals("item-pbalance")) {	
						if (!((Group)Reportob).IsComp()) return "";
						return groupRow.GetCompBalanceMoney();}
					if (param.Equals("item-namestyle")) {	return GetStyle(account);}
				} else {
					//subtotal or total
					if (param.Equals("item-name")) {
						return account.GetAname();
					}
					
					if (param.Equals("item-cbalance")) {	
						return GetMoney(groupRow.GetBalance());}
					
					if (param.Equals("item-pbalance")) {	
						if (!((Group)Reportob).IsComp()) return "";
						return groupRow.GetCompBalanceMoney();}
					
					if (param.Equals("item-rowstyle")) {	
						StringBuilder sb = new StringBuilder();
						sb.Append("style=\"");
						// Bold for balance sheet rows at level 2 and for total rows at level 1;
						// otherwise the style attribute is empty.
						if ((Reportob.GetRparam().IsBsheet() && account.GetAlevel() == 2) ||
								(account.IsTypeTotal() && account.GetAlevel()==1)) {
							sb.Append("font-weight: bold;");
						}
						sb.Append("\"");
						return sb.ToString();}
					if (param.Equals("item-namestyle")) {	return GetStyle(account);}
				}
			}
		}
		
		return "";
	}
	
	/// <summary>
	/// IsFrom reports show only the end date. Within one year the end date is shortened through
	/// GetMMxDD; across years both dates are written in full.
	/// </summary>
	private String GetTitleDateRange(Rparam rparam, DateTime sdate, DateTime edate) {
		if (rparam.IsFrom()) return Tcdate.GetDateStr(edate);
		if (Tcdate.GetYearInt(sdate) != Tcdate.GetYearInt(edate)) {
			return Tcdate.GetDateStr(sdate) + " - " + Tcdate.GetDateStr(edate);
		} else {
			return Tcdate.GetDateStr(sdate) + " - " + Tcdate.GetMMxDD(edate);	
		}
	}

	/// <summary>
	/// Indent in pixels, ten per level. Accounts use glevel minus one, subtotals their level minus
	/// one, totals zero, and group headers their level minus two. For example, under a level-2
	/// header an account gets (2+1-2)*10 = 10 px and a level-3 subtotal gets 20 px; a null account
	/// gets 0.
	/// </summary>
	private int GetMargin(Account account) {
		int margin = 0;
		
		if (account != null) {
			margin = account.IsTypeAccount() ? glevel+1 : account.GetAlevel();
			if (account.IsTypeSubtotal()) {
				margin = account.GetAlevel()-1;
			} else if (account.IsTypeTotal()) {
				margin = 0;
			} else {
				margin = margin - 2;
			}
		}
		
		margin = margin * 10;
		return margin;
	}
	
	/// <summary>
	/// A negative margin adds no padding but still changes the width, which is 290 minus the
	/// margin. A level-1 group header gets margin -10 and width 300px.
	/// </summary>
	private String GetStyle(Account account) {
		int margin = GetMargin(account);
		
		StringBuilder sb = new StringBuilder();
		sb.Append("style=\"");
		if (margin > 0) sb.Append("padding-left: " + margin.ToString() + "px;");
		if (account!=null && Reportob.GetRparam().IsBsheet() && account.GetAlevel()==2) {
			sb.Append("font-weight: bold;");
		}
		sb.Append("width: " + (290 - margin).ToString() + "px;");
		sb.Append("\"");
		
		return sb.ToString();
	}
	
	public override ActivityReportCommon GetArc() {
		return arc;
	}

	//buttons
	public override bool Help(HttpReq httpReq, HttpResp httpResp) {
		Tclog.D(TAG + "/Help", "v");
		base.Help(httpReq,httpResp);
		return true;
	}
	
	public override bool Refresh(HttpReq httpReq, HttpResp httpResp) {
		Tclog.D(TAG + "/Refresh", "v");
		base.Refresh(httpReq,httpResp);
		return true;
	}
}
}

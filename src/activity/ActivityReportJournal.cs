/*
 * Renders a journal report as voucher, entry and total rows, and lets the user open a row's
 * voucher for editing and then come back at the same scroll position. Requests go to the base
 * activity first, then to the shared ActivityReportCommon, then to the actions handled here. The
 * rowlist template call walks the report rows and sets journalRow, voucher, entry and vrowno for
 * each one. It then renders the matching row template, whose item- parameters are read back from
 * those fields.
 */
using System;
using System.Text;
using draterel.data;
using draterel.http;
using draterel.report;
using draterel.util;

namespace draterel.activity {
public class ActivityReportJournal : ActivityBase, IActivityob, ITplCall {
	private static readonly String TAG = "ActivityReportJournal";

	public const String ID = "acrjournal";
	/// <summary>
	/// One template per row kind: voucher, entry and total.
	/// </summary>
	public const String ITEMID1 = ID + "-voucher-item";
	public const String ITEMID2 = ID + "-entry-item";
	public const String ITEMID3 = ID + "-total-item";
	
	private readonly ActivityReportCommon arc;
	
	private int itemix=0;
	/// <summary>
	/// Shading value, 0 or 1, shared by a voucher row and the entry rows after it.
	/// </summary>
	private int vrowno=0;
	private JournalRow journalRow;
	private Voucher voucher;
	private Entry entry;

	private IReportob Reportob { get { return arc.Reportob; }}

	public ActivityReportJournal():base (ID, "acreport", "report"){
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

		if (IsAcS()) {
			SetResponse(httpResp, this);
			return true;
		}
		
		if (ac.Equals("ret-voucher")) {
			SetResponse(httpResp, this);
			// Cleared only after the render, so repcss still emits the scroll-restoring script.
			arc.returnInProgress = false;
			
			return true;
		}

		if (ac.StartsWith("row-")) {
			// Stores the scroll position from the bst field, defaulting to 0. It also sets
			// returnInProgress, so the render after ret-voucher scrolls back.
			arc.scrollPos = Tcint.GetInt(httpReq.GetFieldValue("bst"), 0);
			arc.returnInProgress = true;
			Tclog.D(tag, "scrollPos=" + arc.scrollPos.ToString());
			
			// The index after "row-" selects a row in GetRows, the same position that item-rowno
			// renders.
			int ix = Tcint.GetInt(ac.Substring(4));
			journalRow = (JournalRow)Reportob.GetRows()[ix];
			
			//pass the voucher to edit on
			httpResp.AddPassField("vkey", journalRow.GetVoucher().GetMapKey());
			if (journalRow.IsEntryRow()) {
				httpResp.AddPassField("ekey", journalRow.GetEntry().GetMapKey().ToString());
			}
			
			// ret-voucher, handled above, is given as the action to come back with.
			ActivityManager.Forward(ID, httpReq, httpResp, new ActivityManager.Caller("acvoucher2", "goto", "ret-voucher"));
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

		if (param.Equals("rowlist")) {
			StringBuilder sb = new StringBuilder();
			int vix = 0;//used to alternate row colors
			for (itemix=0;itemix<Reportob.GetRows().Count;itemix++) {
				Tclog.T(tag, "itemix=" + itemix.ToString());
				journalRow = (JournalRow)Reportob.GetRows()[itemix];

				if (journalRow.IsVoucherRow()) {
					// vix counts the voucher rows seen. A voucher row takes 0 or 1 from that count
					// and then increments it, entry rows keep the voucher's value, and a total row
					// reads vix without incrementing it. For example, two vouchers get 0 and 1,
					// and a total after them gets 0.
					vrowno = (vix++ % 2 == 0) ? 0 : 1;
					voucher = journalRow.GetVoucher();
					sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID1 + ".html", this));
				} else if (journalRow.IsEntryRow()) {
					entry = journalRow.GetEntry();
					sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID2 + ".html", this));
				} else if (journalRow.IsTotalRow()) {
					vrowno = (vix % 2 == 0) ? 0 : 1;
					sb.Append(ActivityManager.tplManager.GetTemplateResp(ITEMID3 + ".html", this));
				}
			}
			return sb.ToString();
		}
		
		if (param.StartsWith("item-")) {
			// These answer from the fields set in the rowlist loop, so voucher and entry hold the
			// most recent voucher and entry rows seen there.
			if (param.Equals("item-vrowno")) {	return vrowno.ToString();}
			if (param.Equals("item-rowno")) {	return itemix.ToString();}
			
			if (param.Equals("item-vnum")) {	return voucher.GetVnum().ToString();} 
			if (param.Equals("item-vdate")) {	return Tcdate.GetDateStr(voucher.GetVdate());}
			if (param.Equals("item-vnote")) {	return voucher.GetVnote();}
			if (param.Equals("item-eanum")) {	return entry.GetEanum().ToString();}
			if (param.Equals("item-edebit")) {	return entry.GetEdebitStrView();}
			if (param.Equals("item-ecredit")) {	return entry.GetEcreditStrView();}
			if (param.Equals("item-enote")) {	return entry.GetEnote();}
			
			if (param.Equals("item-totaldr")) {	return Reportob.GetMoney(journalRow.GetDebit());}
			if (param.Equals("item-totalcr")) {	return Reportob.GetMoney(journalRow.GetCredit());}
		}
		
		return "";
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

using System;
using System.Collections.Generic;
using draterel.util;
using draterel.activity;


namespace draterel.data {
  /// <summary>
  /// Parameters of one report kind of a company, keyed by rid (0 journal, 1 ledger, 2 trial
  /// balance, 3 balance sheet, 4 income statement, 5 chart of accounts). Saved as "r" lines in the
  /// company data file.
  /// </summary>
  public class Rparam:BaseDataob, IDataob {
    private const string TAG="Rparam";

    public static readonly byte DT=82;

    // report ids
    public const int RID_JOURNAL=0;
    public const int RID_LEDGER=1;
    public const int RID_TBALANCE=2;
    public const int RID_BSHEET=3;
    public const int RID_INCOMEST=4;
    public const int RID_CHARTOFA=5;
    public const int RID_NUM=6;

    /// <summary>
    /// Indexed by rid: the S key of the report name, also used as the report file base name.
    /// </summary>
    private static readonly string[] RKEYS={
      "journal","ledger","trialbalance","balancesheet","incomest","chartofa"
    };

    // transient sub types of a ledger opened from another report
    private const int SUBTYPE_NONE=0;
    private const int SUBTYPE_LEDGER_FROM_GROUP=1;
    private const int SUBTYPE_LEDGER_FROM_TBALANCE=2;

    /// <summary>
    /// ActivityReport reads vi 3 (rtolevel) and vi 10 (rcomp) through vi_rtolevel and vi_rcomp.
    /// </summary>
    public static readonly string[] VIEWFIELDNAMES={
      "rid","rsdate","redate","rtolevel","rpacc","rpzero","rppg","rpbrks","rlpp","rfont","rcomp"
    };

    /// <summary>
    /// The comparison fields are saved but are not view fields: the form posts them under other
    /// names that ActivityReport parses itself.
    /// </summary>
    public static readonly string[] FIELDNAMES=Tcstr.AddArrays(VIEWFIELDNAMES,
      new[] {"ctycomp","ctysdate","ctyedate"});

    // view indices
    public const int vi_rid=0;
    public const int vi_rsdate=1;
    public const int vi_redate=2;
    public const int vi_rtolevel=3;
    public const int vi_rpacc=4;
    public const int vi_rpzero=5;
    public const int vi_rppg=6;
    public const int vi_rpbrks=7;
    public const int vi_rlpp=8;
    public const int vi_rfont=9;
    public const int vi_rcomp=10;

    // field separators for save line, one per entry of GetSaveValues
    private static readonly string[] FIELDSEP={"i","s","e","l","a","z","g","b","p","f","c","t","x","y"};

    private int rid;
    private DateTime rsdate;
    private DateTime redate;
    private int rtolevel;
    private bool rpacc;
    private bool rpzero;
    private bool rppg;
    private bool rpbrks;
    private int rlpp;
    private int rfont;
    private bool rcomp;
    private bool ctycomp;
    private DateTime ctysdate;
    private DateTime ctyedate;
    // not saved
    private int subtype;
    private string subdata;

    // view labels
    public static string[] labels;

    public static string[] InitLabels() {
      labels=new string[] {
        S.Get("rid"),
        S.Get("fromdate"),
        S.Get("todate"),
        S.Get("tolevel"),
        S.Get("printaccounts"),
        S.Get("printzero"),
        S.Get("pagepergroup"),
        S.Get("pagebreaks"),
        S.Get("linesperpage"),
        S.Get("fontsize"),
        S.Get("compprevyear")
      };
      return labels;
    }

    ////////////////////////////////////////////////////////////////
    // constructors
    ////////////////////////////////////////////////////////////////

    /// <summary>
    /// Used when parsing an "r" line; ParseDataLine then overwrites the defaults.
    /// </summary>
    public Rparam(Company company) : this(company,RID_JOURNAL) {
    }

    /// <summary>
    /// The defaults of report rid: the whole fiscal year of the company, all levels.
    /// </summary>
    public Rparam(Company company,int rid) : base(BaseDataob.DOTYPE_RPARAM,company) {
      this.rid=rid;
      rsdate=GetJan1();
      redate=GetDec31();
      rtolevel=company.GetClnum();
      rpacc=true;
      rpzero=false;
      rppg=false;
      rpbrks=true;
      SetDefRlpp();
      rfont=12;
      rcomp=false;
      ctycomp=false;
      ctysdate=rsdate;
      ctyedate=redate;
      subtype=SUBTYPE_NONE;
      subdata="";
    }

    ////////////////////////////////////////////////////////////////
    // common dataob methods
    ////////////////////////////////////////////////////////////////

    public IDataob GetCopy() {
      return GetCopy(GetParentCompany());
    }

    /// <summary>
    /// A new instance owned by company, with every field copied, the transient ones too.
    /// </summary>
    public IDataob GetCopy(Company company) {
      Rparam copy=new Rparam(company,rid);
      copy.SetFrom(this);
      return copy;
    }

    /// <summary>
    /// Copies every field; parent company and index stay.
    /// </summary>
    public void SetFrom(IDataob dataob) {
      Rparam source=(Rparam)dataob;
      rid=source.rid;
      rsdate=source.rsdate;
      redate=source.redate;
      rtolevel=source.rtolevel;
      rpacc=source.rpacc;
      rpzero=source.rpzero;
      rppg=source.rppg;
      rpbrks=source.rpbrks;
      rlpp=source.rlpp;
      rfont=source.rfont;
      rcomp=source.rcomp;
      ctycomp=source.ctycomp;
      ctysdate=source.ctysdate;
      ctyedate=source.ctyedate;
      subtype=source.subtype;
      subdata=source.subdata;
    }

    public string GetSortKey() {
      return GetMapKey();
    }

    public string GetMapKey() {
      return GetMapKey(rid);
    }

    public static string GetMapKey(int rid) {
      return Tcint.GetStr3(rid);
    }

    public bool IsOld() {
      return GetParentCompany().GetRparamSet().Get(GetMapKey())!=null;
    }

    public string[] GetFieldNames() { return FIELDNAMES; }

    public override string[] GetViewFieldNames() { return VIEWFIELDNAMES; }

    ////////////////////////////////////////////////////////////////
    // save methods
    ////////////////////////////////////////////////////////////////

    public string[] GetSaveValues() {
      return new string[] {
        Tcint.GetStr(rid),
        Tcdate.GetDateSaveStr(rsdate),
        Tcdate.GetDateSaveStr(redate),
        Tcint.GetStr(rtolevel),
        Tcbool.GetSaveStr(rpacc),
        Tcbool.GetSaveStr(rpzero),
        Tcbool.GetSaveStr(rppg),
        Tcbool.GetSaveStr(rpbrks),
        Tcint.GetStr(rlpp),
        Tcint.GetStr(rfont),
        Tcbool.GetSaveStr(rcomp),
        Tcbool.GetSaveStr(ctycomp),
        Tcdate.GetDateSaveStr(ctysdate),
        Tcdate.GetDateSaveStr(ctyedate)
      };
    }

    public override string[] GetCsvValues() {
      return GetSaveValues();
    }

    // returns an entire line as in db
    public string GetSaveLine() {
      return GetSaveLine(GetLineTagStr(),GetSaveValues(),FIELDSEP,0);
    }

    public string GetUpdateLine() {
      return GetSaveLine();
    }

    public string GetRestoreLine() {
      return GetUpdateLine();
    }

    /// <summary>
    /// Fields missing from the line keep their constructor defaults; an unknown tag is logged and
    /// skipped. A date that does not parse becomes MinValue, which ResetYears replaces.
    /// </summary>
    public void ParseDataLine(string line) {
      string x=TAG+"/parseDataLine";
      if(IsDataLineError(line)) {
        return;
      }
      foreach(string field in Tcstr.SplitI(line.Substring(2))) {
        char c=field[0];
        string v=GetLineFieldValue(field);
        switch(c) {
          case 'i': rid=Tcint.GetInt(v,rid); break;
          case 's': rsdate=Tcdate.ParseDateSave(v); break;
          case 'e': redate=Tcdate.ParseDateSave(v); break;
          case 'l': rtolevel=Tcint.GetInt(v,rtolevel); break;
          case 'a': rpacc=Tcbool.GetBoolean(v); break;
          case 'z': rpzero=Tcbool.GetBoolean(v); break;
          case 'g': rppg=Tcbool.GetBoolean(v); break;
          case 'b': rpbrks=Tcbool.GetBoolean(v); break;
          case 'p': rlpp=Tcint.GetInt(v,rlpp); break;
          case 'f': rfont=Tcint.GetInt(v,rfont); break;
          case 'c': rcomp=Tcbool.GetBoolean(v); break;
          case 't': ctycomp=Tcbool.GetBoolean(v); break;
          case 'x': ctysdate=Tcdate.ParseDateSave(v); break;
          case 'y': ctyedate=Tcdate.ParseDateSave(v); break;
          default: Tclog.E(x,"illegal field id "+c+" "+line); break;
        }
      }
      ToLog(this,"parsed");
    }

    /// <summary>
    /// Rewrites the whole company data file, which holds the rparams, on a thread.
    /// </summary>
    public void Save() {
      Tclog.D(TAG+"/save","for "+GetMapKey());
      CompanySet.GetInstance().SaveAccounts(GetParentCompany());
    }

    public void SaveCopyToDb() {
      ((Rparam)GetParentCompany().GetRparamSet().Get(GetMapKey())).SetFrom(this);
      Save();
    }

    ////////////////////////////////////////////////////////////////
    // view values
    ////////////////////////////////////////////////////////////////

    public string GetViewValue(int vi) {
      string x=TAG+"/getViewValue";
      switch(vi) {
        case vi_rid: return Tcint.GetStr(rid);
        case vi_rsdate: return Tcdate.GetDateStr(rsdate);
        case vi_redate: return Tcdate.GetDateStr(redate);
        case vi_rtolevel: return Tcint.GetStr(rtolevel);
        case vi_rpacc: return Tcbool.GetViewStr(rpacc);
        case vi_rpzero: return Tcbool.GetViewStr(rpzero);
        case vi_rppg: return Tcbool.GetViewStr(rppg);
        case vi_rpbrks: return Tcbool.GetViewStr(rpbrks);
        case vi_rlpp: return Tcint.GetStr(rlpp);
        case vi_rfont: return Tcint.GetStr(rfont);
        case vi_rcomp: return Tcbool.GetViewStr(rcomp);
        default: Tclog.E(x,"illegal vi="+vi); return null;
      }
    }

    public string GetDataValueVi(int vi) {
      string x=TAG+"/getDataValueVi";
      switch(vi) {
        case vi_rid: return Tcint.GetStr(rid);
        case vi_rsdate: return Tcdate.GetDateSaveStr(rsdate);
        case vi_redate: return Tcdate.GetDateSaveStr(redate);
        case vi_rtolevel: return Tcint.GetStr(rtolevel);
        case vi_rpacc: return Tcbool.GetSaveStr(rpacc);
        case vi_rpzero: return Tcbool.GetSaveStr(rpzero);
        case vi_rppg: return Tcbool.GetSaveStr(rppg);
        case vi_rpbrks: return Tcbool.GetSaveStr(rpbrks);
        case vi_rlpp: return Tcint.GetStr(rlpp);
        case vi_rfont: return Tcint.GetStr(rfont);
        case vi_rcomp: return Tcbool.GetSaveStr(rcomp);
        default: Tclog.E(x,"illegal vi="+vi); return null;
      }
    }

    /// <summary>
    /// rid is read-only. A date that does not parse is stored as MinValue, which ActivityReport
    /// reports as an illegal date. Numbers are clamped to the ranges of the pick menus.
    /// </summary>
    public override bool SetViewValue(int vi,string value) {
      string x=TAG+"/setViewValue";
      value=value.Trim();
      Tclog.D(x,"vi="+vi+" value="+value+" rid="+rid);
      switch(vi) {
        case vi_rid: break;
        case vi_rsdate: rsdate=Tcdate.ParseDate(value); break;
        case vi_redate: redate=Tcdate.ParseDate(value); break;
        case vi_rtolevel: rtolevel=Math.Clamp(Tcint.GetInt(value,rtolevel),1,Account.MAXLEVEL); break;
        case vi_rpacc: rpacc=Tcbool.GetBoolean(value); break;
        case vi_rpzero: rpzero=Tcbool.GetBoolean(value); break;
        case vi_rppg: rppg=Tcbool.GetBoolean(value); break;
        case vi_rpbrks: rpbrks=Tcbool.GetBoolean(value); break;
        case vi_rlpp: rlpp=Math.Clamp(Tcint.GetInt(value,rlpp),5,100); break;
        case vi_rfont: rfont=Math.Clamp(Tcint.GetInt(value,rfont),6,40); break;
        case vi_rcomp: rcomp=Tcbool.GetBoolean(value); break;
        default: Tclog.E(x,"illegal vi="+vi); break;
      }
      return true;
    }

    public string GetViewLabel(int vi) { return labels[vi]; }

    ////////////////////////////////////////////////////////////////
    // implements interface methods
    ////////////////////////////////////////////////////////////////

    /// <summary>
    /// Compares the saved fields in FIELDNAMES order; a missing stored object counts as modified.
    /// </summary>
    public bool IsModified(IDataob dataob) {
      string x=TAG+"/isModified";
      if(dataob==null) {
        return true;
      }
      string[] mine=GetSaveValues();
      string[] other=dataob.GetSaveValues();
      for(int i=0;i<FIELDNAMES.Length;i++) {
        if(!mine[i].Equals(other[i])) {
          Tclog.D(x,FIELDNAMES[i]+" is different");
          return true;
        }
      }
      Tclog.D(x,"same");
      return false;
    }

    public override bool IsOk() {
      ErrorClear();
      if(rsdate==DateTime.MinValue) {
        ErrorAdd(1);
      }
      if(redate==DateTime.MinValue) {
        ErrorAdd(2);
      }
      if(IsFromTo() && rsdate>redate) {
        ErrorAdd(3);
      }
      if(rid<0 || rid>=RID_NUM) {
        ErrorAdd(4);
      }
      return !IsError();
    }

    /// <summary>
    /// Returns null, not an empty list, when there is no error.
    /// </summary>
    public override List<string> ErrorGetMessages() {
      if(!IsError()) {
        return null;
      }
      var messages=new List<string>();
      foreach(var code in ErrorGetcodes()) {
        switch(Tcint.GetInt(code)) {
          case 1:
          case 2: messages.Add(S.GetMessage("#illegal","#date")); break;
          case 3: messages.Add(S.GetMessage("#fromdate","#greater","#than","#todate")); break;
          case 4: messages.Add(S.GetMessage("#illegal","#id")); break;
        }
      }
      return messages;
    }

    public void ToLog() {
      ToLog(this);
    }

    ////////////////////////////////////////////////////////////////
    // report kind
    ////////////////////////////////////////////////////////////////

    public int GetRid() { return rid; }

    public bool IsJournal() { return rid==RID_JOURNAL; }
    public bool IsLedger() { return rid==RID_LEDGER; }
    public bool IsTbalance() { return rid==RID_TBALANCE; }
    public bool IsBsheet() { return rid==RID_BSHEET; }
    public bool IsIncomest() { return rid==RID_INCOMEST; }
    public bool IsChartofa() { return rid==RID_CHARTOFA; }

    /// <summary>
    /// The report runs from 1 January to the end date; only the end date is asked for.
    /// </summary>
    public bool IsFrom() { return IsTbalance() || IsBsheet() || IsChartofa(); }

    /// <summary>
    /// The report covers the period from the start date to the end date.
    /// </summary>
    public bool IsFromTo() { return !IsFrom(); }

    /// <summary>
    /// Localized report name, looked up on every call so a language change applies at once.
    /// </summary>
    public string GetRname() { return S.Get(RKEYS[rid]); }

    /// <summary>
    /// Fixed ASCII base name of the report output files, e.g. "trialbalance".
    /// </summary>
    public string GetFilename() { return RKEYS[rid]; }

    ////////////////////////////////////////////////////////////////
    // dates
    ////////////////////////////////////////////////////////////////

    public DateTime GetRsdate() { return rsdate; }
    public void SetRsdate(DateTime rsdate) { this.rsdate=rsdate; }
    public DateTime GetRedate() { return redate; }
    public void SetRedate(DateTime redate) { this.redate=redate; }
    public DateTime GetCtysdate() { return ctysdate; }
    public void SetCtysdate(DateTime ctysdate) { this.ctysdate=ctysdate; }
    public DateTime GetCtyedate() { return ctyedate; }
    public void SetCtyedate(DateTime ctyedate) { this.ctyedate=ctyedate; }

    /// <summary>
    /// 1 January of the company year, which is the fiscal year.
    /// </summary>
    public DateTime GetJan1() {
      return Tcdate.GetDateYMD(GetParentCompany().GetCyear(),1,1);
    }

    private DateTime GetDec31() {
      return Tcdate.GetDateYMD(GetParentCompany().GetCyear(),12,31);
    }

    /// <summary>
    /// Moves the start date (half 0) to the first or the end date (half 1) to the last day of the
    /// month amount months away, kept within the fiscal year. If the dates cross, the other date
    /// follows into the same month.
    /// </summary>
    public void XdateChange(int half,int amount) {
      string x=TAG+"/xdateChange";
      DateTime jan1=GetJan1();
      DateTime dec31=GetDec31();
      if(rsdate==DateTime.MinValue) {
        rsdate=jan1;
      }
      if(redate==DateTime.MinValue) {
        redate=dec31;
      }
      if(half==0) {
        rsdate=Tcdate.SetDayToFirst(Tcdate.AddDateByMonths(rsdate,amount));
        rsdate=rsdate<jan1 ? jan1 : rsdate>dec31 ? Tcdate.SetDayToFirst(dec31) : rsdate;
        if(rsdate>redate) {
          redate=Tcdate.SetDayToLast(rsdate);
        }
      } else {
        redate=Tcdate.SetDayToLast(Tcdate.AddDateByMonths(redate,amount));
        redate=redate>dec31 ? dec31 : redate<jan1 ? Tcdate.SetDayToLast(jan1) : redate;
        if(rsdate>redate) {
          rsdate=Tcdate.SetDayToFirst(redate);
        }
      }
      Tclog.D(x,"half="+half+" amount="+amount+" rsdate="+Tcdate.GetDateStr(rsdate)+" redate="+Tcdate.GetDateStr(redate));
    }

    ////////////////////////////////////////////////////////////////
    // flags, levels, layout
    ////////////////////////////////////////////////////////////////

    public bool IsRpacc() { return rpacc; }
    public bool IsRpzero() { return rpzero; }

    /// <summary>
    /// Page per group applies only with page breaks on; otherwise no page would ever be opened.
    /// </summary>
    public bool IsRppg() { return rppg && rpbrks; }
    public void SetRppg(bool rppg) { this.rppg=rppg; }
    public bool IsRpbrks() { return rpbrks; }
    public bool IsRcomp() { return rcomp; }
    public void SetRcomp(bool rcomp) { this.rcomp=rcomp; }
    public bool IsCtycomp() { return ctycomp; }
    public void SetCtycomp(bool ctycomp) { this.ctycomp=ctycomp; }
    public int GetRtolevel() { return rtolevel; }
    public void SetRtolevel(int rtolevel) { this.rtolevel=rtolevel; }
    public int GetRlpp() { return rlpp; }

    /// <summary>
    /// Default lines per page: a trial balance with the name column gets 40, without it 50, the
    /// other reports 60.
    /// </summary>
    public void SetDefRlpp() {
      rlpp=IsTbalance() ? (IsRpacc() ? 40 : 50) : 60;
    }

    public int GetRfont() { return rfont; }

    ////////////////////////////////////////////////////////////////
    // sub type (transient)
    ////////////////////////////////////////////////////////////////

    public void SetSubType(int subtype) { this.subtype=subtype; }
    public bool IsSubTypeLedger() { return subtype!=SUBTYPE_NONE; }
    public bool IsSubTypeLedgerFromGroup() { return subtype==SUBTYPE_LEDGER_FROM_GROUP; }
    public bool IsSubTypeLedgerFromTbalance() { return subtype==SUBTYPE_LEDGER_FROM_TBALANCE; }
    public void SetSubData(string subdata) { this.subdata=subdata; }
    public string GetSubData() { return subdata; }

  } // Rparam class
} // package

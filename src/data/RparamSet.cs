using System;
using draterel.util;


namespace draterel.data {
  /// <summary>
  /// The report parameters of one company, one Rparam per report id. They have no file of their
  /// own; they are saved as "r" lines in the company data file.
  /// </summary>
  public class RparamSet:BaseDataobSet, IDataobSet {
    private const string TAG="RparamSet";

    public static readonly byte DT=66;

    /// <summary>
    /// Starts with the default parameters of every report id, so each report has a record even
    /// when the data file has no "r" lines; parsed lines replace them by key.
    /// </summary>
    public RparamSet(Company company) : base(BaseDataob.DOTYPE_RPARAM,company) {
      for(int rid=0;rid<Rparam.RID_NUM;rid++) {
        PutPop(new Rparam(company,rid));
      }
    }

    /// <summary>
    /// A new set owned by company with a copy of every record.
    /// </summary>
    public RparamSet GetCopy(Company company) {
      return (RparamSet)GetCopy(company,this,new RparamSet(company));
    }

    /// <summary>
    /// Moves every report and comparison date into the company year. A date at month end stays at
    /// month end; a MinValue date gets its default, 1 January for start dates and 31 December for
    /// end dates.
    /// </summary>
    public void ResetYears() {
      string x=TAG+"/resetYears";
      int year=GetParentCompany().GetCyear();
      Tclog.D(x,"year="+year);
      foreach(Rparam rparam in GetList()) {
        rparam.SetRsdate(MoveToYear(rparam.GetRsdate(),year,1,1));
        rparam.SetRedate(MoveToYear(rparam.GetRedate(),year,12,31));
        rparam.SetCtysdate(MoveToYear(rparam.GetCtysdate(),year,1,1));
        rparam.SetCtyedate(MoveToYear(rparam.GetCtyedate(),year,12,31));
      }
    }

    private static DateTime MoveToYear(DateTime d,int year,int defMonth,int defDay) {
      if(d==DateTime.MinValue) {
        return Tcdate.GetDateYMD(year,defMonth,defDay);
      }
      DateTime moved=Tcdate.SetYearTo(d,year);
      // e.g. 28 Feb 2023 moved to 2024 becomes 29 Feb 2024
      return Tcdate.IsLastDayOfMonth(d) ? Tcdate.SetDayToLast(moved) : moved;
    }

    public override void Renumber() {
    }

    public override void SetDerivedFields() {
    }

  } // RparamSet class
} // package

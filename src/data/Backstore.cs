/*
 * Represents one backup zip file, or one per-type total row, identified by a type and an id and
 * carrying a size in bytes. BackstoreSet builds these objects from folder listings. The map key
 * joins the type and the id, so a local entry and a cloud entry with the same id do not collide.
 * An entry whose id starts with "-" is a total row and shows a sigma instead of its id.
 * GetFilePath finds the zip from the type: the local backup folder, or the cloud path in the
 * company settings.
 */
using System;
using System.Collections.Generic;
using draterel.util;
using draterel.activity;


namespace draterel.data {
  public class Backstore:BaseDataob, IDataob {
    private const string TAG="Backstore";

    public static readonly byte DT=70;

    /// <summary>
    /// The order of these names matches the vi_ indices below.
    /// </summary>
    public static readonly string[] VIEWFIELDNAMES={
      "bid","bsize"
    };

    public static readonly string[] FIELDNAMES=VIEWFIELDNAMES;

    private string bid;
    private long bsize;

    public const string TOTALBID="-";

    // view indices
 
    public const int vi_bid=0;
    public const int vi_bsize=1;

    // type
    private int btype;
    /// <summary>
    /// The map key and sort key begin with this number, so cloud entries ("0-…") and local entries
    /// ("1-…") fall into separate groups.
    /// </summary>
    public const int BTYPE_LOCAL=1;
    public const int BTYPE_CLOUD=0;

    // field separators for save line
    private static readonly string[] FIELDSEP={"i","s"};

    // view labels
    public static string[] labels;
 
    /// <summary>
    /// Must run before GetViewLabel, which indexes this static array without a null check.
    /// </summary>
    public static string[] InitLabels() {
      labels=new string[] {
        S.Get("id"),
        S.Get("size")
      };

      return labels;
    }

    ////////////////////////////////////////////////////////////////
    // constructors
    ////////////////////////////////////////////////////////////////

    public Backstore(int type,string id,long size) : base(BaseDataob.DOTYPE_BACKSTORE,null) {
      string x=TAG+"/Backstore";
      btype=type;
      bid=id;
      bsize=size;
      Tclog.D(x,"btype="+btype+" bid="+bid+" bsize="+bsize);
    }

    ////////////////////////////////////////////////////////////////
    // common dataob methods
    ////////////////////////////////////////////////////////////////

    public IDataob GetCopy(Company company) {
      // The company argument is not used; the copy takes only the type, id and size.
      return new Backstore(btype,bid,bsize);
    }

    public IDataob GetCopy() {
      return GetCopy(GetParentCompany());
    }

    public void SetFrom(IDataob dataob) {
      // Throws InvalidCastException if the argument is not a Backstore.
      Backstore source=(Backstore)dataob;
      bid=source.bid;
      bsize=source.bsize;
      btype=source.btype;
    }
 
    public string GetSortKey() {
      return GetMapKey();
    }
 
    public  string GetMapKey() {
      // For example, type 1 with id "abc" gives "1-abc", and the local total row (id "-1") gives
      // "1--1".
      return btype+"-"+bid;
    }

    public string[] GetFieldNames() { return FIELDNAMES; }
 
    public override string[] GetViewFieldNames() { return VIEWFIELDNAMES; } 

    ////////////////////////////////////////////////////////////////
    // save methods
    ////////////////////////////////////////////////////////////////


    public string[] GetSaveValues() {
      // The type is not part of the saved values, so a save line alone does not show whether an
      // entry is local or cloud.
      return new string[] {
        bid,
        bsize.ToString()
      };
    }
 
    public override string[] GetCsvValues() {
      return  new string[] {
        bid,
        bsize.ToString()
      };
    }
 
    ////////////////////////////////////////////////////////////////
    // setting and getting the values from the class variables
    ////////////////////////////////////////////////////////////////

    public string GetViewValue(int vi) {
      return GetDataValueVi(vi);
    }

    public override bool SetViewValue(int vi,string value) {
      string x=TAG+"/setViewValue";
      // Trims before dispatching, so a null value throws here.
      value=value.Trim();
      Tclog.D(x,"vi="+vi+" value="+value+" bid="+bid);
      switch(vi){
        case vi_bid: SetBid(value); break;
        // Goes through an int parser and SetBsize(int), so sizes above the int range cannot be set
        // this way, although the field is a long.
        case vi_bsize: SetBsize(Tcint.GetInt(value)); break;
        default: Tclog.E(x,"illegal vi="+vi); break;
      }
      return true;
    }

    public string GetDataValueVi(int vi) {
      string x=TAG+"/getDataValueVi";
      Tclog.D(x,"vi="+vi);
      switch(vi){
        case vi_bid: return bid;
        case vi_bsize: return bsize.ToString();
        // An unknown index is logged and gives null rather than throwing.
        default: Tclog.E(x,"illegal vi="+vi); return null;
      }
    }

    ////////////////////////////////////////////////////////////////
    // implements interface methods
    ////////////////////////////////////////////////////////////////


    public bool IsOld() {
      return false;
    }

    public bool IsModified(IDataob dataob) {
      return false;
    }

    // returns an entire line as in db
    public string  GetSaveLine() {
      // Built from the line tag, the id and the size, joined with the FIELDSEP separators.
      return(GetSaveLine(GetLineTagStr(),GetSaveValues(),FIELDSEP,0));
    }
 
    // returns an update line as in db: completely reset
    public string  GetUpdateLine() {
      return(GetSaveLine());
    }
 
    // returns a restore line as in db: completely reset
    public string  GetRestoreLine() {
      return(GetUpdateLine());
    }

    public void ParseDataLine(string line)
    {
    }



    public override bool IsOk() { return true; }
    public override List<string> ErrorGetMessages() { return null; }

    public void ToLog() {
      ToLog(this);
    }



    //////////////////////////////////////////////
    // get object values
    //////////////////////////////////////////////

    public string GetBid() { return bid; }

    public string GetViewBid() {
      // Total rows show the sigma as an HTML character entity instead of their internal "-type"
      // id.
      if(!IsTotal()) { return bid; }
      return "&#931;";
    }

    public long GetBsize() { return bsize; }
    /// <summary>
    /// Divides by 1024 and rounds up: 1500 bytes is 1.46, shown as "2 kB"; 0 bytes is "0 kB".
    /// </summary>
    public string GetViewBsize() { return((long)Math.Ceiling(bsize/1024d))+" kB"; }


    /// <summary>
    /// Any id beginning with "-" counts as a total, including a backup file whose name starts with
    /// "-".
    /// </summary>
    public bool IsTotal() { return(bid.StartsWith("-")); }

    public string GetFilePath() {
      // For example, a local entry with id "x" resolves to bkDirStr + separator + "x.zip"; cloud
      // entries read the path from settings on every call.
      return (IsLocal() ? AppConfig.bkDirStr : CompanySet.GetInstance().GetSettings().GetSbcloudbkpath()) +
        Tcp.DS+bid+".zip";
    }

    public int GetBtype() { return btype; }
    public bool IsLocal() { return btype==BTYPE_LOCAL; }
    public bool IsCloud() { return btype==BTYPE_CLOUD; }

    //////////////////////////////////////////////
    // set object values
    //////////////////////////////////////////////

 
    public void SetBid(string bid) { this.bid=bid; }
    public void SetBsize(int bsize) { this.bsize=bsize; }


    //////////////////////////////////////////////
    // view labels for fields
    //////////////////////////////////////////////


    public string GetViewLabel(int vi) { return labels[vi]; }


    public void SaveCopyToDb() { }
 


  } // Backstore class
} // package

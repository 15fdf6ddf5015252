/*
 * Holds one company's settings (id, year, name, account-number rules, and money and date formats)
 * and owns its account, voucher, rparam and entry sets. Settings enter through ParseDataLine,
 * which routes one-character field tags to setters, or through SetViewValue, which routes vi_
 * indices. They leave through GetSaveValues and GetSaveLine or through GetViewValue. The sets are
 * built by InitPopulation and finished by ClosePopulation; Sort, Renumber, SetDerivedFields and
 * GetDeepCopy dereference them, so they need a populated company. GetViewMoney turns typed money
 * text into a long scaled by cdecnum, and GetFormattedMoney turns such a long back into text.
 */
namespace draterel.data;

using System;
using System.Collections.Generic;
using draterel.activity;
using draterel.util;

public class Company : BaseDataob, IDataob
{
	private const  String TAG = "Company";

	public static readonly byte     DT = (byte) 'i';
	/// <summary>
	/// The order matches the vi_ constants 0 to 13, and IsModified relies on this when it names the
	/// first differing field as VIEWFIELDNAMES[fi-1].
	/// </summary>
	public static readonly String[] VIEWFIELDNAMES =
			                       {"cid", "cyear", "cname", "clnum", "canumlen",
									"canumeric", "cdecnum", "cdecsep", "cgrpsep", "cgrplen",
									"cdivider", "cdatsep", "cdatylen", "cdatorder"};
	/// <summary>
	/// The extra "active" entry makes this list line up with the fifteen values of GetSaveValues
	/// and the fifteen tags in FIELDSEP.
	/// </summary>
	public static readonly String[] FIELDNAMES = Tcstr.AddArrays(VIEWFIELDNAMES, 
                                            new[]{"active"});
	public static readonly String[] cdecsep_options =      {".", ",", "’"};
	public static readonly String[] cgrpsep_options =      {".",",", " ", "_", "#" };
	public static readonly String[] cgrplen_options =      {"3","2"};
	/// <summary>
	/// "-" is the option for no divider, and GetViewValue and SetCdivider map it to and from a
	/// stored 0.
	/// </summary>
	public static readonly String[] cdivider_options =     {"-", "10", "100", "1000", "10000","100000", "1000000"};
	public static readonly String[] cdatsep_options =      {"-","/",".", " ", ",", "#"};
	public static readonly String[] cdatylen_options =     {"4","2"};
	public static readonly String[] cdatorder_options =    {"ymd","ydm","mdy","myd","dmy","dym"};
	/// <summary>
	/// This order is the one GetDatorderNum indexes into, and InitOnce fills cdatorder_viewoptions
	/// in the same order, so index i of both arrays describes the same order.
	/// </summary>
	public static readonly String[] cdatorder_dataoptions= {"ymd","ydm","mdy","myd","dmy","dym"};
	/// <summary>
	/// Holds nulls until InitOnce runs.
	/// </summary>
	public static          String[] cdatorder_viewoptions = new String[cdatorder_dataoptions.Length];

	/// <summary>
	/// Builds the localized order names, each written as three words joined by "-", in the same
	/// slot order as cdatorder_dataoptions.
	/// </summary>
	public static void InitOnce() {
		int i = 0;
		cdatorder_viewoptions[i++] = S.Get("year")  +"-"+ S.Get("month") +"-"+ S.Get("day");
		cdatorder_viewoptions[i++] = S.Get("year")  +"-"+ S.Get("day")   +"-"+ S.Get("month");
		cdatorder_viewoptions[i++] = S.Get("month") +"-"+ S.Get("day")   +"-"+ S.Get("year");
		cdatorder_viewoptions[i++] = S.Get("month") +"-"+ S.Get("year")  +"-"+ S.Get("day");
		cdatorder_viewoptions[i++] = S.Get("day")   +"-"+ S.Get("month") +"-"+ S.Get("year");
		cdatorder_viewoptions[i++] = S.Get("day")   +"-"+ S.Get("year")  +"-"+ S.Get("month");
	}

	// ----------------------- Object Variables --------------------------

	private int cid;       // Company id
	private int cyear;     // Company year
	private String cname;  // Company name

	private int  clnum; // levels
	private int  canumlen; // Account number Length
	private bool canumeric; // AccNum field numeric or not
	private int  cdecnum;  // Number of decimal places in value
	private char cdecsep;  // Decimal separator
	private char cgrpsep;  // Group separator (between every 3 digits)
	private int  cgrplen;
	private int  cdivider;

	private char cdatsep;  // Date separator char   e.g. '-'
	private int  cdatylen; // Number of year digits e.g. 4
	private String cdatorder; // Order of dates year, month, day e.g. "ymd"

	private bool active; // true if this is the active company

	// ------------------------ View field indices ---------------------------

	public const int vi_cid =      0;
	public const int vi_cyear =    1;
	public const int vi_cname =    2;
	public const int vi_clnum =    3;
	public const int vi_canumlen = 4;
	public const int vi_canumeric =5;
	public const int vi_cdecnum =  6;
	public const int vi_cdecsep =  7;
	public const int vi_cgrpsep =  8;
	public const int vi_cgrplen =  9;
	public const int vi_cdivider = 10;
	public const int vi_cdatsep =  11;
	public const int vi_cdatylen = 12;
	public const int vi_cdatorder= 13;
	/// <summary>
	/// Stays null until InitLabels runs; GetViewLabel indexes it directly by vi, so entries must
	/// follow the vi_ order.
	/// </summary>
	public static String[] labels;

	public static String[] InitLabels() {
		labels = new String[] {
			S.Get("id"),
			S.Get("year"),
			S.Get("name"),
			S.Get("numlevels"),
			S.Get("anumlen"),
			S.Get("anumnumeric"),
			S.Get("decnum"),
			S.Get("decsep"),
			S.Get("grpsep"),
			S.Get("grplen"),
			S.Get("fdivider"),
			S.Get("datsep"),
			S.Get("datylen"),
			S.Get("datorder")
		};
		return labels;
	}

	/// <summary>
	/// A new company starts with cid -1, the current year and no sets, so IsPopulated is false
	/// until InitPopulation runs.
	/// </summary>
	public Company() : base(BaseDataob.DOTYPE_COMPANY, null) {
		cid =                     -1;
		cyear =                   Tcdate.GetYearNow();
		cname =                   "-";
		clnum =                   5;
		InitDefaults();
		active =                  false;
	}

	/// <summary>
	/// Besides resetting formats, this also nulls all four sets, so any caller drops the company's
	/// population.
	/// </summary>
	void InitDefaults() {
		canumlen =                4;
		canumeric =               true;
		cdecnum =                 2;
		cdecsep =                 '.';
		cgrpsep =                 ',';
		cgrplen =                 3;
		cdivider =                0; // Bigger than 0 for for example /100.
		cdatsep =                 '-';
		cdatylen =                4;
		cdatorder =               "ymd";
		accountSet =              null;
		voucherSet =              null;
		entrySet =                null;
		rparamSet =               null;
	}

	/// <summary>
	/// Keeps cid, cyear and active but restores the sample name, five levels and the default
	/// formats. Because InitDefaults clears the sets, the logged isPopulated is false.
	/// </summary>
	public void Reset000() {
		Tclog.D(TAG + "/reset000", "x");
		const String tag = "Company/reset000";
		cname =                       "DrateRel Sample";
		clnum =                       5;
		InitDefaults();
		Tclog.D(tag, "- isPopulated=" + IsPopulated());
	}

	public IDataob GetCopy() {
		return GetCopy(GetParentCompany());
	}

	/// <summary>
	/// The parameter is not read. The copy gets the same set references as this company, so changes
	/// made through either object's sets are seen by both.
	/// </summary>
	public IDataob GetCopy(Company parentCompany) {
		return new Company {
			cid =                   cid,
			cyear =                 cyear,
			cname =                 cname,
			clnum =                 clnum,
			canumlen =              canumlen,
			canumeric =             canumeric,
			cdecnum =               cdecnum,
			cdecsep =               cdecsep,
			cgrpsep =               cgrpsep,
			cgrplen =               cgrplen,
			cdivider =              cdivider,
			cdatsep =               cdatsep,
			cdatylen =              cdatylen,
			cdatorder =             cdatorder,
			active =                active,
			accountSet =            accountSet,
			voucherSet =            voucherSet,
			entrySet =              entrySet,
			rparamSet =             rparamSet
		};
	}

	/// <summary>
	/// Starts from a copy that shares references, then replaces the account, voucher and rparam
	/// sets with copies built against the new company. entrySet keeps the reference taken by
	/// GetCopy. All three copied sets are dereferenced, so this company must be populated.
	/// </summary>
	public Company GetDeepCopy(Company fromCompany) {
		Tclog.D(TAG + "/getDeepCopy", "x fromCompany=" + fromCompany.GetMapKey());
		const String tag = "Company/getDeepCopy";
		var copy = (Company)GetCopy(fromCompany);
		copy.accountSet =             accountSet.GetCopy(copy);
		copy.voucherSet =             voucherSet.GetCopy(copy);
		copy.rparamSet =              rparamSet.GetCopy(copy);
		Tclog.D(tag, "-");
		return copy;
	}

	/// <summary>
	/// Copies only the fourteen setting fields; active and the sets of this instance stay as they
	/// were.
	/// </summary>
	public void SetFrom(IDataob dataob) {
		var source = (Company)dataob;
		cid =                   source.cid;
		cyear =                 source.cyear;
		cname =                 source.cname;
		clnum =                 source.clnum;
		canumlen =              source.canumlen;
		canumeric =             source.canumeric;
		cdecnum =               source.cdecnum;
		cdecsep =               source.cdecsep;
		cgrpsep =               source.cgrpsep;
		cgrplen =               source.cgrplen;
		cdivider =              source.cdivider;
		cdatsep =               source.cdatsep;
		cdatylen =              source.cdatylen;
		cdatorder =             source.cdatorder;
	}

	// Returns this company (the dataob instance).
	// Normally this function is implemented in a dataob
	// class which can be a sub-dataob of a company. If the
	// class is not a sub-dataob of a Company then the parent
	// is set to null.
	public override Company GetParentCompany() {
		return this;
	}

	private AccountSet accountSet;
	private VoucherSet voucherSet;
	private EntrySet   entrySet;
	private RparamSet  rparamSet;

	/// <summary>
	/// Populated status is judged by accountSet alone; the other sets are created and cleared
	/// alongside it.
	/// </summary>
	public bool IsPopulated() {
		return accountSet != null;
	}

	/// <summary>
	/// Runs only once per population and returns true only when it built the sets.
	/// Account.InitPopulation is called before the sets are created. entrySet is not created here.
	/// </summary>
	public bool InitPopulation() {
		const String TAG = "Company/initPopulation";
		if (accountSet == null) {
			Tclog.D(TAG, "x " + this.GetMapKey());
			Account.InitPopulation(this);
			// Initialize populated collections.
			accountSet =     new AccountSet(this);
			voucherSet =     new VoucherSet(this);
			rparamSet =      new RparamSet(this);
			return true;
		}
		Tclog.D(TAG, "skipped " + this.GetMapKey());
		return false;
	}

	/// <summary>
	/// Resets years first, then sorts, and only then computes derived fields, so derived values are
	/// based on sorted sets. Every set is dereferenced, so InitPopulation must have run.
	/// </summary>
	public void ClosePopulation() {
		Tclog.D(TAG + "/initPopulation", "x");
		const String tag = "Company/initPopulation";
		rparamSet.ResetYears();
		voucherSet.ResetYears();
		Sort();
		SetDerivedFields();
		Tclog.D(tag, "-");
	}

	public void SetAccountSet(AccountSet newAccountSet) {
		Tclog.D(TAG + "/setAccountSet", "x");
		accountSet = newAccountSet;
	}

	public void SetVoucherSet(VoucherSet newVoucherSet) {
		Tclog.D(TAG + "/setVoucherSet", "x");
		voucherSet = newVoucherSet;
	}

	// Removes this company.
	public void Del() {
		const String TAG = "Company/del";
		CompanySet.GetInstance().GetBackstoreSet().BackupLocal(null);
		Tclog.D(TAG, "x");
		DelPopulation();
		Tcfile.DelDbFile(GetDataFileName()); // Remove company data and history files
		Tcfile.DelDbFile(GetUpdateFileName());
		Tclog.D(TAG, "-");
	}

	public void DelPopulation() {
		Tclog.D(TAG + "/delPopulation", "x " + this.GetMapKey());
		accountSet =        null;
		voucherSet =        null;
		entrySet =          null;
		rparamSet =         null;
	}

	/// <summary>
	/// Sort, Renumber and SetDerivedFields each act on the account, voucher and rparam sets, so
	/// they fail unless the company is populated.
	/// </summary>
	public void Sort() {
		accountSet.Sort();
		voucherSet.Sort();
		rparamSet.Sort();
	}

	public void Renumber() {
		accountSet.Renumber();
		voucherSet.Renumber();
		rparamSet.Renumber();
	}

	public void SetDerivedFields() {
		accountSet.SetDerivedFields();
		voucherSet.SetDerivedFields();
		rparamSet.SetDerivedFields();
	}

	/// <summary>
	/// The file names embed the map key, so each id and year pair has its own data and update
	/// files.
	/// </summary>
	public String GetDataFileName() {
		return AppConfig.dbDirStr + Tcp.DS + "data-" + GetMapKey() + ".dat";
	}
	
	public String GetUpdateFileName() {
		return AppConfig.dbDirStr + Tcp.DS + "update-" + GetMapKey() + ".dat";
	}
	
	public String GetUpdateFileNameEnc() {
		return AppConfig.dbDirStr + Tcp.DS + "update-" + GetMapKey() + ".enc";
	}
	
	// Save a copy of this company instance to db.
	public void SaveCopyToDb() {
		const String TAG = "Company/SaveCopyToDb";
		var tmpInst =  (Company)CompanySet.GetInstance().Get(this.GetMapKey());
		tmpInst.SetFrom(this);
		Save();
		Tclog.D(TAG, "saved");
	}

	public void Save() {
		CompanySet.GetInstance().SaveCompanySetThread();
	}

	public void SetCid(int id) {
		cid = id;
	}

	public void SetCyear(int year) {
		cyear = year;
	}

	/// <summary>
	/// These are .NET custom format patterns; the number of zeros after the point equals cdecnum.
	/// Values outside 0 to 3 fall back to two decimals, matching GetCdecnumDivider's fallback of
	/// 100.
	/// </summary>
	private String GetDecimalFormatPattern() {
		switch (cdecnum) {
		case 0:
			return "###,##0";   // 2024
		case 1:
			return "###,##0.0"; // 2024.0
		case 2:
			return "###,##0.00"; // 2024.00
		case 3:
			return "###,##0.000"; // 2024.000
		default:
			return "###,##0.00"; // 2024.00
		}
	}

	/// <summary>
	/// Returns {status, value}: 0 is ok, 2 means more than one decimal separator, 3 means a
	/// separator when cdecnum is 0, and 9 means the text did not convert. Example with '.' decimal,
	/// ',' group and cdecnum 2: "1,234.5" becomes "1234.5", is padded to "1234.50", and gives
	/// 123450. "1.239" is cut to "1.23" and gives 123.
	/// </summary>
	public long[] GetViewMoney(String valueStr) {
		Tclog.D(TAG + "/getViewMoney", "1 valueStr=" + valueStr);
		// Group separators are removed first, so they never reach the count of decimal separators
		// or Convert.ToInt64.
		valueStr = Tcstr.RemoveAllChars(valueStr, cgrpsep);
		int decSepCount = Tcstr.CountOccurrences(valueStr, cdecsep);
		if (decSepCount > 1) {
			return new long[] { 2, 0 };
		}
		long[] x;
		if (cdecnum == 0) {
			if (decSepCount > 0) {
				return new long[] { 3, 0 };
			}
			try {
				long v = Convert.ToInt64(valueStr);
				x = new long[] { 0, v };
			} catch (Exception) {
				x =     new[] { 9L, 0 };
			}
		} else {
			String decSep = Tcchar.GetStr(cdecsep);
			// Appending the separator and cdecnum zeros gives the split a second part: "12"
			// becomes "12.00" and then 1200.
			if (decSepCount == 0) {
				valueStr += decSep + Tcstr.Fill(cdecnum, '0');
			}
			String[] splits = Tcstr.Splits(valueStr, decSep);
			int decLen = splits[1].Length;
			// Pads short fractions and cuts long ones without rounding, so the digits left always
			// number exactly cdecnum and the long is scaled by 10^cdecnum.
			if (decLen < cdecnum) {
				valueStr   +=    Tcstr.Fill(cdecnum - decLen, '0');
			} else if (decLen > cdecnum) {
				valueStr =    splits[0] + decSep + splits[1].Substring(0, cdecnum);
			}
			// Remove decimal separator
			valueStr = Tcstr.RemoveAllChars(valueStr, cdecsep);
			try {
				long v = Convert.ToInt64(valueStr);
				x = new long[] { 0, v };
			} catch (Exception) {
				x = new[] { 9L, 0 };
			}
		}
		return x;
	}

	/// <summary>
	/// The id and year joined by "-" serve as the sort key, the CompanySet map key and part of the
	/// file names.
	/// </summary>
	public String GetSortKey() {
		return Tcint.GetStr3(cid) + "-" + Tcint.GetStr4(cyear);
	}

	public String GetMapKey() {
		return GetSortKey();
	}

	/// <summary>
	/// The static overloads build the same key from strings or ints, so a company can be looked up
	/// without an instance.
	/// </summary>
	public static String GetMapKey(String pid, String pyear) {
		return Tcint.GetStr3(Tcint.GetInt(pid)) + "-" + Tcint.GetStr4(Tcint.GetInt(pyear));
	}

	public static String GetMapKey(int pid, int pyear) {
		return Tcint.GetStr3(pid) + "-" + Tcint.GetStr4(pyear);
	}

	/// <summary>
	/// True when CompanySet already holds a company under this id and year.
	/// </summary>
	public bool IsOld() {
		return CompanySet.GetInstance().Get(this.GetMapKey()) != null;
	}

	public String[] GetFieldNames() {
		return FIELDNAMES;
	}

	public override String[] GetViewFieldNames() {
		return VIEWFIELDNAMES;
	}

	/// <summary>
	/// The order must match FIELDNAMES and the tags in FIELDSEP, since GetSaveLine pairs values
	/// with tags by position.
	/// </summary>
	public String[] GetSaveValues() {
		return new[] {
			Tcint.GetStr(cid), 
			Tcint.GetStr(cyear), cname,
			Tcint.GetStr(clnum),
			Tcint.GetStr(canumlen), Tcbool.GetSaveStr(canumeric),
			Tcint.GetStr(cdecnum), Tcchar.GetStr(cdecsep), Tcchar.GetStr(cgrpsep),
			Tcint.GetStr(cgrplen), Tcint.GetStr(cdivider),
			Tcchar.GetStr(cdatsep), Tcint.GetStr(cdatylen), cdatorder,
			Tcbool.GetSaveStr(active)
		};
	}

	public override String[] GetCsvValues() {
		return GetSaveValues();
	}

	/// <summary>
	/// Gives the display form: a zero divider is shown as "-", canumeric uses the view text, and an
	/// unknown index yields "?".
	/// </summary>
	public String GetViewValue(int vi) {
		switch (vi) {
		case vi_cid:
			return Tcint.GetStr3(cid);
		case vi_cyear:
			return Tcint.GetStr4(cyear);
		case vi_cname:
			return cname;
		case vi_clnum:
			return Tcint.GetStr(clnum);
		case vi_canumlen:
			return Tcint.GetStr(canumlen);
		case vi_canumeric:
			return Tcbool.GetViewStr(canumeric);
		case vi_cdecnum:
			return Tcint.GetStr(cdecnum);
		case vi_cdecsep:
			return Tcchar.GetStr(cdecsep);
		case vi_cgrpsep:
			return Tcchar.GetStr(cgrpsep);
		case vi_cgrplen:
			return Tcint.GetStr(cgrplen);
		case vi_cdivider:
			return Tcint.GetStrR0(cdivider, "-");
		case vi_cdatsep:
			return Tcchar.GetStr(cdatsep);
		case vi_cdatylen:
			return Tcint.GetStr(cdatylen);
		case vi_cdatorder:
			return cdatorder;
		}
		return "?";
	}

	/// <summary>
	/// Returns true even for an unknown index, which is only logged.
	/// </summary>
	public override bool SetViewValue(int vi, String value) {
		const String TAG = "Company/setViewValue";
		Tclog.D(TAG, "vi=" + vi + " value=" + value);
		switch (vi) {
		case vi_cid:
			SetCid(value);
			break;
		case vi_cyear:
			SetCyear(value);
			break;
		case vi_cname:
			SetCname(value);
			break;
		case vi_clnum:
			SetClnum(value);
			break;
		case vi_canumlen:
			SetCanumlen(value);
			break;
		case vi_canumeric:
			SetCanumericStr(value);
			break;
		case vi_cdecnum:
			SetCdecnum(value);
			break;
		case vi_cdecsep:
			SetCdecsep(value);
			break;
		case vi_cgrpsep:
			SetCgrpsep(value);
			break;
		case vi_cgrplen:
			SetCgrplen(value);
			break;
		case vi_cdivider:
			SetCdivider(value);
			break;
		case vi_cdatsep:
			SetCdatsep(value);
			break;
		case vi_cdatylen:
			SetCdatylen(value);
			break;
		case vi_cdatorder:
			SetCdatorder(value);
			break;
		default:
			Tclog.E(TAG, "illegal vi=" + vi);
			break;
		}
		return true;
	}

	/// <summary>
	/// Gives the save form rather than the view form: the divider as a plain number and canumeric
	/// as its save string. An unknown index is logged and returns null.
	/// </summary>
	public String GetDataValueVi(int vi) {
		const String TAG = "Company/getDataValueVi";
		switch (vi) {
		case vi_cid:
			return Tcint.GetStr(cid);
		case vi_cyear:
			return Tcint.GetStr(cyear);
		case vi_cname:
			return cname;
		case vi_clnum:
			return Tcint.GetStr(clnum);
		case vi_canumlen:
			return Tcint.GetStr(canumlen);
		case vi_canumeric:
			return Tcbool.GetSaveStr(canumeric);
		case vi_cdecnum:
			return Tcint.GetStr(cdecnum);
		case vi_cdecsep:
			return Tcchar.GetStr(cdecsep);
		case vi_cgrpsep:
			return Tcchar.GetStr(cgrpsep);
		case vi_cgrplen:
			return Tcint.GetStr(cgrplen);
		case vi_cdivider:
			return Tcint.GetStr(cdivider);
		case vi_cdatsep:
			return Tcchar.GetStr(cdatsep);
		case vi_cdatylen:
			return Tcint.GetStr(cdatylen);
		case vi_cdatorder:
			return cdatorder;
		}
		Tclog.E(TAG, "illegal vi=" + vi);
		return null;
	}

	/// <summary>
	/// Compares with the stored instance under the same map key, not with the ob argument, and
	/// returns true when none is stored. Fields are checked in view order and checking stops at the
	/// first difference. For example, a differing cname leaves fi at 3, so "cname" is logged.
	/// active is not compared.
	/// </summary>
	public bool IsModified(IDataob ob) {
		const String TAG = "Company/isModified";
		Tclog.D(TAG, "x");
		var co = (Company)CompanySet.GetInstance().Get(this.GetMapKey());
		if (co == null) {
			return true;
		}
		bool same = true;
		int fi = 0;
		if (same) {
			same =     cid == co.GetCid();
			fi++;
		}
		if (same) {
			same =     cyear == co.GetCyear();
			fi++;
		}
		if (same) {
			same =     cname.Equals(co.GetCname());
			fi++;
		}
		if (same) {
			same =     clnum == co.GetClnum();
			fi++;
		}
		if (same) {
			same =     canumlen == co.GetCanumlen();
			fi++;
		}
		if (same) {
			same =     canumeric == co.IsCanumeric();
			fi++;
		}
		if (same) {
			same =     cdecnum == co.GetCdecnum();
			fi++;
		}
		if (same) {
			same =     cdecsep == co.GetCdecsep();
			fi++;
		}
		if (same) {
			same =     cgrpsep == co.GetCgrpsep();
			fi++;
		}
		if (same) {
			same = cgrplen == co.GetCgrplen();
			fi++;
		}
		if (same) {
			same =     cdivider == co.GetCdivider();
			fi++;
		}
		if (same) {
			same =     cdatsep == co.GetCdatsep();
			fi++;
		}
		if (same) {
			same =     cdatylen == co.GetCdatylen();
			fi++;
		}
		if (same) {
			same =     cdatorder.Equals(co.GetCdatorder());
			fi++;
		}
		if (!same) {
			Tclog.D(TAG, VIEWFIELDNAMES[fi-1] + " is different");
		}
		return !same;
	}

	/// <summary>
	/// One tag per value of GetSaveValues, in the same order; ParseDataLine switches on the same
	/// characters.
	/// </summary>
	private static readonly String[] FIELDSEP =  
			{"i", "y", "n", "l", "m", "o", "1", "2", "3", "4", "5", "6", "7", "8", "c"};

	//   ----------------------------  save  ---------------------------------

	public String GetSaveLine() {
		// Save, update and restore lines are all this same text.
		return GetSaveLine(GetLineTagStr(), GetSaveValues(), FIELDSEP, 0);
	}

	public String GetUpdateLine() {
		return GetSaveLine();
	}

	//   ---------------------------  backup ---------------------------------

	public String GetRestoreLine() {
		return GetUpdateLine();
	}

	/// <summary>
	/// Skips the first two characters and splits the rest into fields, where the first character of
	/// each field picks the setter. Fields that are missing keep their current values. Unknown tags
	/// are logged and skipped while the remaining fields still apply.
	/// </summary>
	public void ParseDataLine(String line) {
		const String TAG = "Company/parseDataLine";
		if (IsDataLineError(line)) {
			return;
		}
		String p = line.Substring(2);
		var    fields = Tcstr.SplitI(p);
		foreach (var field in fields) {
			char fieldId = field[0];
			String value = GetLineFieldValue(field);
			switch (fieldId) {
			case 'i': SetCid(value);             break;
			case 'y': SetCyear(value);             break;
			case 'n': SetCname(value);           break;
			case 'l': SetClnum(value);          break;
			case 'm': SetCanumlen(value);     break;
			case 'o': SetCanumericStr(value);      break;
			case '1': SetCdecnum(value);      break;
			case '2': SetCdecsep(value);      break;
			case '3': SetCgrpsep(value);      break;
			case '4': SetCgrplen(value);      break;
			case '5': SetCdivider(value);     break;
			case '6': SetCdatsep(value);      break;
			case '7': SetCdatylen(value);     break;
			case '8': SetCdatorder(value);    break;
			case 'c': SetActive(value);       break;
			default:
				Tclog.E(TAG, "illegal field id " + fieldId + " " + line);
				break;
			}
		}
	}

	//   ---------------------------  validation  ------------------------------

	public override bool IsOk() {
		// The only rule checked is a non-empty name, which is reported as code 1.
		ErrorClear();
		if (Tcstr.IsEmpty(cname)) {
			ErrorAdd(1);
		}
		return ! IsError();
	}

	/// <summary>
	/// Returns null when there are no errors; otherwise it maps each known code to a localized
	/// message.
	/// </summary>
	public override List<String> ErrorGetMessages() {
		if (!IsError()) {
			return null;
		}
		var messages = new List<String>();
		foreach (var code in ErrorGetcodes()) {
			int iCode = Tcint.GetInt(code);
			switch (iCode) {
			case 1:
				messages.Add(S.GetMessage("#name", "#emptyerror"));
				break;
			}
		}
		return messages;
	}

	public void ToLog() {  // For debug purpose outputs object contents as info in log file.
		base.ToLog(this);
	}

	//   ---------------------------  getters  --------------------------------

	public int GetCid() {
		return cid;
	}

	public int GetCyear() {
		return cyear;
	}

	public String GetCyearStr() {
		return Tcint.GetStr(cyear);
	}

	public String GetCname() {
		return cname;
	}

	public int GetClnum() {
		return clnum;
	}

	public int GetCdecnum() {
		return cdecnum;
	}
	
	/// <summary>
	/// Returns 10^cdecnum for 0 to 3; any other value is logged and treated as 100.
	/// </summary>
	public int GetCdecnumDivider() {
		switch (cdecnum) {
		case 0:
			return 1;
		case 1:
			return 10;
		case 2:
			return 100;
		case 3:
			return 1_000;
		default:
			Tclog.E("Company/getCdecnumDivider", "illegal cdecnum=" + cdecnum);
			return 100;
		}
	}

	public char GetCdecsep() {
		return cdecsep;
	}

	public char GetCgrpsep() {
		return cgrpsep;
	}

	public int GetCgrplen() {
		return cgrplen;
	}

	public int GetCdivider() {
		return cdivider;
	}

	public char GetCdatsep() {
		return cdatsep;
	}

	public int GetCdatylen() {
		return cdatylen;
	}

	public String GetCdatorder() {
		return cdatorder;
	}

	public bool IsActive() {
		return active;
	}

	public void SetActive(bool active) {
		this.active = active;
	}

	public AccountSet GetAccountSet() {
		return accountSet;
	}

	public VoucherSet GetVoucherSet() {
		return voucherSet;
	}

	public RparamSet GetRparamSet() {
		return rparamSet;
	}

	//   ---------------------------  getters for saves  ------------------------

	public int GetCanumlen() {
		return canumlen;
	}

	public bool IsCanumeric() {
		return canumeric;
	}

	//   ---------------------------  setters  ---------------------------------

	public void SetCid(String valueStr) {
		cid = Tcint.GetInt(valueStr, 0);
	}

	public void SetCyear(String valueStr) {
		// "####" stands for the current year; any other text is parsed as a number.
		if (valueStr.Equals("####")) {
			cyear = Tcdate.GetYearNow();
		} else {
			cyear = Tcint.GetInt(valueStr, 0);
		}
	}

	public void SetCname(String valueStr) {
		cname =    Tcstr.GetEntryStr(valueStr);
	}

	public void SetClnum(String valueStr) {
		clnum =    Tcint.GetInt(valueStr, 1);
	}

	public void SetCanumlen(String valueStr) {
		canumlen = Tcint.GetInt(valueStr, 1);
	}

	public void SetCanumericStr(String valueStr) {
		canumeric = Tcbool.GetBoolean(valueStr);
	}

	public void SetCdecnum(String valueStr) {
		cdecnum = Tcint.GetInt(valueStr, 2);
	}

	public void SetCdecsep(String valueStr) {
		cdecsep = Tcchar.GetChar(valueStr, '.');
	}

	public void SetCgrpsep(String valueStr) {
		// An empty value stores a space as the group separator.
		if (Tcstr.IsEmpty(valueStr)) {
			cgrpsep =  ' ';
			return;
		}
		cgrpsep = Tcchar.GetChar(valueStr, ',');
	}

	public void SetCgrplen(String valueStr) {
		cgrplen = Tcint.GetInt(valueStr, 3);
	}

	public void SetCdivider(String valueStr) {
		cdivider = Tcint.GetIntR0(valueStr, 0, "-");
	}

	public void SetCdatsep(String valueStr) {
		cdatsep = Tcchar.GetChar(valueStr, '-');
	}

	public void SetCdatylen(String valueStr) {
		cdatylen = Tcint.GetInt(valueStr, 4);
	}

	public void SetCdatorder(String valueStr) {
		// Stored without checking; GetDatorderNum reads the first two characters, so the value
		// needs at least two.
		cdatorder = valueStr;
	}

	public void SetActive(String valueStr) {
		active = Tcbool.GetBoolean(valueStr);
	}

	//   ---------------------------  getters 2  --------------------------------

	public String GetHedStr() {
		return Tcint.GetStr3(cid) + "-" + Tcint.GetStr(cyear) + " " + cname;
	}

	public String GetHedStr2() {
		return Tcint.GetStr(cid) + "-" + Tcint.GetStr(cyear) + "\n" + cname;
	}

	public String GetHedCid() {
		return  Tcint.GetStr(cid) + "-" + Tcint.GetStr(cyear);
	}

	public String GetViewLabel(int vi) {
		return labels[vi];
	}

	/// <summary>
	/// Formats with the en-US culture, giving '.' for decimals and ',' for groups, then swaps in
	/// the company's separators. Example with cdecnum 2, ',' decimal and '.' group: 123450 becomes
	/// 1234.5, then "1,234.50", then "1.234,50". Groups are always three digits long because the
	/// pattern fixes them.
	/// </summary>
	public String GetFormattedMoney(long valueLong) {
		double x = (double)valueLong / (double)GetCdecnumDivider();
		String r = x.ToString(GetDecimalFormatPattern(), cultureInfoUS ); 
		if (cdecsep == '.' && cgrpsep == ',') {
			return r; // Also formatted to US default. Early return.
		}
		// Check for decimal separator and reformat if neccessary.
		int i = r.IndexOf('.');  // Default US decimal separator.
		r = r.Replace(',', cgrpsep); // Possible replacement of thousands group separator
		// i is -1 when cdecnum is 0, because the pattern then has no decimal point.
		if (i > 0) { // Decimal separator exists.
			r = r.Substring(0, i) + cdecsep + r.Substring(i+1); // Replace decimal separator
		}
		return r;
	}

	/// <summary>
	/// Maps the order to its index in cdatorder_dataoptions, for example "mdy" gives 2 and "dym"
	/// gives 5. Any first letter other than 'y' or 'm' is treated as 'd'.
	/// </summary>
	public int GetDatorderNum() {
	 	if (cdatorder[0] == 'y') {
			return (cdatorder[1] == 'm' ? 0 : 1);
		} else if (cdatorder[0] == 'm') {
			return (cdatorder[1] == 'd' ? 2 : 3);
		} else {
			return (cdatorder[1] == 'm' ? 4 : 5);
		}
	}

	public static readonly int MAXFYLEN = 23;

	/// <summary>
	/// A fixed culture keeps the separators in formatted output the same whatever the machine's
	/// culture, so GetFormattedMoney can rely on '.' and ','.
	/// </summary>
	private static System.Globalization.CultureInfo cultureInfoUS =
		System.Globalization.CultureInfo.CreateSpecificCulture("en-US");

} // End of class Company

/*
 * Keeps a company's vouchers in a keyed set whose order is reversed from construction on. The set
 * covers finding an entry's voucher, moving between months, computing fiscal-year bounds, checking
 * account use, and exporting and importing CSV. Del and InsertEmpty together keep the set from
 * being left empty after a deletion; the replacement is a default voucher that IsOnlyDefault
 * recognises. ImportCsv turns V header and E detail lines into the pipe-separated data lines that
 * Voucher.ParseDataLine and Entry.ParseDataLine read. It builds a separate set and installs it
 * only after every line and account number has passed. Apart from the base set, the only state is
 * the current-voucher key.
 */
using System;
using System.Collections.Generic;
using System.Text;
using draterel.activity;
using draterel.util;

namespace draterel.data 
{
    /**
	 * data object set of type voucher
	 */
    public class VoucherSet : BaseDataobSet, IDataobSet
    {
		private const string TAG = "VoucherSet";
		public static readonly byte DT = (byte) 'E';

		/// <summary>
		/// Direction codes for JumpMonth; any value other than JUMPBWD steps forward.
		/// </summary>
		public static readonly int JUMPBWD = 1;
		public static readonly int JUMPFWD = 2;
		
		/// <summary>
		/// Stays null until SetCurrentVoucher receives a non-null voucher, so IsCurrentVoucher
		/// returns false before that.
		/// </summary>
		private string currentVoucherKey;
		
		public VoucherSet (Company company) 
			: base (BaseDataob.DOTYPE_VOUCHER, company)
		{
			// GetNextVnum, GetNextVdate and the fiscal-year methods pick Fst or Lst on the basis
			// of this reversed order.
			SetReverseOrder (true);
		}

		////////////////////////////////////////////////////////////////////////////
		// getCopy, setFrom
		////////////////////////////////////////////////////////////////////////////
		
		/** get a copy of me */
		public VoucherSet GetCopy ()
		{
			return GetCopy(GetParentCompany());
		}
		/** get a copy of me with another parent company */
		public VoucherSet GetCopy (Company company)
		{
			// The base copy fills a fresh VoucherSet, so the result keeps this type and the
			// reverse order its constructor sets.
			return (VoucherSet)GetCopy (company, this, new VoucherSet (company));
		}
	
		////////////////////////////////////////////////////////////////////////////
		// derive voucher of entry
		////////////////////////////////////////////////////////////////////////////

		/** get the voucher of entry; used by actEntryToVoucher */
		public Voucher GetVoucherOfEntry (Entry entry)
		{
			// The key is the entry's evnum formatted as a voucher map key; an evnum that no
			// voucher has yields null, which is logged and returned.
			Voucher voucher = (Voucher) Get (Voucher.GetMapKey (entry.GetEvnum ()));
			if (voucher == null) {
				Tclog.D ("VoucherSet/getVoucherOfEntry", "cannot find voucher for evnum=" + entry.GetEvnum());
			}
			return voucher;
		}
		
		////////////////////////////////////////////////////////////////////////////
		// update methods
		////////////////////////////////////////////////////////////////////////////

		/** need to overwrite because above delete entry may be deleted */
		public override IDataob Del(string key)
		{
			// The removed voucher is still returned even when the set then gets a default voucher
			// because it became empty.
			IDataob ret = base.Del(key);
			if (GetSize() == 0) {
				InsertEmpty();
			}
			return ret; 
		}

		public void Insert (Voucher voucher)
		{
			Tclog.D ("VoucherSet/insert", "x");
			PutActivity (voucher);
		}

		/** insert a new empty voucher and add an empty entry; copied over to this in ActEntryToVoucherSet */
		public Voucher InsertEmpty ()
		{
			const string TAGI = "VoucherSet/insertEmpty";
			Tclog.D (TAGI, "x");
			// The constructor gives vnum 1; the date is set to January 1 of the company year.
			Voucher voucher = new Voucher (GetParentCompany ());
			voucher.SetVdate(Tcdate.GetDateYMD (GetParentCompany().GetCyear (), 1, 1));
			Entry entry = new Entry (voucher.GetParentCompany());
			entry.SetEvnum (voucher.GetVnum());
			// The new voucher's entry set is still empty, so GetNextEonum returns 1 and the
			// entry's key is voucher 1, entry 1.
			entry.SetEonum (voucher.GetNextEonum ());
			voucher.InsEntry (entry);
			PutActivityNoError (voucher);
			Tclog.D (TAGI, "ins " + voucher.GetVnum());
			return voucher;
		}
		public bool IsOnlyDefault ()
		{
			const string TAGI = "VoucherSet/IsOnlyDefault";
			// Recognises the state InsertEmpty leaves: exactly one voucher whose first entry has
			// no account number.
			if (GetSize () == 1) {
				Voucher voucher = (Voucher) Fst ();
				if(voucher.GetEntrySetSize() == 1 // note: not checking if it is the only one!, because this follows after resetToEmpty
				 && Tcstr.IsEmpty (((Entry) voucher.GetEntrySet ().Fst()).GetEanum ())) {
					Tclog.D (TAGI, "ret=true");
					return true;
				}
			}
			Tclog.D (TAGI, "ret=false");
			return false;
		}

		/** replace voucherset by a copy of the given one */
		public void Replace (VoucherSet voucherSet, Company pcompany)
		{
			// Clearing first ensures no voucher of the old set survives the replacement.
			Clear ();
			PutAll (voucherSet, pcompany);
		}

		/*** the following two methods are empty for vouchers */
		public override void Renumber ()
		{
		}
		public override void SetDerivedFields ()
		{
		}		

		public void ReformatAnum ()
		{
			const string TAGI = "VoucherSet/resetToEmpty";
			Tclog.D (TAGI, "x");
			foreach (Voucher voucher in GetList()) {
				foreach (Entry entry in voucher.GetEntrySet().GetList()) {
					// Each entry's account number is rewritten through Account.GetProperAnum;
					// vouchers and entries are changed in place.
					entry.SetEanum(Account.GetProperAnum (GetParentCompany (), 'A', entry.GetEanum()));
				}
			}
			Tclog.D (TAGI, "-");
		}
		
		/** set each voucher date year fix to cyear */
		public void ResetYears ()
		{
			foreach (Voucher voucher in GetList()) {
				// Only the year changes; month and day are kept.
				voucher.SetVdate (Tcdate.SetYearTo (voucher.GetVdate (), GetParentCompany ().GetCyear ()));
			}
		}

		public int GetNextVnum ()
		{
			if (IsEmpty ()) {
				return 1;
			}
			// Under the reverse order the code treats Fst as the latest voucher; for example, a
			// vnum of 41 there yields 42.
			Voucher lastVoucher = (Voucher) Fst ();
			return lastVoucher.GetVnum () + 1;
		}
		public DateTime GetNextVdate (Voucher currentVoucher)
		{
			if (IsEmpty ()) {
				return Tcdate.GetDateYMD (GetParentCompany().GetCyear (), 1, 1);
			}
			// A new voucher defaults to the date of the voucher at Fst, or to January 1 of the
			// company year when the set is empty.
			return ((Voucher) this.Fst()).GetVdate ();
		}

		public bool IsFirstOfMonth (Voucher currentVoucher)
		{
			// Index 0, or no voucher before this one, counts as a month start; otherwise only
			// month numbers 1 to 12 are compared, not years.
			if (currentVoucher.GetIndex () == 0) {
				return true;
			}
			Voucher lastVoucher = (Voucher) Bwdnoloop(currentVoucher.GetMapKey());
			if (lastVoucher == null) {
				return true; 
			}
			return Tcdate.GetMonthInt112(currentVoucher.GetVdate()) != Tcdate.GetMonthInt112(lastVoucher.GetVdate());
		}
		
		public bool IsCurrentVoucher (string key)
		{
			return key.Equals (currentVoucherKey);
		}

		/** set the current voucher */
		public void SetCurrentVoucher (Voucher voucher)
		{
			const string TAGI = "VoucherSet/setCurrentVoucher";
			// Passing null leaves the previous current key unchanged.
			if (voucher != null) {
				currentVoucherKey = voucher.GetMapKey ();
				Tclog.D (TAGI, "currentVoucherKey=" + currentVoucherKey);
			}
		}
		
		/** add entry save lines to lines */
		public void AddEntrySaveLines (List<string> lines)
		{
			const string TAGI = "VoucherSet/addEntrySaveLines";
			List<IDataob> vouchers = GetList();
			int entriesSize = 0;
			// Only entry lines are added, in set order; the voucher lines themselves are not.
			for (int i = 0; i < vouchers.Count; i++) {
				List<IDataob> entries = ((Voucher) vouchers[i]).GetEntrySet().GetList();
				for (int j = 0; j < entries.Count; j++) {
					Entry entry = (Entry)entries[j];
					lines.Add (entry.GetSaveLine());
					entriesSize++;
				}
			}
			Tclog.D (TAGI, "added " + entriesSize + " ENTRY lines");
		}

		/** return true iff account is used by at least one voucher */
		public bool IsAccountUsed (string anum)
		{
			List<IDataob> vouchers = GetList();
			for (int i = 0; i < vouchers.Count; i++) {
				List<IDataob> entries = ((Voucher) vouchers[i]).GetEntrySet().GetList();
				for (int j = 0; j < entries.Count; j++) {
					Entry entry = (Entry) entries[j];
					// This is an exact string comparison, and the search stops at the first
					// matching entry.
					if (anum.Equals(entry.GetEanum())) {
						return true;
					}
				}
			}
			return false;
		}
		
		/** export all vouchers to a csv file in repDir */
		public override string ExportCsv(string fname)
		{
			string fpath = AppConfig.repDirStr + Tcp.DS + fname;
			// The copy is resorted forward so the export runs in ascending voucher order without
			// changing this set's order; each voucher line is followed by its entries' lines.
			VoucherSet voucherSet = GetCopy();
			voucherSet.SetReverseOrder(false); // make Sort work in forward order
			voucherSet.Sort();
			List<string> lines = new List<string>();
			foreach (Voucher voucher in voucherSet.GetList()) {
				lines.Add(voucher.GetCsvLine());
				foreach (IDataob entry in voucher.GetEntrySet().GetList()) {
					lines.Add (entry.GetCsvLine ());
				}
			}
			Tcfile.WriteLines(fpath, lines, false);
			Tcsystem.OpenFolder (AppConfig.repDirStr, fpath);
			return fpath;
		}


		public Voucher JumpMonth (Voucher currVoucher, int direction)
		{
			Tclog.D ("VoucherSet/jumpMonth", "x");
			int currmonth = Tcdate.GetMonthInt112 (currVoucher.GetVdate());
			Voucher newVoucher = currVoucher;
			// The do-while takes at least one step and keeps stepping while the month number
			// matches. It returns the first voucher in another month, or null when the set runs
			// out.
			do {
				if (direction == JUMPBWD) {
					newVoucher = (Voucher)Bwdnoloop(newVoucher.GetMapKey());
				} else {
					newVoucher = (Voucher)Fwdnoloop(newVoucher.GetMapKey());
				}
			} while (newVoucher != null && Tcdate.GetMonthInt112 (newVoucher.GetVdate()) == currmonth);
			return newVoucher;
		}

		/** import the csv file given with fname from reports */
		public bool ImportCsv (IActivityob activity, string fpath, AccountSet accountSet)
		{
			const string TAGI = "VoucherSet/importCsv";
			Tclog.D (TAGI, "x");
			List<string> lines = Tcfile.ReadLines (fpath);
			VoucherSet newSet = new VoucherSet (GetParentCompany ());
			Tclog.D (TAGI, "processing " + lines.Count + " lines");
			int lnum = 0, vnum = 0, eonum = 0;
			Voucher voucher = null;
			foreach (string line in lines) {
				lnum++;
				// Lines shorter than three characters and comment lines are skipped, as are lines
				// that start with neither V nor E.
				if (line.Length < 3 || line.StartsWith ("#")) {
					continue; // ignore empty and comment lines
				}
				bool isv = line.StartsWith ("V");
				bool ise = line.StartsWith ("E");
				if (!(isv || ise)) {
					continue; // ignore non-Header and non-Detail lines	
				}
				Tclog.D (TAGI, lnum + " " + line);
				string[] csvs = Tcstr.Splitcsv (line);
				if ((isv && (csvs.Length != 4))
					|| (ise && (csvs.Length != 7))
					|| (ise && voucher == null)) {
					activity.AddError (new string[] { "#line", lnum + "", "#illegal" });
					Tclog.D (TAGI, "");
					return false;
				}
				StringBuilder sb = new StringBuilder ();
				if (isv) { // marker for new voucher
					// A voucher is stored only when the next V line arrives or after the loop, so
					// all its entries are gathered first.
					if (voucher != null) { // first ignore
						newSet.PutPop (voucher);
					}
					// The CSV voucher number is ignored and vouchers are renumbered 1, 2, 3 in
					// file order, while eonum restarts for each voucher. ParseDataLine skips the
					// first two characters, and the parts start with the field letters i, d and n.
					vnum++;
					eonum = 0;
					sb.Append ("v i")
						.Append (vnum)
						.Append ("|d")
						.Append (Tcdate.GetDateStr (Tcdate.ParseDate (csvs [2])).Replace ("-", "")) // note: important to use verbose format!
						.Append ("|n")
						.Append (csvs [3]);
					Tclog.D (TAGI, "parseline=" + sb.ToString ());
					voucher = new Voucher (GetParentCompany ());
					voucher.ParseDataLine (sb.ToString ());
					voucher.ToLog ();
					if (!voucher.IsError ()) { // ok
						continue;
					} else { // error
						activity.AddError (new string[] { "#line", lnum + "", voucher.GetErrorMessages () });
						return false;
					}
				}
				// Field 3 is the account, fields 4 and 5 are debit and credit converted from view
				// format to long amounts, and field 6 is the note; fields 1 and 2 are unused.
				eonum++; // this is detail line
				sb.Append ("e v")
					.Append (vnum)
					.Append ("|o")
					.Append (eonum)
					.Append ("|a")
					.Append (csvs [3])
					.Append ("|d")
					.Append (Tcmoney.GetLongFromView (GetParentCompany (), csvs [4]))
					.Append ("|c")
					.Append (Tcmoney.GetLongFromView (GetParentCompany (), csvs [5]))
					.Append ("|n")
					.Append (csvs [6]);
				Tclog.D (TAGI, "parseline=" + sb.ToString ());
				Tclog.D (TAGI, "parseline=" + sb.ToString ());
				Entry entry = new Entry (GetParentCompany ());
				entry.ParseDataLine (sb.ToString ());
				entry.ToLog ();
				if (entry.IsError ()) {
					activity.AddError (new string[] { "#line", lnum + "", entry.GetErrorMessages () });
					return false;
				}
				voucher.GetEntrySet ().PutPop (entry);
			}
			if (voucher != null) {
				newSet.PutPop (voucher);
			}
			// Any non-null result from the account check rejects the whole import.
			if (accountSet.CheckEntryAnums (newSet) != null) {
				activity.AddError (new string[] { "#anum", "#notfound", "#fromvouchers" });
				return false;
			}

			// everything worked so far
			newSet.ResetYears ();
			// Dates have just been moved into the company year; the set is then sorted, installed
			// on the company and saved.
			newSet.Sort ();
			newSet.SetDerivedFields ();
			GetParentCompany ().SetVoucherSet (newSet);
			CompanySet.GetInstance ().SaveVouchers (GetParentCompany ());
			Tclog.D (TAGI, "-");
			return true;
			}

		/** determine cfybegind; called on export csv */
		public DateTime GetFYStartDate () 
		{
			const string TAGI = "VoucherSet/GetFYStartDate";
			// Under reverse order Lst is the earliest voucher; the result is January 1 of that
			// voucher's year, or of the company year when the set is empty.
			Voucher vou = IsReverseOrder() ? (Voucher) Lst() : (Voucher) Fst();
			if (vou != null) {
				Tclog.D (TAGI, "Lst: vdate=" + Tcdate.GetDateStr (vou.GetVdate()) + " mapkey=" + vou.GetMapKey());
			}
			DateTime ret;
			if(vou == null) { // no voucher at all
				ret = Tcdate.GetDateYMD(GetParentCompany().GetCyear(), 1, 1);
			} else {
				ret = Tcdate.GetJan1(vou.GetVdate());
			}
			Tclog.D(TAGI, "retd=" + Tcdate.GetDateStr(ret));
			return ret;
		}

		/** determine cfybegind yearmonth */
		public int GetFYStartYYYYMM()
		{
			return Tcdate.GetYYYYMM(GetFYStartDate());
		}

		/** determine cfyenddate; called on export csv */
		public DateTime GetFYEndDate () 
		{
			const string TAGI = "VoucherSet/GetFYEndDate";
			// Mirrors GetFYStartDate: the latest voucher gives December 31 of its year.
			Voucher vou = IsReverseOrder() ? (Voucher) Fst() : (Voucher) Lst();
			if (vou != null) {
				Tclog.D (TAGI, "Fst: vdate=" + Tcdate.GetDateStr (vou.GetVdate()) + " mapkey=" + vou.GetMapKey());
			}
			DateTime ret;
			if(vou == null) { // no voucher at all
				ret = Tcdate.GetDateYMD(GetParentCompany().GetCyear(), 12, 31);
			} else {
				ret = Tcdate.GetDec31(vou.GetVdate());
			}
			Tclog.D(TAGI, "retd=" + Tcdate.GetDateStr(ret));
			return ret;
		}

		/** determine cfyenddate yearmonth */
		public int GetFYEndYYYYMM()
		{
			return Tcdate.GetYYYYMM(GetFYEndDate());
		}
    }
}

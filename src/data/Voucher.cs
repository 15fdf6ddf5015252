using System;
using System.Collections.Generic;
using draterel.activity;
using draterel.util;

namespace draterel.data
{
	/**
	 * Voucher contains all information about a voucher and the entries it contains
	 */
	public class Voucher : BaseDataob, IDataob
	{
		private const string TAG = "Voucher";

		public static readonly byte DT = (byte)'J';

		private const int ERROR_NO_ENTRIES = 1;
		private const int ERROR_ACNUM_ILLEGAL = 2;
		private const int ERROR_TOTAL_NONZERO = 3;

		/** fieldnames with key as position 0 and not in view */
		public static readonly string [] VIEWFIELDNAMES = { "vnum", "vdate", "vnote", "vrecur" };
		/** fieldnames with key as position 0 and not in view plus totals for view */
		public static readonly string [] FIELDNAMES = VIEWFIELDNAMES;

		////////////////////////////////////////////////////////////////////////////
		
		// the fields of this dataob
		private int vnum;
		private DateTime vdate;
		private string vnote;
		private bool vrecur;
		private EntrySet entrySet;
		private string currEntryKey;

		////////////////////////////////////////////////////////////////////////////

		// constants to access the fields of this dataob
		public const int vi_vnum = 0;
		public const int vi_vdate = 1;
		public const int vi_vnote = 2;
		public const int vi_vrecur = 3;

		static private string[] labels;
		/// <summary>
		/// Must run before GetViewLabel, which indexes labels without a null check; the order of
		/// the labels must follow vi_vnum to vi_vrecur.
		/// </summary>
		static public string[] InitLabels ()
		{
			labels = new string[] {
				S.Get ("vnum"),
				S.Get ("vdate"),
				S.Get ("vnote"),
				S.Get ("vrecur"),
			};
			return labels;
		}

		// separator strings for saved lines
		static readonly string [] FIELDSEP = { "i", "d", "n", "r" };

		////////////////////////////////////////////////////////////////////////////
		
		public Voucher (Company company)
			: base (DOTYPE_VOUCHER, company)
		{
			// A new voucher starts as number 1 with no date; InsertEmpty keeps this default, so
			// its voucher and first entry use vnum 1.
			this.vnum = 1;
			this.vdate = System.DateTime.MinValue;
			this.vnote = "";
			this.vrecur = false;
			this.entrySet = new EntrySet (company);
			this.currEntryKey = null;
		}		

		// get a copy of myself
		public IDataob GetCopy ()
		{
			return GetCopy (GetParentCompany ());
		}
		// get a copy of myself with another parent company
		public IDataob GetCopy (Company company)
		{
			const string TAGI = "Voucher/GetCopy";
			Voucher voucher = new Voucher (company) {
				vnum = this.vnum,
				vdate = this.vdate,
				vnote = this.vnote,
				vrecur = this.vrecur,
			};
			voucher.entrySet = this.entrySet == null ? null : this.entrySet.GetCopy (company);
			voucher.currEntryKey = this.currEntryKey;
			Tclog.T (TAGI, "entryset.size=" + entrySet.GetSize() + " currEntryKey=" + currEntryKey);
			return voucher;
		}
		// set myself from another one of this type
		public void SetFrom (IDataob dataob)
		{
			const string TAGI = "Voucher/setFrom";
			Tclog.D (TAGI, "x");
			Voucher srcVoucher = (Voucher) dataob;
			this.vnum = srcVoucher.vnum;
			this.vdate = srcVoucher.vdate;
			this.vnote = srcVoucher.vnote;
			this.vrecur = srcVoucher.vrecur;
			this.entrySet = srcVoucher.entrySet == null ? null : srcVoucher.entrySet.GetCopy (GetParentCompany ());
			this.currEntryKey = srcVoucher.currEntryKey;
			Tclog.D (TAGI, "entryset.size=" + entrySet.GetSize() + " currEntryKey=" + currEntryKey);
		}

		// copy myself into the db copy of this voucher and save
		public void SaveCopyToDb ()
		{
			const string TAGI = "Voucher/SaveCopyToDb";
			((Voucher) GetParentCompany ().GetVoucherSet ().Get (GetMapKey ())).SetFrom (this);
			Save ();
			Tclog.D (TAGI, "saved");
		}
		
		/** save me to file as updates */
		public void Save ()
		{
			const string TAGI = "Voucher/save";
			Tclog.D (TAGI, "for " + GetMapKey ());
			List<string> lines = new List<string> ();
			string fname = GetParentCompany ().GetUpdateFileName ();
			// The voucher line goes first and each entry line follows in set order, so every entry
			// line comes after the voucher it belongs to.
			lines.Add (GetUpdateLine ());
			foreach (Entry entry in this.entrySet.GetList()) {
				lines.Add (entry.GetUpdateLine());
			}
			Tcfile.WriteUpdateLines (fname, lines, true);
			Tclog.D (TAGI, "wrote " + lines.Count + " lines to " + fname);
		}
		
		/** pop an entry into my entry set */
		public void PutEntryPop (Entry entry)
		{
			this.entrySet.PutPop (entry);
		}
		
		/** return the sort key */
		public string GetSortKey ()
		{
			// Sort key and map key are the same string built from vnum, so changing vnum changes
			// the key under which the voucher is found.
			return Tcint.GetStr5 (vnum);
		}
		/** return the map key */
		public string GetMapKey ()
		{
			return GetSortKey ();
		}
		/** return the map key from an int vnum */
		public static string GetMapKey (int pvnum)
		{
			return Tcint.GetStr5 (pvnum);
		}

		/** is this voucher in the old/main company voucherset? */
		public bool IsOld ()
		{
			// Looks in the active company, not in this voucher's parent company.
			return CompanySet.GetActiveCompany().GetVoucherSet().Get(GetMapKey()) != null;
		}

		/** get a list of fieldnames of this dataob, except for key */
		public string [] GetFieldNames()
		{
			return FIELDNAMES;
		}
		
		/** return a list of fieldnames of this dataob for view, except for key */
		public override string [] GetViewFieldNames()
		{
			return VIEWFIELDNAMES;
		}
		/** get saveline action string */
		public string[] GetSaveValues ()
		{
			// The value order must match FIELDSEP and the vi_ constants; GetSaveLine is told to
			// leave out position 0.
			return new string [] {
				Tcint.GetStr (vnum),
				Tcdate.GetDateSaveStr (vdate),
				vnote,
				Tcbool.GetStr(vrecur),
			};
		}
		/** get value list for CSV file */
		public override string[] GetCsvValues ()
		{
			// A header row has exactly four fields, which ImportCsv checks; vrecur is not
			// exported, so it is lost on a CSV round trip.
			return new string [] {
				"V", // line begin
				Tcint.GetStr (vnum),
				Tcdate.GetDateStr(vdate),
				vnote,
			};
		}

		/** get a value of this voucher as a string for view, except entry values */
		public string GetViewValue (int vi)
		{
			const string TAGI = "Voucher/getViewValue";
			switch (vi) {
			case vi_vnum:
				return Tcint.GetStr (vnum);
			case vi_vdate:
				return Tcdate.GetDateStr (vdate);
			case vi_vnote:
				return vnote;
			case vi_vrecur:
				return vrecur ? "&#128472;" : "-";
			default:
				if (entrySet.GetSize() == 0) {
					Tclog.D(TAGI, "entrySet Is empty"); // is ok after import csv
					return ""; // this may happen at makeSampleVouchers stage
				}
				// Reading an entry field with no current entry makes the first entry current as a
				// side effect.
				if (GetCurrEntry() == null) {
					SetCurrEntry((Entry) entrySet.Fst());
				}
				return GetCurrEntry().GetViewValue(vi);
			}
		}
		/** set a value of this voucher using a string for view, except for entryset 
		 * @return true iff value is legal
		 */
		public override bool SetViewValue (int vi, string value)
		{
			const string TAGI = "Voucher/setViewValue";
			Tclog.D (TAGI, "vi=" + vi + " value=" + value);
			bool success = true;
			switch (vi) {
			case vi_vdate:
				SetVdateStr (Tcstr.GetEntryDate (value));
				break;
			case vi_vnote:
				SetVnote (Tcstr.GetEntryStr (value));
				break;
			case vi_vrecur:
				// Any value other than "-" turns the flag on, matching the "-" that GetViewValue
				// shows for off.
				SetVrecur (!"-".Equals (value));
				break;
			default:
				Entry entry = GetCurrEntry ();
				if (entry != null) {
					// Typing "#" or "0" as an amount fills in the absolute voucher balance. For
					// example, debits 150 and credits 100 give 50 in either column. A balanced
					// voucher reports an error and leaves the entry unchanged.
					if ((vi == Entry.vi_ecredit || vi == Entry.vi_edebit) && (value.Equals ("#") || value.Equals ("0"))) {
						long absbal = Math.Abs (GetBalance ());
						if (absbal == 0) {
							ActivityManager.GetActiveActivity().AddError(new string[] { "0", "#is", "#illegal" }); // error: zero amount is not allowed
							success = false;
						} else {
							value = Tcmoney.GetStrView (GetParentCompany(), absbal);
						}
					}
					if (success) {
						success = entry.SetViewValue (vi, value);
					}
				} else {
					Tclog.D(TAGI, "no currEntry");
				}
				break;
			}
			return success;
		}

		/** get the value of a field of this dataob for the save line */
		public string GetDataValueVi(int vi)
		{
			switch (vi) {
			case vi_vnum:
				return Tcint.GetStr (vnum);
			case vi_vdate:
				return Tcdate.GetDateStr (vdate);
			case vi_vnote:
				return vnote;
			case vi_vrecur:
				return Tcbool.GetStr (vrecur);
			default:
				if(GetCurrEntry() != null) {
					return GetCurrEntry().GetDataValueVi (vi);
				}
				// Entry fields give null, not an empty string, when there is no current entry.
				return null;
			}
		}

		/** has any field changed from that in the passed voucher? */
		public bool IsModified (IDataob dbdataob)
		{
			const string TAGI = "Voucher/isModified";
			Tclog.D (TAGI, "x");
			Voucher dbvoucher = (Voucher)dbdataob;
			// A voucher with no db counterpart always counts as modified.
			if (dbvoucher == null) {
				Tclog.D (TAGI, "dbvoucher Is null");
				return true;
			}
			bool ret = true;
			// Counts the fields compared so far, so FIELDNAMES[fieldsep_ind - 1] names the first
			// field that differs; a differing vnote stops at 3 and logs "vnote".
			int fieldsep_ind = 0;// just for error reporting
			if (ret) {
				ret = vnum == dbvoucher.GetVnum ();
				fieldsep_ind++;
			}
			if (ret) {
				ret = vdate.Equals (dbvoucher.GetVdate ());
				fieldsep_ind++;
			}
			if (ret) {
				ret = vnote.Equals (dbvoucher.GetVnote ());
				fieldsep_ind++;
			}
			if (ret) {
				ret = vrecur == dbvoucher.IsVrecur();
				fieldsep_ind++;
			}
			// note: do not check entry fields individually here, because this would fail for new
			// but just check whether any entry changed
			if (!ret) {
				Tclog.D (TAGI, FIELDNAMES [fieldsep_ind - 1] + " Is different");
			} else {
				// Header fields match, so any change in entry count, an empty set, an entry
				// missing by map key or a changed entry still counts as modified.
				if (entrySet.GetSize () != dbvoucher.GetEntrySet ().GetSize ()) {
					Tclog.D (TAGI, "entrySet size changed"); // note (yet) no delete or add possible
					return true;
				}
				if (entrySet.GetSize () == 0) {
					Tclog.E (TAGI, "entrySet Is empty");
					return true;
				}
				foreach (Entry thisentry in this.entrySet.GetList ()) {
					Entry dbentry = (Entry)dbvoucher.GetEntrySet ().Get (thisentry.GetMapKey ());
					if (dbentry == null) {
						return true;
					}
					if (thisentry.IsModified (dbentry)) {
						return true;
					}
				}
			}
			// Reached with ret true only when no entry differed, giving false; ret false gives
			// true.
			return !ret;
		}

		/** get a saveline for expenses file */
		public string GetSaveLine ()
		{
			return GetSaveLine (GetLineTagStr (), GetSaveValues(), FIELDSEP, 0); // 0 = leave out key
		}

		/** get a line for updating db*/ 
		public string GetUpdateLine ()
		{
			return GetSaveLine();
		}

		/** get a line for restoring dbs from startupRestore */
		public string GetRestoreLine ()
		{
			return GetUpdateLine ();
		}

		/** parse a dataline */
		public void ParseDataLine(string line)
		{
			const string TAGI = "Voucher/parseDataLine";
			if (IsDataLineError (line)) {
				return;
			}
			// The first two characters are the line tag and its separator, e.g. "v " in the line
			// that ImportCsv builds. Each part then starts with a one-letter field id.
			foreach (string part in Tcstr.SplitI (line.Substring (2, line.Length - 2))) {
				char fieldId = part [0];
				string val = GetLineFieldValue (part);
				switch (fieldId) {
				case 'i':
					// Text that is not a number gives vnum 0; while the entry set is still empty,
					// only the voucher number changes.
					SetVnum (Tcint.GetInt(val, 0));
					continue;
				case 'd':
					SetVdate(Tcdate.ParseDateSave(val));
					continue;
				case 'n':
					SetVnote(val);
					continue;
				case 'r':
					SetVrecurStr(val);
					continue;
				}
				// An unknown field id is logged and the remaining parts are still parsed.
				Tclog.E(TAGI, "illegal field id " + line);
			}
		}
		
		/** are all fields ok? */
		public override bool IsOk ()
		{
			const string TAGI = "Voucher/isOk";
			// Clears earlier codes so repeated checks do not pile up errors.
			ErrorClear ();
			if (entrySet == null || entrySet.GetSize () == 0) {
				ErrorAdd (ERROR_NO_ENTRIES);
			} else {
				long total = 0;
				foreach (Entry entry in this.entrySet.GetList()) {
					if (!entry.IsOk ()) {
						ErrorAdd (ERROR_ACNUM_ILLEGAL);
					}
					// Credits minus debits must be zero. Debit 100 and credit 60 give -40, which
					// sets ERROR_TOTAL_NONZERO. Each invalid entry adds its own
					// ERROR_ACNUM_ILLEGAL.
					total -= entry.GetEdebit ();
					total += entry.GetEcredit ();
				}
				if (total != 0) {
					Tclog.D (TAGI, "total=" + total + " vnum=" + vnum);
					ErrorAdd (ERROR_TOTAL_NONZERO);
				}
			}
			Tclog.D (TAGI, "ret=" + !IsError ());
			return !IsError ();
		}

		/** Return true iff this is the result of add voucher.
		 *  Return false iff there is more than one entry or entry has a fixed account
		 */
		public bool IsOnlyDefault ()
		{
			const string TAGI = "Voucher/IsOnlyDefault";
			// True only for exactly one entry with an empty account, which is the state
			// InsertEmpty produces.
			if (GetEntrySetSize () == 1 && Tcstr.IsEmpty (((Entry)GetEntrySet ().Fst ()).GetEanum ())) {
				// note: not checking if it is the only one!, because this follows after resetToEmpty
				Tclog.D (TAGI, "ret=true");
				return true;
			}
			Tclog.D (TAGI, "ret=false");
			return false;
		}

		/** create a list of messages for the error codes */
		public override List<string> ErrorGetMessages ()
		{
			if (!IsError ()) {
				// Returns null rather than an empty list when there is no error; unknown codes add
				// no message.
				return null;
			}
			List<string> messages = new List<string>();
			foreach (string errorCode in ErrorGetcodes()) {
				switch (Tcint.GetInt (errorCode)) {
				case ERROR_NO_ENTRIES:
					messages.Add (S.GetMessage (new string [] {"#no", "#entries"}));
					break;
				case ERROR_TOTAL_NONZERO:
					messages.Add (S.GetMessage (new string [] {"#totalofentries", "#nonzeroerror"}));
					break;
				case ERROR_ACNUM_ILLEGAL:
					messages.Add (S.GetMessage (new string [] {"#anum", "#illegal"}));
					break;
				default:
					break;
				}
			}
			return messages;
		}

		////////////////////////////////////////////////////////////////////////////
		// action methods
		////////////////////////////////////////////////////////////////////////////

		/** replace entrySet by the given one; to be consistent a copy is made */
		public void UpdateEntrySet (EntrySet newEntrySet)
		{
			// The old entries are cleared first, so newEntrySet must not be this voucher's own
			// set. currEntryKey is kept as it is.
			entrySet.Clear ();
			foreach (IDataob entry in newEntrySet.GetList ()) {
				entrySet.PutActivity (entry.GetCopy (GetParentCompany ()));
			}
		}

		/** get my balance = sum of dr - cr of all entries */
		public long GetBalance ()
		{
			// Positive means debits exceed credits. Debits 100 and 20 against credit 100 give 20.
			// This has the opposite sign of the total in IsOk, and both are zero when balanced.
			long balance = 0;
			foreach (Entry entry in entrySet.GetList ()) {
				balance += entry.GetEdebit();
				balance -= entry.GetEcredit();
			}
			return balance;
		}
		
		/** get my number of entries */
		public int GetEntrySetSize ()
		{
			return entrySet.GetSize ();
		}

		/** add a new automatic counter entry */
		public Entry AddSigma (string sigmanum)
		{
			const string TAGI = "Voucher/addSigma";
			Tclog.D (TAGI, "v");
			Entry counterEntry = new Entry (GetParentCompany ());
			counterEntry.SetEvnum (vnum);
			counterEntry.SetEonum (GetNextEonum ());
			counterEntry.SetEanum (sigmanum);
			SetSigma (counterEntry);
			entrySet.PutActivity (counterEntry);
			ToLogD (this, "AddSigma");
			Tclog.D (TAGI, "-");
			return counterEntry;
		}
		/** set a sigma equal balance */
		void SetSigma (Entry entry)
		{
			// A negative balance becomes a debit of the same size and a positive one a credit, so
			// the voucher sums to zero once this entry counts. A balance of 30 gives a credit of
			// 30.
			long balance = GetBalance ();
			// sigma balances vouchers to zero sum
			if (balance < 0) {
				entry.SetEdebit (-1 * balance);
				entry.SetIsDebit (true);
			} else {
				entry.SetEcredit (balance);
				entry.SetIsDebit (false);
			}
		}

		public void UpdateSigma (Entry entry)
		{
			const string TAGI = "Voucher/updateSigma";
			Tclog.D (TAGI, "v");
			// Zeroing first removes this entry's own amounts from GetBalance, so it is sized
			// against the other entries only. With debit 100 and credit 70 elsewhere, a stale
			// credit of 20 becomes 30.
			entry.SetEdebit (0);
			entry.SetEcredit (0);
			SetSigma (entry);
			Tclog.D(TAGI, "-");
		}
		
		public void ToLog ()
		{
			base.ToLog (this);
		}
		public void ToLogD (IDataob dataob, string mess)
		{
			base.ToLog (dataob, mess);
			foreach (IDataob entry in entrySet.GetList()) {
				entry.ToLog (entry, mess, true);
			}
		}
		public override void ToLog (IDataob dataob, string mess)
		{
			base.ToLog (dataob, mess);
			foreach (IDataob entry in entrySet.GetList()) {
				entry.ToLog (entry, mess);
			}
			
		}
		
		////////////////////////////////////////////////////////////////////////////
		// getters and setters for fields
		////////////////////////////////////////////////////////////////////////////

		// change date to that year
		public void SetVdateYear (int year)
		{
			vdate = Tcdate.SetYearTo (vdate, year);
		}

		// get/set the fields individually
		public int GetVnum ()
		{
			return vnum;
		}
		public DateTime GetVdate ()
		{
			return vdate;
		}
		public string GetVdateMMDD ()
		{
			return Tcint.GetStr2(Tcdate.GetMonthInt112 (vdate)) + GetParentCompany().GetCdatsep() + Tcint.GetStr2(Tcdate.GetDayOfMonth(vdate));
		}
		public string GetVnote ()
		{
			return vnote;
		}

		// set vnum at voucher and entry level
		public void SetVnum (int vnum)
		{
			this.vnum = vnum;
			if(entrySet != null && entrySet.GetSize () > 0) { // at init is null
				// renumber the entries starting from 1
				int eonum = 1;
				foreach (Entry entry in entrySet.GetList()) {
					// entries have been changed, but not yet put in entryset
					// since their mapkey has changed, so entryset has to be reset making use of propstate
					entry.SetEvnum (vnum);
					entry.SetEonum (eonum++);
				}
				entrySet.Reset ();
			}
		}
		// set from the displayed number
		public void SetVnumStr (string value)
		{
			// Sets only the voucher number; entries keep their old evnum and eonum.
			vnum = Tcint.GetInt (value);
		}
		public void SetVdate (DateTime vdate)
		{
			this.vdate = vdate;
		}
		public void SetVdateStr (string value)
		{
			this.vdate = Tcdate.ParseDate (value);
		}
		public void SetVnote (string vnote)
		{
			this.vnote = Tcstr.GetEntryStr(vnote);
		}
		public void SetVrecur (bool b)
		{
			vrecur = b;
		}
		public void SetVrecurStr (string valueStr)
		{
			vrecur = Tcbool.GetBoolean (valueStr);
		}
		public void ToggleVrecur ()
		{
			vrecur = !vrecur;
		}
		public bool IsVrecur ()
		{
			return vrecur;
		}

		// get the current entry
		public Entry GetCurrEntry ()
		{
			// Gives null when no key is set or when the key is no longer in the set, e.g. after
			// renumbering.
			return currEntryKey == null ? null : (Entry) entrySet.Get(currEntryKey);
		}

		/** set the current entry */
		public void SetCurrEntry (Entry currEntry)
		{
			const string TAGI = "Voucher/setCurrEntry";
			if (currEntry == null) {
				currEntryKey = null;
				Tclog.D (TAGI, "currEntryKey=null");
				return;
			}
			currEntryKey = currEntry.GetMapKey ();
			Tclog.D (TAGI, "currEntryKey=" + currEntryKey);
		}
		
		/** delete the currentEntry */
		public void DelCurrentEntry ()
		{
			const string TAGI = "Voucher/delCurrentEntry";
			if (currEntryKey == null) {
				Tclog.E (TAGI, "currEntryKey Is null");
				return;
			}
			entrySet.Del (currEntryKey);
			entrySet.Reset ();
		}

		/** is entry the current entry? */
		public bool IsCurrEntry (Entry entry)
		{
			if (currEntryKey == null) {
				return false;
			}
			return currEntryKey.Equals (entry.GetMapKey ());
		}
		
		/** delete entry found by passed key */
		public void DelEntry (string mapKey)
		{
			Tclog.D ("Voucher/DelEntry", "mapKey=" + mapKey);
			GetEntrySet ().Del (mapKey);
			if (currEntryKey != null && currEntryKey.Equals (mapKey)) {
				currEntryKey = null;
			}
		}
		
		/** is this entry the last one? */
		public bool IsLastEntry (Entry entry)
		{
			Entry lastEntry = (Entry)this.entrySet.Lst();
			// False when either the entry or the set's last entry is null; entries are compared by
			// map key.
			return entry != null && lastEntry != null && entry.GetMapKey().Equals(lastEntry.GetMapKey());			
		}

		/** get entry set */
		public EntrySet GetEntrySet ()
		{
			return entrySet;
		}

		/** get next entry seq = max(eonum)+1 */
		public int GetNextEonum ()
		{
			// Counts entries instead of scanning eonums, so it equals max(eonum)+1 only while
			// eonums are 1..n without gaps.
			return entrySet.GetSize () + 1;
		}

		/** insert a new entry before current entry, eonum already set from current entry */
		public void InsEntry (Entry newEntry)
		{
			const string TAGI = "Voucher/insEntry";
			Tclog.D (TAGI, "newEntry=" + newEntry.GetMapKey ());
			if (entrySet.GetSize () == 0) {
				Tclog.D(TAGI, "size=0");
			} else {
				// detect whethe a full renumbering is necessary: when eonum==size+1
				Entry lastEntry = (Entry) entrySet.Lst();
				// Only when the new eonum is not past the last one are existing entries shifted
				// up. With eonums 1,2,3, inserting eonum 2 turns them into 1,3,4, and the new
				// entry takes 2.
				if (newEntry.GetEonum() <= lastEntry.GetEonum()) {
					// renumbering
					foreach(Entry entry in entrySet.GetList()) {
						if(entry.GetEonum() >= newEntry.GetEonum()) {
							entry.SetEonum(entry.GetEonum() + 1);
						}
					}
				}
				entrySet.ToLog();
			}
			entrySet.Insert (newEntry);
			// Keys changed by renumbering and insertion, so the set is reset.
			entrySet.Reset ();
			Tclog.D (TAGI, "-");
		}

		/** create or update the ceaNum entry so that voucher is balanced */
		public void SetCounterEntry (string ceanum)
		{
			const string TAGI = "Voucher/SetCounterEntry";
			long balance = GetBalance ();
			// An empty or already balanced voucher is left alone, and no counter entry is added.
			if (entrySet.GetSize () == 0 || balance == 0) {
				Tclog.D (TAGI, "size=0 or balance=0");
				return;
			}
			foreach (Entry entry in entrySet.GetList ()) {
				if (entry.GetEanum ().Equals (ceanum)) {
					long dr = entry.GetEdebit ();
					long cr = entry.GetEcredit ();
					Tclog.D (TAGI, "found ceanum at eonum=" + entry.GetEonum () + " balance=" + balance + " dr=" + dr + " cr=" + cr);
					// Only the first entry with ceanum is adjusted. For balance 50: credit 20 with
					// no debit becomes credit 70; debit 80 becomes debit 30; debit 30 becomes
					// debit 0 and credit 20.
					if (balance > 0) { // currently dr > cr
						Tclog.D (TAGI, "dr > cr");
						if (dr == 0) {
							Tclog.D (TAGI, "dr==0");
							entry.SetEcredit (cr + balance);
						} else { // dr > 0
							Tclog.D (TAGI, "dr >= 0");
							if (dr >= balance) { // keep balance positive
								Tclog.D (TAGI, "dr > balance");
								entry.SetEdebit(dr - balance);
							} else { // make balance positive by balance - dr
								Tclog.D (TAGI, "dr < balance");
								entry.SetEdebit (0);
								entry.SetEcredit (balance - dr);
							}
						}
					} else { // currently dr < cr
						// Mirror of the debit case. For balance -50, a debit of 20 with no credit
						// becomes 70; credit 80 becomes 30; credit 30 becomes credit 0 and debit
						// 20.
						Tclog.D (TAGI, "dr < cr");
						long absBalance = -1 * balance;
						if (cr == 0) {
							Tclog.D (TAGI, "cr==0");
							entry.SetEdebit (dr + absBalance);
						} else { // cr > 0
							Tclog.D (TAGI, "cr >= 0");
							if (cr >= absBalance) { // keep absBalance positive
								Tclog.D (TAGI, "cr > absbalance");
								entry.SetEcredit(cr - absBalance);
							} else { // make balance negative by absBalance
								Tclog.D (TAGI, "cr < absbalance");
								entry.SetEcredit (0);
								entry.SetEdebit (absBalance - cr);
							}
						}
					}
					return;
				}
			}
			// No entry carries ceanum, so a new balancing entry is appended.
			AddSigma (ceanum);
			Tclog.D (TAGI, "-");
		}

		/** get all items (master + detail) as a list */
		public void AddToItemList (List<IDataob> itemList)
		{
			// The voucher comes first, followed by its entries, giving a flat master-then-detail
			// list.
			itemList.Add (this);
			if (entrySet != null) {
				foreach(IDataob entry in entrySet.GetList()) {
					itemList.Add (entry);
				}
			}
		}

		public string GetViewLabel (int vi)
		{
			return labels [vi];
		}
	}
}

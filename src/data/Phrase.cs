/*
 * Holds one interface string under the key pkey in three versions. pevalue comes from the strings
 * file, povalue from the matching field in S, and puvalue from a translation or user edit. Only
 * puvalue can be edited through a view index, and GetPxvalue prefers it over povalue when it is
 * not empty. Phrases sort by povalue and then pkey, are mapped by pkey, and belong to no company.
 * Save lines tag the fields with i, e, o and u.
 */
using System;
using System.Collections.Generic;

using draterel.activity;
using draterel.util;
using static draterel.util.Tcstr;

namespace draterel.data
{
	/**
	 * generic phrase class
	 */
	public class Phrase : BaseDataob, IDataob
	{
		private const string TAG = "Phrase";

		/* subclass */

		public const int vi_pevalue = 0;
		public const int vi_povalue = 1;
		public const int vi_puvalue = 2;

		/// <summary>
		/// The view names leave out pkey, so vi 0 to 2 address the three values. FIELDNAMES puts
		/// pkey first, matching IsModified's compare order and FIELDSEP.
		/// </summary>
		public static readonly string[] VIEWFIELDNAMES = { "pevalue", "povalue", "puvalue" };
		public static readonly string[] FIELDNAMES = { "pkey", "pevalue", "povalue", "puvalue" };

		/// <summary>
		/// These letters must match the cases in ParseDataLine.
		/// </summary>
		private static readonly string[] FIELDSEP = { "i", "e", "o", "u" };

		private string pkey;
		private string pevalue;
		private string povalue;
		private string puvalue;

		public static string[] labels;

		public static string[] InitLabels()
		{
			// The first label is a fixed literal, and the other two come from S.
			labels = new string[] { "English", S.Get("current"), S.Get("modified") };
			return labels;
		}

		/**
		 * ctor
		 */
		public Phrase() : base(DOTYPE_PHRASE, null)
		{
			// Empty strings keep the Equals calls in IsModified from hitting null.
			pkey = "";
			pevalue = "";
			povalue = "";
			puvalue = "";
		}

		/**
		 * get a copy of data ob
		 */
		public IDataob GetCopy(Company company)
		{
			Phrase phrase;

			// The company argument is not used; every copy is created with a null company.
			phrase = new Phrase();
			phrase.pkey = this.pkey;
			phrase.pevalue = this.pevalue;
			phrase.povalue = this.povalue;
			phrase.puvalue = this.puvalue;

			return phrase;
		}


		/**
		 * get a copy of data ob
		 */
		public IDataob GetCopy()
		{
			return GetCopy(GetParentCompany());
		}

		/*
		 * set member fields from the parameter
		 */
		public void SetFrom(IDataob dataob)
		{
			Phrase phrase = (Phrase)dataob;
			this.pkey = phrase.pkey;
			this.pevalue = phrase.pevalue;
			this.povalue = phrase.povalue;
			this.puvalue = phrase.puvalue;
		}

		public string GetSortKey()
		{
			// For example, povalue "Save" and pkey "save_btn" give "Save|save_btn", so phrases
			// group by their displayed text.
			return povalue + "|" + pkey;
		}

		public string GetMapKey()
		{
			return pkey;
		}

		public static string GetMapKey(string key)
		{
			return key;
		}

		public bool IsOld()
		{
			return false;
		}

		public string[] GetFieldNames()
		{
			return FIELDNAMES;
		}

		public override string[] GetViewFieldNames()
		{
			return VIEWFIELDNAMES;
		}

		public string[] GetSaveValues()
		{
			return new string[] { pkey, pevalue, povalue, puvalue };
		}

		public override string[] GetCsvValues()
		{
			return new string[] { pkey, pevalue, povalue, puvalue };
		}

		public string GetViewValue(int vi)
		{
			return GetDataValueVi(vi);
		}

		public override bool SetViewValue(int vi, string value)
		{
			string TAG = "Phrase/setViewValue";

			value = value.Trim();

			Tclog.D(TAG, "vi=" + vi + " value=" + value);
			switch (vi)
			{
				// Only puvalue is writable. Other indices are logged, change nothing, and still
				// return true.
				case vi_puvalue:        /* puvalue */
					puvalue = GetEntryStr(value);
					break;
				default:
					Tclog.E(TAG, "illegal vi=" + vi);
					break;
			}

			return true;
		}

		public string GetDataValueVi(int vi)
		{
			string TAG = "Phrase/getDataValueVi";

			Tclog.D(TAG, "vi=" + vi);
			switch (vi)
			{
				case vi_pevalue:        /* pevalue */
					return pevalue;
				case vi_povalue:        /* povalue */
					return povalue;
				case vi_puvalue:        /* puvalue */
					return puvalue;
			}
			// An index outside 0 to 2 returns null.
			Tclog.E(TAG, "illegal vi=" + vi);
			return null;
		}

		public bool IsModified(IDataob dataob)
		{
			string TAG = "Phrase/isModified";
			Phrase dbphrase = (Phrase)dataob;

			/* check args */
			if (dbphrase == null)            /* paranoia */
			{
				return true;
			}
			Tclog.D(TAG, "x");
			ToLog(this, "viewob");
			ToLog(dbphrase, "dbdataob");

			/* compare to dbphrase */
			bool modified = true;

			// As in Entry, the chain stops at the first difference, and FIELDNAMES[di - 1] names
			// it.
			int di = 0;

			if (modified)
			{
				modified = pkey.Equals(dbphrase.GetPkey());
				di++;
			}
			if (modified)
			{
				modified = pevalue.Equals(dbphrase.GetPevalue());
				di++;
			}
			if (modified)
			{
				modified = povalue.Equals(dbphrase.GetPovalue());
				di++;
			}
			if (modified)
			{
				modified = puvalue.Equals(dbphrase.GetPuvalue());
				di++;
			}

			if (!modified)
			{
				Tclog.D(TAG, FIELDNAMES[di - 1] + " Is different in pkey=" + pkey);
			}
			else
			{
				Tclog.D(TAG, "same");
			}

			return !modified;
		}

		public string GetSaveLine()
		{
			return GetSaveLine(GetLineTagStr(), GetSaveValues(), FIELDSEP, 0);
		}

		public string GetUpdateLine()
		{
			return GetSaveLine();
		}

		public string GetRestoreLine()
		{
			return GetUpdateLine();
		}

		/**
		 * convert line to data
		 * @param line
		 */
		public void ParseDataLine(string line)
		{
			string TAG = "Phrase/parseDataLine";

			if (IsDataLineError(line))
			{
				return;
			}

			// This skips the two-character line tag, as in Entry.
			string[] items = SplitI(line.Substring(2));

			foreach (string item in items)
			{
				char c = item[0];
				string fv = GetLineFieldValue(item);
				switch (c)
				{
					case 'i':     /* pkey */
						SetPkey(fv);
						break;
					case 'e':     /* pevalue */
						SetPevalue(fv);
						break;
					case 'o':     /* povalue */
						SetPovalue(fv);
						break;
					case 'u':     /* puvalue */
						SetPuvalue(fv);
						break;
					default:
						Tclog.E(TAG, "illegal field id " + line);
						break;
				}
			}
		}  /* parseLine */

		public override bool IsOk()
		{
			string TAG = "Phrase/isOk";

			ErrorClear();

			/* check for puvalue */
			if (Tcstr.IsEmpty(puvalue))
			{
				// A phrase with no puvalue fails the check, so any phrase without a translation or
				// edit is not OK.
				ErrorAdd(1);
				Tclog.D(TAG, "pkey=" + pkey + " puvalue Is empty");
			}

			return !IsError();
		}

		/**
		 * for error
		 */
		public override List<string> ErrorGetMessages()
		{
			return null; // not implemented
		}

		public void ToLog()
		{
			base.ToLog(this);
		}

		/*
		 getter
		 */

		public string GetPkey()
		{
			return pkey;
		}

		public string GetPevalue()
		{
			return pevalue;
		}

		public string GetPovalue()
		{
			return povalue;
		}

		public string GetPuvalue()
		{
			return puvalue;
		}

		public string GetPxvalue()
		{
			// Falls back to povalue whenever puvalue is empty.
			if (!Tcstr.IsEmpty(puvalue))
			{
				return puvalue;
			}
			return povalue;
		}

		public bool IsPuvalue()
		{
			return Tcstr.IsNotEmpty(puvalue);
		}

		/**
		 * setter
		 */

		public void SetPkey(string key)
		{
			pkey = GetEntryStr(key);
		}

		public void SetPevalue(string value)
		{
			pevalue = GetEntryStr(value);
		}

		public void SetPovalue(string value)
		{
			povalue = GetEntryStr(value);
		}

		public void SetPuvalue(string value)
		{
			puvalue = GetEntryStr(value);
		}

		public string GetViewLabel(int vi)
		{
			return labels[vi];
		}

		public void SaveCopyToDb()
		{
		}
	}
}

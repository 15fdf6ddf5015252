/*
 * Holds one line of a voucher: the voucher number, the line's order number, an account, a debit or
 * credit amount kept as a long, and a note. The class moves that state between three forms. View
 * values are addressed by vi, written through SetViewValue and read through GetDataValueVi. Tagged
 * save lines are built by GetSaveLine and read back by ParseDataLine, and CSV rows start with "E".
 * The evnum/eonum pair is both the sort key and the map key. Edits through SetViewValue zero the
 * other money side, and isDebit picks the side only when both amounts are zero.
 */
using System;
using System.Collections.Generic;
using System.Text;

using draterel.activity;
using static draterel.util.Tcint;
using static draterel.util.Tcmoney;
using static draterel.util.Tcstr;

namespace draterel.data
{
    public class Entry : BaseDataob, IDataob
    {
        private const string TAG = "Entry";

        public static readonly byte DT = (byte)4;

        /// <summary>
        /// FIELDNAMES is this same array, and IsModified indexes it with its compare counter. The
        /// order here must therefore match the order in which IsModified compares fields.
        /// </summary>
        public static readonly string[] VIEWFIELDNAMES = ["evnum", "eonum", "eanum", "edebit",
                                                        "ecredit", "enote"];
        /// <summary>
        /// Both names refer to one array object, so changing an element through either name changes
        /// both.
        /// </summary>
        public static readonly string[] FIELDNAMES = VIEWFIELDNAMES;

        /// <summary>
        /// The one-letter tags pair up by position with GetSaveValues, and ParseDataLine switches
        /// on the same letters. All three must stay in step.
        /// </summary>
        private static readonly string[] FIELDSEP = ["v", "o", "a", "d", "c", "n"];

        /// <summary>
        /// Together with eonum this forms the sort and map key, so changing either one changes
        /// where the entry is filed.
        /// </summary>
        private int evnum;      // form S and key
        private int eonum;      // form G ED17
        private string eanum;   // form G ED17
        private long edebit;    // form G ED7
        private long ecredit;   // form G ED7
        private string enote;   // form G two field EN1 and EN2

        /// <summary>
        /// Consulted only when edebit and ecredit are both zero (see IsDebitEntry). It is not part
        /// of the save values, so it does not survive a save and ParseDataLine round trip, though
        /// GetCopy and SetFrom carry it.
        /// </summary>
        private bool isDebit;

        /// <summary>
        /// Entry view indices follow the voucher's own view fields 0 to 3, because a voucher passes
        /// any other vi on to its current entry.
        /// </summary>
        public const int vi_eonum = 4;
        public const int vi_eanum = 5;
        public const int vi_edebit = 6;
        public const int vi_ecredit = 7;
        public const int vi_enote = 8;

        /// <summary>
        /// Stays null until InitLabels runs, and GetViewLabel reads from it.
        /// </summary>
        public static string[] labels;

        public static string[] InitLabels()
        {
            // Fills four localized labels from S; this must run before any GetViewLabel call.
            labels = [S.Get("eonum"), S.Get("account"), S.Get("total"), S.Get("note")];
            return labels;
        }

        /* constructors */
        public Entry(Company company) : base(DOTYPE_ENTRY, company)
        {
            // Strings start as empty rather than null, because IsModified calls Equals on eanum
            // and enote and GetSaveValues emits them directly.
            evnum = 0;
            eonum = 0;
            eanum = "";
            edebit = 0;
            ecredit = 0;
            enote = "";

            isDebit = true;
        }

        /**
	     * get a copy of myself
	     */
        public IDataob GetCopy(Company company)
        {
            // The object initializer writes the private fields directly, so the copy skips the
            // GetEntryStr normalization that SetEanum and SetEnote apply, and it keeps isDebit.
            return new Entry(company)
            {
                evnum = this.evnum,
                eonum = this.eonum,
                eanum = this.eanum,
                edebit = this.edebit,
                ecredit = this.ecredit,
                enote = this.enote,

                isDebit = this.isDebit
            };
        }

        /**
         * another version of getCopy, copy to the same company
         */
        public IDataob GetCopy()
        {
            // The copy is bound to this entry's own parent company.
            return GetCopy(GetParentCompany());
        }

        public void SetFrom(IDataob dataob)
        {
            // The cast throws for anything that is not an Entry. Every field, including isDebit,
            // is overwritten.
            Entry entry = (Entry)dataob;
            this.evnum = entry.evnum;
            this.eonum = entry.eonum;
            this.eanum = entry.eanum;
            this.edebit = entry.edebit;
            this.ecredit = entry.ecredit;
            this.enote = entry.enote;

            this.isDebit = entry.isDebit;
        }

        public Voucher GetVoucher(VoucherSet voucherSet)
        {
            // The voucher is found by the voucher key built from evnum alone. A missing voucher is
            // logged and null is returned, so callers must check for it.
            Voucher voucher = (Voucher)voucherSet.Get(Voucher.GetMapKey(evnum));
            if (voucher == null)
            {
                Tclog.D("Entry/getVoucher", "cannot find voucher for evnum=" + evnum);
            }
            return voucher;
        }

        public string GetSortKey()
        {
            // GetMapKey(int, int) builds the same string from bare numbers. Both must keep this
            // exact format, or lookups by number will miss stored entries.
            return GetStr5(evnum) + "-" + GetStr4(eonum);
        }

        public string GetMapKey()
        {
            // The map key equals the sort key, so renumbering eonum (EntrySet.Renumber) also
            // changes the key of each entry.
            return GetSortKey();
        }

        public string GetMapKeyVoucher()
        {
            return Voucher.GetMapKey(evnum);
        }

        public static string GetMapKey(int vnum, int onum)
        {
            return GetStr5(vnum) + "-" + GetStr4(onum);
        }

        public bool IsOld()
        {
            // True only when the owning voucher's entry set already holds an entry under this key.
            // When no voucher owns the entry, the result is false.
            Voucher voucher = GetParentCompany().GetVoucherSet().GetVoucherOfEntry(this);
            if (voucher == null)
            {
                return false;
            }
            return voucher.GetEntrySet().Get(this.GetMapKey()) != null;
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
            // The order matches FIELDSEP. Amounts go through GetStrData, and isDebit is left out.
            return [GetStr(evnum), GetStr(eonum), eanum, GetStrData(edebit), GetStrData(ecredit), enote];
        }

        public override string[] GetCsvValues()
        {
            // The leading "E" marks the row type. Amounts are formatted with the parent company's
            // CSV money format.
            return ["E", GetStr(evnum), GetStr(eonum), eanum, GetStrCsv(GetParentCompany(), edebit), GetStrCsv(GetParentCompany(), ecredit), enote];
        }

        public string GetViewValue(int vi)
        {
            return GetDataValueVi(vi);
        }

        public override bool SetViewValue(int vi, string value)
        {
            String TAGG = "Entry/setViewValue";

            // Trimming happens before any check, so a null value throws here.
            value = value.Trim();

            Tclog.D(TAGG, "vi=" + vi + " value=" + value + " eonum=" + eonum);
            switch (vi)
            {
                case vi_eanum:
                    // The value is normalized before the lookup, so the string checked against the
                    // account set is the same one SetEanum stores.
                    value = GetEntryStr(value);
                    // An unknown account adds an error to the active activity and returns false,
                    // leaving eanum unchanged.
                    if (GetParentCompany().GetAccountSet().Get(value) == null)
                    {
                        ActivityManager.GetActiveActivity().AddError(new string[] { "#account", value, "#is", "#illegal" });
                        return false;
                    }
                    SetEanum(value);
                    break;
                case vi_edebit:
                case vi_ecredit:
                    // GetViewEntry returns a pair: element 0 is an error code (nonzero means
                    // rejected) and element 1 is the parsed amount.
                    long[] viewEntry = GetViewEntry(GetParentCompany(), value);
                    if (viewEntry[0] != 0)
                    {
                        Tclog.E(TAGG, "illegal emony errcode " + viewEntry[0]);
                        ActivityManager.GetActiveActivity().AddError(new string[] { "#money", value, "#is", "#illegal" });
                        return false;
                    }
                    // Writing one side zeroes the other. For example, entering 50 as credit on an
                    // entry with debit 20 leaves debit 0 and credit 50 as parsed.
                    if (vi == vi_edebit)
                    {
                        SetEdebit(viewEntry[1]);
                        SetEcredit(0);
                        Tclog.D(TAGG, "edebit=" + edebit);
                    }
                    else
                    {
                        SetEcredit(viewEntry[1]);
                        SetEdebit(0);
                        Tclog.D(TAGG, "ecredit=" + ecredit);
                    }
                    break;
                case vi_enote:
                    SetEnote(GetEntryStr(value));
                    break;
                // vi_eonum and any unknown vi land here. They are logged, nothing is changed, and
                // the method still returns true.
                default:
                    Tclog.E(TAGG, "illegal vi=" + vi);
                    break;
            }

            return true;
        }

        /**
	     * is the money non zero?
	     * @param value
	     * @return
	     */
        public bool IsMoneyNonZero(string value)
        {
            String TAGG = "Entry/IsMoneyNonZero";
            // Parses like SetViewValue. An invalid amount reports an error and returns false, so a
            // false result does not by itself tell zero apart from invalid input.
            long[] viewEntry = GetViewEntry(GetParentCompany(), value);
            if (viewEntry[0] != 0)
            {
                Tclog.E(TAGG, "illegal emony errcode " + viewEntry[0]);
                ActivityManager.GetActiveActivity().AddError(new string[] { "#money", value, "#is", "#illegal" });
                return false;
            }

            return viewEntry[1] != 0;
        }

        /// <summary>
        /// When both amounts are nonzero, the debit check runs first, so the entry counts as a
        /// debit.
        /// </summary>
        public bool IsDebitEntry()
        {
            /* check money */
            if (edebit != 0)
            {
                return true;
            }

            if (ecredit != 0)
            {
                return false;
            }

            /* if money is zero, use flag in the entry */
            return isDebit;
        }

        public string GetDataValueVi(int vi)
        {
            String TAGG = "Entry/getDataValueVi";

            Tclog.D(TAGG, "vi=" + vi);
            switch (vi)
            {
                case vi_eonum:
                    return GetStr(eonum);
                case vi_eanum:
                    return eanum;
                case vi_edebit:
                    // A zero amount is shown as an empty string so the opposite column appears
                    // blank. The Get...StrView getters do format zero.
                    return edebit == 0 ? "" : GetStrView(GetParentCompany(), edebit);
                case vi_ecredit:
                    return ecredit == 0 ? "" : GetStrView(GetParentCompany(), ecredit);
                case vi_enote:
                    return enote;
                default:
                    Tclog.E(TAGG, "illegal vi=" + vi);
                    // Any vi outside 4 to 8, including the voucher's 0 to 3, yields null.
                    return null;
            }
        }


        public bool IsModified(IDataob dataob)
        {
            String TAGG = "Entry/isModified";
            // A null argument counts as modified. Note that the local "modified" actually means
            // "still equal" as it walks the fields.
            Entry dbentry = (Entry)dataob;

            /* check args */
            if (dbentry == null)            /* paranoia */
            {
                return true;
            }
            Tclog.D(TAGG, "x");

            ToLog(this, "viewob", true);
            ToLog(dbentry, "dbdataob", true);

            /* compare to dbentry */
            bool modified = true;

            // The chain stops at the first differing field, and di counts the comparisons made, so
            // FIELDNAMES[di - 1] names that field. For example, if evnum and eonum match but eanum
            // differs, di is 3 and "eanum" is logged. isDebit is not compared.
            int di = 0;

            if (modified)
            {
                modified = (evnum == dbentry.GetEvnum());
                di++;
            }
            if (modified)
            {
                modified = (eonum == dbentry.GetEonum());
                di++;
            }
            if (modified)
            {
                modified = eanum.Equals(dbentry.GetEanum());
                di++;
            }
            if (modified)
            {
                modified = edebit == dbentry.GetEdebit();
                di++;
            }
            if (modified)
            {
                modified = ecredit == dbentry.GetEcredit();
                di++;
            }
            if (modified)
            {
                modified = enote.Equals(dbentry.GetEnote());
                di++;
            }

            if (!modified)
            {
                Tclog.D(TAGG, FIELDNAMES[di - 1] + " Is different in eonum=" + eonum);
            }
            else
            {
                Tclog.D(TAGG, "same");
            }

            return !modified;
        }

        public string GetSaveLine()
        {
            // The update and restore lines below are this same string.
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
            String TAGG = "Entry/parseDataLine";
            // A line rejected by IsDataLineError leaves every field unchanged.
            if (IsDataLineError(line))
            {
                return;
            }

            // The first two characters are the line tag. Each remaining item starts with a
            // FIELDSEP letter followed by its value.
            string[] items = SplitI(line[2..]);

            // Fields missing from the line keep their current values, so a fresh Entry yields the
            // constructor defaults for them.
            foreach (string item in items)
            {
                char c = item[0];
                string fv = GetLineFieldValue(item);
                switch (c)
                {
                    case 'v':
                        SetEvnum(GetInt(fv, 0));
                        break;
                    case 'o':
                        SetEonum(GetInt(fv, 0));
                        break;
                    case 'a':
                        SetEanum(fv);
                        break;
                    case 'd':
                        SetEdebit(GetLong(fv));
                        break;
                    case 'c':
                        SetEcredit(GetLong(fv));
                        break;
                    case 'n':
                        SetEnote(fv);
                        break;
                    default:
                        Tclog.E(TAGG, "illegal field id " + line);
                        break;
                }
            }
        }  /* parseLine */

        public override bool IsOk()
        {
            String TAGG = "Entry/isOk";

            // Errors are cleared first so that results from an earlier check do not linger. Code 3
            // marks an empty account, and code 4 marks an account the company does not know.
            ErrorClear();

            /* check for anum */
            if (IsEmpty(eanum))
            {
                ErrorAdd(3);
                Tclog.D(TAGG, "eonum=" + eonum + " anum Is empty");
            }
            else
            {
                /* check for anum existence */
                if (GetParentCompany().GetAccountSet().Get(eanum) == null)
                {
                    ErrorAdd(4);
                }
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

        public int GetEvnum()
        {
            return evnum;
        }

        public int GetEonum()
        {
            return eonum;
        }

        public string GetEanum()
        {
            return eanum;
        }

        public long GetEdebit()
        {
            return edebit;
        }

        public string GetEdebitStrView()
        {
            // Unlike GetDataValueVi, zero is formatted here and not blanked.
            return GetStrView(GetParentCompany(), edebit);
        }

        public long GetEcredit()
        {
            return ecredit;
        }

        public string GetEcreditStrView()
        {
            return GetStrView(GetParentCompany(), ecredit);
        }

        public string GetEnote()
        {
            return enote;
        }

        public string GetEnoteSearch()
        {
            // Builds the account, "-Dr-" or "-Cr-", and the formatted amount, then " / note" when
            // a note exists. For example, account 1000 with a debit shown as 12.50 and the note
            // "rent" gives "1000-Dr-12.50 / rent".
            StringBuilder buf = new StringBuilder();
            if (IsDebitEntry())
            {
                buf.Append(eanum).Append("-Dr-").Append(GetStrView(GetParentCompany(), edebit));
            }
            else
            {
                buf.Append(eanum).Append("-Cr-").Append(GetStrView(GetParentCompany(), ecredit));
            }

            if (IsNotEmpty(enote))
            {
                buf.Append(" / ").Append(enote);
            }
            return buf.ToString();
        }

        public string GetCrDr()
        {
            return IsDebitEntry() ? "Dr" : "Cr";
        }

        public string GetMoney()
        {
            // The amount shown follows the side chosen by IsDebitEntry, so a zero entry flagged as
            // debit shows the formatted zero debit.
            return IsDebitEntry() ? GetStrView(GetParentCompany(), edebit) : GetStrView(GetParentCompany(), ecredit);
        }

        /**
         * setter
         */

        public void SetEvnum(int evnum)
        {
            this.evnum = evnum;
        }

        public void SetEonum(int eonum)
        {
            this.eonum = eonum;
        }

        public void SetEanum(string eanum)
        {
            // String setters normalize through GetEntryStr. The money setters store their value as
            // given and do not zero the other side.
            this.eanum = GetEntryStr(eanum);
        }

        public void SetEdebit(long edebit)
        {
            this.edebit = edebit;
        }

        public void SetEcredit(long ecredit)
        {
            this.ecredit = ecredit;
        }

        public void SetEnote(string enote)
        {
            this.enote = GetEntryStr(enote);
        }

        public void SetIsDebit(bool b)
        {
            isDebit = b;
        }

        public string GetViewLabel(int vi)
        {
            // Requires InitLabels to have run first.
            return labels[vi];
        }
        public void SaveCopyToDb()
        {
        }

    }
}

/*
 * Holds one row of a company's chart of accounts, which is a group header (G), a posting account
 * (A), a subtotal (S) or a group total (T), and converts it to and from the pipe-separated save
 * lines and the view strings used for editing. ParseDataLine works through a company's lines in
 * file order and keeps static state between calls, so InitPopulation must run before each
 * company's lines are parsed. Lines that omit their sequence number, parent, level or special
 * group get them filled in from the headers seen before them. Alongside the saved fields, each
 * object carries computed report data: running debit and credit totals, the effective special
 * group, the posted entries and the report lists.
 */
using draterel.activity;
using draterel.util;
using System.Collections.Generic;

namespace draterel.data
{
    /// <summary>
    /// Non-account rows are keyed by "!" plus a six-digit asnum, and accounts by their anum. The
    /// parent link pasnum holds the asnum of the enclosing group header.
    /// </summary>
    public class Account : BaseDataob, IDataob
    {
        public static readonly byte DT = (byte) 'g';

        private const string TAG = "Account";

        /// <summary>
        /// Positions in this array match the vi_ constants below, so index vi names the view field
        /// that GetViewValue and SetViewValue handle.
        /// </summary>
        public static readonly string[] VIEWFIELDNAMES = { "xnum", "aname", "adebit", "acredit", "aprint", "aspec" };

        /// <summary>
        /// Order matches GetSaveValues and FIELDSEP position for position, and IsModified indexes
        /// this array by how many fields it has compared.
        /// </summary>
        public static readonly string[] FIELDNAMES = { "pasnum", "asnum", "atype", "anum", "alevel", "aname",
				"adebit", "acredit", "asg", "aprint", "aspec"};
        /// <summary>
        /// Next sequence number handed to a parsed line with no asnum. InitPopulation sets it to
        /// 10, and each use moves it up by 10.
        /// </summary>
        private static int nextasnum = 0; // for computation in parser
        /// <summary>
        /// Level of the most recent group header parsed. Accounts and totals that have no level or
        /// parent inherit from it.
        /// </summary>
        private static int lastlevelG = 0; // for computation in parser
        /// <summary>
        /// Special group of the most recent parsed line with a nonzero asg. Later lines without a
        /// restored csg copy it.
        /// </summary>
        private static int currcsg = 0; // for computation in parser
        /// <summary>
        /// asnum of the last header seen at each level, indexed by level 0 to 8 to cover MAXLEVEL.
        /// ParseDataLine reads it to fill in missing parent links.
        /// </summary>
        private static readonly int[] lastGasnum = new int[9]; // for computation

        // in
        // parser

        private int pasnum;
        /// <summary>
        /// Sequence number that orders the chart. GetSortKey and the "!" map keys are built from
        /// its six-digit form.
        /// </summary>
        private int asnum;
        /// <summary>
        /// One of the letters in atype_dataoptions. It decides the map key form and whether anum is
        /// kept at all.
        /// </summary>
        private char atype; // (G,A,T,S)
        /// <summary>
        /// Account number the user sees. GetProperAnum forces it to "" for every type except 'A'.
        /// </summary>
        private string anum;
        /// <summary>
        /// Nesting depth. 0 is treated as "not given" by ParseDataLine, which then fills in a
        /// level.
        /// </summary>
        private int alevel;
        private string aname;
        /// <summary>
        /// Opening balances are stored as long amounts; Tcmoney converts them to and from save,
        /// view and CSV strings.
        /// </summary>
        private long adebit;
        private long acredit;
        /// <summary>
        /// Special group code, one of the ASG_ constants. A nonzero value on any line becomes the
        /// inherited csg for the lines after it.
        /// </summary>
        private int asg;
        /// <summary>
        /// 0 never, 1 optional and 2 always print, as the IsAprint* methods read it. The
        /// constructor and SetAprintStr start from 1.
        /// </summary>
        private int aprint;

        /// <summary>
        /// One of the ASPEC_ constants, stored as an index into aspec_dataoptions.
        /// </summary>
        private int aspec;
        // not saved:
        private int csg; // --- =asg or progressive through value in list
        /// <summary>
        /// Running totals built from AddCdebit and AddCcredit, which GetCbalance and the ledger CSV
        /// read. They are not part of save lines.
        /// </summary>
        private long cdebit;
        private long ccredit;
        private bool cprint;
        /// <summary>
        /// Report scratch lists, created on first add and emptied by ClearReportLists. They stay
        /// null until something is added.
        /// </summary>
        private List<Entry>? repElist;
        private List<Account>? repAlist;
        private EntrySet? entrySet;
        private int compasnum;

        /// <summary>
        /// Indices into VIEWFIELDNAMES and labels, shared by the view getters and setters and by
        /// GetDataValueVi.
        /// </summary>
        public const int vi_xnum = 0;
        public const int vi_aname = 1;
        public const int vi_adebit = 2;
        public const int vi_acredit = 3;
        public const int vi_aprint = 4;
        public const int vi_aspec = 5;

        /// <summary>
        /// One-letter tags written before each save value, in FIELDNAMES order. ParseDataLine
        /// switches on the same letters, plus 'x', which only restore lines carry.
        /// </summary>
        private static readonly string[] FIELDSEP = { "b", "i", "t", "a", "l", "n", "d", "c", "g", "p", "s" };

        public static readonly string NONAME = "-";

        /// <summary>
        /// The order G, A, S, T matches the ATYPEINDEX_ constants and the order InitOnce fills
        /// atype_viewoptions.
        /// </summary>
        public static readonly string[] atype_dataoptions = { "G", "A", "S", "T" };
        /// <summary>
        /// Filled with translated text by InitOnce. It stays full of nulls until that runs.
        /// </summary>
        public static string[] atype_viewoptions = new string[atype_dataoptions.Length];

        public static readonly int ATYPEINDEX_G = 0;
        public static readonly int ATYPEINDEX_A = 1;
        public static readonly int ATYPEINDEX_S = 2;
        public static readonly int ATYPEINDEX_T = 3;

        public static readonly string[] aspec_dataoptions = { "0", "1", "2", "3" };
        public static string[] aspec_viewoptions = new string[aspec_dataoptions.Length];

        public static readonly int ASPEC_NOTHING = 0;
        public static readonly int ASPEC_REARNINGS = 1; // retained earnings

        public static readonly int ASPEC_EARNINGS = 2; // fy profit &
        // loss
        public static readonly int ASPEC_SIGMA = 3; // sigma account

        public static readonly int ASG_NONE = 0;
        public static readonly int ASG_BALANCESHEET = 1; // undefined general
        // balance sheet
        public static readonly int ASG_ASSET = 2; // all balancesheet assets
        public static readonly int ASG_LIABILITY = 3; // all balancesheet
        // liabilities
        public static readonly int ASG_INCOMESTATEMENT = 4; // undefined general
        // income statement

        public static readonly int MAXLEVEL = 8;
        public static readonly int MAXLEN = 8;

        /// <summary>
        /// Null until InitLabels runs. GetViewLabel indexes it directly, so InitLabels must be
        /// called before any label lookup.
        /// </summary>
        public static string[]? labels;
        public static string[]? InitLabels()
        {
            // Built in vi_ order, so labels[vi_adebit] is the opening-balance debit caption.
            labels = new string[]{ S.Get("anum"),
							S.Get("name"),
							S.Get("openingbalance")+" "+S.Get("debit").ToLower(),
							S.Get("openingbalance")+" "+S.Get("credit").ToLower(),
							S.Get("printtoreport"),
							S.Get("more")+" "+S.Get("info").ToLower()
						};

            return labels;
        }

        //Constructor
        public Account(Company company) : base(BaseDataob.DOTYPE_ACCOUNT, company)
        {
            pasnum = 0;
            asnum = 0;
            atype = 'A';
            anum = "";
            alevel = 0;
            aname = NONAME;
            adebit = 0;
            acredit = 0;
            asg = 0;
            aprint = 1;
            aspec = 0;
            csg = 0;
            cdebit = 0;
            ccredit = 0;
            cprint = false;
            compasnum = 0;
        }

        public IDataob GetCopy()
        {
            return GetCopy(GetParentCompany());
        }

        /// <summary>
        /// Copies every saved and computed scalar, including the running totals, into a new object
        /// owned by the given company. The entry set and report lists are not carried over, so the
        /// copy starts with none.
        /// </summary>
        public IDataob GetCopy(Company company)
        {
            return new Account(company)
            {
                pasnum = pasnum,
                asnum = asnum,
                atype = atype,
                anum = anum,
                alevel = alevel,
                aname = aname,
                adebit = adebit,
                acredit = acredit,
                asg = asg,
                aprint = aprint,
                aspec = aspec,

                csg = csg,
                cdebit = cdebit,
                ccredit = ccredit,
                cprint = cprint,
                compasnum = compasnum
            };
        }

        /// <summary>
        /// Copies the saved fields plus csg, cprint and compasnum. The running debit and credit
        /// totals, entries and report lists of this object are left as they were.
        /// </summary>
        public void SetFrom(IDataob dataob)
        {
            Account source = (Account) dataob;
            pasnum = source.pasnum;
            asnum = source.asnum;
            atype = source.atype;
            anum = source.anum;
            alevel = source.alevel;
            aname = source.aname;
            adebit = source.adebit;
            acredit = source.acredit;
            asg = source.asg;
            aprint = source.aprint;
            aspec = source.aspec;

            csg = source.csg;
            cprint = source.cprint;
            compasnum = source.compasnum;
        }

        /// <summary>
        /// Fills the translated option texts in the same order as the data option arrays, so
        /// atype_viewoptions[ATYPEINDEX_S] is the subtotal text.
        /// </summary>
        public static void InitOnce()
        {
            int i = 0;

            atype_viewoptions[i++] = S.GetMessage("#group", "#header");
            atype_viewoptions[i++] = S.GetMessage("#account");
            atype_viewoptions[i++] = S.GetMessage("#subtotal");
            atype_viewoptions[i++] = S.GetMessage("#group", "#total");

            i = 0;
            aspec_viewoptions[i++] = S.GetMessage("#nothing");
            aspec_viewoptions[i++] = S.GetMessage("#retainedacc");
            aspec_viewoptions[i++] = S.GetMessage("#profitfyacc");
            aspec_viewoptions[i++] = S.GetMessage("#sigmaacc");
        }

        /// <summary>
        /// Resets the parser state so that sequence numbers restart at 10 and no header levels or
        /// special group carry over from another company's lines. Call it before the first
        /// ParseDataLine of a load.
        /// </summary>
        public static void InitPopulation(Company company)
        {
            nextasnum = 10;
            lastlevelG = 0;
            currcsg = 0;

            for (int i = 0; i < lastGasnum.Length; i++)
            {
                lastGasnum[i] = 0;
            }
        }

        /// <summary>
        /// Looks up the stored account under this object's map key and copies these values into it,
        /// then writes out the whole company. The set must already hold an account under that key,
        /// since the result is used without a null check.
        /// </summary>
        public void SaveCopyToDb()
        {
            string TAGm = "Account/SaveCopyToDb";
            Account account = (Account) GetParentCompany().GetAccountSet().Get
                (GetMapKey());
            account.SetFrom(this);

            Save();
            Tclog.D(TAGm, "saved");
        }

        // saves all company accounts
        public void Save()
        {
            Tclog.D("Account/save", "for " + GetMapKey());
            CompanySet.GetInstance().SaveAccounts(GetParentCompany());
        }

        /// <summary>
        /// Accounts report their number, and other rows their type letter and level, for example
        /// "G2" for a level 2 header.
        /// </summary>
        public string GetGroupInfo()
        {
            if (IsTypeAccount())
            {
                return anum;
            }
            return atype + Tcint.GetStr(alevel);
        }

        /// <summary>
        /// Sorting uses the six-digit asnum string for all row types.
        /// </summary>
        public string GetSortKey()
        {
            return GetAsnumstr6();
        }

        /// <summary>
        /// Accounts are keyed by anum and the rest by "!" plus six-digit asnum. IsOk's ban on a
        /// leading "!" in anum keeps the two kinds of key apart.
        /// </summary>
        public string GetMapKey()
        {
            if (atype != 'A')
            {
                return "!" + GetAsnumstr6();
            }
            return anum;
        }

        /// <summary>
        /// For non-account types the key is built from xasnum. For 'A' it returns this object's
        /// anum, whatever xasnum is.
        /// </summary>
        public string GetMapKey(int xasnum, char xatype)
        {
            if (xatype != 'A')
            {
                return "!" + GetAsnumstr6(xasnum);
            }
            return anum;
        }

        /// <summary>
        /// True when the company's account set already holds something under this object's map key.
        /// </summary>
        public bool IsOld()
        {
            return GetParentCompany().GetAccountSet().Get(GetMapKey()) != null;
        }

        /// <summary>
        /// Builds the parent's key in the same "!" form GetMapKey gives headers, which works as
        /// long as pasnum points at a non-account row.
        /// </summary>
        public string GetParentMapkey()
        {
            return "!" + GetPasnumstr6();
        }

        public string[] GetFieldNames()
        {
            return FIELDNAMES;
        }

        public override string[] GetViewFieldNames()
        {
            return VIEWFIELDNAMES;
        }

        /// <summary>
        /// Values follow FIELDNAMES order so that GetSaveLine can pair each one with its FIELDSEP
        /// tag. Money goes through the save format, not the view format.
        /// </summary>
        public string[] GetSaveValues()
        {
            return new string[]{ Tcint.GetStr(pasnum),
								Tcint.GetStr(asnum),
								Tcchar.GetStr(atype),
								anum,
								Tcint.GetStr(alevel),
								aname,
								Tcmoney.GetStrData(adebit),
								Tcmoney.GetStrData(acredit),
								Tcint.GetStr(asg),
								Tcint.GetStr(aprint),
								Tcint.GetStr(aspec)
						};
        }

        //used in archive copy
        public override string[] GetCsvValues()
        {
            // The archive layout puts level, type and special group first, and money goes through
            // the company's CSV format.
            return new string[]{ Tcint.GetStr(alevel), Tcchar.GetStr(atype), Tcint.GetStr(asg), anum, aname,
                Tcmoney.GetStrCsv(GetParentCompany(), adebit), Tcmoney.GetStrCsv(GetParentCompany(), acredit)
            };
        }

        /// <summary>
        /// The ledger export uses the computed running totals, not the opening balances.
        /// </summary>
        public string[] GetCsvValuesLedger()
        {
            return new string[]{ anum, aname, Tcmoney.GetStrView(GetParentCompany(), cdebit),
                Tcmoney.GetStrView(GetParentCompany(), ccredit)};
        }

        // GENERIC

        public string? GetViewValue(int vi)
        {
            string TAGm = "Account/getViewValue";

            switch (vi)
            {
                case vi_xnum:
                    {
                        if (IsTypeAccount())
                        {
                            return anum;
                        }

                        // Non-account rows have no number of their own, so they show sequence,
                        // type and level, for example asnum 30 with type G and level 2 shows "30
                        // G2".
                        return GetAsnumstr() + " " + Tcchar.GetStr(atype) + Tcint.GetStr(alevel);
                    }

                case vi_aname:
                    {
                        return aname;
                    }

                case vi_adebit:
                    {
                        return Tcmoney.GetStrView(GetParentCompany(), adebit);
                    }

                case vi_acredit:
                    {
                        return Tcmoney.GetStrView(GetParentCompany(), acredit);
                    }

                case vi_aprint:
                    {
                        return Tcint.GetStr(aprint);
                    }

                case vi_aspec:
                    {
                        return Tcint.GetStr(aspec);
                    }

                default:
                    {
                        Tclog.E(TAGm, "illegal vi=" + vi);
                        break;
                    }
            }
            return null;
        }

        /// <summary>
        /// Routes edited view text to the matching setter and always returns true, even for an
        /// unknown vi, which is only logged.
        /// </summary>
        public override bool SetViewValue(int vi, string value)
        {
            string TAGm = "Account/setViewValue";
            Tclog.D(TAGm, "vi=" + vi + " value=" + value);
            switch (vi)
            {
                case vi_xnum:
                    {
                        // Only accounts take an edited number. For other types the edit is
                        // ignored, since GetProperAnum would blank it anyway.
                        if (IsTypeAccount())
                        {
                            SetAnum(Tcstr.GetEntryStr(value));
                        }
                        break;
                    }
                case vi_aname:
                    {
                        SetAname(Tcstr.GetEntryStr(value));
                        break;
                    }
                case vi_adebit:
                    {
                        // The view setters parse money with the company's display format, unlike
                        // the save setters used by ParseDataLine.
                        SetAdebitViewStr(Tcstr.GetEntryMoney(value));
                        break;
                    }
                case vi_acredit:
                    {
                        SetAcreditViewStr(Tcstr.GetEntryMoney(value));
                        break;
                    }
                case vi_aprint:
                    {
                        SetAprintStr(value);
                        break;
                    }
                case vi_aspec:
                    {
                        SetAspecStr(value);
                        break;
                    }
                default:
                    {
                        Tclog.E(TAGm, "illegal vi=" + vi);
                        break;
                    }
            }
            return true;
        }

        /// <summary>
        /// Same indices as GetViewValue, but returns raw data: anum with no type or level fallback,
        /// and money in save format.
        /// </summary>
        public string? GetDataValueVi(int vi)
        {
            string TAGm = "Account/getDataValueVi";

            switch (vi)
            {
                case vi_xnum:
                    {
                        return anum;
                    }

                case vi_aname:
                    {
                        return aname;
                    }

                case vi_adebit:
                    {
                        return Tcmoney.GetStrData(adebit);
                    }

                case vi_acredit:
                    {
                        return Tcmoney.GetStrData(acredit);
                    }

                case vi_aprint:
                    {
                        return Tcint.GetStr(aprint);
                    }

                case vi_aspec:
                    {
                        return Tcint.GetStr(aspec);
                    }

                default:
                    {
                        Tclog.E(TAGm, "illegal vi=" + vi);
                        break;
                    }
            }
            return null;
        }

        /// <summary>
        /// Compares the saved fields only, in FIELDNAMES order, and stops at the first difference.
        /// A null argument counts as modified.
        /// </summary>
        public bool IsModified(IDataob dataob)
        {
            string TAGm = "Account/isModified";
            Account xaccount = (Account) dataob;
            if (xaccount == null)
            {
                return true;
            }
            bool z = true;
            int failedfield = 0;

            // failedfield counts the comparisons made, so FIELDNAMES[failedfield - 1] is the first
            // differing field. For example, if only atype differs, the count stops at 3 and
            // "atype" is logged.
            if (z)
            {
                z = pasnum == xaccount.GetPasnum();
                failedfield++;
            }
            if (z)
            {
                z = asnum == xaccount.GetAsnum();
                failedfield++;
            }
            if (z)
            {
                z = atype == xaccount.GetAtype();
                failedfield++;
            }
            if (z)
            {
                z = anum.Equals(xaccount.GetAnum());
                failedfield++;
            }
            if (z)
            {
                z = alevel == xaccount.GetAlevel();
                failedfield++;
            }
            if (z)
            {
                z = aname.Equals(xaccount.GetAname());
                failedfield++;
            }
            if (z)
            {
                z = adebit == xaccount.GetAdebit();
                failedfield++;
            }
            if (z)
            {
                z = acredit == xaccount.GetAcredit();
                failedfield++;
            }
            if (z)
            {
                z = asg == xaccount.GetAsg();
                failedfield++;
            }
            if (z)
            {
                z = aprint == xaccount.GetAprint();
                failedfield++;
            }
            if (z)
            {
                z = aspec == xaccount.GetAspec();
                failedfield++;
            }
            if (!z)
            {
                Tclog.D(TAGm, FIELDNAMES[failedfield - 1] + " is different");
            }
            return !z;
        }

        // sets account line common to save or update lines
        public string GetSaveLine()
        {
            // The save line starts with this type's line tag. The update line uses the literal tag
            // "a". The trailing number passed to GetSaveLine also differs between the two.
            return GetSaveLine(GetLineTagStr(), GetSaveValues(), FIELDSEP, 2);
        }

        public string GetUpdateLine()
        {
            return GetSaveLine("a", GetSaveValues(), FIELDSEP, 0);
        }

        public string GetRestoreLine()
        {
            // A restore line is an update line plus the computed special group under tag 'x',
            // which ParseDataLine reads back into csg.
            return GetUpdateLine() + "|x" + Tcint.GetStr(csg);
        }

        /// <summary>
        /// Reads one save or restore line, then fills in a missing parent, sequence number, level
        /// and special group from the static parser state. The lines of a company must arrive in
        /// chart order after InitPopulation.
        /// </summary>
        public void ParseDataLine(string line)
        {
            string TAGm = "Account/parseDataLine";

            if (IsDataLineError(line))
            {
                return;
            }

            // The first two characters of the line are skipped, and the first character of each
            // field is its id from FIELDSEP.
            string[] lineFields = Tcstr.SplitI(line.Substring(2));
            for (int i = 0; i < lineFields.Length; i++)
            {
                char fieldid = lineFields[i][0];
                string valueStr = GetLineFieldValue(lineFields[i]);

                switch (fieldid)
                {
                    case 'b':
                        {
                            SetPasnumStr(valueStr);
                            break;
                        }
                    case 'i':
                        {
                            SetAsnumStr(valueStr);
                            break;
                        }
                    case 't':
                        {
                            SetAtypeStr(valueStr);
                            break;
                        }
                    case 'a':
                        {
                            // SetAnum depends on the current atype, and save lines write 't'
                            // before 'a', so the type is known by the time the number is cleaned.
                            // Before 't' is seen, atype is still the constructor's 'A'.
                            SetAnum(valueStr);
                            break;
                        }
                    case 'l':
                        {
                            SetAlevelStr(valueStr);
                            break;
                        }
                    case 'n':
                        {
                            SetAname(valueStr);
                            break;
                        }
                    case 'd':
                        {
                            SetAdebitSaveStr(valueStr);
                            break;
                        }
                    case 'c':
                        {
                            SetAcreditSaveStr(valueStr);
                            break;
                        }
                    case 'g':
                        {
                            SetAsgStr(valueStr);
                            break;
                        }
                    case 'p':
                        {
                            SetAprintStr(valueStr);
                            break;
                        }
                    case 's':
                        {
                            SetAspecStr(valueStr);
                            break;
                        }
                    case 'x':
                        { // only on restores
                            SetCsgStr(valueStr);
                            Tclog.D(TAGm, "csg=" + csg);
                            break;
                        }
                    default:
                        {
                            Tclog.E(TAGm, "illegal field id " + line);
                            break;
                        }
                }
            }

            // This runs before the level fallback below, so a line with no level still has alevel
            // 0 here. Example: after a level 1 header with asnum 10 and a level 2 header with
            // asnum 20, an account with no parent gets pasnum 20.
            if (pasnum == 0)
            {
                // style after v0.6.0 - adjust levels to real levels
                if (IsTypeAccount())
                {
                    pasnum = lastGasnum[lastlevelG];
                }
                else if (IsTypeGroupheader())
                {
                    // A header's parent is the nearest header recorded at a lower level. With
                    // headers only at levels 1 (asnum 10) and 3 (asnum 30), a level 3 header scans
                    // levels 2, 1 and 0 and takes 10.
                    for (int i = alevel - 1; i >= 0; i--)
                    {
                        if (lastGasnum[i] > 0)
                        {
                            pasnum = lastGasnum[i];
                            break;
                        }
                    }
                }
                else
                {
                    // Subtotals and totals point at the last header recorded at their own level,
                    // or 0 if none has been seen there.
                    pasnum = lastGasnum[alevel];
                }
            }
            if (asnum == 0)
            {
                // Missing sequence numbers come out 10, 20, 30 and so on, leaving room to insert
                // rows between them.
                asnum = nextasnum;
                nextasnum += 10;
            }

            if (alevel == 0)
            {
                if (IsTypeGroupheader())
                {
                    // A header with no level takes one less than the last header's level, and
                    // level 1 stays 1, as does the first header. Example: after a level 3 header
                    // it gets level 2.
                    alevel = lastlevelG <= 1 ? 1 : (lastlevelG - 1);
                }
                else
                {
                    // Accounts, subtotals and totals with no level sit at the level of the last
                    // header.
                    alevel = lastlevelG;
                }
            }
            // Moves the counter past an explicit asnum so that later auto-assigned numbers cannot
            // repeat it. For example, a line with asnum 50 makes the next one 60.
            if (asnum >= nextasnum)
            {
                nextasnum = asnum + 10;
            }
            if (IsTypeGroupheader())
            {
                // Recording the header under its final level lets later rows at deeper levels find
                // it as their parent.
                lastGasnum[alevel] = asnum;
                lastlevelG = alevel; // v0.6 there is always a 'level 1' header
            }
            // A nonzero special group on any line, usually a header, carries forward to every
            // following line until another nonzero asg appears.
            if (asg != 0)
            {
                currcsg = asg;
            }
            // A restore line has already set csg from its 'x' field. All other lines take the
            // inherited group.
            if (csg == 0)
            { // only on restores
                csg = currcsg;
            }
        }

        /// <summary>
        /// Clears earlier errors, then records code 1 for an empty name, 2 for an account with an
        /// empty number and 3 for a number starting with "!". It returns true only when none were
        /// added.
        /// </summary>
        public override bool IsOk() // check for errors
        {
            string TAGm = "Account/isOk";
            ErrorClear();

            if (Tcstr.IsEmpty(aname))
            {
                ErrorAdd(1);
            }
            if (IsTypeAccount())
            {
                if (Tcstr.IsEmpty(anum))
                {
                    ErrorAdd(2);
                }
            }
            if (anum.StartsWith("!"))
            {
                ErrorAdd(3);
            }
            Tclog.D(TAGm, "ret=" + !IsError());
            return !IsError();
        }
    
        /// <summary>
        /// Turns each recorded error code into a translated message. Codes other than 1 to 3 add
        /// nothing, and null is returned when there are no errors.
        /// </summary>
        public override List<string>? ErrorGetMessages()
        {
            if (!IsError())
            {
                return null;
            }
            List<string> messages = new();

            string[] errorcodes = ErrorGetcodes().ToArray();
            for (int i = 0; i < errorcodes.Length; i++)
            {
                switch (Tcint.GetInt(errorcodes[i]))
                {
                    case 1:
                        {
                            messages.Add(S.GetMessage("#name", "#emptyerror"));
                            break;
                        }
                    case 2:
                        {
                            messages.Add(S.GetMessage("#anum", "#emptyerror"));
                            break;
                        }
                    case 3:
                        {
                            messages.Add(S.GetMessage("#anum", "#firstcerror"));
                            break;
                        }
                }
            }
            return messages;
        }

        public void ToLog()
        {
            base.ToLog(this);
        }

        public IDataob GetDataob()
        {
            return this;
        }

        // ////////////////////////// class methods

        public int GetPasnum()
        {
            return pasnum;
        }

        public int GetAsnum()
        {
            return asnum;
        }

        public string GetAsnumStr()
        {
            return Tcint.GetStr(asnum);
        }

        public string GetAnum()
        {
            return anum;
        }

        public char GetAtype()
        {
            return atype;
        }

        public int GetAlevel()
        {
            return alevel;
        }

        public string GetAlevelStr()
        {
            return Tcint.GetStr(alevel);
        }

        /// <summary>
        /// Compares this row's level with the company's GetClnum value.
        /// </summary>
        public bool IsAlevelMax()
        {
            return alevel == GetParentCompany().GetClnum();
        }

        public string GetAname()
        {
            return aname;
        }

        public long GetAdebit()
        {
            return adebit;
        }

        public long GetAcredit()
        {
            return acredit;
        }

        public int GetAsg()
        {
            return asg;
        }

        public bool IsAprint()
        {
            return (aprint > 0);
        }

        public bool IsAprintOptional()
        {
            return (aprint == 1);
        }

        public bool IsAprintAlways()
        {
            return (aprint == 2);
        }

        public bool IsAprintNever()
        {
            return (aprint == 0);
        }

        public int GetAprint()
        {
            return aprint;
        }

        public int GetAspec()
        {
            return aspec;
        }

        public long GetCdebit()
        {
            return cdebit;
        }

        public long GetCcredit()
        {
            return ccredit;
        }

        // (+) for debit balance (-) for credit balance
        public long GetCbalance()
        {
            return cdebit - ccredit;
        }

        /// <summary>
        /// Same magnitude as GetCbalance without the sign. The example above gives 300.
        /// </summary>
        public long GetAbsCbalance()
        {
            if (cdebit < ccredit)
            {
                return ccredit - cdebit;
            }
            return cdebit - ccredit;
        }

        public bool IsTypeGroupheader()
        {
            return IsTypeGroupheader(atype);
        }

        public static bool IsTypeGroupheader(char c)
        {
            return c == 'G';
        }

        public bool IsTypeAccount()
        {
            return IsTypeAccount(atype);
        }

        public static bool IsTypeAccount(char c)
        {
            return c == 'A';
        }

        public bool IsTypeSubtotal()
        {
            return IsTypeSubtotal(atype);
        }

        public static bool IsTypeSubtotal(char c)
        {
            return c == 'S';
        }

        public bool IsTypeTotal()
        {
            return IsTypeTotal(atype);
        }

        public static bool IsTypeTotal(char c)
        {
            return c == 'T';
        }

        public bool IsTypeST()
        {
            // True for both kinds of total rows, subtotal 'S' and total 'T'.
            return atype == 'S' || atype == 'T';
        }

        /// <summary>
        /// Tests the saved asg, while IsAsset and the other group tests read the computed csg.
        /// </summary>
        public bool IsSpecialGroup()
        {
            return !(this.asg == ASG_NONE);
        }

        private string GetAsnumstr6()
        {
            return Tcint.GetStr6(asnum);
        }

        private string GetAsnumstr()
        {
            return Tcint.GetStr(asnum);
        }

        private string GetAsnumstr6(int xasnum)
        {
            return Tcint.GetStr6(xasnum);
        }

        private string GetPasnumstr6()
        {
            return Tcint.GetStr6(pasnum);
        }

        // for db save and other uses where type conversions are avoided
        public int GetCsg()
        {
            return csg;
        }

        public bool IsCprint()
        {
            return this.cprint;
        }

        public int GetCompasnum()
        {
            return compasnum;
        }

        public void SetPasnum(int x)
        {
            pasnum = x;
        }

        /// <summary>
        /// A "-" value is handled by Tcint.GetIntR0, with 0 as the other argument.
        /// </summary>
        public void SetPasnumStr(string valueStr)
        {
            pasnum = Tcint.GetIntR0(valueStr, 0, "-");
        }

        public void SetAsnum(int x)
        {
            asnum = x;
        }

        public void SetAsnumStr(string valueStr)
        {
            asnum = Tcint.GetInt(valueStr, 0);
        }

        public void SetAnum(string valueStr)
        {
            // Uses the current atype. Changing the type later does not re-clean an existing anum.
            anum = GetProperAnum(GetParentCompany(), atype, valueStr);
        }

        /// <summary>
        /// Any type other than 'A' gets "". Numeric charts convert the value to an integer and
        /// format it with Tcint.GetStrx to the company's number length. Other charts keep the entry
        /// text and cut it to that length, so "ABCDEF" with length 4 becomes "ABCD".
        /// </summary>
        public static string GetProperAnum(Company company, char type, string valueStr)
        {
            string proper;

            if (type != 'A')
            {
                proper = "";
            }
            else
            {
                if (company.IsCanumeric())
                {
                    proper = Tcint.GetStrx(Tcint.GetInt(valueStr), company.GetCanumlen());
                }
                else
                {
                    string valueStr2 = Tcstr.GetEntryStr(valueStr);
                    if (valueStr2.Length > company.GetCanumlen())
                    {
                        proper = valueStr2.Substring(0, company.GetCanumlen());
                    }
                    else
                    {
                        proper = valueStr2;
                    }
                }
            }
            return proper;
        }

        // accounts must have anum, even if empty string
        public void SetAtype(char c)
        {
            atype = c;
        }

        public void SetAtypeStr(string valueStr)
        {
            // Passes 'A' to Tcchar.GetChar alongside the text.
            atype = Tcchar.GetChar(valueStr, 'A'); // A old default
        }

        public void SetAlevel(int x)
        {
            alevel = x;
        }

        public void SetAlevelStr(string valueStr)
        {
            alevel = Tcint.GetInt(valueStr);
        }

        public void SetAname(string valueStr)
        {
            aname = Tcstr.GetEntryStr(valueStr);
        }

        public void SetAdebit(long x)
        {
            this.adebit = x;
        }

        public void SetAdebitSaveStr(string valueStr)
        {
            this.adebit = Tcmoney.GetLong(valueStr);
        }

        /// <summary>
        /// Parses with the company's display money format, for edited values. SetAdebitSaveStr
        /// reads the stored format.
        /// </summary>
        public void SetAdebitViewStr(string valueStr)
        {
            this.adebit = Tcmoney.GetLongFromView(GetParentCompany(), valueStr);
        }

        public void SetAcredit(long x)
        {
            this.acredit = x;
        }

        public void SetAcreditSaveStr(string valueStr)
        {
            this.acredit = Tcmoney.GetLong(valueStr);
        }

        public void SetAcreditViewStr(string valueStr)
        {
            this.acredit = Tcmoney.GetLongFromView(GetParentCompany(), valueStr);
        }

        public void SetAsg(int x)
        {
            this.asg = x;
        }

        public void SetAsgStr(string valueStr)
        {
            this.asg = Tcint.GetInt(valueStr, 0);
        }

        public void SetAprint(int value)
        {
            this.aprint = value;
        }

        public void SetAspec(int x)
        {
            this.aspec = x;
        }

        public void SetAprintStr(string valueStr)
        {
            // Passes 1 to Tcint.GetInt alongside the text, matching the constructor's default.
            this.aprint = Tcint.GetInt(valueStr, 1);
        }

        public void SetAspecStr(string valueStr)
        {
            this.aspec = Tcint.GetInt(valueStr);
        }

        // for db save and other uses where type conversions are avoided
        public void SetCsgStr(string valueStr)
        {
            // Fed by the 'x' field of restore lines. A value of 0 here lets ParseDataLine
            // substitute the inherited group.
            this.csg = Tcint.GetInt(valueStr);
        }

        public void SetCsg(int i)
        {
            this.csg = i;
        }

        public void SetCdebit(long cdebit)
        {
            this.cdebit = cdebit;
        }

        public void SetCcredit(long ccredit)
        {
            this.ccredit = ccredit;
        }

        /// <summary>
        /// Running totals only grow through these adders, so callers must reset them with SetCdebit
        /// and SetCcredit before recomputing.
        /// </summary>
        public void AddCdebit(long x)
        {
            this.cdebit += x;
        }

        public void AddCcredit(long x)
        {
            this.ccredit += x;
        }

        public void SetCprint(bool b)
        {
            this.cprint = b;
        }

        public void SetCompasnum(int x)
        {
            this.compasnum = x;
        }

        public void ClearEntrySet()
        {
            if (entrySet != null)
            {
                entrySet.Clear();
            }
        }

        /// <summary>
        /// The entry set is created on the first added entry. Until then GetEntrySet returns null
        /// and ClearEntrySet does nothing.
        /// </summary>
        public void AddEntry(Entry entry)
        {
            if (entrySet == null)
            {
                entrySet = new EntrySet(GetParentCompany());
            }
            entrySet.PutPop(entry);
        }

        public EntrySet? GetEntrySet(){
            return entrySet;
        }

        /// <summary>
        /// Needs InitLabels to have run, and vi must be a vi_ index.
        /// </summary>
        public string? GetViewLabel(int vi)
        {
            return labels[vi];
        }

        /// <summary>
        /// Indents by 10 per level, with non-account rows one step less. A level 2 account gets 20
        /// and a level 2 header gets 10.
        /// </summary>
        public int GetViewListMargin()
        {
            int al;
            if (IsTypeAccount())
            {
                al = alevel;
            }
            else
            {
                al = alevel - 1;
            }
            return 10 * al;
        }

        // REPORTS

        public void ClearReportLists()
        {
            Tclog.T("Account/ClearReportLists", "v");
            if (repElist != null)
            {
                repElist.Clear();
            }
            if (repAlist != null)
            {
                repAlist.Clear();
            }
        }

        public void AddRepElist(Entry entry)
        {
            if (repElist == null)
            {
                repElist = new();
            }
            repElist.Add(entry);
        }

        public void AddRepAlist(Account account)
        {
            if (repAlist == null)
            {
                repAlist = new();
            }
            repAlist.Add(account);
        }

        public List<Account>? GetRepAlist()
        {
            return repAlist;
        }

        public List<Entry>? GetRepElist()
        {
            return repElist;
        }

        /// <summary>
        /// Logs each account in repAlist with its opening and running totals and its report
        /// entries. The logged total adds opening debit minus credit for each account and entry
        /// debit minus credit for each entry.
        /// </summary>
        public void ReportListsToLog()
        {
            string TAGm = "Account/ReportListsToLog";

            Tclog.D(TAGm, "v");
            if (repAlist != null)
            {
                long total = 0;
                foreach (Account a in repAlist)
                {
                    total += a.GetAdebit() - a.GetAcredit();
                    Tclog.D(TAGm, "account dr " + a.GetMapKey() + " adr=" + a.GetAdebit() + " acr=" + a.GetAcredit()
                            + " cdr=" + a.GetCdebit() + " ccr=" + a.GetCcredit());
                    if (a.repElist != null)
                    {
                        foreach (Entry e in a.repElist)
                        {
                            Tclog.D(TAGm, "entry " + e.GetMapKey() + " " + e.GetCrDr() + " " + e.GetMoney());
                            total += e.GetEdebit() - e.GetEcredit();
                        }
                    }
                }
                Tclog.D(TAGm, "total=" + total);
            }
        }

        /// <summary>
        /// These tests read the computed csg, so they reflect groups inherited during parsing, not
        /// only the row's own asg.
        /// </summary>
        public bool IsAsset()
        {
            return csg == ASG_ASSET;
        }

        public bool IsLiability()
        {
            return csg == ASG_LIABILITY;
        }

        public bool IsIncomest()
        {
            return csg == ASG_INCOMESTATEMENT;
        }

        /// <summary>
        /// Balance sheet here means asset or liability only. ASG_BALANCESHEET itself does not
        /// count.
        /// </summary>
        public bool IsBsheet()
        {
            return csg == ASG_ASSET || csg == ASG_LIABILITY;
        }

        /// <summary>
        /// Joins type, number, level and name with "|". A G at level 1 named "Assets" gives
        /// "G||1|Assets", because non-accounts have an empty anum.
        /// </summary>
        public string GetRenumKey()
        {
            return Tcchar.GetStr(atype) + "|" + anum + "|" + Tcint.GetStr(alevel) + "|" + aname;
        }

        public string GetLogStr()
        {
            // Adds the signed running balance to the renumbering key for log output.
            return GetRenumKey() + "|" + GetCbalance();
        }

    }
}

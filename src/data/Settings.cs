/*
 * Holds one application-wide settings record and converts it between three forms: view values
 * addressed by the vi_ index constants, a save line whose fields are tagged with the FIELDSEP
 * letters, and a CSV row. SetViewValue and GetViewValue read and write fields by index. IsModified
 * compares this object with another Settings and names the first view field that differs. IsOk
 * checks the CSV delimiter against the companies' separators. SaveCopyToDb copies the values into
 * the CompanySet's settings object and then saves through CompanySet. ParseDataLine rebuilds
 * fields from a save line, and the static labels array stays null until InitLabels runs.
 */
using System;
using System.Collections.Generic;
using draterel.activity;
using draterel.util;

namespace draterel.data
{
    public class Settings : BaseDataob, IDataob
    {
        #region declaration
        public static readonly byte DT = 51;

        /// <summary>
        /// Names of the 14 user-editable fields, in the order of the vi_ constants 0 to 13.
        /// IsModified indexes this array with its count of comparisons, so an order change must be
        /// made in both places. sid, the two last-backup dates and sdbver have no view index.
        /// </summary>
        public static readonly string[] VIEWFIELDNAMES = [
            "slc", "stid", "sport", "suemail", "sdelim", "sblocperiod",
            "sblocsizemax", "sblocnummax", "sbcloudperiod", "sbcloudbkpath",
            "spassw", "snport", "sencrypt", "svui"];

        /// <summary>
        /// All 18 stored fields in save order. GetSaveValues, FIELDSEP and the cases in
        /// ParseDataLine follow the same order, so a new field needs an entry in each.
        /// </summary>
        public static readonly string[] FIELDNAMES = [
            "sid", "slc", "stid", "sport", "suemail", "sdelim", "sblocperiod",
            "sblocsizemax", "sblocnummax", "sbcloudperiod", "sbloclast",
            "sbcloudlast", "sbcloudbkpath", "spassw", "snport", "sencrypt",
            "sdbver", "svui"];

        /// <summary>
        /// One tag letter per FIELDNAMES entry, position for position: sid is 'i', sdelim is 'd'
        /// and svui is 'q'. ParseDataLine dispatches on a field's first character, so the letters
        /// must stay distinct.
        /// </summary>
        private static readonly string[] FIELDSEP = [
            "i", "g", "u", "r", "e", "d", "p", "s", "n", "c", "l", "v", "y",
            "z", "o", "x", "b", "q"];
        public static readonly int DEFAULTHSPORT = 8040;
        public static readonly int DEFAULTNSPORT = 8480;

        public static readonly string[] DELIMLIST = [";", ",", ":", "|", "~"];

        private const string TAG = "Settings";

        private int sid;
        private string slc;
        private int stid;
        private int sport;
        private string suemail;
        private string sdelim;
        private int sblocperiod;
        private int sblocsizemax;
        private int sblocnummax;
        private int sbcloudperiod;
        private DateTime sbloclast;
        private DateTime sbcloudlast;
        private string sbcloudbkpath;
        private string spassw;
        private int snport;
        private bool sencrypt;
        private int sdbver;
        private int svui;

        // view indicies
        public const int vi_slc = 0;
        public const int vi_stid = 1;
        public const int vi_sport = 2;
        public const int vi_suemail = 3;
        public const int vi_sdelim = 4;
        public const int vi_sblocperiod = 5;
        public const int vi_sblocsizemax = 6;
        public const int vi_sblocnummax = 7;
        public const int vi_sbcloudperiod = 8;
        public const int vi_sbcloudbkpath = 9;
        public const int vi_spassw = 10;
        public const int vi_snport = 11;
        public const int vi_sencrypt = 12;
        public const int vi_svui = 13;
        #endregion

        /// <summary>
        /// Labels per view index, null until InitLabels fills it; GetViewLabel reads it without a
        /// check.
        /// </summary>
        public static string[] labels;

        /// <summary>
        /// Replaces labels with a new 14-entry array in vi_ order, built from S lookups, and
        /// returns that same array.
        /// </summary>
        public static string[] InitLabels()
        {
            labels = [S.Get("lang"), S.GetMessage("#current", "#theme", "#id"),
                S.Get("hsport"), S.Get("myemail"), S.Get("csvdelim"),
                S.Get("locperiod"), S.Get("locsizemax"), S.Get("locnummax"),
                S.Get("cloudperiod"),
                S.GetMessage("#cloud", "#backup", "#path"), S.Get("lspassw"),
                S.Get("nport"), S.Get("encrypt") + " " + S.Get("data").ToLower(),
                S.Get("voucher") + " UI"];
            return labels;
        }

        /// <summary>
        /// The sid, sblocperiod, sblocsizemax, sblocnummax and sbcloudperiod defaults match the
        /// fallbacks in ParseDataLine, so an unparsable value for those fields yields these values.
        /// The port fallbacks there are 0, not DEFAULTHSPORT and DEFAULTNSPORT.
        /// </summary>
        public Settings() : base(BaseDataob.DOTYPE_SETTINGS, null)
        {
            sid = 1;
            slc = "en";
            stid = 1;
            sport = DEFAULTHSPORT;
            suemail = "";
            sdelim = ";";
            sblocperiod = 1;
            sblocsizemax = 500;
            sblocnummax = 14;
            sbcloudperiod = 7;
            // Both last-backup dates start 365 days before the moment of construction.
            sbloclast = Tcdate.AddDateByDays(DateTime.Now, -365);
            sbcloudlast = Tcdate.AddDateByDays(DateTime.Now, -365);
            sbcloudbkpath = AppConfig.CLOUDBKPATH;
            spassw = "";
            snport = DEFAULTNSPORT;
            sencrypt = false;
            // A fresh record takes AppConfig.SWVERSIONCODE; a parsed 'b' field replaces it.
            sdbver = AppConfig.SWVERSIONCODE;
            svui = 1;
            ToLog(this, "new");
        }


        /// <summary>
        /// The object initializer runs after the parameterless constructor, so the copy first gets
        /// the defaults and logs "new", and then all 18 fields are overwritten. Strings are shared
        /// as references to immutable values.
        /// </summary>
        public IDataob GetCopy()
        {
            return new Settings
            {
                sid = sid, slc = slc, stid = stid, sport = sport, suemail = suemail,
                sdelim = sdelim, sblocperiod = sblocperiod,
                sblocsizemax = sblocsizemax, sblocnummax = sblocnummax,
                sbcloudperiod = sbcloudperiod, sbloclast = sbloclast,
                sbcloudlast = sbcloudlast, sbcloudbkpath = sbcloudbkpath,
                spassw = spassw, snport = snport, sencrypt = sencrypt,
                sdbver = sdbver, svui = svui
            };
        }

        /// <summary>
        /// The company argument is ignored; the result equals GetCopy().
        /// </summary>
        public IDataob GetCopy(Company company)
        {
            return GetCopy();
        }

        /// <summary>
        /// Copies all 18 fields, including sid, both dates and sdbver, whereas IsModified looks
        /// only at the 14 view fields. A non-Settings argument throws InvalidCastException at the
        /// cast, and null throws NullReferenceException at the first read.
        /// </summary>
        public void SetFrom(IDataob dataob)
        {
            var source = (Settings)dataob;
            sid = source.sid;
            slc = source.slc;
            stid = source.stid;
            sport = source.sport;
            suemail = source.suemail;
            sdelim = source.sdelim;
            sblocperiod = source.sblocperiod;
            sblocsizemax = source.sblocsizemax;
            sblocnummax = source.sblocnummax;
            sbcloudperiod = source.sbcloudperiod;
            sbloclast = source.sbloclast;
            sbcloudlast = source.sbcloudlast;
            sbcloudbkpath = source.sbcloudbkpath;
            spassw = source.spassw;
            snport = source.snport;
            sencrypt = source.sencrypt;
            sdbver = source.sdbver;
            svui = source.svui;
        }

        /// <summary>
        /// The sort key and the map key both come from sid through Tcint.GetStr3. GetDefMapKey's
        /// fixed "001" finds the record only while that conversion of sid yields the same string.
        /// </summary>
        public string GetSortKey()
        {
            return Tcint.GetStr3(sid);
        }
        public string GetMapKey()
        {
            return GetSortKey();
        }

        public static string GetDefMapKey()
        {
            return "001";
        }

        public bool IsOld()
        {
            return true;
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
        /// Values are in FIELDNAMES order, one for each FIELDSEP letter. The delimiter goes through
        /// ReplaceRiskyCharsText and dates use the save format; ParseDataLine reverses these in
        /// case 'd' and with ParseDateSave. The password is written as held.
        /// </summary>
        public string[] GetSaveValues()
        {
            return [
                Tcint.GetStr(sid), slc, Tcint.GetStr(stid), Tcint.GetStr(sport),
                suemail, Tcstr.ReplaceRiskyCharsText(sdelim), Tcint.GetStr(sblocperiod),
                Tcint.GetStr(sblocsizemax), Tcint.GetStr(sblocnummax),
                Tcint.GetStr(sbcloudperiod), Tcdate.GetDateSaveStr(sbloclast),
                Tcdate.GetDateSaveStr(sbcloudlast), sbcloudbkpath, spassw,
                Tcint.GetStr(snport), Tcbool.GetStr(sencrypt),
                Tcint.GetStr(sdbver), Tcint.GetStr(svui)];
        }

        /// <summary>
        /// Differs from the save values: there is no password column, so there are 17 values and
        /// those after the backup path sit one position earlier than in FIELDNAMES. The delimiter
        /// is also left unescaped, and dates use Tcdate.GetDateStr.
        /// </summary>
        public override string[] GetCsvValues()
        {
            return [
                Tcint.GetStr(sid), slc, Tcint.GetStr(stid), Tcint.GetStr(sport),
                suemail, sdelim, Tcint.GetStr(sblocperiod),
                Tcint.GetStr(sblocsizemax), Tcint.GetStr(sblocnummax),
                Tcint.GetStr(sbcloudperiod), Tcdate.GetDateStr(sbloclast),
                Tcdate.GetDateStr(sbcloudlast), sbcloudbkpath, Tcint.GetStr(snport),
                Tcbool.GetStr(sencrypt), Tcint.GetStr(sdbver), Tcint.GetStr(svui)];
        }

        /// <summary>
        /// Only sencrypt differs between view and data form: here it uses Tcbool.GetViewStr, while
        /// GetDataValueVi returns the save string.
        /// </summary>
        public string GetViewValue(int vi)
        {
            if (vi == vi_sencrypt)
            {
                return Tcbool.GetViewStr(sencrypt);
            }
            return GetDataValueVi(vi);
        }

        /// <summary>
        /// Input is trimmed first, so a null value throws. Numbers go through Tcint.GetInt and the
        /// setters without range checks, and the delimiter is stored trimmed but otherwise
        /// unchanged. Unknown indexes are only logged; the method returns true in every case.
        /// </summary>
        public override bool SetViewValue(int vi, string value)
        {
            const string TAG = "Settings/setViewValue";
            value = value.Trim();
            Tclog.D(TAG, "vi=" + vi + " value=" + value);
            switch (vi)
            {
                case vi_slc:
                    slc = Tcstr.GetEntryStr(value);
                    break;
                case vi_stid:
                    SetStid(Tcint.GetInt(value));
                    break;
                case vi_sport:
                    SetSport(Tcint.GetInt(value));
                    break;
                case vi_suemail:
                    suemail = Tcstr.GetEntryStr(value);
                    break;
                case vi_sdelim:
                    sdelim = value;
                    break;
                case vi_sblocperiod:
                    SetSblocperiod(Tcint.GetInt(value));
                    break;
                case vi_sblocsizemax:
                    SetSblocsizemax(Tcint.GetInt(value));
                    break;
                case vi_sblocnummax:
                    SetSblocnummax(Tcint.GetInt(value));
                    break;
                case vi_sbcloudperiod:
                    SetSbcloudperiod(Tcint.GetInt(value));
                    break;
                case vi_sbcloudbkpath:
                    sbcloudbkpath = Tcstr.GetEntryStr(value);
                    break;
                case vi_snport:
                    SetSnport(Tcint.GetInt(value));
                    break;
                case vi_sencrypt:
                    SetSencryptStr(value);
                    break;
                case vi_svui:
                    SetSvuiStr(value);
                    break;
                // The password index is accepted but ignored, so view edits never change spassw;
                // only SetSpassw and ParseDataLine set it.
                case vi_spassw:
                    break;
                default:
                    Tclog.E(TAG, "illegal vi=" + vi);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Returns null for an unknown index after logging it; the password comes back as stored.
        /// </summary>
        public string GetDataValueVi(int vi)
        {
            // view-to-data binding
            const string TAG = "Settings/getDataValueVi";
            Tclog.D(TAG, "vi=" + vi);
            switch (vi)
            {
                case vi_slc:
                    return slc;
                case vi_stid:
                    return Tcint.GetStr(stid);
                case vi_sport:
                    return Tcint.GetStr(sport);
                case vi_suemail:
                    return suemail;
                case vi_sdelim:
                    return sdelim;
                case vi_sblocperiod:
                    return Tcint.GetStr(sblocperiod);
                case vi_sblocsizemax:
                    return Tcint.GetStr(sblocsizemax);
                case vi_sblocnummax:
                    return Tcint.GetStr(sblocnummax);
                case vi_sbcloudperiod:
                    return Tcint.GetStr(sbcloudperiod);
                case vi_sbcloudbkpath:
                    return sbcloudbkpath;
                case vi_spassw:
                    return spassw;
                case vi_snport:
                    return Tcint.GetStr(snport);
                case vi_sencrypt:
                    return Tcbool.GetSaveStr(sencrypt);
                case vi_svui:
                    return Tcint.GetStr(svui);
                default:
                    Tclog.E(TAG, "illegal vi=" + vi);
                    return null;
            }
        }

        /// <summary>
        /// Returns true when any of the 14 view fields differs from dataob, or when dataob is null;
        /// sid, the dates and sdbver are not compared. A non-Settings argument throws at the cast,
        /// before the null check is reached.
        /// </summary>
        public bool IsModified(IDataob dataob)
        {
            const string TAG = "Settings/isModified";
            var dbob = (Settings)dataob;
            if (dbob == null) { return true; }
            Tclog.D(TAG, "x");
            ToLog(this, "viewob");
            ToLog(dbob, "dbdataob");
            // Each check runs only while all earlier ones matched, and x counts the checks made,
            // so x stops at the first difference and VIEWFIELDNAMES[x - 1] names that field.
            // Example: slc and stid are equal and sport differs, so x is 3 and the log names
            // "sport". The checks must stay in VIEWFIELDNAMES order.
            bool same = true;
            int x = 0;
            if (same)
            {
                same = slc.Equals(dbob.GetSlc());
                x++;
            }
            if (same)
            {
                same = stid == dbob.GetStid();
                x++;
            }
            if (same)
            {
                same = sport == dbob.GetSport();
                x++;
            }
            if (same)
            {
                same = suemail.Equals(dbob.GetSuemail());
                x++;
            }
            if (same)
            {
                same = sdelim.Equals(dbob.GetSdelim());
                x++;
            }
            if (same)
            {
                same = sblocperiod == dbob.GetSblocperiod();
                x++;
            }
            if (same)
            {
                same = sblocsizemax == dbob.GetSblocsizemax();
                x++;
            }
            if (same)
            {
                same = sblocnummax == dbob.GetSblocnummax();
                x++;
            }
            if (same)
            {
                same = sbcloudperiod == dbob.GetSbcloudperiod();
                x++;
            }
            if (same)
            {
                same = sbcloudbkpath.Equals(dbob.GetSbcloudbkpath());
                x++;
            }
            if (same)
            {
                same = spassw.Equals(dbob.GetSpassw());
                x++;
            }
            if (same)
            {
                same = snport == dbob.GetSnport();
                x++;
            }
            if (same)
            {
                same = sencrypt == dbob.IsSencrypt();
                x++;
            }
            if (same)
            {
                same = svui == dbob.GetSvui();
                x++;
            }

            if (!same)
            {
                Tclog.D(TAG, VIEWFIELDNAMES[x - 1] + " Is different");
            }
            else
            {
                Tclog.D(TAG, "same");
            }

            return !same;
        }

        /// <summary>
        /// Record tag "s" with the 18 save values and their FIELDSEP letters; the update and
        /// restore lines below are this same line.
        /// </summary>
        public string GetSaveLine()
        {
            return GetSaveLine("s", GetSaveValues(), FIELDSEP, 0);
        }

        public string GetUpdateLine()
        {
            return GetSaveLine();
        }

        public string GetRestoreLine()
        {
            return GetUpdateLine();
        }

        /// <summary>
        /// Lines flagged by IsDataLineError are ignored. For the others, the first two characters
        /// are dropped, and each field is routed by its first character to a setter. Fields absent
        /// from the line keep their current values, and an unknown letter is logged with the whole
        /// line and skipped.
        /// </summary>
        public void ParseDataLine(string line)
        {
            const string TAG = "Settings/parseDataLine";
            if (IsDataLineError(line))
            {
                return;
            }
            string[] fields = Tcstr.SplitI(line.Substring(2));
            foreach (string field in fields)
            {
                char fsep = field[0];
                string valueStr = GetLineFieldValue(field);
                switch (fsep)
                {
                    case 'i':
                        // The second GetInt argument is the fallback for unparsable text. sid and
                        // the backup counts fall back to their constructor defaults, while stid,
                        // both ports, sdbver and svui fall back to 0.
                        SetSid(Tcint.GetInt(valueStr, 1));
                        break;
                    case 'g':
                        SetSlc(valueStr);
                        break;
                    case 'u':
                        SetStid(Tcint.GetInt(valueStr, 0));
                        break;
                    case 'r':
                        SetSport(Tcint.GetInt(valueStr, 0));
                        break;
                    case 'e':
                        SetSuemail(valueStr);
                        break;
                    case 'd':
                        // A "|" delimiter is saved as its look-alike, so it can't split the line.
                        SetSdelim(valueStr == Tcstr.ReplaceRiskyCharsText("|") ? "|" : valueStr);
                        break;
                    case 'p':
                        SetSblocperiod(Tcint.GetInt(valueStr, 1));
                        break;
                    case 's':
                        SetSblocsizemax(Tcint.GetInt(valueStr, 500));
                        break;
                    case 'n':
                        SetSblocnummax(Tcint.GetInt(valueStr, 14));
                        break;
                    case 'c':
                        SetSbcloudperiod(Tcint.GetInt(valueStr, 7));
                        break;
                    case 'l':
                        SetSbloclast(Tcdate.ParseDateSave(valueStr));
                        break;
                    case 'v':
                        SetSbcloudlast(Tcdate.ParseDateSave(valueStr));
                        break;
                    case 'y':
                        SetSbcloudbkpath(valueStr);
                        break;
                    case 'z':
                        SetSpassw(valueStr);
                        break;
                    case 'o':
                        SetSnport(Tcint.GetInt(valueStr, 0));
                        break;
                    case 'x':
                        SetSencryptStr(valueStr);
                        break;
                    case 'b':
                        SetSdbver(Tcint.GetInt(valueStr, 0));
                        break;
                    case 'q':
                        SetSvui(Tcint.GetInt(valueStr, 0));
                        break;
                    default:
                        Tclog.E(TAG, "illegal field id " + line);
                        break;
                }
            }
            ToLog(this, "parsed");
        }

        /// <summary>
        /// Only a "," delimiter is checked. It fails with error code 1 as soon as one company uses
        /// ',' as its decimal or group separator; any other delimiter passes. ErrorClear runs first
        /// so that an earlier failure does not linger.
        /// </summary>
        public override bool IsOk()
        {
            ErrorClear();
            if (sdelim == ",")
            {
                var cs = CompanySet.GetInstance();
                foreach (Company c in cs.GetList())
                {
                    if (c.GetCdecsep() == ',' || c.GetCgrpsep() == ',')
                    {
                        ErrorAdd(1);
                        break;
                    }
                }
            }
            return !IsError();
        }

        /// <summary>
        /// Returns null when IsOk recorded no error. For code 1 it searches the companies again for
        /// one with a ',' separator and names its map key in the message. If that search finds
        /// none, cmp is left as the last company in the list.
        /// </summary>
        public override List<string> ErrorGetMessages()
        {
            if (!IsError()) { return null; }
            List<string> list = [];
            foreach (string code in ErrorGetcodes())
            {
                if (Tcint.GetInt(code) == 1)
                {
                    Company cmp = null;
                    var cs = CompanySet.GetInstance();
                    foreach (IDataob d in cs.GetList())
                    {
                        cmp = (Company)d;
                        if (cmp.GetCdecsep() == ',')
                        {
                            break;
                        }
                        if (cmp.GetCgrpsep() == ',')
                        {
                            break;
                        }
                    }
                    list.Add(S.GetMessage("#company", cmp.GetMapKey() + ":",
                        "#csvdelim",
                        "#is", "#decsep", "#or", "#grpsep"));
                }
            }
            return list;
        }

        public void ToLog()
        {
            base.ToLog(this);
        }

        #region accessor methods
        public int GetSid()
        {
            return sid;
        }

        public string GetSlc()
        {
            return slc;
        }

        public int GetStid()
        {
            return stid;
        }

        public int GetSport()
        {
            return sport;
        }

        public string GetSuemail()
        {
            return suemail;
        }

        public string GetSdelim()
        {
            return sdelim;
        }

        public int GetSblocperiod()
        {
            return sblocperiod;
        }

        public int GetSblocsizemax()
        {
            return sblocsizemax;
        }

        public int GetSblocnummax()
        {
            return sblocnummax;
        }

        public int GetSbcloudperiod()
        {
            return sbcloudperiod;
        }

        public DateTime GetSbloclast()
        {
            return sbloclast;
        }

        public DateTime GetSbcloudlast()
        {
            return sbcloudlast;
        }

        public string GetSbcloudbkpath()
        {
            return sbcloudbkpath;
        }

        public string GetSpassw()
        {
            return spassw;
        }

        /// <summary>
        /// True when a password is set, as judged by Tcstr.IsNotEmpty.
        /// </summary>
        public bool IsPassw()
        {
            return Tcstr.IsNotEmpty(spassw);
        }

        public int GetSnport()
        {
            return snport;
        }

        public bool IsSencrypt()
        {
            return sencrypt;
        }

        public int GetSdbver()
        {
            return sdbver;
        }

        public int GetSvui()
        {
            return svui;
        }

        public void SetSid(int sid)
        {
            this.sid = sid;
        }

        /// <summary>
        /// Language, email and backup path are normalized through Tcstr.GetEntryStr; the delimiter
        /// and password setters store their argument unchanged.
        /// </summary>
        public void SetSlc(string slc)
        {
            this.slc = Tcstr.GetEntryStr(slc);
        }

        public void SetStid(int stid)
        {
            this.stid = stid;
        }

        public void SetSport(int sport)
        {
            this.sport = sport;
        }

        public void SetSuemail(string suemail)
        {
            this.suemail = Tcstr.GetEntryStr(suemail);
        }

        public void SetSdelim(string sdelim)
        {
            this.sdelim = sdelim;
        }

        public void SetSblocperiod(int sblocperiod)
        {
            this.sblocperiod = sblocperiod;
        }

        public void SetSblocsizemax(int sblocsizemax)
        {
            this.sblocsizemax = sblocsizemax;
        }

        public void SetSblocnummax(int sblocnummax)
        {
            this.sblocnummax = sblocnummax;
        }

        public void SetSbcloudperiod(int sbcloudperiod)
        {
            this.sbcloudperiod = sbcloudperiod;
        }

        public void SetSbloclast(DateTime sbloclast)
        {
            this.sbloclast = sbloclast;
        }

        public void SetSbcloudlast(DateTime sbcloudlast)
        {
            this.sbcloudlast = sbcloudlast;
        }

        public void SetSbcloudbkpath(String value)
        {
            sbcloudbkpath = Tcstr.GetEntryStr(value);
        }

        public void SetSpassw(string value)
        {
            spassw = value;
        }

        public void SetSnport(int snport)
        {
            this.snport = snport;
        }

        public void SetSencrypt(bool b)
        {
            sencrypt = b;
        }

        /// <summary>
        /// Parses text with Tcbool.GetBoolean; both the view entry and the 'x' save field come
        /// through here.
        /// </summary>
        public void SetSencryptStr(string valueStr)
        {
            sencrypt = Tcbool.GetBoolean(valueStr);
        }

        public void SetSdbver(int ver)
        {
            sdbver = ver;
        }

        public void SetSvui(int vui)
        {
            svui = vui;
        }

        public void SetSvuiStr(string valueStr)
        {
            svui = Tcint.GetInt(valueStr);
        }

        /// <summary>
        /// Plain settings file in AppConfig.dbDirStr. GetSettingEncFileName gives the encrypted
        /// counterpart in the same folder, and UpdateEncrypt deletes whichever of the two does not
        /// match the flag.
        /// </summary>
        public string GetSettingFileName()
        {
            char DS = Tcp.DS;
            return AppConfig.dbDirStr + DS + "settings.dat";
        }

        public string GetSettingEncFileName()
        {
            char DS = Tcp.DS;
            return AppConfig.dbDirStr + DS + "settings.enc";
        }

        /// <summary>
        /// A language code of "-" counts as default; the constructor sets "en", so a new object is
        /// not in that state.
        /// </summary>
        public bool IsLangDefault()
        {
            return "-".Equals(slc);
        }
        #endregion

        /// <summary>
        /// The save goes through CompanySet.SaveFileSettings, which receives nothing from this
        /// instance. SaveCopyToDb copies this object into cs.GetSettings() before calling it.
        /// </summary>
        public void Save()
        {
            Tclog.D("Settings/save", "x");
            const string TAG = "Settings/save";
            var cs = CompanySet.GetInstance();
            cs.SaveFileSettings();
            Tclog.D(TAG, "-");
        }

        /// <summary>
        /// Indexes labels directly, so InitLabels must have run and vi must be 0 to 13.
        /// </summary>
        public string GetViewLabel(int vi)
        {
            return labels[vi];
        }

        /// <summary>
        /// SetFrom overwrites every field of the CompanySet's settings object with this one's, and
        /// Save then writes it out.
        /// </summary>
        public void SaveCopyToDb()
        {
            const string TAG = "Settings/SaveCopyToDb";
            var cs = CompanySet.GetInstance();
            cs.GetSettings().SetFrom(this);
            Save();
            Tclog.D(TAG, "saved");
        }

        /// <summary>
        /// Sets the flag and saves before deleting the file in the other format: true deletes
        /// settings.dat and false deletes settings.enc. The delete runs only after Save has
        /// returned.
        /// </summary>
        public void UpdateEncrypt(bool b)
        {
            SetSencrypt(b);
            Save();
            // delete .enc or .dat file
            Tcfile.Del(b ? GetSettingFileName() : GetSettingEncFileName());
        }
    }
}

/*
 * Holds one colour theme as a record of fifteen saved fields: an id, a name, a light/dark flag and
 * six colour/light pairs. The constructor fills in defaults, GetCopy and SetFrom move every field
 * between instances, and IsModified compares the fields one by one against a stored copy.
 * GetSaveValues lists the values in FIELDNAMES order, and GetSaveLine pairs each value with the
 * one-letter tag at the same index of FIELDSEP; ParseDataLine reads those tags back through the
 * setters. The theme has no view fields, so its view-index methods return placeholders and change
 * nothing.
 */
namespace draterel.data;
using draterel.activity;
using draterel.util;

/**
 * $Id: 16bb0d6b3a934a5f63235ef1e57388f06a5610b4 $
 * @desc see <project_root>/android/src/data/*[TCT]*.java
 */
public class Theme : BaseDataob, IDataob {
    /// <summary>
    /// Prefix of the log tags built as TAG/method inside each logging method.
    /// </summary>
    private const string TAG = "Theme";

    public static readonly byte DT = 39;

    //------------------------------- Popwin
    public static string[] labels;
    /// <summary>
    /// Resets labels to an empty array and returns it, since the theme exposes no view fields to
    /// label.
    /// </summary>
    public static string[] InitLabels() {
        labels = new string[] { };
        return labels;
    }

    /// <summary>
    /// Empty, so no field is reached through the view-index methods; GetViewFieldNames reports this
    /// array.
    /// </summary>
    public static readonly string[] VIEWFIELDNAMES = new string[] { };

    //------------------------------- Saved Data
    public static readonly string[] FIELDNAMES = new string[] {
    "tid", "tname", "tld",
            "tbcolor", "tblight",
            "ttcolor1", "ttlight1",
            "ttcolor2", "ttlight2",
            "tfcolor1", "tflight1",
            "tfcolor2", "tflight2",
            "tacolor", "talight"
    };
    //--- FIELDNAMES with non View Fields too

    private static readonly string[] FIELDSEP = new string[] {
    "i", "o", "a",
    "b", "c",
    "d" , "e",
    "f", "g",
    "h", "j",
    "k", "l",
    "m", "n",
    };

    //-------------------------------
    public static readonly int THEME_LIGHT = 0;
    /// <summary>
    /// THEME_LIGHT and THEME_DARK are the two values of tld tested by IsThemeLight, IsThemeDark and
    /// GetNextTname; ParseDataLine stores whatever integer it reads without checking it against
    /// them.
    /// </summary>
    public static readonly int THEME_DARK = 1;
    //-------------------------------
    private int tid;

    private string tname;
    /// <summary>
    /// Light or dark mode, compared against THEME_LIGHT and THEME_DARK; the constructor starts it
    /// at THEME_LIGHT.
    /// </summary>
    private int tld;

    /// <summary>
    /// Each colour field holds a Colr constant, and the light field beside it holds an integer.
    /// When ParseDataLine reads a light value it falls back to 0, not to the constructor's light
    /// defaults.
    /// </summary>
    private int tbcolor;
    private int tblight;

    private int ttcolor1;
    private int ttlight1;
    private int ttcolor2;
    private int ttlight2;

    private int tfcolor1;
    private int tflight1;
    private int tfcolor2;
    private int tflight2;

    private int tacolor;
    private int talight;

    //----------------------- MANAGE
    /**
     * Theme.
     */

    public Theme()
        : base(BaseDataob.DOTYPE_THEME, null) {
        // tid starts at 1, so a fresh theme has the same map key as theme 1 until SetTid or
        // ParseDataLine changes it.
        tid = 1;
        tname = "";
        tld = THEME_LIGHT;
        tbcolor = Colr.X_WHITE;
        tblight = 0;
        ttcolor1 = Colr.X_GREEN;
        ttlight1 = Colr.Y_NUM - 1;
        ttcolor2 = Colr.X_BLACK;
        ttlight2 = Colr.Y_NUM - 1;
        tfcolor1 = Colr.X_GREEN;
        tflight1 = 2;
        tfcolor2 = Colr.X_GRAY;
        tflight2 = 3;
        tacolor = Colr.X_RED;
        talight = 5;
    }

    /**
     * GetCopy.
     *
     * @return IDataob
     */
    public IDataob GetCopy() {
        // Builds a new Theme and copies all fifteen fields onto it. The name string is shared,
        // which is harmless because strings are immutable. Only tid is logged.
        string TT = $"{TAG}/getCopy";
        var copy = new Theme();
        copy.tid = tid;
        copy.tname = tname;
        copy.tld = tld;
        copy.tbcolor = tbcolor;
        copy.tblight = tblight;
        copy.ttcolor1 = ttcolor1;
        copy.ttlight1 = ttlight1;
        copy.ttcolor2 = ttcolor2;
        copy.ttlight2 = ttlight2;
        copy.tfcolor1 = tfcolor1;
        copy.tflight1 = tflight1;
        copy.tfcolor2 = tfcolor2;
        copy.tflight2 = tflight2;
        copy.tacolor = tacolor;
        copy.talight = talight;
        Tclog.D(TT, $"tid={tid}");

        return copy;
    }

    /**
     * GetCopy.
     *
     * @return IDataob
     */
    public IDataob GetCopy(Company? company) {
        // The company argument is ignored; the result is the same as the parameterless GetCopy.
        return GetCopy();
    }

    /**
     * SetFrom.
     *
     * @param dataob
     */
    public void SetFrom(IDataob dataob) {
        // The cast throws InvalidCastException for any other IDataob type. A null argument passes
        // the cast but then throws NullReferenceException on the first field read.
        var source = (Theme)dataob;
        tid = source.tid;
        tname = source.tname;
        tld = source.tld;
        tbcolor = source.tbcolor;
        tblight = source.tblight;
        ttcolor1 = source.ttcolor1;
        ttlight1 = source.ttlight1;
        ttcolor2 = source.ttcolor2;
        ttlight2 = source.ttlight2;
        tfcolor1 = source.tfcolor1;
        tflight1 = source.tflight1;
        tfcolor2 = source.tfcolor2;
        tflight2 = source.tflight2;
        tacolor = source.tacolor;
        talight = source.talight;
    }

    /**
     * GetSortKey.
     *
     * @return string
     */
    public string GetSortKey() {
        // Both the sort key and the map key come only from tid through Tcint.GetStr3, so two
        // themes with the same id share a key.
        return Tcint.GetStr3(tid);
    }

    /**
     * GetMapKey.
     *
     * @return string
     */
    public string GetMapKey() {
        return GetSortKey();
    }

    /**
     * GetMapKey.
     *
     * @param pid
     * @return string
     */
    public static string GetMapKey(int pid) {
        // Builds the same key as the instance GetMapKey from a bare id, so a theme can be looked
        // up in a set without having an instance.
        return Tcint.GetStr3(pid);
    }

    /**
     * IsOld.
     *
     * @return boolean
     */
    public bool IsOld() {
        // Returns true for every theme, whatever any set holds.
        return true;
    }

    /**
     * GetFieldNames.
     *
     * @return string[]
     */
    public string[] GetFieldNames() {
        return FIELDNAMES;
    }

    /**
     * GetViewFieldNames.
     *
     * @return string[]
     */
    public override string[] GetViewFieldNames() {
        return VIEWFIELDNAMES;
    }

    /**
     * GetSaveValues.
     *
     * @return string[]
     */
    public string[] GetSaveValues() {
        // Values come out in FIELDNAMES order, one per name: tname as stored and each integer
        // through Tcint.GetStr. GetSaveLine relies on this order matching FIELDSEP index by index.
        return new string[] {
            Tcint.GetStr(tid),
            tname,
            Tcint.GetStr(tld),
            Tcint.GetStr(tbcolor),
            Tcint.GetStr(tblight),
            Tcint.GetStr(ttcolor1),
            Tcint.GetStr(ttlight1),
            Tcint.GetStr(ttcolor2),
            Tcint.GetStr(ttlight2),
            Tcint.GetStr(tfcolor1),
            Tcint.GetStr(tflight1),
            Tcint.GetStr(tfcolor2),
            Tcint.GetStr(tflight2),
            Tcint.GetStr(tacolor),
            Tcint.GetStr(talight),
        };
    }

    /**
     * GetCsvValues.
     *
     * @return string[]
     */
    public override string[] GetCsvValues() {
        // CSV export uses the same fifteen values, in the same order, as the save line.
        return GetSaveValues();
    }

    /**
     * GetViewValue.
     *
     * @param vi
     * @return string
     */
    public string GetViewValue(int vi) {
        // Passes through GetDataValueVi, which returns null for every index in this class.
        return GetDataValueVi(vi);
    }

    /**
     * SetViewValue.
     *
     * @param vi
     * @param value
     * @return boolean
     */
    public override bool SetViewValue(int vi, string value) {
        // Only trims and logs the value; no field is changed, and true is returned for any index.
        string TT = $"{TAG}/setViewValue";
        value = value.Trim();
        Tclog.D(TT, $"vi={vi} value={value}");
        return true;
    }

    /**
     * GetDataValueVi.
     *
     * @param vi
     * @return string
     */
    public string? GetDataValueVi(int vi) {
        string TT = $"{TAG}/getDataValueVi";
        Tclog.D(TT, $"vi={vi}");
        return null;
    }

    /**
     * IsModified.
     *
     * @param dataob
     * @return boolean
     */
    public bool IsModified(IDataob? dataob) {
        string TT = $"{TAG}/isModified";
        // The cast throws for a non-Theme argument. A null argument counts as modified and returns
        // true before any logging.
        var dbob = (Theme?)dataob;
        // dbob may be null
        if (dbob == null) {
            return true;
        }
        Tclog.D(TT, "x");

        ToLog(this, "viewob");
        ToLog(dbob, "dbdataob");
        // Fields are compared in FIELDNAMES order and the checks stop at the first mismatch; ix
        // counts the comparisons made, so ix - 1 indexes the differing field. Example: equal tid
        // and tname but a different tld stops with ix 3 and logs FIELDNAMES[2], "tld".
        bool same = true;
        int ix = 0;

        if (same) {
            same = tid == dbob.GetTid();
            ix++;
        }
        if (same) {
            // String Equals here is ordinal and case-sensitive, so names differing only in case
            // count as modified.
            same = tname.Equals(dbob.GetTname());
            ix++;
        }
        if (same) {
            same = tld == dbob.GetTld();
            ix++;
        }
        if (same) {
            same = tbcolor == dbob.GetTbcolor();
            ix++;
        }
        if (same) {
            same = tblight == dbob.GetTblight();
            ix++;
        }
        if (same) {
            same = ttcolor1 == dbob.GetTtcolor1();
            ix++;
        }
        if (same) {
            same = ttlight1 == dbob.GetTtlight1();
            ix++;
        }
        if (same) {
            same = ttcolor2 == dbob.GetTtcolor2();
            ix++;
        }
        if (same) {
            same = ttlight2 == dbob.GetTtlight2();
            ix++;
        }
        if (same) {
            same = tfcolor1 == dbob.GetTfcolor1();
            ix++;
        }
        if (same) {
            same = tflight1 == dbob.GetTflight1();
            ix++;
        }
        if (same) {
            same = tfcolor2 == dbob.GetTfcolor2();
            ix++;
        }
        if (same) {
            same = tflight2 == dbob.GetTflight2();
            ix++;
        }
        if (same) {
            same = tacolor == dbob.GetTacolor();
            ix++;
        }
        if (same) {
            same = talight == dbob.GetTalight();
            ix++;
        }

        if (!same) {
            Tclog.D(TT, FIELDNAMES[ix - 1] + " Is different");
        }
        else {
            Tclog.D(TT, "same");
        }
        // True means at least one field differs from dbob.
        return !same;
    }

    /**
     * GetSaveLine.
     *
     * @return string
     */
    public string GetSaveLine() {
        // Pairs value i of GetSaveValues with tag i of FIELDSEP under the line tag from
        // GetLineTagStr, so any change to the field order must be made in FIELDNAMES, FIELDSEP,
        // GetSaveValues and ParseDataLine together.
        return GetSaveLine(GetLineTagStr(), GetSaveValues(), FIELDSEP, 0);
    }

    /**
     * GetUpdateLine.
     *
     * @return string
     */
    public string GetUpdateLine() {
        // Update lines and, through GetRestoreLine, restore lines are identical to the save line.
        return GetSaveLine();
    }

    /**
     * GetRestoreLine.
     *
     * @return string
     */
    public string GetRestoreLine() {
        return GetUpdateLine();
    }

    /**
     * ParseDataLine.
     *
     * @param line
     */
    public void ParseDataLine(string line) {
        string TT = $"{TAG}/parseDataLine";
        // A line rejected by IsDataLineError leaves every field of the theme as it was.
        if (IsDataLineError(line)) {
            return;
        }
        // The first two characters of the line are skipped before splitting. Each field's first
        // character is its FIELDSEP tag, and GetLineFieldValue extracts its value.
        string[] fields = Tcstr.SplitI(line.Substring(2));
        foreach (var field in fields) {
            // field[0] throws IndexOutOfRangeException if the split yields an empty field string.
            char c = field[0];
            string value = GetLineFieldValue(field);
            switch (c) {
                case 'i':
                    // Each tag calls its own setter, so tags missing from the line leave those
                    // fields unchanged. Parsing into a new Theme therefore keeps the constructor
                    // defaults for any absent field.
                    SetTid(Tcint.GetInt(value, 0)); break;
                case 'o':
                    SetTname(value); break;
                case 'a':
                    SetTld(Tcint.GetInt(value, 0)); break;
                case 'b':
                    // The second argument to Tcint.GetInt matches the constructor's colour default
                    // for that field; every light field below uses 0 instead.
                    SetTbcolor(Tcint.GetInt(value, Colr.X_WHITE)); break;
                case 'c':
                    SetTblight(Tcint.GetInt(value, 0)); break;

                case 'd':
                    SetTtcolor1(Tcint.GetInt(value, Colr.X_GREEN)); break;
                case 'e':
                    SetTtlight1(Tcint.GetInt(value, 0)); break;
                case 'f':
                    SetTtcolor2(Tcint.GetInt(value, Colr.X_BLACK)); break;
                case 'g':
                    SetTtlight2(Tcint.GetInt(value, 0)); break;

                case 'h':
                    SetTfcolor1(Tcint.GetInt(value, Colr.X_GREEN)); break;
                case 'j':
                    SetTflight1(Tcint.GetInt(value, 0)); break;
                case 'k':
                    SetTfcolor2(Tcint.GetInt(value, Colr.X_GRAY)); break;
                case 'l':
                    SetTflight2(Tcint.GetInt(value, 0)); break;

                case 'm':
                    SetTacolor(Tcint.GetInt(value, Colr.X_RED)); break;
                case 'n':
                    SetTalight(Tcint.GetInt(value, 0)); break;
                default:
                    // An unknown tag is logged together with the whole line and skipped, and
                    // parsing continues with the next field.
                    Tclog.E(TT, "illegal field id " + line); 
                    break;
            }
        }
        ToLog(this, "parsed");
    }

    /**
     * IsOk.
     *
     * @return boolean
     */
    public override bool IsOk() {
        // No field is validated: the error state is cleared and then read back.
        ErrorClear();
        return !IsError();
    }

    /**
     * ErrorGetMessages.
     *
     */
    public override List<string>? ErrorGetMessages() {
        return null;
    }

    /**
     * ToLog.
     *
     */
    public void ToLog() {
        ToLog(this);
    }

    /**
     * Manage.
     *
     */
    public bool IsCurrent() {
        // A theme is current when its tid equals the theme id that the company settings return
        // from GetStid.
        return CompanySet.GetInstance().GetSettings().GetStid() == tid;
    }

    /**
     * GetNextTname.
     *
     * @return string
     */
    public string GetNextTname() {
        // The name is the localized "light" or "dark" word followed by the id. For example, tid 3
        // with THEME_DARK gives S.Get("dark") + " 3". Any tld other than THEME_LIGHT takes the
        // dark word.
        return (tld == THEME_LIGHT ? S.Get("light") : S.Get("dark")) + " " + tid;
    }

    //----------------------- GET/SET
    /**
     * GetTid.
     *
     * @return int
     */
    public int GetTid() {
        return tid;
    }

    /**
     * GetTname.
     *
     * @return string
     */
    public string GetTname() {
        return tname;
    }

    /**
     * GetTld.
     *
     * @return int
     */
    public int GetTld() {
        return tld;
    }

    public bool IsThemeLight() {
        return tld == THEME_LIGHT;
    }

    /// <summary>
    /// Tests for THEME_DARK exactly, so a tld that is neither constant is neither light nor dark
    /// here, while GetNextTname still names it dark.
    /// </summary>
    public bool IsThemeDark() {
        return tld == THEME_DARK;
    }

    /**
     * GetTbcolor.
     *
     * @return int
     */
    public int GetTbcolor() {
        return tbcolor;
    }

    /**
     * GetTblight.
     *
     * @return int
     */
    public int GetTblight() {
        return tblight;
    }

    /**
     * GetTtcolor1.
     *
     * @return int
     */
    public int GetTtcolor1() {
        return ttcolor1;
    }

    /**
     * GetTtlight1.
     *
     * @return int
     */
    public int GetTtlight1() {
        return ttlight1;
    }

    /**
     * GetTtcolor2.
     *
     * @return int
     */
    public int GetTtcolor2() {
        return ttcolor2;
    }

    /**
     * GetTtlight2.
     *
     * @return int
     */
    public int GetTtlight2() {
        return ttlight2;
    }

    /**
     * GetTfcolor1.
     *
     * @return int
     */
    public int GetTfcolor1() {
        return tfcolor1;
    }

    /**
     * GetTflight1.
     *
     * @return int
     */
    public int GetTflight1() {
        return tflight1;
    }

    /**
     * GetTfcolor2.
     *
     * @return int
     */
    public int GetTfcolor2() {
        return tfcolor2;
    }

    /**
     * GetTflight2.
     *
     * @return int
     */
    public int GetTflight2() {
        return tflight2;
    }

    /**
     * GetTacolor.
     *
     * @return int
     */
    public int GetTacolor() {
        return tacolor;
    }

    /**
     * GetTalight.
     *
     * @return int
     */
    public int GetTalight() {
        return talight;
    }

    /**
     * SetTid.
     *
     * @param tid
     */
    public void SetTid(int tid) {
        this.tid = tid;
    }

    /**
     * SetTname.
     *
     * @param tname
     */
    public void SetTname(string tname) {
        // Only the name goes through Tcstr.GetEntryStr; every other setter stores its argument
        // unchecked.
        this.tname = Tcstr.GetEntryStr(tname);
    }

    /**
     * SetTld.
     *
     * @param tld
     */
    public void SetTld(int tld) {
        this.tld = tld;
    }

    /**
     * SetTbcolor.
     *
     * @param tbcolor
     */
    public void SetTbcolor(int tbcolor) {
        this.tbcolor = tbcolor;
    }

    /**
     * SetTblight.
     *
     * @param tblight
     */
    public void SetTblight(int tblight) {
        this.tblight = tblight;
    }

    /**
     * SetTtcolor1.
     *
     * @param ttcolor1
     */
    public void SetTtcolor1(int ttcolor1) {
        this.ttcolor1 = ttcolor1;
    }

    /**
     * SetTtlight1.
     *
     * @param ttlight1
     */
    public void SetTtlight1(int ttlight1) {
        this.ttlight1 = ttlight1;
    }

    /**
     * SetTtcolor2.
     *
     * @param ttcolor2
     */
    public void SetTtcolor2(int ttcolor2) {
        this.ttcolor2 = ttcolor2;
    }

    /**
     * SetTtlight2.
     *
     * @param ttlight2
     */
    public void SetTtlight2(int ttlight2) {
        this.ttlight2 = ttlight2;
    }

    /**
     * SetTfcolor1.
     *
     * @param tfcolor1
     */
    public void SetTfcolor1(int tfcolor1) {
        this.tfcolor1 = tfcolor1;
    }

    /**
     * SetTflight1.
     *
     * @param tflight1
     */
    public void SetTflight1(int tflight1) {
        this.tflight1 = tflight1;
    }

    /**
     * SetTfcolor2.
     *
     * @param tfcolor2
     */
    public void SetTfcolor2(int tfcolor2) {
        this.tfcolor2 = tfcolor2;
    }

    /**
     * SetTflight2.
     *
     * @param tflight2
     */
    public void SetTflight2(int tflight2) {
        this.tflight2 = tflight2;
    }

    /**
     * SetTacolor.
     *
     * @param tacolor
     */
    public void SetTacolor(int tacolor) {
        this.tacolor = tacolor;
    }

    /**
     * SetTalight.
     *
     * @param talight
     */
    public void SetTalight(int talight) {
        this.talight = talight;
    }

    /**
     * GetViewLabel.
     *
     * @param vi
     * @return string
     */
    public string GetViewLabel(int vi) {
        // Returns "?" for any index, since the theme has no view labels.
        return "?";
    }

    /**
     * SaveCopyToDb.
     *
     */
    public void SaveCopyToDb() {

    }
}

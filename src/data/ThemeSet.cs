/*
 * Keeps the application's themes as a set of Theme records stored in themeset.dat in the database
 * folder. Insert adds a theme and re-sorts the set, GetNextTid derives a new id from the last
 * theme in the list, and Save rewrites the file from the lines that AddSaveLines collects.
 * GetMenuList builds one menu entry per theme and ticks the one whose id matches the settings.
 */
namespace draterel.data;
using draterel.util;

/**
 * $Id: 16bb0d6b3a934a5f63235ef1e57388f06a5610b4 $
 * File: "themeset.dat"
 * @desc see <project_root>/android/src/data/*[TCT]*.java
 */
public class ThemeSet : BaseDataobSet, IDataobSet {
    private const string TAG = "ThemeSet";

    /**
     * ThemeSet.
     */
    public ThemeSet()
        : base(BaseDataob.DOTYPE_THEME, null) {
    }

    /**
     * GetCopy.
     *
     * @return ThemeSet
     */
    public new ThemeSet GetCopy() {
        // Copies the set within the context of its parent company by calling GetCopy(company).
        return GetCopy(GetParentCompany());
    }

    /**
     * GetCopy.
     *
     * @param company
     * @return ThemeSet
     */
    public new ThemeSet GetCopy(Company? company) {
        return (ThemeSet)(GetCopy(company, this, new ThemeSet()));
    }

    /**
     * Insert.
     *
     * @param theme
     */
    public void Insert(Theme theme) {
        Tclog.D(TAG + "/insert", "x");
        // Sorting after each put keeps the list in sort-key order, which is where GetNextTid reads
        // the last theme.
        PutActivityNoError(theme);
        Sort();
    }

    /**
     * GetNextTid.
     *
     * @return int
     */
    public int GetNextTid() {
        // Adds one to the tid of the last element; for example, a last theme with tid 5 gives 6.
        return ((Theme)Lst()).GetTid() + 1;
    }

    /**
     * Renumber.
     *
     * @param  
     */
    public override void Renumber() {
    }

    /**
     * SetDerivedFields.
     *
     * @param  
     */
    public override void SetDerivedFields() {

    }

    /**
     * GetThemeSetFileName.
     *
     * @return string
     */
    public string GetThemeSetFileName() {
        return AppConfig.dbDirStr + Tcp.DS + "themeset.dat";
    }

    //--------------------------------------------------- DB
    /**
     * Save.
     *
     * @param
     */
    public void Save() {
        Tclog.D("ThemeSet/save", "x");
        string TT = $"{TAG}/save";
        var lineList = new List<string>();
        AddSaveLines(lineList);
        // The whole file is rewritten from the collected lines.
        Tcfile.WriteDbFile(GetThemeSetFileName(), lineList);
        Tclog.D(TT, $"- wrote {lineList.Count} lines to {GetThemeSetFileName()}");
    }

    //--------------------------------------------------- MANAGE

    /**
     * GetMenuList.
     *
     * @param
     * @return List<string>
     */
    public List<string> GetMenuList() {
        var ls = new List<string>();
        Settings settings = CompanySet.GetInstance().GetSettings();
        var tlist = GetList();
        foreach (Theme theme in tlist) {
            string s = $"{theme.GetTid()} {theme.GetTname()}";
            // "&#10003;" is the HTML entity for a check mark; for example, theme 2 named Dark,
            // when current, gives "2 Dark &#10003;".
            if (settings.GetStid() == theme.GetTid()) {
                s += " &#10003;";
            }
            ls.Add(s);
        }
        return ls;
    }

}

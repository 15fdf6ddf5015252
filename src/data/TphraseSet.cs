/*
 * Holds the translated phrases of every language in one set, stored in tphraseset.dat. Save
 * replaces the current language's entries with the user values from a PhraseSet while keeping
 * every other language. ExportCsvAll writes one CSV line per label known to S for a given
 * language, and ImportCsv merges such lines into the TphraseSet held by CompanySet, which need not
 * be this instance. Both Save and ImportCsv end by sorting and writing through
 * CompanySet.SaveFileTphraseSet.
 */
namespace draterel.data;
using System.Text;
using draterel.activity;
using draterel.util;

/**
 * $Id: 5ba171c0ffbb92a54388c4173a6e236b0929fd44 $
 * set of all tclerk phrases
 * 
 * @desc see <project_root>/android/src/data/*[TCT]*.java
 * File: "tphraseset.dat"
 */
public class TphraseSet : BaseDataobSet, IDataobSet {
    private const string TAG = "TphraseSet";

    /**
     * TphraseSet.
     */
    public TphraseSet()
        : base(BaseDataob.DOTYPE_PHRASE, null) {
        SetLimitDebug(true);
    }

    /**
     * Renumber.
     *
     * @param  
     */
    public override void Renumber(){
    }

    /**
     * SetDerivedFields.
     *
     * @param 
     */
    public override void SetDerivedFields(){
    }

    /**
     * GetPhraseSetFileName.
     *
     * @return string
     */
    public string GetPhraseSetFileName() {
        return AppConfig.dbDirStr + Tcp.DS + "tphraseset.dat";
    }

    //--------------------------------------------------- PUT/GET
    /**
     * Save.
     *
     * @param phraseSet
     */
    public void Save(PhraseSet phraseSet){
        string TT = $"{TAG}/save";
        Tclog.D(TT, $"x size={GetSize()}");
        var currlang = CompanySet.GetInstance().GetSettings().GetSlc();
        Tclog.D(TT, $"currlang={currlang}");

        string key;
        string value;

        // remove current lang from set
        List<Tphrase> saveTphraseArr = new List<Tphrase>();
        // Phrases of other languages are set aside before Clear empties the set, so only the
        // current language is rebuilt.
        foreach (Tphrase tphrase in GetList()) {
            if (tphrase.IsLang(currlang)) {
                continue;
            }
            saveTphraseArr.Add(tphrase);
        }
        Clear();

        // add new values for current lang
        foreach (Phrase phrase in phraseSet.GetList()) {
            // Only phrases for which IsPuvalue holds become Tphrase entries; the others leave no
            // entry for the current language.
            if (phrase.IsPuvalue()) {
                key = phrase.GetPkey();
                value = phrase.GetPuvalue();

                Tphrase tphrase = new Tphrase();
                tphrase.SetTlang(currlang);
                tphrase.SetTkey(key);
                tphrase.SetTvalue(value);
                PutPop(tphrase);
            }
        }

        // merge save tphraseset with current
        foreach (var tphrase in saveTphraseArr) {
            // The kept phrases of other languages are put back after the new ones, and Sort then
            // restores key order.
            PutPop(tphrase);
        }
        Sort();

        CompanySet.GetInstance().SaveFileTphraseSet();
        Tclog.D(TT, $"- size={GetSize()}");
    }

    //--------------------------------------------------- IMP-EXP
    /**
     * ExportCsvAll.
     *
     * @param fname
     * @param lang
     * @return string
     */
    public virtual string ExportCsvAll(string fname, string lang)
    {
        string TT = $"{TAG}/ExportCsvAll";
        var fpath = AppConfig.repDirStr + Tcp.DS + fname;

        var lineList = new List<string>();
        var salist = S.GetFields();
        string sdelim = CompanySet.GetInstance().GetSettings().GetSdelim();
        foreach (var sa in salist) {
            // Each label name from S is looked up as lang-name. When no translation is stored, the
            // line is built from the language, the name and the value S gives, joined by the
            // settings' delimiter.
            Tphrase? ob = (Tphrase?)Get(lang + "-" + sa.GetName());
            if (ob != null) {
                lineList.Add(ob.GetCsvLine());
            } else {
                // wasn't yet added in phrases
                lineList.Add(lang + sdelim + sa.GetName() + sdelim + sa.GetValue());
            }
        }

        // The file goes to the report folder, which is then opened for the user.
        Tcfile.WriteLines(fpath, lineList, false);
        Tclog.D(TT, $"wrote {fpath}");
        Tcsystem.OpenFolder(AppConfig.repDirStr, fpath);
        return fpath;
    }

    /**
     * ImportCsv.
     *
     * @param activity
     * @param fpath
     * @return bool
     */
    public bool ImportCsv(IActivityob activity, string fpath)
    {
        string TT = $"{TAG}/ImportCsv";
        Tclog.D(TT, "x");
        var lineList = Tcfile.ReadLines(fpath);
        TphraseSet phraseSet = CompanySet.GetInstance().GetTphraseSet();
        Tclog.D(TT, $"processing {lineList.Count} lines");
        int ix = 0;
        foreach(string line in lineList) {
            ix++;
            // Lines shorter than six characters and lines starting with "#" are skipped; ix still
            // counts them, so reported line numbers match the file.
            if (line.Length < 6 || line.StartsWith("#")) {
                continue;
            }
            Tclog.D(TT, $"{ix} {line}");
            // csv fmt: lang,key,value
            string[] fields = Tcstr.Splitcsv(line);
            // Exactly three columns are required. The first bad line stops the import, and entries
            // already changed or added stay in the set in memory, unsorted and unsaved.
            if (fields.Length != 3) {
                activity.AddError(new string[] { "#line", $"{ix}", "#illegal" });
                Tclog.E(TT, $"line {ix} fields.Length={fields.Length} line={line}");
                return false;
            }
            // Rebuilds the CSV fields as a data line with the g, i and v tags that
            // Tphrase.ParseDataLine expects; "en,save,Save" becomes "p gen|isave|vSave".
            StringBuilder parsb = new StringBuilder();
            parsb.Append("p ");
            parsb.Append("g" + fields[0]);
            parsb.Append("|i" + fields[1]);
            parsb.Append("|v" + fields[2]);
            Tclog.D(TT, "parseline=" + parsb.ToString());

            // Parse
            Tphrase tphrase = new Tphrase();
            tphrase.ParseDataLine(parsb.ToString());
            tphrase.ToLog();
            if (tphrase.IsError()) {
                activity.AddError(new string[] { "#line", $"{ix}", tphrase.GetErrorMessages() });
                return false;
            }
            Tphrase? dbob = (Tphrase?)phraseSet.Get(tphrase.GetMapKey());

            // An existing entry for the same language and key has only its text replaced.
            if (dbob != null) { // update
                dbob.SetTvalue(tphrase.GetTvalue());
                Tclog.D(TT, $"updated: {tphrase.GetTvalue()}");
            } else {
                // A new phrase whose text equals S's value for its key is not stored, since it
                // matches the default.
                var engValue = S.Get(tphrase.GetTkey());// default from source
                if (engValue != null && engValue.Equals(tphrase.GetTvalue())) {
                    Tclog.D(TT, $"already ok: {engValue}");
                } else {
                    phraseSet.PutPop(tphrase);
                    Tclog.D(TT, $"added: {engValue}");
                }
            }
        }
        phraseSet.Sort();
        phraseSet.SetDerivedFields();
        CompanySet.GetInstance().SaveFileTphraseSet();
        Tclog.D(TT, "-");
        return true;
    }
}

/*
 * Holds one translated label: a language code, a phrase key and its text, keyed by the language
 * and key joined with a hyphen. A new phrase takes its language from the current settings.
 * SetViewValue lets only the text be edited, and IsOk requires that text to be non-empty. Save
 * lines tag the three fields g, i and v in FIELDNAMES order, and ParseDataLine reads them back
 * through setters that pass each value through Tcstr.GetEntryStr and lowercase the language. IsOld
 * checks whether the shared phrase set already holds the same key.
 */
namespace draterel.data;
using System.Buffers;
using draterel.activity;
using draterel.util;


/**
 * $Id: fcfb6d7d3266cd3a2e2d196ec99f96473ae5faa1 $
 * @desc see <project_root>/android/src/data/*[TCT]*.java
 * Label text in local language
 */
public class Tphrase : BaseDataob, IDataob {
    private const string TAG = "Tphrase";

    /// <summary>
    /// View indexes 0 to 2 follow the order of both VIEWFIELDNAMES and labels.
    /// </summary>
    public const int vi_plang = 0;
    public const int vi_pkey = 1;
    public const int vi_pvalue = 2;

    //------------------------------- Popwin
    public static string[] labels;
    /// <summary>
    /// Labels are resolved through S.Get when this runs, so GetViewLabel only works after
    /// InitLabels has been called.
    /// </summary>
    public static string[] InitLabels() {
        labels = new string[] {
            S.Get("plang"), S.Get("pkey"), S.Get("pvalue")
        };
        return labels;
    }

    public static readonly string[] VIEWFIELDNAMES = new string[]{
        "tlang", "tkey", "tvalue"
    };

    //------------------------------- Saved Data
    public static readonly string[] FIELDNAMES = VIEWFIELDNAMES;
    //--- FIELDNAMES with non View Fields too

    private static readonly string[] FIELDSEP = new string[]{
        "g", "i", "v"
    };

    //------------------------------- Database Record/Commit Fields
    /** primary key */
    private string tlang;
    /// <summary>
    /// tkey together with tlang forms the sort and map key.
    /// </summary>
    private string tkey;
    private string tvalue;

    //----------------------- MANAGE
    /**
     * Phrase.
     */
    public Tphrase()
        : base(BaseDataob.DOTYPE_PHRASE, null) {
        // The language defaults to the code returned by the company settings' GetSlc at
        // construction time; key and text start empty.
        tlang = CompanySet.GetInstance().GetSettings().GetSlc();
        tkey = "";
        tvalue = "";

    }

    /**
     * GetCopy.
     *
     * @return IDataob
     */
    public IDataob GetCopy(Company? company)
    {
        // The company argument is unused. The initializer sets fields directly and bypasses the
        // setters, so tlang is copied as stored, without being lowercased again.
        return new Tphrase() {
            tlang = tlang,
            tkey = tkey,
            tvalue = tvalue,
        };
    }

    /**
     * GetCopy.
     *
     * @return IDataob
     */
    public IDataob GetCopy(){
        // Delegates to GetCopy(company) with the parent company.
        return GetCopy(GetParentCompany());
    }

    /**
     * SetFrom.
     *
     * @param dataob
     */
    public void SetFrom(IDataob dataob){
        // The cast throws for any type other than Tphrase, and a null argument fails on the first
        // field read.
        var source = (Tphrase)dataob;
        tlang = source.tlang;
        tkey = source.tkey;
        tvalue = source.tvalue;
    }

    /**
     * GetSortKey.
     *
     * @return string
     */
    public string GetSortKey(){
        // The key is the language, a hyphen, then the phrase key: "en" and "save" give "en-save".
        return tlang + "-" + tkey;
    }

    /**
     * GetMapKey.
     *
     * @return string
     */
    public string GetMapKey(){
        return GetSortKey();
    }

    /**
     * GetMapKey.
     *
     * @param lang
     * @param key
     * @return string
     */
    public static string GetMapKey(string lang, string key){
        // Builds the same format as GetSortKey from separate strings; TphraseSet.ExportCsvAll
        // builds this string inline for its lookups.
        return lang + "-" + key;
    }

    /**
     * IsOld.
     *
     * @return boolean
     */
    public bool IsOld(){
        // True when the TphraseSet held by CompanySet already has an entry under this phrase's
        // key.
        var dbphraseset = CompanySet.GetInstance().GetTphraseSet();
        var ob = dbphraseset.Get(this.GetMapKey());
        return ob != null;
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
        // The order here must match FIELDSEP: g for tlang, i for tkey, v for tvalue.
        return new string[] {
            tlang,
            tkey,
            tvalue
        };
    }

    /**
     * GetCsvValues.
     *
     * @return string[]
     */
    public override string[] GetCsvValues(){
        // CSV columns are language, key and text, the three-column layout that
        // TphraseSet.ImportCsv reads back.
        return new string[] {
            tlang,
            tkey,
            tvalue
        };
    }

    /**
     * GetViewValue.
     *
     * @param vi
     * @return string
     */
    public string GetViewValue(int vi){
        return GetDataValueVi(vi);
    }

    /**
     * SetViewValue.
     *
     * @param vi
     * @param value
     * @return boolean
     */
    public override bool SetViewValue(int vi, string value){
        string TT = $"{TAG}/setViewValue";
        value = value.Trim();
        Tclog.D(TT, $"vi={vi} value={value}");
        switch (vi) {
            // Only the text can be edited through the view. Language and key stay fixed, and any
            // other index is logged as an error, while true is still returned.
            case vi_pvalue:
                tvalue = Tcstr.GetEntryStr(value);
                break;
            default:
                Tclog.E(TT, $"illegal vi={vi}");
                break;
        }
        return true;
    }

    /**
     * GetDataValueVi.
     *
     * @param vi
     * @return string
     */
    public string? GetDataValueVi(int vi){
        string TT = $"{TAG}/getDataValueVi";
        Tclog.D(TT, $"vi={vi}");
        // An unknown index logs an error and falls through to return null.
        switch (vi) {
            case vi_plang: {
                return tlang;
            }
            case vi_pkey: {
                return tkey;
            }
            case vi_pvalue: {
                return tvalue;
            }
            default: {
                Tclog.E(TT, $"illegal vi={vi}");
                break;
            }
        }
        return null;
    }
 
    /**
     * IsModified.
     *
     * @param dataob
     * @return boolean
     */
    public bool IsModified(IDataob? dataob){
        string TT = $"{TAG}/isModified";
        var dbob = (Tphrase?)dataob;
        // dbob may be null
        if (dbob == null) {
            return true;
        }
        Tclog.D(TT, "x");

        ToLog(this, "viewob");
        ToLog(dbob, "dbdataob");
        bool same = true;
        int ix = 0;

        // The checks stop at the first differing field, and ix - 1 then indexes FIELDNAMES. For
        // example, equal languages but different keys give ix 2 and log "tkey".
        if (same) {
            same = tlang.Equals(dbob.GetTlang());
            ix++;
        }
        if (same) {
            same = tkey.Equals(dbob.GetTkey());
            ix++;
        }
        if (same) {
            same = tvalue.Equals(dbob.GetTvalue());
            ix++;
        }

        if (!same) {
            Tclog.D(TT, $"{FIELDNAMES[ix-1]} Is different in pkey={tkey}");
        }
        else {
            Tclog.D(TT, "same");
        }
        return !same;
    }

    /**
     * GetSaveLine.
     *
     * @return string
     */
    public string GetSaveLine(){
        // Tags come from FIELDSEP by position against GetSaveValues.
        return GetSaveLine(GetLineTagStr(), GetSaveValues(), FIELDSEP, 0);
    }


    /**
     * GetUpdateLine.
     *
     * @return string
     */
    public string GetUpdateLine(){
        return GetSaveLine();
    }

    /**
     * GetRestoreLine.
     *
     * @return string
     */
    public string GetRestoreLine(){
        return GetUpdateLine();
    }

    /**
     * ParseDataLine.
     *
     * @param line
     */
    public void ParseDataLine(string line){
        string TT = $"{TAG}/parseDataLine";
        // A line rejected by IsDataLineError leaves the phrase unchanged.
        if (IsDataLineError(line)) {
            return;
        }
        // The two leading characters are skipped before splitting. TphraseSet.ImportCsv, for
        // example, builds "p gen|isave|vSave" for the CSV line "en,save,Save".
        string[] fields = Tcstr.SplitI(line.Substring(2));
        foreach (var field in fields) {
            char c = field[0];
            string value = GetLineFieldValue(field);
            switch (c) {
                case 'g':
                    SetTlang(value);
                    break;
                case 'i':
                    SetTkey(value);
                    break;
                case 'v':
                    SetTvalue(value);
                    break;
                default:
                    Tclog.E(TT, "illegal field id " + line);
                    break;
            }
        }
    }

    /**
     * IsOk.
     *
     * @return boolean
     */
    public override bool IsOk(){
        string TT = $"{TAG}/isOk";
        ErrorClear();
        // An empty text adds error 1; the language and key are not checked.
        if (Tcstr.IsEmpty(tvalue)) {
            ErrorAdd(1);
            Tclog.D(TT, $"pkey={tkey} pvalue Is empty");
        }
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
    public void ToLog(){
        ToLog(this);
    }

    //----------------------- GET/SET
    /**
     * GetTlang.
     *
     * @return string
     */
    public string GetTlang(){ 
        return tlang;
    }

    /**
     * GetTkey.
     *
     * @return string
     */
    public string GetTkey(){ 
        return tkey;
    }

    /**
     * GetTvalue.
     *
     * @return string
     */
    public string GetTvalue(){ 
        return tvalue;
    }

    /**
     * IsLang.
     *
     * @param lang
     * @return bool
     */
    public bool IsLang(string lang){
        // Compares exactly and case-sensitively while SetTlang lowercases, so the argument must be
        // lowercase to match a parsed or set language.
        return lang.Equals(tlang);
    }

    /**
     * SetTlang.
     *
     * @param lang
     */
    public void SetTlang(string lang){
        // The language is lowercased after GetEntryStr, so "EN" and "en" produce the same map key.
        tlang = Tcstr.GetEntryStr(lang).ToLower();
    }

    /**
     * SetTkey.
     *
     * @param key
     */
    public void SetTkey(string key){
        tkey = Tcstr.GetEntryStr(key);
    }

    /**
     * SetTvalue.
     *
     * @param value
     */
    public void SetTvalue(string value){
        tvalue = Tcstr.GetEntryStr(value);
    }

    /**
     * GetViewLabel.
     *
     * @param vi
     * @return string
     */
    public string GetViewLabel(int vi){
        // Indexes labels directly, so InitLabels must have run and vi must be 0 to 2, or this
        // throws.
        return labels[vi];
    }

    /**
     * SaveCopyToDb.
     *
     */
    public void SaveCopyToDb(){
    }
}

using System.Globalization;
using draterel.data;

namespace draterel.activity {
  /// <summary>
  /// String table. Texts are read from strings.xml (English) in AppConfig.iniDirStr, overlaid by
  /// strings-XX.xml of the chosen language and then by the user's translations (Tphrase).
  /// Reinit builds new tables and swaps the references, so readers on other threads see either
  /// the old or the new table.
  /// </summary>
  public static class S {
    private const string TAG = "S";
    private const string DEFLANG = "en";

    /// <summary>
    /// One translatable key with its text in the current language (user translations excluded).
    /// </summary>
    public class Field {
      private readonly string name;
      private readonly string value;

      public Field(string name, string value) {
        this.name = name;
        this.value = value;
      }

      public string GetName() {
        return name;
      }

      public string GetValue() {
        return value;
      }
    }

    /// <summary>English text of every key in strings.xml.</summary>
    private static volatile Dictionary<string, string> english = new Dictionary<string, string>();
    /// <summary>Translatable keys of strings.xml in file order, with the English text.</summary>
    private static volatile List<KeyValuePair<string, string>> fieldMap = new List<KeyValuePair<string, string>>();
    /// <summary>Translatable keys in file order, with the text of the current language.</summary>
    private static volatile List<Field> fields = new List<Field>();
    /// <summary>What Get answers: language texts overlaid by the user's translations.</summary>
    private static volatile Dictionary<string, string> effective = new Dictionary<string, string>();

    /// <summary>
    /// Reads the English strings. Runs before the settings are known.
    /// </summary>
    public static void Init() {
      string tag = TAG + "/Init";
      string fpath = GetFilePath(DEFLANG);
      var all = new Dictionary<string, string>();
      ReadFileToMap(fpath, all, true);
      var translatable = new Dictionary<string, string>();
      ReadFileToMap(fpath, translatable, false);

      english = all;
      fieldMap = new List<KeyValuePair<string, string>>(translatable);
      Build(all, null, "");
      Tclog.D(tag, "size=" + all.Count + " translatable=" + translatable.Count);
    }

    /// <summary>
    /// Rebuilds the texts for the language in the settings ("-" = system language if there is a
    /// strings file for it, else English), then applies the user's translations.
    /// </summary>
    public static void Reinit() {
      string tag = TAG + "/Reinit";
      CompanySet? companySet = CompanySet.GetInstance();
      string slc = companySet?.GetSettings()?.GetSlc() ?? DEFLANG;
      if (Tcstr.IsEmpty(slc)) {
        slc = DEFLANG;
      }
      slc = slc.ToLower();
      string lang = slc;
      if ("-".Equals(slc)) {
        string sys = CultureInfo.InstalledUICulture.TwoLetterISOLanguageName.ToLower();
        lang = File.Exists(GetFilePath(sys)) ? sys : DEFLANG;
      }
      Tclog.D(tag, "slc=" + slc + " lang=" + lang);

      var langMap = new Dictionary<string, string>(english);
      string fpath = GetFilePath(lang);
      if (!DEFLANG.Equals(lang) && File.Exists(fpath)) {
        var tranMap = new Dictionary<string, string>();
        ReadFileToMap(fpath, tranMap, true);
        foreach (var kv in tranMap) {
          // An empty translation would blank the text, so the English one stays.
          if (kv.Value.Length > 0) {
            langMap[kv.Key] = kv.Value;
          }
        }
      }
      // The user's translations are stored under the language as set (also "-"), as PhraseSet
      // and TphraseSet.Save use it.
      Build(langMap, companySet?.GetTphraseSet(), slc);
    }

    private static void Build(Dictionary<string, string> langMap, TphraseSet? tphraseSet, string tlang) {
      string tag = TAG + "/Build";
      var newFields = new List<Field>(fieldMap.Count);
      foreach (var kv in fieldMap) {
        newFields.Add(new Field(kv.Key, langMap.TryGetValue(kv.Key, out string? value) ? value : kv.Value));
      }

      var newEffective = new Dictionary<string, string>(langMap);
      int cnt = 0;
      if (tphraseSet != null) {
        foreach (IDataob ob in tphraseSet.GetList()) {
          if (ob is Tphrase tphrase && tphrase.IsLang(tlang) && Tcstr.IsNotEmpty(tphrase.GetTvalue())) {
            newEffective[tphrase.GetTkey()] = tphrase.GetTvalue();
            cnt++;
          }
        }
      }
      fields = newFields;
      effective = newEffective;
      Tclog.D(tag, "size=" + newEffective.Count + " user phrases=" + cnt);
    }

    private static string GetFilePath(string lang) {
      string fname = DEFLANG.Equals(lang) ? "strings.xml" : "strings-" + lang + ".xml";
      return AppConfig.iniDirStr + Tcp.DS + fname;
    }

    /// <summary>
    /// Text of key (one leading '#' is dropped). An unknown key is logged and returned as is.
    /// </summary>
    public static string Get(string key) {
      string k = key.StartsWith('#') ? key.Substring(1) : key;
      if (effective.TryGetValue(k, out string? value)) {
        return value;
      }
      Tclog.E(TAG + "/Get", "unknown key=" + k);
      return k;
    }

    /// <summary>
    /// One sentence from parts: "#key" parts are looked up, other parts are taken as they are.
    /// Joined with spaces, first letter capitalised.
    /// </summary>
    public static string GetMessage(params string[] parts) {
      var terms = new string[parts.Length];
      for (int i = 0; i < parts.Length; i++) {
        string part = parts[i] ?? "";
        terms[i] = part.Length > 1 && part[0] == '#' ? Get(part) : part;
      }
      return Tcstr.GetTitleFormat(terms);
    }

    public static string GetSaved() {
      return GetMessage("#saved");
    }

    public static string GetNotModified() {
      return GetMessage("#nomodif");
    }

    public static string GetCanceled() {
      return GetMessage("#canceled");
    }

    public static string GetDeleted() {
      return GetMessage("#deleted");
    }

    /// <summary>
    /// Data error text, e.g. "Data error in Settings".
    /// </summary>
    public static string GetDataError(string detail) {
      return GetMessage("#dataerror", detail);
    }

    /// <summary>
    /// Free licence limit text; what is "voucher" or "companyset" (both string keys).
    /// </summary>
    public static string GetLicError(string what) {
      return GetMessage("#licerror", "#" + what);
    }

    /// <summary>
    /// Translatable keys in strings.xml order with their current-language text.
    /// </summary>
    public static IReadOnlyList<Field> GetFields() {
      return fields;
    }

    /// <summary>
    /// Translatable keys in strings.xml order with their English text.
    /// </summary>
    public static IReadOnlyList<KeyValuePair<string, string>> GetFieldMap() {
      return fieldMap;
    }

    /// <summary>
    /// Language codes for the settings: "-" (system language), "en" and every XX of a
    /// strings-XX.xml in iniDirStr.
    /// </summary>
    public static string[] GetLangList() {
      string tag = TAG + "/GetLangList";
      var langs = new List<string>();
      if (Directory.Exists(AppConfig.iniDirStr)) {
        foreach (string file in Directory.GetFiles(AppConfig.iniDirStr, "strings-*.xml")) {
          string fn = Path.GetFileNameWithoutExtension(file);
          string lang = fn.Substring("strings-".Length);
          if (lang.Length > 0) {
            langs.Add(lang);
          }
        }
      }
      langs.Sort(StringComparer.Ordinal);
      langs.Insert(0, DEFLANG);
      langs.Insert(0, "-");
      Tclog.D(tag, string.Join(",", langs));
      return langs.ToArray();
    }

    /// <summary>
    /// Reads one strings file into map (later entries win): one &lt;string name="key"&gt;text&lt;/string&gt;
    /// a line. With all false, entries marked translatable="false" are left out.
    /// </summary>
    public static void ReadFileToMap(string fpath, Dictionary<string, string> map, bool all) {
      string tag = TAG + "/ReadFileToMap";
      if (!File.Exists(fpath)) {
        Tclog.E(tag, "cannot find " + fpath);
        return;
      }
      int cnt = 0;
      foreach (string line in Tcfile.ReadLines(fpath)) {
        string buf = line.Trim();
        if (!buf.StartsWith("<string")) {
          continue;
        }
        if (!all && buf.IndexOf("translatable=\"false\"") >= 0) {
          continue;
        }
        string[] strs = Tcstr.Splitc(buf, '"');
        if (strs.Length > 2) {
          int i = buf.IndexOf('>');
          int j = buf.IndexOf("</string>");
          // A text whose </string> is on another line is skipped.
          if (i > 0 && j > i) {
            map[strs[1]] = buf.Substring(i + 1, j - i - 1);
            cnt++;
          }
        }
      }
      Tclog.D(tag, fpath + " entries=" + cnt);
    }
  }
}

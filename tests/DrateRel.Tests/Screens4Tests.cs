/*
 * Exercises the maintenance jobs through App posts: local, cloud and emergency backups and
 * restores, settings such as language, password, port, delimiter, limits and encryption, themes,
 * phrase translation, the problem report and the admin functions. Menu and Maint reach a screen
 * from the main menu and check its pg field. SaveSettings posts a settings save, Infos and Errors
 * cut the message areas out of a page, and Row and NewBid find backup ids. Settings are shared by
 * all tests, so each test saves the old values and writes them back in a finally block. Several
 * tests wait just over a second so that a new backup gets an id of its own.
 */
using System.Net;
using System.Text.RegularExpressions;
using draterel;
using draterel.activity;
using draterel.data;

namespace DrateRel.Tests;

/// <summary>
/// Maintenance: backups, settings, themes, translations, problem report and admin, each job from
/// the main menu through the HTTP server. Every test puts back what it changes.
/// </summary>
public class Screens4Tests
{
  /// <summary>
  /// xUnit creates a new instance for each test, so App.Start runs before every test.
  /// </summary>
  public Screens4Tests()
  {
    App.Start();
  }

  /// <summary>
  /// Settings are fetched again on each call rather than kept, as after a save or restart the test
  /// reads them anew.
  /// </summary>
  static Settings Se() => CompanySet.GetInstance().GetSettings();

  /// <summary>Main menu, then the maintenance screen.</summary>
  static string Menu()
  {
    App.Open();
    string page = App.Post("acmaintenance");
    Assert.Equal("acmaintenance", App.Field("pg"));
    return page;
  }

  /// <summary>Main menu, then the maintenance screen, then its entry ac.</summary>
  static string Maint(string ac)
  {
    Menu();
    string page = App.Post(ac);
    // Backup actions (acbk... and managebk) all land on the acsbackstore page; every other action
    // lands on the page of its own name.
    Assert.Equal(ac.StartsWith("acbk") || ac == "managebk" ? "acsbackstore" : ac, App.Field("pg"));
    return page;
  }

  /// <summary>Saves settings as the form does: the password fields are always posted.</summary>
  static string SaveSettings(params (string key, string value)[] fields)
  {
    Maint("acsettings");
    var all = fields.ToList();
    // When the caller gives no password, both password fields are posted as the form shows them:
    // "*****" if a password is set, empty if not.
    if (!all.Any(f => f.key == "spassw1"))
    {
      string mask = Se().IsPassw() ? "*****" : "";
      all.Add(("spassw1", mask));
      all.Add(("spassw2", mask));
    }
    return App.Post("bbsave", all.ToArray());
  }

  /// <summary>Changes the active company's decimals through the company screen; returns the old value.</summary>
  static int ChangeDecimals()
  {
    int before = CompanySet.GetActiveCompany().GetCdecnum();
    App.Open();
    App.Post("accompany");
    // Toggles between 2 and 3: 2 becomes 3 and any other value becomes 2. The old value is
    // returned so a restore can be checked against it.
    App.Post("bbsave", ("cdecnum", before == 2 ? "3" : "2"));
    Assert.NotEqual(before, CompanySet.GetActiveCompany().GetCdecnum());
    return before;
  }

  static string Infos(string page)
  {
    // Singleline lets the message text span lines, and the lazy .*? stops at the first closing
    // div. A page without the div gives "".
    var m = Regex.Match(page, "<div id=\"infos\"[^>]*>(.*?)</div>", RegexOptions.Singleline);
    return m.Success ? m.Groups[1].Value : "";
  }

  static string Errors(string page)
  {
    var m = Regex.Match(page, "<div id=\"errors\"[^>]*>(.*?)</div>", RegexOptions.Singleline);
    return m.Success ? m.Groups[1].Value : "";
  }

  /// <summary>Row number of backup bid in the backup list.</summary>
  static string Row(string page, string bid)
  {
    // The row number sits in the bkrow-N id just before the bid span; it is returned as text for
    // the res- and del- actions.
    var m = Regex.Match(page, "id=\"bkrow-(\\d+)\"><span class=\"bkbid\">" + Regex.Escape(bid) + "</span>");
    Assert.True(m.Success, "backup " + bid + " not listed");
    return m.Groups[1].Value;
  }

  static string NewBid(string page)
  {
    // The backup id follows the "backup ok" message and has the form of four digits, two, two and
    // six, then "-W".
    var m = Regex.Match(Infos(page), Regex.Escape(S.GetMessage("#backup", "#ok")) + " (\\d{4}-\\d\\d-\\d\\d-\\d{6}-W)");
    Assert.True(m.Success, "no backup id in: " + Infos(page) + Errors(page));
    return m.Groups[1].Value;
  }

  [Fact]
  public void LocalBackupIsListedRestoredAndDeleted()
  {
    Thread.Sleep(1100); // backup ids have one second resolution
    string page = Maint("acbklocal");
    string bid = NewBid(page);
    // A local backup is a zip named after its id in the backup folder.
    string zip = Path.Combine(AppConfig.bkDirStr, bid + ".zip");
    Assert.True(File.Exists(zip), Infos(page) + " | " + string.Join(",", Directory.GetFiles(AppConfig.bkDirStr)));
    Assert.Contains(S.GetMessage("#device", "#backup"), page);
    Row(page, bid);

    // Decimals are changed after the backup, so the restore must bring the old value back.
    int before = ChangeDecimals();
    page = Maint("managebk");
    // The row is looked up again on the managebk page, because numbering there may differ from the
    // page that made the backup.
    page = App.Post("res-" + Row(page, bid));
    Assert.Contains(S.GetMessage("#restore", "#ok", bid), Infos(page));
    Assert.Equal(before, CompanySet.GetActiveCompany().GetCdecnum());

    page = App.Post("del-" + Row(page, bid));
    Assert.Contains(S.GetMessage("#deleted"), Infos(page));
    Assert.False(File.Exists(zip));
    // The info message still names the deleted backup, so that div is removed before checking the
    // list.
    Assert.DoesNotContain(bid, Regex.Replace(page, "<div id=\"infos\".*?</div>", "", RegexOptions.Singleline));
  }

  [Fact]
  public void CloudBackupNeedsFolderThenGoesIntoIt()
  {
    // A fresh cloud folder under the test root, with a random suffix.
    string cloud = Path.Combine(App.Root, "cloud-" + Guid.NewGuid().ToString("N")[..6]);
    Directory.CreateDirectory(cloud);
    string oldPath = Se().GetSbcloudbkpath();
    int oldPeriod = Se().GetSbcloudperiod();
    try
    {
      // With an empty cloud path, acbkcloud stays on the maintenance screen and shows a settings
      // error.
      SaveSettings(("sbcloudbkpath", ""));
      Menu();
      string page = App.Post("acbkcloud");
      Assert.Equal("acmaintenance", App.Field("pg"));
      Assert.Contains(S.GetMessage("#settings", "#cloud", "#backup", "#path", "#empty"), Errors(page));

      SaveSettings(("sbcloudbkpath", cloud), ("sbcloudperiod", "7"));
      Assert.Equal(cloud, Se().GetSbcloudbkpath());
      Thread.Sleep(1100);
      page = Maint("acbkcloud");
      string bid = NewBid(page);
      Assert.True(File.Exists(Path.Combine(cloud, bid + ".zip")));
      Assert.Contains(S.GetMessage("#cloud", "#backup"), page);
      int row = int.Parse(Row(page, bid));
      // Cloud rows are numbered after the device rows, so a cloud backup's row is above 0.
      Assert.True(row > 0, "cloud rows follow the device rows");
      page = App.Post("res-" + row);
      Assert.Contains(S.GetMessage("#restore", "#ok", bid), Infos(page));
    }
    finally
    {
      // The finally block puts back the old path and period even when an assertion failed.
      SaveSettings(("sbcloudbkpath", oldPath), ("sbcloudperiod", oldPeriod.ToString()));
    }
    Assert.Equal(oldPath, Se().GetSbcloudbkpath());
  }

  [Fact]
  public void EmergencyRestoreBringsDataBack()
  {
    Thread.Sleep(1100);
    CompanySet.GetInstance().GetBackstoreSet().EmergencyBackup(false); // of the data as it is now
    // The emergency id must be set after EmergencyBackup and must be listed on the maintenance
    // menu.
    string bid = CompanySet.GetInstance().GetBackstoreSet().GetEmergencyBid();
    Assert.NotNull(bid);
    int before = ChangeDecimals();
    string page = Menu();
    Assert.Contains(bid, page);
    page = App.Post("acreemg");
    Assert.Equal("acmaintenance", App.Field("pg"));
    // The emergency restore message names the zip file, not the bare id.
    Assert.Contains(S.GetMessage("#restore", "#ok", bid + ".zip"), Infos(page));
    Assert.Equal(before, CompanySet.GetActiveCompany().GetCdecnum());
  }

  [Fact]
  public void FinnishLanguageTurnsTheScreensFinnish()
  {
    var en = new Dictionary<string, string>();
    var fi = new Dictionary<string, string>();
    S.ReadFileToMap(Path.Combine(AppConfig.iniDirStr, "strings.xml"), en, false);
    S.ReadFileToMap(Path.Combine(AppConfig.iniDirStr, "strings-fi.xml"), fi, true);
    // Every English key must also have a Finnish string.
    Assert.Empty(en.Keys.Where(k => !fi.ContainsKey(k)));
    // No Finnish text may contain quotes, angle brackets, ampersands or the pipe character.
    Assert.Empty(fi.Where(kv => kv.Value.IndexOfAny("'\"<>&|".ToCharArray()) >= 0));

    string page = Maint("acsettings");
    // The settings page offers Finnish through a pcmc('slc', 'fi') call.
    Assert.Contains("pcmc('slc', 'fi')", page);
    try
    {
      page = SaveSettings(("slc", "fi"));
      Assert.Equal("fi", Se().GetSlc());
      Assert.Contains(">" + fi["settings"] + "<", page);
      // Going back shows the maintenance menu in Finnish, and opening the app shows the main menu
      // in Finnish.
      page = App.Post("tbback");
      Assert.Contains(fi["maintenance"], page);
      Assert.Contains(fi["restoreemg"], page);
      page = App.Open();
      Assert.Contains(fi["mainmenu"], page);
    }
    finally
    {
      // English is saved back even if an assertion failed, and the main menu is checked in English
      // afterwards.
      SaveSettings(("slc", "en"));
    }
    Assert.Contains(en["mainmenu"], App.Open());
  }

  [Fact]
  public void PasswordsMustMatchThenTheStartAsksForIt()
  {
    try
    {
      // Two different passwords make the save fail, and no password is set.
      string page = SaveSettings(("spassw1", "abc1"), ("spassw2", "abc2"));
      Assert.Contains(S.GetMessage("#lspassw", "#failed"), Errors(page));
      Assert.False(Se().IsPassw());

      page = SaveSettings(("spassw1", "abc1"), ("spassw2", "abc1"));
      Assert.True(Se().IsPassw());
      // After a matching save, the form shows the mask, not the password.
      Assert.Contains("value=\"*****\"", page);

      // With a password set, opening the app shows the login page; bbsave there posts the
      // password.
      App.Open();
      Assert.Equal("aclogin", App.Field("pg"));
      App.Post("bbsave", ("spassw", "abc1"));
      // the login returns to the screen that asked for it
      Assert.NotEqual("aclogin", App.Field("pg"));
      if (App.Field("pg") != "acsettings")
      {
        App.Post("tbback");
        App.Post("acmaintenance");
        App.Post("acsettings");
      }
      // a salted hash: the same password again is stored another way
      string first = Se().GetSpassw();
      // Saving the same password again must store a different value; empty fields then remove the
      // password and the app opens straight to the main menu.
      App.Post("bbsave", ("spassw1", "abc1"), ("spassw2", "abc1"));
      Assert.NotEqual(first, Se().GetSpassw());
      App.Post("bbsave", ("spassw1", ""), ("spassw2", ""));
      Assert.False(Se().IsPassw());
      App.Open();
      Assert.Equal("acmain", App.Field("pg"));
    }
    finally
    {
      // Clears the password directly through Settings if the test stopped while one was set.
      if (Se().IsPassw())
      {
        Se().SetSpassw("");
        Se().Save();
      }
    }
  }

  [Fact]
  public void PortDelimiterAndBackupLimitsAreSavedAndCancelRestoresThem()
  {
    var s = Se();
    // All values this test changes are kept, so the finally block can write them back.
    var old = (port: s.GetSnport(), delim: s.GetSdelim(), lp: s.GetSblocperiod(), ls: s.GetSblocsizemax(),
      ln: s.GetSblocnummax(), cp: s.GetSbcloudperiod(), mail: s.GetSuemail());
    try
    {
      string page = SaveSettings(("snport", "8491"), ("sdelim", ":"), ("sblocperiod", "3"),
        ("sblocsizemax", "200"), ("sblocnummax", "20"), ("sbcloudperiod", "2"));
      Assert.Equal("", Errors(page));
      s = Se();
      Assert.Equal((8491, ":", 3, 200, 20, 2), (s.GetSnport(), s.GetSdelim(), s.GetSblocperiod(),
        s.GetSblocsizemax(), s.GetSblocnummax(), s.GetSbcloudperiod()));
      // The settings file keeps fields between pipes with a leading letter, so port 8491 shows as
      // "|o8491|" and the delimiter ":" as "|d:|".
      string line = File.ReadAllText(s.GetSettingFileName());
      Assert.Contains("|o8491|", line);
      Assert.Contains("|d:|", line);

      // A failed save leaves the typed values on the form; cancel brings back the saved ones.
      page = App.Post("bbsave", ("suemail", "typed@example.com"), ("spassw1", "x"), ("spassw2", "y"));
      Assert.Contains("typed@example.com", page);
      Assert.Equal(old.mail, Se().GetSuemail());
      // Cancel reports "not modified" and shows the saved values again, port 8491 included.
      page = App.Post("bbcancel");
      Assert.Contains(S.GetNotModified(), Infos(page));
      Assert.DoesNotContain("typed@example.com", page);
      Assert.Contains("value=\"8491\"", page);

      // "|" can't split the saved line: it reads back after a restart and the next CSV export uses it
      SaveSettings(("sdelim", "|"));
      App.Restart();
      Assert.Equal("|", Se().GetSdelim());
      App.Open();
      App.Post("accompany");
      // menu-0 on the company screen exports company.csv, whose first line must contain the new
      // delimiter.
      App.Post("menu-0");
      Assert.Contains("|", File.ReadAllLines(Path.Combine(AppConfig.repDirStr, "company.csv"))[0]);
    }
    finally
    {
      // Every changed value is saved back, email included.
      SaveSettings(("snport", old.port.ToString()), ("sdelim", old.delim), ("sblocperiod", old.lp.ToString()),
        ("sblocsizemax", old.ls.ToString()), ("sblocnummax", old.ln.ToString()), ("sbcloudperiod", old.cp.ToString()),
        ("suemail", old.mail));
    }
    Assert.Equal(old.port, Se().GetSnport());
    Assert.Equal(old.delim, Se().GetSdelim());
  }

  [Fact]
  public void EncryptedDataFilesReadBackAfterRestart()
  {
    string hed = CompanySet.GetActiveCompany().GetHedStr();
    try
    {
      // The check mark turns encryption on and "-" turns it off. With it on, no .dat file is left
      // and the company set and settings are kept as .enc files.
      SaveSettings(("sencrypt", "\u2713"));
      Assert.True(Se().IsSencrypt());
      Assert.Empty(Directory.GetFiles(AppConfig.dbDirStr, "*.dat"));
      Assert.Contains(Directory.GetFiles(AppConfig.dbDirStr), f => f.EndsWith("companyset.enc"));
      Assert.Contains(Directory.GetFiles(AppConfig.dbDirStr), f => f.EndsWith("settings.enc"));

      // stop the program and start it again on the same folder
      App.Restart(TcApplication.form!.Closing);
      Assert.True(Se().IsSencrypt());
      // After the restart the company heading must still show, so the encrypted files were read
      // back.
      Assert.Contains(hed, App.Open());
      string page = Maint("acsettings");
      // The stored check mark shows in the form as the entity &#10003;.
      Assert.Contains("name=\"sencrypt\" id=\"sencrypt\" value=\"&#10003;\"", page);
    }
    finally
    {
      SaveSettings(("sencrypt", "-"));
    }
    Assert.False(Se().IsSencrypt());
    // Turning encryption off removes every .enc file from the data folder.
    Assert.Empty(Directory.GetFiles(AppConfig.dbDirStr, "*.enc"));
    Assert.Contains(hed, App.Open());
  }

  [Fact]
  public void EncryptionOnAndOffKeepsAFileWhoseOtherFormCannotBeWritten()
  {
    // Takes the data files of other companies than the active one; the test needs at least two.
    var others = CompanySet.GetInstance().GetList().Cast<Company>()
      .Where(c => c != CompanySet.GetActiveCompany()).Select(c => c.GetDataFileName()).ToList();
    string x = others[0], y = others[1];
    string[] xlines = File.ReadAllLines(x), ylines = File.ReadAllLines(y);
    string xenc = Path.ChangeExtension(x, ".enc"), yenc = Path.ChangeExtension(y, ".enc");
    try
    {
      // a folder in the way of the other form makes that write fail
      Directory.CreateDirectory(xenc);
      SaveSettings(("sencrypt", "\u2713"));
      Directory.Delete(xenc);
      // x's encrypted form could not be written, so its plain file stays unchanged; y got its .enc
      // file.
      Assert.Equal(xlines, File.ReadAllLines(x));
      Assert.True(File.Exists(yenc));

      // A folder named like y's plain file blocks turning it back, so y's .enc file is kept.
      Directory.CreateDirectory(y);
      SaveSettings(("sencrypt", "-"));
      Directory.Delete(y);
      Assert.True(File.Exists(yenc));
    }
    finally
    {
      if (Directory.Exists(xenc)) Directory.Delete(xenc);
      if (Directory.Exists(y)) Directory.Delete(y);
      // Encryption is switched on and then off, so every file ends in plain form, checked against
      // the lines read at the start.
      SaveSettings(("sencrypt", "\u2713"));
      SaveSettings(("sencrypt", "-"));
    }
    Assert.Empty(Directory.GetFiles(AppConfig.dbDirStr, "*.enc"));
    Assert.Equal(xlines, File.ReadAllLines(x));
    Assert.Equal(ylines, File.ReadAllLines(y));
  }

  static string BodyBackground(string page)
  {
    // Takes the background colour of the first body rule in the page styles; no match gives "".
    return Regex.Match(page, "body \\{[^}]*?background-color: ([^;]+);").Groups[1].Value;
  }

  [Fact]
  public void ThemeIsAddedChangedSavedUsedOnEveryPageAndDeleted()
  {
    int oldTid = Se().GetStid();
    string oldBg = BodyBackground(App.Open());
    Maint("actheme");
    string page = App.Post("bbins");
    // bbins must offer a pcmc('ins', '1') choice before ins-0 and ins-5 are posted to create the
    // theme.
    Assert.Contains("pcmc('ins', '1')", page);
    App.Post("ins-0");
    page = App.Post("ins-5");
    // The new theme's id is read from the id row of the form; it is at least 3.
    int tid = int.Parse(Regex.Match(page, "<td>" + S.Get("id") + "</td><td>(\\d+)</td>").Groups[1].Value);
    Assert.True(tid >= 3);
    try
    {
      // boxc-0-7 picks colour 7, which the page marks with an X and the save stores as the theme's
      // tbcolor.
      page = App.Post("boxc-0-7");
      Assert.Contains("onclick=\"sbmnc('boxc-0-7');\">X</div>", page);
      page = App.Post("bbsave", ("tname", "Test theme"));
      Assert.Contains(S.GetSaved(), Infos(page));
      var theme = (Theme)CompanySet.GetInstance().GetThemeSet().Get(Theme.GetMapKey(tid));
      Assert.Equal("Test theme", theme.GetTname());
      Assert.Equal(7, theme.GetTbcolor());

      // saved but not in use: the pages keep the colours of the theme in use
      string row = Regex.Match(page, "pcmc\\('menu', '(\\d+)'\\)\">" + tid + " Test theme").Groups[1].Value;
      // A saved theme not yet chosen leaves the page colours as they were; choosing its menu row
      // makes it the settings theme.
      Assert.Equal(oldBg, BodyBackground(App.Open()));
      Maint("actheme");
      App.Post("menu-" + row);
      Assert.Equal(tid, Se().GetStid());
      string bg = BodyBackground(App.Open());
      Assert.NotEqual(oldBg, bg);
      // The new background also shows on the settings and problem screens.
      Assert.Equal(bg, BodyBackground(Maint("acsettings")));
      Assert.Equal(bg, BodyBackground(Maint("acproblem")));
    }
    finally
    {
      page = Maint("actheme");
      // The old theme is chosen again, then bbfwd steps through the themes, at most 20 times,
      // until the new one is shown, and bbdel deletes it.
      string row = Regex.Match(page, "pcmc\\('menu', '(\\d+)'\\)\">" + oldTid + " ").Groups[1].Value;
      page = App.Post("menu-" + row);
      for (int i = 0; i < 20 && !page.Contains("<td>" + tid + "</td>"); i++)
        page = App.Post("bbfwd");
      page = App.Post("bbdel");
    }
    Assert.Equal("", Errors(page));
    // The theme set no longer has the id, and the old theme and background are back.
    Assert.Null(CompanySet.GetInstance().GetThemeSet().Get(Theme.GetMapKey(tid)));
    Assert.Equal(oldTid, Se().GetStid());
    Assert.Equal(oldBg, BodyBackground(App.Open()));
  }

  [Fact]
  public void PhraseIsTranslatedSavedExportedAndImported()
  {
    string english = S.Get("vouchers");
    string page = Maint("acphrase");
    // The row number comes from the lrow-N action of the row whose value is the English text.
    string row = Regex.Match(page, "sbm\\('lrow-(\\d+)'\\)\"><div id=\"lvalue\"[^>]*>" + english + "</div>").Groups[1].Value;
    Assert.NotEqual("", row);
    page = App.Post("lrow-" + row);
    Assert.Contains("id=\"evalue\">" + english + "<", page);

    // cancel asks once, then drops the unsaved text
    App.Post("pok", ("uvalue", "Dropped text"));
    Assert.Contains(S.GetMessage("#confirmcancel", "#redo"), Infos(App.Post("bbcancel", ("uvalue", "Dropped text"))));
    Assert.Contains(S.GetCanceled(), Infos(App.Post("bbcancel", ("uvalue", "Dropped text"))));

    page = App.Post("lrow-" + row);
    // pok marks the row with a check mark before the save stores the new text.
    page = App.Post("pok", ("uvalue", "My vouchers"));
    Assert.Contains("&#10003; My vouchers", page);
    page = App.Post("bbsave", ("uvalue", "My vouchers"));
    Assert.Contains(S.GetSaved(), Infos(page));
    App.Post("tbback");
    // The second step back reaches a page that uses the new text.
    Assert.Contains(">My vouchers<", App.Post("tbback"));

    Maint("acphrase");
    // menu-0 exports the translated phrases; menu-1 exports all of them, at least one line per key
    // in the field map.
    App.Post("menu-0", ("uvalue", ""));
    Assert.Contains("my vouchers", File.ReadAllText(Path.Combine(AppConfig.repDirStr, "tphrase.csv")).ToLower());
    App.Post("menu-1", ("uvalue", ""));
    Assert.True(File.ReadAllLines(Path.Combine(AppConfig.repDirStr, "tphraseall.csv")).Length >= S.GetFieldMap().Count);

    string csv = Path.Combine(App.Root, "phrases.csv");
    // The import line is language, key and English text joined by the settings delimiter, which
    // puts the original text back.
    File.WriteAllText(csv, "en" + Se().GetSdelim() + "vouchers" + Se().GetSdelim() + english + "\n");
    page = App.Post("menu-2", ("uvalue", ""));
    // menu-2 shows the fpath input for the file to import.
    Assert.Matches("<div >\\s*<input name=\"fpath\"", page);
    page = App.Post("import", ("fpath", csv), ("uvalue", ""));
    Assert.Equal("", Errors(page));
    App.Post("tbback");
    Assert.Contains(">" + english + "<", App.Post("tbback"));
    // After the import, S.Get returns the English text again.
    Assert.Equal(english, S.Get("vouchers"));
  }

  [Fact]
  public void ProblemReportTurnsDebugOnAndZipsTheLog()
  {
    string zip = Tclog.GetDebugFileZipPath();
    // The log is closed and the old zip deleted, so the zip checked later must come from this run.
    if (Tclog.IsOpen())
      Tclog.Close();
    File.Delete(zip);
    string page = Maint("acproblem");
    Assert.Contains(S.Get("debugoff"), page);
    Assert.Contains(AppConfig.EMAIL_TO_BUGREPORT, page);

    // bdebug toggles the debug log; turning it off leaves the zip file behind.
    page = App.Post("bdebug");
    Assert.True(Tclog.IsOpen());
    Assert.Contains(S.Get("debugon"), page);
    page = App.Post("bdebug");
    Assert.False(Tclog.IsOpen());
    Assert.Contains(S.Get("debugoff"), page);
    Assert.True(File.Exists(zip));

    // bsend and bsturl only copy to the clipboard and report that in the info area.
    page = App.Post("bsend");
    Assert.Contains(S.Get("copytocb"), Infos(page));
    page = App.Post("bsturl");
    Assert.Contains(S.GetMessage("#copytocb"), Infos(page));
    foreach (string ac in new[] { "bwebhelp", "blochelp", "bhow" })
    {
      page = App.Post(ac);
      Assert.Equal("acproblem", App.Field("pg"));
      Assert.Equal("", Errors(page));
    }
    // menu-0 opens the log with trace on; bdebug closes it again, and trace is switched off by
    // hand.
    App.Post("menu-0");
    Assert.True(Tclog.IsOpen() && Tclog.traceOn);
    App.Post("bdebug");
    Assert.False(Tclog.IsOpen());
    Tclog.traceOn = false;
  }

  /// <summary>
  /// The admin screen works on the source tree AppConfig.SRCROOT (HOME/apps-core/draterel, with
  /// activity, data, ... and assets side by side) and writes into HOME/temp and HOME/Temp. Where
  /// that tree does not exist, a stand-in copy of this repository is put there for the test.
  /// </summary>
  [Fact]
  public void AdminFindsKeysTranslatesAndConverts()
  {
    string repo = AppContext.BaseDirectory;
    // Walks up from the test binaries until a folder with src/activity is found.
    while (!Directory.Exists(Path.Combine(repo, "src", "activity")))
      repo = Path.GetDirectoryName(repo.TrimEnd(Path.DirectorySeparatorChar))!;
    string home = Tcp.GetDrive();
    var made = new List<string>();
    // Records the highest folder it had to create, so the finally block removes only what the test
    // made.
    void Make(string dir)
    {
      string top = dir;
      while (!Directory.Exists(Path.GetDirectoryName(top)))
        top = Path.GetDirectoryName(top)!;
      if (!Directory.Exists(dir))
      {
        made.Add(top);
        Directory.CreateDirectory(dir);
      }
    }
    // Copies the files of one folder, not its subfolders, overwriting any already there.
    void Copy(string from, string to)
    {
      Directory.CreateDirectory(to);
      foreach (string f in Directory.GetFiles(from))
        File.Copy(f, Path.Combine(to, Path.GetFileName(f)), true);
    }
    bool standIn = !Directory.Exists(AppConfig.SRCROOT);
    if (standIn)
    {
      Make(AppConfig.SRCROOT);
      foreach (string d in new[] { "activity", "data", "http", "report", "tpl", "util" })
        Copy(Path.Combine(repo, "src", d), Path.Combine(AppConfig.SRCROOT, d));
      Copy(Path.Combine(repo, "assets", "tpl"), Path.Combine(AppConfig.SRCROOT, "assets", "tpl"));
      Copy(Path.Combine(repo, "assets", "init"), Path.Combine(AppConfig.SRCROOT, "assets", "init"));
    }
    // Output folders for the converted strings and for the copy made by bgtoutputapp.
    Make(Path.Combine(home, "temp", "tc"));
    Make(Path.Combine(home, "Temp", "draterel", "assets", "init"));
    string init = Path.Combine(AppConfig.SRCROOT, "assets", "init");
    string zz = Path.Combine(init, "strings-zz.xml");
    string yy = Path.Combine(AppConfig.iniDirStr, "strings-yy.xml");
    string tempFi = Path.Combine(home, "temp", "strings-fi.xml"); // Translate writes its copy there
    // A strings-fi.xml already in temp is kept; one made by this test is deleted afterwards.
    bool hadTempFi = File.Exists(tempFi);
    if (Tclog.IsOpen())
      Tclog.Close();
    try
    {
      Maint("acproblem");
      // Turning on the debug log makes the later bstrings run leave its StringsUnusedKeys entry in
      // debug.log.
      App.Post("bdebug");
      Maint("acadmin");
      Assert.Contains("Admin functions", App.Page);
      string page = App.Post("bstrings");
      Assert.Equal("acadmin", App.Field("pg"));
      Assert.Equal("", Errors(page));

      // translate: strings-zz.xml is rewritten in the order of strings.xml, without unknown keys
      var en = new Dictionary<string, string>();
      S.ReadFileToMap(Path.Combine(init, "strings.xml"), en, false);
      var lines = new List<string> { "<?xml version=\"1.0\" encoding=\"utf-8\"?>", "<resources>",
        "    <string name=\"zzunknown\">x</string>" };
      // The keys are written in reverse order, after an unknown key, so the translate step has
      // both order and extra keys to fix.
      lines.AddRange(en.Keys.Reverse().Select(k => "    <string name=\"" + k + "\">zz " + k + "</string>"));
      lines.Add("</resources>");
      File.WriteAllLines(zz, lines);
      page = App.Post("btranslate");
      Assert.Equal("", Errors(page));
      var back = File.ReadAllLines(zz).Where(l => l.Contains("<string")).ToList();
      // The rewritten file must hold the English keys in strings.xml order, with zzunknown gone.
      Assert.Equal(en.Keys.Select(k => "    <string name=\"" + k + "\">zz " + k + "</string>"), back);

      // machine translation steps: input to the clipboard, output from it, append, convert
      page = App.Post("bgtinput");
      Assert.Equal("", Errors(page));
      // bgtoutput rebuilds strings-zz.xml from the clipboard as a complete XML file; bgtoutputapp
      // then writes its copy under Temp/draterel.
      App.Post("bgtoutput", ("lang", "zz"));
      Assert.StartsWith("<?xml", File.ReadAllText(zz));
      Assert.EndsWith("</resources>", File.ReadAllText(zz));
      App.Post("bgtoutputapp", ("langapp", "zz"));
      Assert.True(File.Exists(Path.Combine(home, "Temp", "draterel", "assets", "init", "strings-zz.xml")));

      // A straight apostrophe in yy must come out as a typographic one in the converted copy.
      File.WriteAllLines(yy, new[] { "<?xml version=\"1.0\" encoding=\"utf-8\"?>", "<resources>",
        "    <string name=\"accept\">It's ok</string>", "</resources>" });
      page = App.Post("bgtconv");
      Assert.Equal("", Errors(page));
      Assert.Contains("It\u2019s ok", File.ReadAllText(Path.Combine(home, "temp", "tc", "strings-yy.xml")));
    }
    finally
    {
      if (Tclog.IsOpen())
        Tclog.Close();
      File.Delete(yy);
      File.Delete(zz);
      if (!hadTempFi)
        File.Delete(tempFi);
      File.Delete(Path.Combine(home, "temp", "tc", "strings-yy.xml"));
      File.Delete(Path.Combine(home, "Temp", "draterel", "assets", "init", "strings-zz.xml"));
      // Removes the folders this test created, with everything inside them.
      foreach (string d in made)
        Directory.Delete(d, true);
    }
    string log = File.ReadAllText(Path.Combine(AppConfig.debDirStr, "debug.log"));
    // debug.log must hold the unused keys entry for "accept".
    Assert.Contains("ActivityAdmin/StringsUnusedKeys accept:", log);
  }
}

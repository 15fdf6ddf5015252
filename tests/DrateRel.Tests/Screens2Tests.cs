/*
 * Drives the company, account and voucher screens through the running server the way their pages
 * do: each step posts an action name and form fields through App.Post, then checks the returned
 * page, fields read back through App.Field, and the in-memory CompanySet, AccountSet and
 * VoucherSet the screen changed. Companies are picked through the picker by their index in
 * CompanySet's list. For the voucher screen, Form rebuilds the whole posted form from the current
 * page, and Entries turns a voucher into a string so two vouchers can be compared. The tests share
 * the company data, so each restores names, deleted rows and the active company before ending,
 * several in finally blocks.
 */
using System.Text.RegularExpressions;
using draterel.activity;
using draterel.data;

namespace DrateRel.Tests;

/// <summary>
/// Company picker and company screen, account search and account screen, voucher screen and
/// voucher search, driven through the HTTP server as the pages do. Every test starts at the main
/// menu and leaves the demo company active with its data as it found it.
/// </summary>
public class Screens2Tests
{
  /// <summary>
  /// Counts literal occurrences; Regex.Escape makes characters such as parentheses in the needle
  /// match themselves.
  /// </summary>
  static int Count(string page, string what) => Regex.Matches(page, Regex.Escape(what)).Count;

  /// <summary>
  /// Returns the first capture group of the pattern in the last page, or an empty string when
  /// nothing matches.
  /// </summary>
  static string Grab(string pattern) => Regex.Match(App.Page, pattern).Groups[1].Value;

  static Company Active => CompanySet.GetActiveCompany();

  /// <summary>
  /// The picker's row index is the company's position in CompanySet's list, -1 when the key is
  /// absent.
  /// </summary>
  static int IndexOf(string companyKey) =>
    CompanySet.GetInstance().GetList().FindIndex(c => c.GetMapKey() == companyKey);

  /// <summary>From the company screen, picks the given company through the picker.</summary>
  static void PickOnCompanyScreen(string companyKey)
  {
    App.Post("tbsearch");
    Assert.Equal("acscompany", App.Field("pg"));
    // Picking a row returns to the company screen with that company active.
    App.Post("row-" + IndexOf(companyKey));
    Assert.Equal("accompany", App.Field("pg"));
    Assert.Equal(companyKey, Active.GetMapKey());
  }

  /// <summary>From the main menu, picks the given company through the picker.</summary>
  static void PickOnMainMenu(string companyKey)
  {
    App.Open();
    App.Post("cid");
    // The picker opened from the main menu goes back to the main menu after a row is picked.
    App.Post("row-" + IndexOf(companyKey));
  }

  // ---------------------------------------------------------------- companies

  [Fact]
  public void CompanyPickerMakesPickedCompanyActiveOnEveryScreen()
  {
    App.Open();
    string demo = Active.GetMapKey();
    Company other = CompanySet.GetInstance().GetList().Cast<Company>().First(c => c.GetMapKey() != demo);

    // The account search of the voucher screen is used once before the switch.
    App.Post("acvoucher2");
    // The account search is opened here so that later the test can check that it switches to the
    // newly picked company's accounts instead of the set it used first; two backs return to the
    // main menu.
    App.Post("beanum", Form());
    App.Post("tbback");
    App.Post("tbback");

    string page = App.Post("cid");
    Assert.Equal("acscompany", App.Field("pg"));
    foreach (Company c in CompanySet.GetInstance().GetList())
      Assert.Contains(c.GetHedStr(), page);
    // The active company's heading is followed by the mark that singles it out in the list.
    Assert.Contains(Active.GetHedStr() + " &#10003;", page);

    page = App.Post("row-" + IndexOf(other.GetMapKey()));
    Assert.Equal("acmain", App.Field("pg"));
    Assert.Equal(other.GetMapKey(), Active.GetMapKey());
    Assert.Contains(other.GetHedStr(), page);
    Assert.Contains(other.GetHedStr2(), App.Post("acaccount"));
    App.Post("tbback");
    Assert.Contains(other.GetHedStr2(), App.Post("acvoucher2"));
    App.Post("beanum", Form());
    Assert.Equal("acsaccount", App.Field("pg"));
    // The account search's current set is the very AccountSet of the picked company.
    Assert.Same(other.GetAccountSet(), ((ActivityBase)ActivityManager.GetActivity("acsaccount")).GetCurrset());
    App.Post("tbback");
    Assert.Equal("acvoucher2", App.Field("pg"));
    App.Post("tbback");

    App.Post("cid");
    // Picks the demo company again so later tests start from it.
    App.Post("row-" + IndexOf(demo));
    Assert.Equal("acmain", App.Field("pg"));
    Assert.Equal(demo, Active.GetMapKey());
  }

  [Fact]
  public void PickingACompanyWhoseDataFileIsGoneGivesADataError()
  {
    App.Open();
    string demo = Active.GetMapKey();
    Company other = CompanySet.GetInstance().GetList().Cast<Company>().Last(c => c.GetMapKey() != demo);
    string file = other.GetDataFileName();
    // The data file is moved aside, not deleted, so the finally block can put it back.
    File.Move(file, file + ".keep");
    try
    {
      // DelPopulation is called on the other company before it is picked, so the missing file is
      // met on the pick.
      other.DelPopulation();
      PickOnMainMenu(other.GetMapKey());
      Assert.Equal(other.GetMapKey(), Active.GetMapKey());
      // The main menu then shows the data error text.
      Assert.Contains(S.Get("dataerror"), App.Open());
    }
    finally
    {
      CompanySet.GetInstance().ClearErrorMessage();
      // Moves the file back, overwriting if needed, after the error is cleared, then picks the
      // demo company and calls DelPopulation on the other company again, as before the pick.
      File.Move(file + ".keep", file, true);
      PickOnMainMenu(demo);
      other.DelPopulation();
    }
    Assert.Equal(demo, Active.GetMapKey());
  }

  [Fact]
  public void CompanyScreenBrowsesAndSavesPickedFormatsButNoEmptyName()
  {
    App.Open();
    string demo = Active.GetMapKey();
    var list = CompanySet.GetInstance().GetList();
    App.Post("accompany");
    Assert.Equal("accompany", App.Field("pg"));

    // Each browse action is paired with the list index it must reach: first gives 0, forward 1,
    // last Count-1, backward Count-2. With three companies that is 0, 1, 2, 1, 2, and every step
    // also changes the active company.
    foreach (var (ac, ix) in new[] { ("bbfst", 0), ("bbfwd", 1), ("bblst", list.Count - 1), ("bbbwd", list.Count - 2), ("bblst", list.Count - 1) })
    {
      App.Post(ac);
      Assert.Equal(list[ix].GetMapKey(), Grab("id=\"ckey\">([^<]*)<"));
      Assert.Equal(list[ix].GetMapKey(), Active.GetMapKey());
    }
    Company company = Active;
    // Browsing ended on the last company, which must not be the demo company with cid 0, so the
    // saves below touch another company.
    Assert.NotEqual(0, company.GetCid());
    string name = company.GetCname();
    char decsep = company.GetCdecsep();
    string datorder = company.GetCdatorder();

    // The decimal separator menu offers the apostrophe as the character itself.
    var decseps = Regex.Matches(App.Page, @"pcmc\('cdecsep', '([^']*)'\)").Select(m => m.Groups[1].Value).ToList();
    // The decimal separator menu offers exactly the point, the comma and the typographic
    // apostrophe, in that order.
    Assert.Equal(new[] { ".", ",", "’" }, decseps);
    Assert.Contains("pcmc('cdatorder', 'dmy')", App.Page);

    string page = App.Post("bbsave", ("cname", ""));
    Assert.Contains(S.GetMessage("#name", "#emptyerror"), page);
    // An empty name is refused and the stored company keeps its name.
    Assert.Equal(name, ((Company)CompanySet.GetInstance().Get(company.GetMapKey())).GetCname());

    // Posts the apostrophe exactly as the menu offers it; the stored separator must be that same
    // character.
    page = App.Post("bbsave", ("cname", "Renamed Ltd"), ("cdecsep", decseps[2]), ("cdatorder", "dmy"));
    Assert.Contains(S.GetSaved(), page);
    Company saved = (Company)CompanySet.GetInstance().Get(company.GetMapKey());
    Assert.Equal("Renamed Ltd", saved.GetCname());
    Assert.Equal('’', saved.GetCdecsep());
    Assert.Equal("dmy", saved.GetCdatorder());
    Assert.Equal("Renamed Ltd", App.Field("cname"));

    // Restores the name, separator and date order saved before.
    App.Post("bbsave", ("cname", name), ("cdecsep", decsep.ToString()), ("cdatorder", datorder));
    Assert.Equal(name, saved.GetCname());
    Assert.Equal(decsep, saved.GetCdecsep());

    // Browsing left another company active, so the demo company is picked back.
    PickOnCompanyScreen(demo);
  }

  [Fact]
  public void CompanyScreenInsertsNextYearAndDeletesIt()
  {
    App.Open();
    string demo = Active.GetMapKey();
    App.Post("accompany");
    App.Post("bblst");
    Company company = Active;
    Assert.NotEqual(0, company.GetCid());
    // The key the insert should offer: same cid, next year, for example cid 1 and year 2025 give
    // the key of cid 1 and 2026; no company may hold it yet.
    string newKey = Company.GetMapKey(company.GetCid(), company.GetCyear() + 1);
    Assert.Null(CompanySet.GetInstance().GetCompany(newKey));

    string page = App.Post("bbins");
    Assert.Contains("pcmc('ins', '" + newKey + "')", page);
    App.Post("ins-" + newKey);
    Company inserted = CompanySet.GetInstance().GetCompany(newKey);
    Assert.NotNull(inserted);
    Assert.Equal(newKey, Active.GetMapKey());
    Assert.Equal(newKey, Grab("id=\"ckey\">([^<]*)<"));
    // The inserted year takes the name of the company it was made from.
    Assert.Equal(company.GetCname(), inserted.GetCname());

    App.Post("bbdel");
    Assert.Null(CompanySet.GetInstance().GetCompany(newKey));
    // After deletion another company becomes active, so the demo is picked again below.
    Assert.NotEqual(newKey, Active.GetMapKey());

    PickOnCompanyScreen(demo);
    App.Post("tbback");
    Assert.Equal("acmain", App.Field("pg"));
    Assert.Equal(demo, Active.GetMapKey());
  }

  [Fact]
  public void CompanyMenuExportsCsvAndResetsDemoCompany()
  {
    App.Open();
    // The demo company has cid 0; its menu offers at least the entries 0 and 1.
    Assert.Equal(0, Active.GetCid());
    string page = App.Post("accompany");
    Assert.Contains("pcmc('menu', '1')", page);

    string csv = Path.Combine(AppConfig.repDirStr, "company.csv");
    File.Delete(csv);
    page = App.Post("menu-0");
    Assert.True(File.Exists(csv));
    Assert.Contains(csv, page);
    // The export holds one non-blank line per company and the page names the file's path.
    Assert.Equal(CompanySet.GetInstance().GetSize(), File.ReadAllLines(csv).Count(l => l.Trim().Length > 0));

    // The reset brings back the demo vouchers: the oldest one, removed here, returns.
    VoucherSet vouchers = Active.GetVoucherSet();
    Voucher oldest = (Voucher)vouchers.Lst();
    // Entries are recorded before the voucher is deleted straight from the set, so the reset can
    // be compared against them.
    string entries = Entries(oldest);
    vouchers.Del(oldest.GetMapKey());
    App.Post("menu-1");
    // After the reset the same key holds a voucher with the original note and entries.
    Voucher back = (Voucher)Active.GetVoucherSet().Get(oldest.GetMapKey());
    Assert.NotNull(back);
    Assert.Equal(oldest.GetVnote(), back.GetVnote());
    Assert.Equal(entries, Entries(back));
  }

  // ---------------------------------------------------------------- accounts

  const string SearchRow = "onclick=\"sbmnc('row-' + this.id";

  [Fact]
  public void AccountSearchFindsByNumberAndNamePrefixAndPicks()
  {
    App.Open();
    App.Post("acaccount");
    string page = App.Post("tbsearch");
    Assert.Equal("acsaccount", App.Field("pg"));
    AccountSet accounts = Active.GetAccountSet();
    // Without filters every account of the set, headers included, gets a search row.
    Assert.Equal(accounts.GetSize(), Count(page, SearchRow));

    // A number filter lists only account-type rows whose number starts with the given digits.
    var byNumber = accounts.GetList().Cast<Account>().Where(a => a.IsTypeAccount() && a.GetAnum().StartsWith("1")).ToList();
    page = App.Post("tbsearch", ("anum", "1"), ("aname", ""));
    Assert.NotEmpty(byNumber);
    Assert.Equal(byNumber.Count, Count(page, SearchRow));
    foreach (Account a in byNumber)
      Assert.Contains(a.GetAnum() + " " + a.GetAname(), page);

    // The name filter is a case-insensitive prefix: "BA" finds names starting "ba" in any case.
    var byName = accounts.GetList().Cast<Account>().Where(a => a.IsTypeAccount() && a.GetAname().ToLower().StartsWith("ba")).ToList();
    page = App.Post("tbsearch", ("anum", ""), ("aname", "BA"));
    Assert.NotEmpty(byName);
    Assert.Equal(byName.Count, Count(page, SearchRow));

    App.Post("row-0");
    Assert.Equal("acaccount", App.Field("pg"));
    // The first row of the name search is the first matching account in set order, and picking it
    // opens the account screen with it.
    Assert.Equal(byName[0].GetAnum(), App.Field("xnum"));
    Assert.Equal(byName[0].GetAname(), App.Field("aname"));
  }

  [Fact]
  public void AccountScreenBrowsesSavesButNoEmptyNameAndCancels()
  {
    App.Open();
    App.Post("acaccount");
    AccountSet accounts = Active.GetAccountSet();
    var list = accounts.GetList();
    // Screen rows are addressed by position in the set's list, so account 1100's index selects it.
    int ix = list.FindIndex(a => ((Account)a).GetAnum() == "1100");
    Account stored = (Account)accounts.Get("1100");
    string name = stored.GetAname();
    // Null view values become empty strings so they can be posted back unchanged at the end.
    string debit = stored.GetViewValue(Account.vi_adebit) ?? "";
    string credit = stored.GetViewValue(Account.vi_acredit) ?? "";
    int print = stored.GetAprint();

    App.Post("lrow-" + ix);
    Assert.Equal("1100", App.Field("xnum"));
    Assert.Equal(name, App.Field("aname"));

    string page = App.Post("bbsave", ("aname", ""));
    Assert.Contains(S.GetMessage("#name", "#emptyerror"), page);
    // An empty name is refused and the stored account keeps its name.
    Assert.Equal(name, stored.GetAname());

    page = App.Post("bbsave", ("aname", "Bank EUR"), ("adebit", "123.45"), ("acredit", "0"), ("aprint", "2"));
    Assert.Contains(S.GetSaved(), page);
    Assert.Equal("Bank EUR", stored.GetAname());
    Assert.Equal("123.45", stored.GetViewValue(Account.vi_adebit));
    Assert.Equal(2, stored.GetAprint());
    Assert.Equal("123.45", App.Field("adebit"));

    page = App.Post("bbcancel");
    // Canceling right after a save reports that nothing is modified.
    Assert.Contains(S.GetNotModified(), page);

    // Restores name, amounts and print value recorded at the start.
    App.Post("bbsave", ("aname", name), ("adebit", debit), ("acredit", credit), ("aprint", print.ToString()));
    Assert.Equal(name, stored.GetAname());
    Assert.Equal(debit, stored.GetViewValue(Account.vi_adebit));

    App.Post("bbfwd");
    // Forward shows the account that follows 1100 in the list, backward returns to 1100, and last
    // and first show the set's ends.
    Assert.Equal(((Account)list[ix + 1]).GetViewValue(Account.vi_xnum), App.Field("xnum"));
    App.Post("bbbwd");
    Assert.Equal("1100", App.Field("xnum"));
    App.Post("bblst");
    Assert.Equal(((Account)accounts.Lst()).GetAname(), App.Field("aname"));
    App.Post("bbfst");
    Assert.Equal(((Account)accounts.Fst()).GetAname(), App.Field("aname"));
  }

  [Fact]
  public void AccountScreenInsertsCancelsSavesAndDeletes()
  {
    App.Open();
    App.Post("acaccount");
    AccountSet accounts = Active.GetAccountSet();
    int size = accounts.GetSize();
    int ix = accounts.GetList().FindIndex(a => ((Account)a).GetAnum() == "1200");
    // Starts from account 1200 so the insert happens within the chart.
    App.Post("lrow-" + ix);

    string page = App.Post("bbins");
    Assert.Contains("pcmc('ins', 'A')", page);
    App.Post("ins-A");
    string offered = App.Field("xnum");
    // The insert offers a number not yet in the set; canceling leaves the set's size as it was.
    Assert.NotEqual("", offered);
    Assert.Null(accounts.Get(offered));
    page = App.Post("bbcancel");
    Assert.Contains(S.GetCanceled(), page);
    Assert.Equal(size, accounts.GetSize());

    App.Post("bbins");
    App.Post("ins-A");
    // Saving the inserted row under 1250 adds one account with the posted name.
    page = App.Post("bbsave", ("xnum", "1250"), ("aname", "Prepayments"), ("adebit", "0"), ("acredit", "0"), ("aprint", "1"), ("aspec", "0"));
    Assert.Contains(S.GetSaved(), page);
    Assert.Equal("Prepayments", ((Account)accounts.Get("1250")).GetAname());
    Assert.Equal(size + 1, accounts.GetSize());

    // The new account is in no voucher, so delete removes it.
    App.Post("bbdel");
    Assert.Null(accounts.Get("1250"));
    Assert.Equal(size, accounts.GetSize());

    // An account used in vouchers is kept.
    App.Post("lrow-" + accounts.GetList().FindIndex(a => ((Account)a).GetAnum() == "1000"));
    page = App.Post("bbdel");
    Assert.Contains(S.GetMessage("#nodel"), page);
    Assert.NotNull(accounts.Get("1000"));
  }

  // ---------------------------------------------------------------- vouchers

  /// <summary>
  /// The voucher form as the page posts it: every field with its shown value, then the given
  /// values. Yes/no fields are "-" or a sign on the page.
  /// </summary>
  static (string, string)[] Form(params (string key, string value)[] values)
  {
    // Every voucher field is taken from the current page, so a post keeps what the screen shows.
    var form = new Dictionary<string, string>();
    foreach (string key in new[] { "vdate", "vnote", "vrecur", "eanum", "edebit", "ecredit", "enote", "ceanum", "fvnum", "fvdate", "fvnote", "fvrecur" })
    {
      string v = App.Field(key);
      // Recurring flags show "-" when off and something else when on; anything but "-" is posted
      // as "on".
      form[key] = (key.EndsWith("recur") && v != "-") ? "on" : v;
    }
    foreach (var (key, value) in values)
      form[key] = value;
    return form.Select(kv => (kv.Key, kv.Value)).ToArray();
  }

  /// <summary>
  /// int.Parse throws when the page shows no voucher number, which fails the test.
  /// </summary>
  static int Vnum() => int.Parse(Grab("id=\"vnum\">([0-9]+)<"));

  static Voucher? FindVoucher(string vnote) =>
    Active.GetVoucherSet().GetList().Cast<Voucher>().FirstOrDefault(v => v.GetVnote() == vnote);

  static string Entries(Voucher v) => string.Join("; ", v.GetEntrySet().GetList().Cast<Entry>()
    .Select(e => e.GetEanum() + " " + e.GetEdebit() + "/" + e.GetEcredit() + " " + e.GetEnote()));

  [Fact]
  public void VoucherWithAddedAndDeletedRowsAndPickedAccountIsSavedThenDeleted()
  {
    App.Open();
    App.Post("acvoucher2");
    Assert.Equal("acvoucher2", App.Field("pg"));
    int size = Active.GetVoucherSet().GetSize();

    App.Post("bbins", Form());
    // A new voucher puts the focus on its date field, read from the page's focus script.
    Assert.Equal("vdate", Grab("getElementById\\('([a-z]+)'\\);\\s*if \\(e && e.focus\\)"));
    App.Post("eok", Form(("vnote", "Office supplies"), ("eanum", "6900"), ("edebit", "80"), ("ecredit", ""), ("enote", "paper"), ("ceanum", "")));
    Assert.Equal(2, Count(App.Page, "id=\"elrow-"));
    // After an entry is accepted the screen shows two entry rows and moves the focus to the
    // account field.
    Assert.Equal("eanum", Grab("getElementById\\('([a-z]+)'\\);\\s*if \\(e && e.focus\\)"));

    // Adding a row after row 1 makes three rows; deleting row 2 brings it back to two.
    App.Post("elpls-1", Form());
    Assert.Equal(3, Count(App.Page, "id=\"elrow-"));
    App.Post("eldel-2", Form());
    Assert.Equal(2, Count(App.Page, "id=\"elrow-"));

    // The account search opened from an entry row, filtered to 1000 and picked, returns 1000 into
    // that row while the voucher note typed earlier stays.
    App.Post("beanum", Form());
    Assert.Equal("acsaccount", App.Field("pg"));
    App.Post("tbsearch", ("anum", "1000"), ("aname", ""));
    App.Post("row-0");
    Assert.Equal("acvoucher2", App.Field("pg"));
    Assert.Equal("1000", App.Field("eanum"));
    Assert.Equal("Office supplies", App.Field("vnote"));

    // A credit of 80 balances the debit of 80, so the save succeeds and adds one voucher.
    string page = App.Post("bbsave", Form(("ecredit", "80"), ("enote", "cash"), ("ceanum", "")));
    Assert.Contains(S.GetSaved(), page);
    Assert.Equal(size + 1, Active.GetVoucherSet().GetSize());
    Voucher saved = FindVoucher("Office supplies");
    Assert.NotNull(saved);
    Assert.Equal("6900 8000/0 paper; 1000 0/8000 cash", Entries(saved));

    // Save leaves a new empty voucher; cancelling it shows the saved one, the newest.
    App.Post("bbcancel", Form());
    Assert.Equal(saved.GetVnum(), Vnum());
    // Deleting the saved voucher brings the set back to its starting size.
    page = App.Post("bbdel", Form());
    Assert.Contains(S.GetDeleted(), page);
    Assert.Equal(size, Active.GetVoucherSet().GetSize());
    Assert.Null(FindVoucher("Office supplies"));
  }

  [Fact]
  public void VoucherUnbalancedOrWithUnknownAccountIsRefused()
  {
    App.Open();
    App.Post("acvoucher2");
    int size = Active.GetVoucherSet().GetSize();
    App.Post("bbins", Form());
    App.Post("eok", Form(("vnote", "Unbalanced"), ("eanum", "6900"), ("edebit", "50"), ("ecredit", ""), ("ceanum", "")));

    // Debit 50 against credit 40 leaves a total of 10, which is refused and adds nothing.
    string page = App.Post("bbsave", Form(("eanum", "1000"), ("edebit", ""), ("ecredit", "40"), ("ceanum", "")));
    Assert.Contains(S.GetMessage("#totalofentries", "#nonzeroerror"), page);
    Assert.Equal(size, Active.GetVoucherSet().GetSize());

    // Account 9999 is not in the chart, and the refusal names it.
    page = App.Post("bbsave", Form(("eanum", "9999"), ("edebit", ""), ("ecredit", "10"), ("ceanum", "")));
    Assert.Contains(S.GetMessage("#account", "9999", "#is", "#illegal"), page);
    Assert.Equal(size, Active.GetVoucherSet().GetSize());

    // Canceling leaves no trace of the unsaved voucher.
    page = App.Post("bbcancel", Form());
    Assert.Contains(S.GetCanceled(), page);
    Assert.Equal(size, Active.GetVoucherSet().GetSize());
    Assert.Null(FindVoucher("Unbalanced"));
  }

  [Fact]
  public void VoucherScreenBrowsesCopiesAndExportsCsv()
  {
    App.Open();
    App.Post("acvoucher2");
    VoucherSet vouchers = Active.GetVoucherSet();
    int size = vouchers.GetSize();
    Voucher first = (Voucher)vouchers.Fst();

    // Each browse action is paired with the voucher it must show, where forward from the first is
    // whatever Fwd gives from its key.
    foreach (var (ac, expected) in new[] { ("bbfst", first), ("bbfwd", (Voucher)vouchers.Fwd(first.GetMapKey())),
      ("bbbwd", first), ("bblst", (Voucher)vouchers.Lst()), ("bbfst", first) })
    {
      App.Post(ac, Form());
      Assert.Equal(expected.GetVnum(), Vnum());
    }

    // Copying the first listed voucher opens a new voucher with its own number.
    App.Post("lpls-0", Form());
    int copyVnum = Vnum();
    Assert.NotEqual(first.GetVnum(), copyVnum);
    string page = App.Post("bbsave", Form());
    Assert.Contains(S.GetSaved(), page);
    Assert.Equal(size + 1, vouchers.GetSize());
    Voucher copy = vouchers.GetList().Cast<Voucher>().Single(v => v.GetVnum() == copyVnum);
    Assert.Equal(first.GetVnote(), copy.GetVnote());
    // The saved copy has the first voucher's note and entries.
    Assert.Equal(Entries(first), Entries(copy));

    // After the save the screen still shows the copy, so delete removes the copy and the set
    // returns to its size.
    Assert.Equal(copyVnum, Vnum());
    App.Post("bbdel", Form());
    Assert.Equal(size, vouchers.GetSize());
    Assert.DoesNotContain(vouchers.GetList().Cast<Voucher>(), v => v.GetVnum() == copyVnum);

    // The voucher export file is named after the active company's key.
    string csv = Path.Combine(AppConfig.repDirStr, "voucher-" + Active.GetMapKey() + ".csv");
    File.Delete(csv);
    page = App.Post("menu-0");
    Assert.True(File.Exists(csv));
    Assert.Contains(csv, page);
  }

  [Fact]
  public void VoucherRowsOfTheEditedVoucherApplyTheFormWithoutSaving()
  {
    App.Open();
    App.Post("acvoucher2");
    App.Post("bbfst", Form());
    Voucher first = (Voucher)Active.GetVoucherSet().Fst();
    string note = first.GetVnote(), entries = Entries(first);

    // a click on a row of the same voucher only applies the form
    string page = App.Post("lrow-1", Form(("vnote", "Row click")));
    Assert.DoesNotContain(S.GetSaved(), page);
    Assert.Equal("Row click", App.Field("vnote"));
    // The stored voucher keeps its note until a save.
    Assert.Equal(note, first.GetVnote());
    App.Post("bbcancel", Form());
    Assert.Equal(note, App.Field("vnote"));

    // an empty row added before the current one goes on a refused save, which renumbers the rows;
    // an entry accepted after that keeps the screen
    App.Post("elpls-0", Form());
    App.Post("elrow-2", Form());
    page = App.Post("bbsave", Form(("eanum", "9999")));
    Assert.Contains(S.GetMessage("#account", "9999", "#is", "#illegal"), page);
    // Account 1000 is accepted after the refusal and the voucher screen stays open.
    App.Post("eok", Form(("eanum", "1000")));
    Assert.Equal("acvoucher2", App.Field("pg"));
    App.Post("bbcancel", Form());
    // Canceling leaves the first voucher's entries as they were, since nothing was saved.
    Assert.Equal(entries, Entries(first));
  }

  [Fact]
  public void VouchersAreNotCopiedFromACompanyUsingAnAccountTheActiveOneLacks()
  {
    App.Open();
    string demo = Active.GetMapKey();
    // The company with cid 1 becomes the target and loses account 3000 for this test.
    Company target = CompanySet.GetInstance().GetList().Cast<Company>().First(c => c.GetCid() == 1);
    PickOnMainMenu(target.GetMapKey());
    Assert.Equal(target.GetMapKey(), Active.GetMapKey());
    AccountSet accounts = target.GetAccountSet();
    // The removed Account object is kept so the finally block can insert it back.
    Account sales = (Account)accounts.Get("3000");
    accounts.Del("3000");
    try
    {
      App.Post("acvoucher2");
      string before = string.Join("; ", target.GetVoucherSet().GetList().Cast<Voucher>().Select(Entries));
      // The copy picker lists every company but the active one, so row indexes count in that
      // shorter list.
      App.Post("menu-2");
      Assert.Equal("acscompany", App.Field("pg"));
      var listed = CompanySet.GetInstance().GetList().FindAll(c => c.GetMapKey() != target.GetMapKey());
      string page = App.Post("row-" + listed.FindIndex(c => c.GetMapKey() == demo));
      Assert.Equal("acvoucher2", App.Field("pg"));
      // The copy from the demo company is refused because its vouchers use account 3000, and the
      // target's vouchers stay as they were.
      Assert.Contains(S.GetMessage("#anum", "3000", "#notfound", "#fromvouchers"), page);
      Assert.Equal(before, string.Join("; ", target.GetVoucherSet().GetList().Cast<Voucher>().Select(Entries)));
      App.Post("tbback", Form());
    }
    finally
    {
      // Puts account 3000 back and makes the demo company active again.
      accounts.Insert(sales);
      PickOnMainMenu(demo);
    }
    Assert.Equal(demo, Active.GetMapKey());
  }

  [Fact]
  public void VoucherSearchFiltersJumpsYearsAndCopiesRecurringVoucher()
  {
    // One of these calls appears per listed voucher, so counting it counts vouchers.
    const string listed = "sbm('lpls-";
    App.Open();
    App.Post("acvoucher2");
    VoucherSet vouchers = Active.GetVoucherSet();
    var all = vouchers.GetList().Cast<Voucher>().ToList();
    int year = Active.GetCyear();

    // The newest voucher is made recurring on the voucher screen.
    App.Post("bbfst", Form());
    App.Post("bbsave", Form(("vrecur", "on")));
    // The first voucher in the set's list is the one just made recurring.
    Assert.True(all[0].IsVrecur());

    string page = App.Post("tbsearch", Form());
    Assert.Equal("acsvoucher2", App.Field("pg"));
    Assert.Equal(all.Count, Count(page, listed));

    // All filters empty and the recurring flag off, which lists every voucher.
    var none = new[] { ("fvnum", ""), ("fvdate", ""), ("fvnote", ""), ("fvrecur", "-") };
    (string, string)[] Filter(string key, string value) => none.Select(f => f.Item1 == key ? (key, value) : f).ToArray();

    page = App.Post("fgo", Filter("fvnum", "5"));
    // A number filter of 5 lists vouchers numbered 5 or less.
    Assert.Equal(all.Count(v => v.GetVnum() <= 5), Count(page, listed));
    page = App.Post("fgo", Filter("fvdate", "3-15"));
    // "3-15" is read as 15 March of the company's year and lists vouchers dated on or before it.
    Assert.Equal(all.Count(v => v.GetVdate() <= new DateTime(year, 3, 15)), Count(page, listed));
    // A day the month lacks is no date, so the date filter is dropped.
    page = App.Post("fgo", Filter("fvdate", "2-30"));
    Assert.Equal("", App.Field("fvdate"));
    page = App.Post("fgo", Filter("fvnote", "invoice"));
    // The note filter matches the voucher note or any entry's search note, ignoring case.
    Assert.Equal(all.Count(v => v.GetVnote().ToLower().Contains("invoice")
      || v.GetEntrySet().GetList().Cast<Entry>().Any(e => e.GetEnoteSearch().ToLower().Contains("invoice"))), Count(page, listed));

    // A month jump clears the filter and lists every voucher again, marking the one jumped to.
    page = App.Post("ffwd", Filter("fvnote", "invoice"));
    Assert.Equal(all.Count, Count(page, listed));
    Assert.Equal("", App.Field("fvnote"));
    Voucher target = all.First(v => v.GetVdate().Month != all[0].GetVdate().Month);
    // Rows count one per voucher plus one per entry; if two earlier vouchers have 2 and 3 entries,
    // the target starts at row 3 + 4 = 7.
    int row = all.TakeWhile(v => v != target).Sum(v => 1 + v.GetEntrySet().GetSize());
    Assert.Contains("getElementById('lrow-" + row + "')", page);

    Company prev = CompanySet.GetPrevYear(Active);
    Assert.NotNull(prev);
    page = App.Post("ybwd");
    // Year backward shows the previous year's company and all of its vouchers; year forward
    // returns.
    Assert.Equal((year - 1).ToString(), Grab("id=\"year\">([0-9]+)<"));
    Assert.Equal(prev.GetVoucherSet().GetSize(), Count(page, listed));
    App.Post("yfwd");
    Assert.Equal(year.ToString(), Grab("id=\"year\">([0-9]+)<"));

    page = App.Post("fgo", Filter("fvrecur", "on"));
    // Only the voucher made recurring above passes the recurring filter.
    Assert.Equal(1, Count(page, listed));

    // Copying the recurring voucher moves the recurring flag to the copy.
    App.Post("lpls-0");
    Assert.Equal("acvoucher2", App.Field("pg"));
    int copyVnum = Vnum();
    page = App.Post("bbsave", Form());
    Assert.Contains(S.GetSaved(), page);
    Voucher copy = vouchers.GetList().Cast<Voucher>().Single(v => v.GetVnum() == copyVnum);
    Assert.Equal(Entries(all[0]), Entries(copy));
    // After the copy is saved the original voucher is no longer recurring.
    Assert.False(((Voucher)vouchers.Get(all[0].GetMapKey())).IsVrecur());

    App.Post("bbdel", Form());
    Assert.Equal(all.Count, vouchers.GetSize());
    // Deleting the copy leaves the old count and no recurring voucher at all.
    Assert.DoesNotContain(vouchers.GetList().Cast<Voucher>(), v => v.IsVrecur());

    // The search keeps its filter; cleared, a picked row opens that voucher.
    App.Post("tbsearch", Form());
    App.Post("fgo", none);
    // The first voucher takes one row plus one per entry, so the next row index is the second
    // voucher's, which opens it.
    App.Post("lrow-" + (1 + all[0].GetEntrySet().GetSize()));
    Assert.Equal("acvoucher2", App.Field("pg"));
    Assert.Equal(all[1].GetVnum(), Vnum());
  }
}

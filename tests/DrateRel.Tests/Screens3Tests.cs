/*
 * Drives the report screens through App posts and reads the rendered HTML with regular
 * expressions. Most tests first read a report, then enter a balanced voucher dated 31 December
 * through EnterVoucher, and then check that the report moved by exactly the voucher's amount.
 * EnterVoucher replays the inputs of the last page through PostForm, so each click sends the same
 * fields the form would send. Amounts are compared in cents, taken from the page by Cents, TbRow
 * and GroupRow. A random text from Note marks each voucher, so it can be found in pages and report
 * files.
 */
using System.Net;
using System.Text.RegularExpressions;
using draterel.activity;
using draterel.data;

namespace DrateRel.Tests;

/// <summary>
/// The six reports from the main menu: parameters, run, figures, ledger from a row, print, CSV and
/// copy. Each test enters its own voucher on the voucher screen (dated 31 December, the date the
/// screen accepts after the demo vouchers) and compares the report before and after it.
/// </summary>
public class Screens3Tests
{
  /// <summary>
  /// xUnit builds a new instance for each test, so App.Start runs before every test.
  /// </summary>
  public Screens3Tests()
  {
    App.Start();
  }

  /// <summary>
  /// All dates are built from the active company's year, so the tests follow whichever year is
  /// active.
  /// </summary>
  static int Year => CompanySet.GetActiveCompany().GetCyear();

  /// <summary>
  /// A year Y gives "Y-12-31".
  /// </summary>
  static string Dec31 => Year + "-12-31";

  /// <summary>Posts every input of the last page, as the browser does, with some values replaced.</summary>
  static string PostForm(string ac, params (string key, string value)[] set)
  {
    // A list rather than a map keeps the page order; a name that appears twice on the page stays
    // twice unless it is overridden below.
    var fields = new List<(string, string)>();
    // Each match's group 1 is the attribute text of one input tag; the name and the value are then
    // read from it separately.
    foreach (Match m in Regex.Matches(App.Page, "<input([^>]*)>"))
    {
      var name = Regex.Match(m.Groups[1].Value, "name=\"([^\"]*)\"");
      var value = Regex.Match(m.Groups[1].Value, "value=\"([^\"]*)\"");
      // Inputs without a name, the pg, st and pt fields, and every checkbox are left out of the
      // posted list.
      if (!name.Success || name.Groups[1].Value is "pg" or "st" or "pt" || m.Groups[1].Value.Contains("type=\"checkbox\""))
        continue;
      // Attribute text is HTML-encoded, so it is decoded before being posted again; for example
      // "&amp;" goes back as "&". An input with no value attribute posts an empty string.
      fields.Add((name.Groups[1].Value, value.Success ? WebUtility.HtmlDecode(value.Groups[1].Value) : ""));
    }
    foreach (var s in set)
    {
      // An override removes every field of that key and then appends the new pair, so a key that
      // was not on the page is still sent.
      fields.RemoveAll(f => f.Item1 == s.key);
      fields.Add(s);
    }
    return App.Post(ac, fields.ToArray());
  }

  /// <summary>Enters a voucher dated 31 December on the voucher screen, one eok per entry, then saves.</summary>
  static void EnterVoucher(string note, params (string anum, string debit, string credit)[] entries)
  {
    App.Open();
    App.Post("acvoucher2");
    PostForm("bbins");
    // a new voucher left unsaved on the screen is cancelled by the first click
    if (App.Page.Contains(S.GetCanceled()))
      PostForm("bbins");
    foreach (var e in entries)
      PostForm("eok", ("vdate", Dec31), ("vnote", note), ("eanum", e.anum), ("edebit", e.debit), ("ecredit", e.credit),
        ("enote", note), ("ceanum", ""));
    // The entry fields are sent empty on save, and the page must then show the saved message,
    // otherwise the test fails here.
    string page = PostForm("bbsave", ("eanum", ""), ("edebit", ""), ("ecredit", ""), ("enote", ""), ("ceanum", ""));
    Assert.Contains(S.GetSaved(), page);
    // the save opens the next new voucher: cancel it, so the screen is left as other tests expect
    PostForm("bbcancel");
  }

  /// <summary>Opens the report from the main menu and runs it with the given parameters.</summary>
  static string Run(string menuAc, params (string key, string value)[] param)
  {
    App.Open();
    App.Post(menuAc);
    // The menu action must land on the shared parameter page acreport before the run button is
    // posted.
    Assert.Equal("acreport", App.Field("pg"));
    return App.Post("bgo-view", param);
  }

  /// <summary>Money text "1,234.50" or "-5.00" in cents.</summary>
  static long Cents(string s) => long.Parse(Regex.Replace(s, "[^0-9-]", ""));

  /// <summary>Debit, credit and balance texts of a trial balance row (anum, or &amp;#931; for the total).</summary>
  static string[] TbCells(string anum)
  {
    // The account number is inserted into the pattern without escaping. The three cm spans that
    // follow the name span are debit, credit and balance. For the total row, "&#931;" is the
    // entity of the sum sign.
    var m = Regex.Match(App.Page, "<span class=\"cacc\">" + anum + "</span><span class=\"cname\"[^>]*>[^<]*</span>"
      + "<span class=\"cm\">([^<]*)</span><span class=\"cm\">([^<]*)</span><span class=\"cm\">([^<]*)</span>");
    Assert.True(m.Success, "trial balance row " + anum);
    return new[] { m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value };
  }

  /// <summary>
  /// Gives [debit, credit, balance] in cents.
  /// </summary>
  static long[] TbRow(string anum) => TbCells(anum).Select(Cents).ToArray();

  /// <summary>This year's and the comparison column of a balance sheet / income statement row.</summary>
  static (long now, string prev) GroupRow(string name)
  {
    // The name is escaped because names such as "Profit (loss)" contain regex characters. The
    // comparison column stays raw text because it may be empty.
    var m = Regex.Match(App.Page, "\">" + Regex.Escape(name) + "</span><span class=\"cm [^\"]*\">([^<]*)</span>"
      + "<span class=\"cm [^\"]*\">([^<]*)</span>");
    Assert.True(m.Success, "row " + name);
    return (Cents(m.Groups[1].Value), m.Groups[2].Value);
  }

  static string RepFile(string name, string sdate, string edate, string ext)
  {
    // Report files are named name-cid-sdate-edate.ext in the report folder. Tests delete the file
    // first, so reading it afterwards proves it was newly written.
    return Path.Combine(AppConfig.repDirStr,
      name + "-" + CompanySet.GetActiveCompany().GetCid() + "-" + sdate + "-" + edate + "." + ext);
  }

  /// <summary>
  /// Six hex characters of a new Guid make each run's voucher note differ from the vouchers left by
  /// earlier runs in the same data.
  /// </summary>
  static string Note(string what) => "s3 " + what + " " + Guid.NewGuid().ToString("N")[..6];

  [Fact]
  public void JournalListsTheVouchersOfTheChosenDates()
  {
    string note = Note("journal");
    EnterVoucher(note, ("1000", "111.11", ""), ("3000", "", "111.11"));

    // December contains the new voucher; the cdate span in journal entry rows holds the account
    // number.
    string page = Run("acr-journal", ("rsdate", Year + "-12-01"), ("redate", Dec31));
    Assert.Equal("acrjournal", App.Field("pg"));
    Assert.Contains("<span class=\"cnote\">" + note + "</span>", page);
    Assert.Contains("<span class=\"cdate\">1000</span><span class=\"cm\">111.11</span><span class=\"cm\">0.00</span>", page);
    Assert.Contains("<span class=\"cdate\">3000</span><span class=\"cm\">0.00</span><span class=\"cm\">111.11</span>", page);
    // Other December vouchers may exist, so the total row is only checked to balance and to be at
    // least the 111.11 entered.
    var total = Regex.Match(page, ">" + S.Get("total") + "</span><span class=\"cdate\"></span><span class=\"cm\">([^<]*)</span><span class=\"cm\">([^<]*)</span>");
    Assert.True(total.Success);
    Assert.Equal(Cents(total.Groups[1].Value), Cents(total.Groups[2].Value));
    Assert.True(Cents(total.Groups[1].Value) >= 11111);

    // January to November must leave the voucher out, and the title must show the chosen range.
    page = Run("acr-journal", ("rsdate", Year + "-01-01"), ("redate", Year + "-11-30"));
    Assert.Equal("acrjournal", App.Field("pg"));
    Assert.DoesNotContain(note, page);
    Assert.Contains(S.Get("journal") + " " + Year + "-01-01 - " + Year + "-11-30", page);
  }

  [Fact]
  public void LedgerShowsTheEntriesOfTheRange()
  {
    string note = Note("ledger");
    EnterVoucher(note, ("1000", "222.22", ""), ("3000", "", "222.22"));

    string page = Run("acr-ledger", ("rsdate", Year + "-12-01"), ("redate", Dec31));
    Assert.Equal("acrledger", App.Field("pg"));
    // The debit entry is matched together with the voucher note that follows it; the credit entry
    // of 3000 is matched on date and amount only.
    Assert.Matches("<span class=\"cdate\">" + Dec31 + "</span><span class=\"cm\">222.22</span><span class=\"cm\">0.00</span>"
      + "<span class=\"cnote\">" + note, page);
    Assert.Matches("<span class=\"cdate\">" + Dec31 + "</span><span class=\"cm\">0.00</span><span class=\"cm\">222.22</span>", page);

    page = Run("acr-ledger", ("rsdate", Year + "-01-01"), ("redate", Year + "-11-30"));
    Assert.Equal("acrledger", App.Field("pg"));
    Assert.DoesNotContain(note, page);
  }

  [Fact]
  public void TrialBalanceAddsTheVoucherBalancesAndOpensTheLedgerOfARow()
  {
    // Cash is read at 30 November and at 31 December before the voucher, so the later checks
    // compare differences rather than absolute amounts.
    Run("acr-trialbalance", ("redate", Year + "-11-30"), ("rpacc", "1"));
    long[] cashNov = TbRow("1000");
    Run("acr-trialbalance", ("redate", Dec31), ("rpacc", "1"));
    long[] cashDec = TbRow("1000");

    string note = Note("tbalance");
    EnterVoucher(note, ("1000", "333.33", ""), ("3000", "", "333.33"));

    Run("acr-trialbalance", ("redate", Year + "-11-30"), ("rpacc", "1"));
    // A voucher dated 31 December must not change the November balance.
    Assert.Equal(cashNov, TbRow("1000"));
    string page = Run("acr-trialbalance", ("redate", Dec31), ("rpacc", "1"));
    Assert.Equal("acrtbalance", App.Field("pg"));
    // Only the debit and balance columns of cash grow by 33333 cents; the credit column is not
    // checked.
    Assert.Equal(cashDec[0] + 33333, TbRow("1000")[0]);
    Assert.Equal(cashDec[2] + 33333, TbRow("1000")[2]);
    long[] total = TbRow("&#931;");
    // Total debits equal total credits, so the balance column of the total row is zero.
    Assert.Equal(total[0], total[1]);
    Assert.Equal(0, total[2]);

    // the cash row opens the cash ledger of the year as a file of its own
    string file = RepFile("ledger", Year + "-01-01", Dec31, "html");
    File.Delete(file);
    // The row action name comes from the sbmnc('row-N') onclick just before the cash account span.
    string row = Regex.Match(page, "sbmnc\\('(row-\\d+)'\\)\"><span class=\"cacc\">1000<").Groups[1].Value;
    App.Post(row);
    Assert.Equal("acrtbalance", App.Field("pg"));
    string ledger = File.ReadAllText(file);
    // The ledger file must show the cash heading with the same balance text that the trial balance
    // row shows.
    Assert.Contains("Cash " + TbCells("1000")[2], ledger);
    Assert.Contains(note, ledger);
  }

  [Fact]
  public void BalanceSheetComparesWithThePreviousYearAndFollowsTheLevel()
  {
    // The comparison column needs a previous year in the company set.
    Assert.True(CompanySet.IsPrevYear(CompanySet.GetActiveCompany()));
    var p = new[] { ("redate", Dec31), ("rcomp", "1"), ("rpacc", "1"), ("rtolevel", "3") };
    string page = Run("acr-balancesheet", p);
    Assert.Equal("acrgroup", App.Field("pg"));
    // The comparison column header carries the previous year's end date.
    Assert.Contains(">" + (Year - 1) + "-12-31<", page);
    var cash = GroupRow("Cash");
    var assets = GroupRow("Assets total");
    Assert.NotEqual("", cash.prev);

    string note = Note("bsheet");
    // Debit cash and credit 2800 both sit on the balance sheet, so assets rise by 44444 cents
    // while the comparison values stay the same.
    EnterVoucher(note, ("1000", "444.44", ""), ("2800", "", "444.44"));

    page = Run("acr-balancesheet", p);
    Assert.Equal((cash.now + 44444, cash.prev), GroupRow("Cash"));
    Assert.Equal((assets.now + 44444, assets.prev), GroupRow("Assets total"));
    // Assets total must equal liabilities and equity total plus the difference row.
    Assert.Equal(GroupRow("Assets total").now, GroupRow("Liabilities and equity total").now + GroupRow("Assets total - Liabilities and equity total").now);
    Assert.Contains(">Current assets</span>", page);

    // At level 2 the "Current assets" group row is gone, but Cash is still listed with the new
    // amount.
    page = Run("acr-balancesheet", ("redate", Dec31), ("rtolevel", "2"));
    Assert.DoesNotContain(">Current assets</span>", page);
    Assert.Equal(cash.now + 44444, GroupRow("Cash").now);

    // a group row opens the ledger of its accounts as a file
    page = Run("acr-balancesheet", ("redate", Dec31), ("rtolevel", "3"));
    string file = RepFile("ledger", Year + "-01-01", Dec31, "html");
    File.Delete(file);
    // The group row is matched by its label span, whatever its class, to get its row action.
    App.Post(Regex.Match(page, "sbmnc\\('(row-\\d+)'\\)\"><span class=\"[^\"]*\" [^>]*>Current assets<").Groups[1].Value);
    string ledger = File.ReadAllText(file);
    Assert.Contains("Current assets ", ledger);
    Assert.Contains(note, ledger);
  }

  [Fact]
  public void IncomeStatementComparesWithThePreviousYear()
  {
    var p = new[] { ("rsdate", Year + "-01-01"), ("redate", Dec31), ("rcomp", "1"), ("rpacc", "1") };
    string page = Run("acr-incomest", p);
    Assert.Equal("acrgroup", App.Field("pg"));
    // The comparison header shows the previous year's full range, for example "Y-1-01-01 - 12-31".
    Assert.Contains(">" + (Year - 1) + "-01-01 - 12-31<", page);
    var sales = GroupRow("Sales");
    var profit = GroupRow("Profit (loss)");
    Run("acr-incomest", ("rsdate", Year + "-01-01"), ("redate", Year + "-11-30"));
    long revenueNov = GroupRow("Revenue").now;

    // The credit to 3000 raises both Sales and Profit (loss) by 55555 cents; November revenue must
    // stay as it was.
    EnterVoucher(Note("incomest"), ("1000", "555.55", ""), ("3000", "", "555.55"));

    Run("acr-incomest", p);
    Assert.Equal((sales.now + 55555, sales.prev), GroupRow("Sales"));
    Assert.Equal((profit.now + 55555, profit.prev), GroupRow("Profit (loss)"));
    Run("acr-incomest", ("rsdate", Year + "-01-01"), ("redate", Year + "-11-30"));
    Assert.Equal(revenueNov, GroupRow("Revenue").now);

    // the comparison moves a copy of the dates: the previous year's own income statement keeps its own
    var prev = CompanySet.GetPrevYear(CompanySet.GetActiveCompany())!.GetRparamSet();
    // Reads the income statement parameters stored in the previous year's own parameter set.
    Rparam PrevParam() => (Rparam)prev.Get(Rparam.GetMapKey(Rparam.RID_INCOMEST));
    var dates = (PrevParam().GetRsdate(), PrevParam().GetRedate());
    Run("acr-incomest", ("rsdate", Year + "-03-01"), ("redate", Year + "-03-31"), ("rcomp", "1"));
    // A March run compares with the previous year's March, yet the stored dates of that year read
    // back unchanged.
    Assert.Contains(">" + (Year - 1) + "-03-01 - 03-31<", App.Page);
    Assert.Equal(dates, (PrevParam().GetRsdate(), PrevParam().GetRedate()));

    // the comparison within the year: two months from February do not fit before it, so January is offered
    App.Open();
    App.Post("acr-incomest");
    string cty = App.Post("cty-comp", ("rsdate", Year + "-02-01"), ("redate", Year + "-03-31"));
    // The offered comparison start is 1 January, the only two-month window that ends before 1
    // February.
    Assert.Contains("name=\"ctyisdate\" id=\"ctyisdate\" value=\"" + Year + "-01-01\"", cty);
  }

  [Fact]
  public void ChartOfAccountsListsTheAccountsAndOpensOne()
  {
    // Runs with no parameters; every account gets one rach span on the page.
    string page = Run("acr-chartofa");
    Assert.Equal("acrachart", App.Field("pg"));
    var accounts = CompanySet.GetActiveCompany().GetAccountSet().GetList().Cast<Account>().ToList();
    Assert.Equal(accounts.Count, Regex.Matches(page, "class=\"rach\"").Count);
    // The row label is the account's group info, a space, then the name "Equipment".
    string equipment = accounts.First(a => a.GetAnum() == "1500").GetGroupInfo() + " Equipment";

    string row = Regex.Match(page, "sbmnc\\('(row-\\d+)'\\)\"><span class=\"rach\"[^>]*>" + equipment + "<").Groups[1].Value;
    // Clicking the row leaves the report for the account screen.
    page = App.Post(row);
    Assert.Equal("acaccount", App.Field("pg"));
    Assert.Contains("Equipment", page);
  }

  [Fact]
  public void PrintCsvAndCopyWriteTheReport()
  {
    string note = Note("print");
    EnterVoucher(note, ("1000", "666.66", ""), ("3000", "", "666.66"));
    string sdate = Year + "-12-01";

    App.Open();
    App.Post("acr-journal");
    // bgo-print instead of bgo-view opens the print page acrprint.
    string page = App.Post("bgo-print", ("rsdate", sdate), ("redate", Dec31));
    Assert.Equal("acrprint", App.Field("pg"));
    Assert.Contains(note, page);

    string html = RepFile("journal", sdate, Dec31, "html"), csv = RepFile("journal", sdate, Dec31, "csv");
    File.Delete(html);
    File.Delete(csv);
    // bprint writes the HTML file with a window.print() call; bcsv writes the CSV beside it.
    App.Post("bprint");
    Assert.Contains("window.print()", File.ReadAllText(html));
    Assert.Contains(note, File.ReadAllText(html));
    App.Post("bcsv");
    string[] lines = File.ReadAllLines(csv);
    // CSV voucher lines start with "V;" and end with the note; entry lines start with "E;" and
    // carry account, debit and credit, all split by ";".
    Assert.Contains(lines, l => l.StartsWith("V;") && l.EndsWith(";" + note));
    Assert.Contains(lines, l => l.StartsWith("E;") && l.Contains(";1000;666.66;0.00;"));
    page = App.Post("bclbrd");
    Assert.Contains(S.Get("copytocb"), page);

    // the viewer: saved file with its own styles; a month back gives the CSV of the new month
    page = Run("acr-journal", ("rsdate", sdate), ("redate", Dec31));
    File.Delete(html);
    App.Post("bsave");
    Assert.Contains("<style>", File.ReadAllText(html));
    Assert.Contains(note, File.ReadAllText(html));
    // bmm1 moves the range back one month, so 1 to 31 December becomes 1 to 30 November, and the
    // next CSV is written under the November file name.
    page = App.Post("bmm1");
    Assert.Contains(S.Get("journal") + " " + Year + "-11-01 - " + Year + "-11-30", page);
    App.Post("bcsv");
    string nov = File.ReadAllText(RepFile("journal", Year + "-11-01", Year + "-11-30", "csv"));
    Assert.DoesNotContain(note, nov);
  }
}

/*
 * Checks the rules beneath start-up and the screens, one fact per test: boolean and character
 * fields read back what they write, and a report parameter line parses back to the same line.
 * Account lines get their level or an error flag, the ASPEC_SIGMA account follows a replaced
 * chart, and a set steps from absent keys and after a merge. The server tests talk raw TCP through
 * Raw so that a request can arrive in pieces or stay unfinished, and one expands template includes
 * nested three levels deep. Several tests call App.Start before using CompanySet.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using draterel.activity;
using draterel.data;

namespace DrateRel.Tests;

/// <summary>The rules the start and every screen rest on: strings, flags, characters, report parameters, the server's requests and templates.</summary>
public class RulesTests
{
  [Fact]
  public void GetMessageReadsKeysAndKeepsLiterals()
  {
    App.Start();
    Assert.Equal("Saved", S.GetSaved());
    Assert.Equal("Account 1000 " + S.Get("notfound"), S.GetMessage("#account", "1000", "#notfound"));
    Assert.Equal("1-2 " + S.Get("notfound"), S.GetMessage("1-2", "#notfound"));
    Assert.Equal("Account", S.Get("#account"));
    Assert.Equal("no-such-key", S.Get("no-such-key"));
  }

  /// <summary>
  /// Both the save form and the view form of each boolean must parse back to the same value, so the
  /// forms and the stored data can use either.
  /// </summary>
  [Fact]
  public void TcboolAndTccharParseWhatTheyWriteAndTheFormsPost()
  {
    foreach (bool b in new[] { true, false })
    {
      Assert.Equal(b, Tcbool.GetBoolean(Tcbool.GetSaveStr(b)));
      Assert.Equal(b, Tcbool.GetBoolean(Tcbool.GetViewStr(b)));
    }
    Assert.False(Tcbool.GetBoolean(null));
    // Surrounding spaces around the word do not make it true.
    Assert.False(Tcbool.GetBoolean(" Off "));
    // An HTML character reference, as the pages show for a set flag, must read as true.
    Assert.True(Tcbool.GetBoolean("&#128472;"));
    Assert.Equal('.', Tcchar.GetChar(null, '.'));
    Assert.Equal('.', Tcchar.GetChar("", '.'));
    // Only null or empty fall back to the default; a single space is a real character and is
    // returned.
    Assert.Equal(' ', Tcchar.GetChar(" ", '-'));
    Assert.Equal(',', Tcchar.GetChar(Tcchar.GetStr(','), '.'));
  }

  [Fact]
  public void RparamSaveLineReadsBack()
  {
    App.Start();
    Company company = CompanySet.GetActiveCompany();
    // Works on a copy so the stored balance-sheet parameters stay as they were, which the last
    // assertion relies on.
    var rparam = (Rparam)company.GetRparamSet().Get(Rparam.GetMapKey(Rparam.RID_BSHEET)).GetCopy();
    rparam.SetRedate(new DateTime(company.GetCyear(), 6, 30));
    rparam.SetRtolevel(2);
    rparam.SetRcomp(true);
    rparam.SetViewValue(Rparam.vi_rpzero, Tcbool.GetViewStr(true));

    var back = new Rparam(company);
    // A fresh Rparam is filled only from the saved line, so every field must travel through that
    // line.
    back.ParseDataLine(rparam.GetSaveLine());

    // The line written after parsing equals the one parsed, so no field is lost or reformatted on
    // the way.
    Assert.Equal(rparam.GetSaveLine(), back.GetSaveLine());
    Assert.True(back.IsBsheet());
    Assert.Equal(new DateTime(company.GetCyear(), 6, 30), back.GetRedate());
    Assert.Equal(2, back.GetRtolevel());
    Assert.True(back.IsRcomp() && back.IsRpzero());
    Assert.False(back.IsModified(rparam));
    // Against the stored original at least one of the changed values differs, so the comparison
    // must report a change.
    Assert.True(back.IsModified(company.GetRparamSet().Get(Rparam.GetMapKey(Rparam.RID_BSHEET))));
  }

  [Fact]
  public void AccountLinesTakeAFirstHeaderWithNoLevelADeepestHeaderAndABlankLine()
  {
    App.Start();
    Company company = CompanySet.GetActiveCompany();
    Account.InitPopulation(company);
    var header = new Account(company);
    header.ParseDataLine("a tG|nBalance sheet");
    // A header line without a level field still gets level 1.
    Assert.Equal(1, header.GetAlevel());

    var blank = new Account(company);
    blank.ParseDataLine("");
    // An empty line gives no account and sets the error flag.
    Assert.True(blank.IsError());

    // A copy of the chart, so inserting the deepest header leaves the company's own set alone.
    AccountSet set = company.GetAccountSet().GetCopy();
    var deepest = new Account(company);
    deepest.ParseDataLine("a i99999|tG|l" + Account.MAXLEVEL + "|nDeepest");
    set.Insert(deepest);
    set.SetDerivedFields();
    // SetDerivedFields keeps the given MAXLEVEL rather than lowering it.
    Assert.Equal(Account.MAXLEVEL, set.GetAccount(deepest.GetMapKey()).GetAlevel());
  }

  [Fact]
  public void AspecFollowsAChartCopiedFromAnotherSet()
  {
    App.Start();
    Company company = CompanySet.GetActiveCompany();
    AccountSet set = company.GetAccountSet().GetCopy();
    // Remembers which account number holds the ASPEC_SIGMA special before the chart is swapped.
    string sigma = set.GetAspec(Account.ASPEC_SIGMA);
    AccountSet other = set.GetCopy();
    foreach (Account a in other.GetList())
      if (a.GetAspec() == Account.ASPEC_SIGMA)
        a.SetAspec(Account.ASPEC_NOTHING);
    // Moves the special to another account-type account, so the replaced chart points somewhere
    // new.
    Account moved = other.GetList().Cast<Account>().First(a => a.IsTypeAccount() && a.GetAnum() != sigma);
    moved.SetAspec(Account.ASPEC_SIGMA);

    set.Replace(other, company);
    // GetAspec answers from the new chart, not from the number found before Replace.
    Assert.Equal(moved.GetAnum(), set.GetAspec(Account.ASPEC_SIGMA));
  }

  [Fact]
  public void TcsetStepsFromAKeyNotInTheSetAndAfterPutAll()
  {
    // Builds a bare company with only cid and year set, enough for its map key.
    static Company C(int cid, int cyear)
    {
      var c = new Company();
      c.SetCid(cid);
      c.SetCyear(cyear);
      return c;
    }
    var set = new Tcset();
    set.PutPop(C(0, 2024));
    set.PutPop(C(0, 2026));
    string between = C(0, 2025).GetMapKey();
    // The 2025 key is not in the set; stepping from it lands on the next key forward and the
    // previous key backward.
    Assert.Equal(C(0, 2026).GetMapKey(), set.Fwd(between).GetMapKey());
    Assert.Equal(C(0, 2024).GetMapKey(), set.Bwd(between).GetMapKey());

    var more = new Tcset();
    more.PutPop(C(1, 2024));
    set.PutAll(more);
    IDataob added = set.Get(C(1, 2024).GetMapKey());
    // Merged in with cid 1, the added company sorts after both cid 0 keys, so it ends the set.
    Assert.True(set.IsLast(added));
    Assert.False(set.IsFirst(added));
    // Forward from the former last key returns the very object PutAll stored.
    Assert.Same(added, set.Fwd(C(0, 2026).GetMapKey()));
  }

  /// <summary>Writes the pieces to the server a moment apart, ends sending, and reads the answer up to the close.</summary>
  static string Raw(params string[] pieces)
  {
    var uri = new Uri(Netapp.GetListeningInfo());
    using var tcp = new TcpClient(uri.Host, uri.Port) { ReceiveTimeout = 10000 };
    var stream = tcp.GetStream();
    foreach (var piece in pieces)
    {
      // Each piece is flushed and followed by a pause, so the server receives it in a separate
      // read.
      stream.Write(Encoding.ASCII.GetBytes(piece));
      stream.Flush();
      Thread.Sleep(200);
    }
    // Closing the sending side tells the server no more bytes will come; ReadToEnd then returns
    // once the server closes, or fails after the ten-second receive timeout.
    tcp.Client.Shutdown(SocketShutdown.Send);
    return new StreamReader(stream).ReadToEnd();
  }

  [Fact]
  public void ServerReadsARequestInPiecesAndAnswersOrClosesEveryOther()
  {
    App.Open();
    // The request body carries the screen's current fields in one URL-encoded wf value, asking for
    // the account maintenance screen.
    string body = "wf=" + WebUtility.UrlEncode("pg=" + App.Field("pg") + "&ac=acmaintenance&st=" + App.Field("st") + "&pt=" + App.Field("pt")) + "&rq=eof";
    // The cut falls four characters into the action name, so the first write ends inside it.
    int cut = body.IndexOf("acmaint") + 4;
    // Content-Length covers the whole body but only its first part arrives with the headers; the
    // page switching to account maintenance shows the server waited for the rest.
    App.Page = Raw("POST /tcrq HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Length: " + body.Length + "\r\n\r\n" + body[..cut], body[cut..]);
    Assert.Equal("acmaintenance", App.Field("pg"));

    Assert.StartsWith("HTTP/1.1 401", Raw("GET /tpl/nosuch HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n"));
    // Headers that never end get no answer before the connection closes.
    Assert.Equal("", Raw("POST /tcrq HTTP/1.1\r\n"));
  }

  [Fact]
  public void IncludedTemplateBringsItsOwnIncludes()
  {
    App.Start();
    // Four stylesheet files are written into the template directory and removed afterwards.
    var files = Enumerable.Range(1, 4).Select(i => Path.Combine(AppConfig.tplDirStr, "nest" + i + ".css")).ToArray();
    try
    {
      for (int i = 0; i < 3; i++)
        File.WriteAllText(files[i], "/* " + i + " */ ${inc.nest" + (i + 2) + ".css}");
      File.WriteAllText(files[3], "p { color: red; }");
      // Reparse makes the template manager see the new files before the request.
      ActivityManager.tplManager.Reparse();
      string css = Raw("GET /tpl/nest1.css HTTP/1.1\r\nHost: 127.0.0.1\r\n\r\n");
      // The rule from the deepest file must reach the served nest1, and the text "not ready" must
      // not appear.
      Assert.Contains("color: red", css);
      Assert.DoesNotContain("not ready", css);
    }
    finally
    {
      foreach (var f in files)
        File.Delete(f);
      // Reparsed again after deletion so later tests see the template set without these files.
      ActivityManager.tplManager.Reparse();
    }
  }
}

using draterel.activity;
using draterel.data;

namespace DrateRel.Tests;

/// <summary>The rules the start and every screen rest on: strings, flags, characters, report parameters.</summary>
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

  [Fact]
  public void TcboolAndTccharParseWhatTheyWriteAndTheFormsPost()
  {
    foreach (bool b in new[] { true, false })
    {
      Assert.Equal(b, Tcbool.GetBoolean(Tcbool.GetSaveStr(b)));
      Assert.Equal(b, Tcbool.GetBoolean(Tcbool.GetViewStr(b)));
    }
    Assert.False(Tcbool.GetBoolean(null));
    Assert.False(Tcbool.GetBoolean(" Off "));
    Assert.True(Tcbool.GetBoolean("&#128472;"));
    Assert.Equal('.', Tcchar.GetChar(null, '.'));
    Assert.Equal('.', Tcchar.GetChar("", '.'));
    Assert.Equal(' ', Tcchar.GetChar(" ", '-'));
    Assert.Equal(',', Tcchar.GetChar(Tcchar.GetStr(','), '.'));
  }

  [Fact]
  public void RparamSaveLineReadsBack()
  {
    App.Start();
    Company company = CompanySet.GetActiveCompany();
    var rparam = (Rparam)company.GetRparamSet().Get(Rparam.GetMapKey(Rparam.RID_BSHEET)).GetCopy();
    rparam.SetRedate(new DateTime(company.GetCyear(), 6, 30));
    rparam.SetRtolevel(2);
    rparam.SetRcomp(true);
    rparam.SetViewValue(Rparam.vi_rpzero, Tcbool.GetViewStr(true));

    var back = new Rparam(company);
    back.ParseDataLine(rparam.GetSaveLine());

    Assert.Equal(rparam.GetSaveLine(), back.GetSaveLine());
    Assert.True(back.IsBsheet());
    Assert.Equal(new DateTime(company.GetCyear(), 6, 30), back.GetRedate());
    Assert.Equal(2, back.GetRtolevel());
    Assert.True(back.IsRcomp() && back.IsRpzero());
    Assert.False(back.IsModified(rparam));
    Assert.True(back.IsModified(company.GetRparamSet().Get(Rparam.GetMapKey(Rparam.RID_BSHEET))));
  }
}

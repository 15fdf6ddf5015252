using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using draterel.activity;
using draterel.data;

namespace DrateRel.Tests;

/// <summary>
/// Main menu, login, the info screen's update check and the exit page.
/// </summary>
public class Screens1Tests
{
  /// <summary>The stand-in web site of the update check listens here (loopback).</summary>
  static int webPort;

  /// <summary>
  /// AppConfig reads DRATERELWEBURL once, when the program's classes are first used. A module
  /// initializer runs before any code of this test assembly, hence before the program starts,
  /// whatever the test order.
  /// </summary>
  [ModuleInitializer]
  internal static void PointWebUrlToLoopback()
  {
    var l = new TcpListener(IPAddress.Loopback, 0);
    l.Start();
    webPort = ((IPEndPoint)l.LocalEndpoint).Port;
    l.Stop();
    Environment.SetEnvironmentVariable("DRATERELWEBURL", "http://127.0.0.1:" + webPort);
  }

  [Fact]
  public void MainMenuShowsActiveCompany()
  {
    string page = App.Open();
    Assert.Equal("acmain", App.Field("pg"));
    Assert.Contains(CompanySet.GetActiveCompany().GetHedStr(), page);
    Assert.Contains("sbmnc('acr-trialbalance')", page);
  }

  [Fact]
  public void LoginRefusesWrongPasswordAndAcceptsRightOne()
  {
    Settings settings = CompanySet.GetInstance().GetSettings();
    settings.SetSpassw(Tcfile.GeneratePasswordHash("s3cret"));
    try
    {
      App.Open();
      Assert.Equal("aclogin", App.Field("pg"));
      string page = App.Post("bbsave", ("spassw", "wrong"));
      Assert.Equal("aclogin", App.Field("pg"));
      Assert.Contains("class=\"errors\"", page);
      page = App.Post("bbsave", ("spassw", "s3cret"));
      Assert.Equal("acmain", App.Field("pg"));
      Assert.Contains(CompanySet.GetActiveCompany().GetHedStr(), page);
    }
    finally
    {
      settings.SetSpassw("");
    }
  }

  [Fact]
  public void BackTwiceOnMainMenuShowsExitPageAndEndsProgram()
  {
    App.Open();
    string page = App.Post("tbback");
    Assert.Equal("acmain", App.Field("pg"));
    Assert.Contains(S.GetMessage("#confirmexit"), page);
    page = App.Post("tbback");
    Assert.Equal("acstop", App.Field("pg"));
    Assert.Contains(S.Get("exited"), page);

    // The server stops about a second after the exit page; then the program is started again.
    using var probe = new HttpClient { Timeout = TimeSpan.FromSeconds(2) };
    bool stopped = false;
    for (int i = 0; i < 50 && !stopped; i++)
    {
      Thread.Sleep(200);
      try { probe.GetAsync(Netapp.GetListeningInfo() + "/favicon.ico").Wait(); }
      catch { stopped = true; }
    }
    App.Boot();
    Assert.True(stopped, "the server still answers after exit");
  }

  [Fact]
  public void UpdateCheckTellsNoUpdateAndUpdateAvailable()
  {
    Assert.Equal("http://127.0.0.1:" + webPort, AppConfig.TCWEBURL);
    int published = AppConfig.SWVERSIONCODE;
    var web = new HttpListener();
    web.Prefixes.Add(AppConfig.TCWEBURL + "/");
    web.Start();
    var serving = Task.Run(() =>
    {
      while (web.IsListening)
      {
        HttpListenerContext c;
        try { c = web.GetContext(); } catch { return; }
        byte[] body = System.Text.Encoding.UTF8.GetBytes(c.Request.Url!.AbsolutePath == "/download/updatecheck.html"
          ? "<html><body>SWVERSIONCODE=" + published + "<br></body></html>" : "not found");
        c.Response.StatusCode = body.Length > 9 ? 200 : 404;
        c.Response.OutputStream.Write(body);
        c.Response.Close();
      }
    });
    try
    {
      App.Open();
      App.Post("acinfo");
      Assert.Equal("acinfo", App.Field("pg"));
      string page = App.Post("bcupd");
      Assert.Contains(S.GetMessage("#noupdate"), page);
      Assert.DoesNotContain("href='" + AppConfig.TCWEBURL, page);

      published = AppConfig.SWVERSIONCODE + 1;
      page = App.Post("bcupd");
      Assert.Contains(S.GetMessage("#updavailable"), page);
      Assert.Contains("href='" + AppConfig.TCWEBURL + "'", page);
    }
    finally
    {
      web.Stop();
      web.Close();
    }
  }
}

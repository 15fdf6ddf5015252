using System.Net;
using System.Text.RegularExpressions;
using draterel;
using draterel.activity;
using draterel.data;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrateRel.Tests;

/// <summary>
/// Starts the program once per test run, as Main does, on a fresh data folder, and talks to its
/// HTTP server as the browser does. The program's state is static, so tests run one at a time.
/// </summary>
public class App
{
  public static readonly string Root = Path.Combine(Path.GetTempPath(), "draterel-test-" + Guid.NewGuid().ToString("N")[..8]);

  static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };

  static bool started;

  /// <summary>The last page the server answered.</summary>
  public static string Page = "";

  public static void Start()
  {
    if (started)
      return;
    started = true;
    Environment.SetEnvironmentVariable("DRATERELROOT", Root);
    Boot();
  }

  /// <summary>Starts the program on Root and waits until it answers.</summary>
  public static void Boot()
  {
    TcApplication.form = new TcApplication();
    CompanySet.Init();
    for (int i = 0; i < 300 && !Running(); i++)
      Thread.Sleep(100);
    Assert.True(Running(), "server did not start");
  }

  /// <summary>Stops the program's server, or the program by stop, and starts the program again on the same folder.</summary>
  public static void Restart(Action? stop = null)
  {
    Start();
    int port = new Uri(Netapp.GetListeningInfo()).Port;
    (stop ?? Netapp.GetHttpServer().Stop)();
    // the listener lets go of its port on its own thread after Stop: wait for it, as the program
    // aborts when the port is taken
    for (int i = 0; i < 100 && !PortFree(port); i++)
      Thread.Sleep(50);
    Boot();
  }

  static bool PortFree(int port)
  {
    try
    {
      var listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, port);
      listener.Start();
      listener.Stop();
      return true;
    }
    catch (System.Net.Sockets.SocketException)
    {
      return false;
    }
  }

  static bool Running()
  {
    try
    {
      return Netapp.GetHttpServer() != null && CompanySet.GetActiveCompany() != null
        && client.GetAsync(Netapp.GetListeningInfo() + "/favicon.ico").Result != null;
    }
    catch
    {
      return false;
    }
  }

  /// <summary>Opens the start URL, as the program does through the browser.</summary>
  public static string Open()
  {
    Start();
    // a start opens its own start URL once the data are read, which renews the start token: a
    // request that crossed it is refused and asked again
    for (int i = 0; i < 50; i++)
    {
      Page = client.GetStringAsync(ActivityManager.GetStartUrl()).Result;
      if (!Page.Contains("<h1>" + S.GetMessage("#unauthorized") + "</h1>"))
        break;
      Thread.Sleep(100);
    }
    return Page;
  }

  /// <summary>Posts the form fields with action ac, carrying pg, st and pt of the last page.</summary>
  public static string Post(string ac, params (string key, string value)[] fields)
  {
    var all = fields.Select(f => f.key + "=" + f.value).ToList();
    all.Add("pg=" + Field("pg"));
    all.Add("ac=" + ac);
    all.Add("st=" + Field("st"));
    all.Add("pt=" + Field("pt"));
    string body = "wf=" + WebUtility.UrlEncode(string.Join("&", all)) + "&rq=eof";
    var content = new StringContent(body, System.Text.Encoding.UTF8, "application/x-www-form-urlencoded");
    Page = client.PostAsync(Netapp.GetListeningInfo() + "/tcrq", content).Result.Content.ReadAsStringAsync().Result;
    return Page;
  }

  /// <summary>The value of the hidden form field name on the last page.</summary>
  public static string Field(string name)
  {
    var m = Regex.Match(Page, "name=\"" + name + "\"[^>]*value=\"([^\"]*)\"");
    return m.Success ? m.Groups[1].Value : "";
  }
}

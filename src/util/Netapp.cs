using System;
using System.IO;
using draterel.activity;
using draterel.data;
using draterel.http;

namespace draterel.util
{
  /// <summary>
  /// the installed application on the network: data folders and shipped assets, the version
  /// update, and the HTTP server on HOST:port
  /// </summary>
  public static class Netapp
  {
    private const string TAG = "Netapp";

    public const string HOST = "127.0.0.1";
    public static int port = Settings.DEFAULTNSPORT;

    private static HttpServer? httpServer;
    private static readonly object lockob = new object();

    /// <summary>
    /// Creates the data folders, copies the shipped assets over the installed ones and sets
    /// AppConfig.firstTime when the db has no settings file. Runs after AppConfig.Init and
    /// Tclog.Init, before S.Init.
    /// </summary>
    public static void Installation()
    {
      string x = TAG + "/Installation";
      Tclog.D(x, "v");
      Tcfile.DirCheck(AppConfig.dbDirStr);
      Tcfile.DirCheck(AppConfig.bkDirStr);
      Tcfile.DirCheck(AppConfig.ebkDirStr);
      Tcfile.DirCheck(AppConfig.repDirStr);
      Tcfile.DirCheck(AppConfig.hlpDirStr);
      Tcfile.DirCheck(AppConfig.imgDirStr);
      Tcfile.DirCheck(AppConfig.tplDirStr);
      Tcfile.DirCheck(AppConfig.astDirStr);
      Tcfile.DirCheck(AppConfig.iniDirStr);

      // Nothing at run time writes into these folders, so they are refreshed at every start.
      string assets = Path.Combine(AppContext.BaseDirectory, "assets");
      CopyAssets(Path.Combine(assets, "tpl"), AppConfig.tplDirStr);
      CopyAssets(Path.Combine(assets, "init"), AppConfig.iniDirStr);
      CopyAssets(Path.Combine(assets, "hlp"), AppConfig.hlpDirStr);
      CopyAssets(Path.Combine(assets, "hlp", "img"), AppConfig.imgDirStr);

      Settings settings = new Settings();
      if (!File.Exists(settings.GetSettingFileName()) && !File.Exists(settings.GetSettingEncFileName()))
      {
        AppConfig.firstTime = true;
      }
      Tclog.D(x, "- firstTime=" + AppConfig.firstTime);
    }

    // Tcfile.Copy copies the files of one folder level.
    private static void CopyAssets(string srcDir, string dstDir)
    {
      string x = TAG + "/CopyAssets";
      if (!Directory.Exists(srcDir))
      {
        Tclog.E(x, "not found " + srcDir);
        return;
      }
      Tcfile.Copy(srcDir, dstDir);
    }

    /// <summary>
    /// The db was stamped by an older version: runs the version update tasks, then restamps
    /// the settings with the current version code.
    /// </summary>
    public static void UpdateVersion()
    {
      string x = TAG + "/UpdateVersion";
      Tclog.D(x, "v");
      AppConfig.SetVersionUpdateTasks();
      CompanySet.GetInstance().SaveFileSettings();
      Tclog.D(x, "-");
    }

    /// <summary>
    /// Builds the activities and starts the HTTP server, once the data and theme are loaded.
    /// Does nothing while the server is running.
    /// </summary>
    public static void Init()
    {
      string x = TAG + "/Init";
      Tclog.D(x, "v port=" + port);
      lock (lockob)
      {
        if (httpServer != null && httpServer.IsRunning())
        {
          Tclog.D(x, "running already -> skip");
          return;
        }
        ActivityManager.Init();
        // set before Start: requests can arrive as soon as the listener runs
        httpServer = new HttpServer(HOST, port);
        httpServer.Start();
      }
      Tclog.D(x, "-");
    }

    public static string GetListeningInfo()
    {
      return "http://" + HOST + ":" + port;
    }

    /// <summary>
    /// The server started by Init, null before.
    /// </summary>
    public static HttpServer? GetHttpServer()
    {
      return httpServer;
    }
  }
}

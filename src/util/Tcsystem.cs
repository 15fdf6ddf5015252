/*
 * Wraps OS process and platform actions: opening a file with its associated program, opening a URL
 * in a browser, and showing a file or folder in the file manager. It also checks whether the app
 * runs on Windows or Linux, and ends the app either by a delayed close of the main form or by an
 * immediate process exit.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using draterel.activity;
using draterel.data;

namespace draterel.util
{
 public class Tcsystem
 {
  public static readonly byte DT = 38; // data type
  private const string TAG = "Tcsystem";

  public static void StartByAssoc(string path)
  {
   string mytag = TAG + "/StartByAssoc";
   Tclog.D(mytag, "path=" + path);
   var info = new ProcessStartInfo(AppConfig.GetRealPath(path));
   // Shell execute lets the OS choose the program registered for the file type; a failed start is
   // only logged.
   info.UseShellExecute = true;
   try
   {
    Process.Start(info);
   }
   catch
   {
    Tclog.E(mytag, "start failed for " + AppConfig.GetRealPath(path));
   }
  }

  public static void StartUrl(string url)
  {
   string mytag = TAG + "/StartUrl";
   Tclog.D(mytag, "url=" + url);
   OpenBrowser(url);
  }

  // multiple examples to catch all cases
  // ========
  public static void OpenBrowser(string url)
  {
   try
   {
    // If starting the URL directly throws, the catch retries in the way each platform opens URLs;
    // on any other OS the first exception is rethrown.
    Process.Start(url);
   }
   catch
   {
    // hack because of this: https://github.com/dotnet/corefx/issues/10361
    if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
    {
     Process.Start(new ProcessStartInfo(url) {UseShellExecute = true});
    }
    else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
    {
     Process.Start("xdg-open", url);
    }
    else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
    {
     Process.Start("open", url);
    }
    else
    {
     throw;
    }
   }
  }

  // not used
  public static void OpenFolder(string folderPath, string filePath)
  {
   if (folderPath == null || filePath == null)
   {
    return;
   }

   string mytag = TAG + "/OpenFolder";

   string exec = IsWin() ? "explorer.exe" : "xdg-open"; // explorer.exe not recognized
   var argbuf = new System.Text.StringBuilder();
   // On Windows, explorer gets "/select," with the quoted file path so that the file is
   // highlighted; elsewhere xdg-open gets the quoted real folder path.
   if (IsWin())
    argbuf.Append("/select, ");

   argbuf.Append("\"");
   argbuf.Append(IsWin() ? filePath : AppConfig.GetRealPath(folderPath));
   argbuf.Append("\"");
   string arguments = argbuf.ToString();
   Tclog.D(mytag, "exec=" + exec + " arguments=" + arguments);
   Process.Start(exec, AppConfig.GetRealPath(arguments));
  }

  public static bool IsWin()
  {
   return RuntimeInformation.IsOSPlatform(OSPlatform.Windows);
  }

  public static bool IsLinux()
  {
   return RuntimeInformation.IsOSPlatform(OSPlatform.Linux);
  }

  // regular exit
  public static void Exit()
  {
   string mytag = "Tcsystem/Exit";
   Tclog.D(mytag, "v");

   // The close runs on a background task after a one-second delay, so Exit returns at once; the
   // log is flushed only after the form's Closing call.
   Task.Delay(1000).ContinueWith(t =>
   {
    Tclog.D(mytag, "task start");
    TcApplication.form?.Closing();
    Tclog.D(mytag, "task end");
    Tclog.Flush();
   });
   Tclog.D(mytag, "x");
  }

  // system exit
  public static void Abort()
  {
   Tclog.D("Tcsystem/Abort", "Aborting");
   // Ends the process at once with code 0, skipping the delayed form close and log flush done by
   // Exit.
   Environment.Exit(0);
  }
 }
}

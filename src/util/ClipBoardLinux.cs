using System;
using System.Diagnostics;
using System.Text;

namespace draterel.util
{
  /// <summary>
  /// Linux clipboard through the xclip program (Debian package xclip).
  /// Without an X display or without xclip the clipboard is simply empty: nothing throws, and
  /// xclip is killed after TIMEOUTMS.
  /// </summary>
  public static class ClipBoardLinux
  {
    private const string TAG = "ClipBoardLinux";
    private const string EXEC = "xclip";
    private const int TIMEOUTMS = 2000;

    public static void SetText(string text)
    {
      string x = TAG + "/SetText";
      if (!HasDisplay())
      {
        Tclog.D(x, "no display");
        return;
      }
      // xclip forks a child that serves the selection; its output is redirected so the child
      // does not hold our console, and never read.
      ProcessStartInfo info = GetStartInfo("-selection clipboard");
      info.RedirectStandardInput = true;
      info.StandardInputEncoding = new UTF8Encoding(false);
      try
      {
        using Process process = Process.Start(info)!;
        process.StandardInput.Write(text);
        process.StandardInput.Close();
        if (!process.WaitForExit(TIMEOUTMS))
        {
          Tclog.E(x, "timeout");
          process.Kill(true);
          return;
        }
        Tclog.D(x, "exit=" + process.ExitCode);
      }
      catch (Exception e)
      {
        Tclog.E(x, "failed", e);
      }
    }

    /// <summary>
    /// Text of the clipboard, "" when there is none or it cannot be read.
    /// </summary>
    public static string GetText()
    {
      string x = TAG + "/GetText";
      if (!HasDisplay())
      {
        Tclog.D(x, "no display");
        return "";
      }
      ProcessStartInfo info = GetStartInfo("-selection clipboard -o");
      info.StandardOutputEncoding = new UTF8Encoding(false);
      try
      {
        using Process process = Process.Start(info)!;
        var outTask = process.StandardOutput.ReadToEndAsync();
        var errTask = process.StandardError.ReadToEndAsync();
        if (!process.WaitForExit(TIMEOUTMS))
        {
          Tclog.E(x, "timeout");
          process.Kill(true);
          return "";
        }
        if (process.ExitCode != 0 || !outTask.Wait(TIMEOUTMS))
        {
          // e.g. an empty clipboard: "target STRING not available"
          Tclog.D(x, "exit=" + process.ExitCode + " " + (errTask.Wait(TIMEOUTMS) ? errTask.Result.Trim() : ""));
          return "";
        }
        return outTask.Result;
      }
      catch (Exception e)
      {
        // xclip not installed
        Tclog.D(x, "failed " + e.Message);
        return "";
      }
    }

    private static bool HasDisplay()
    {
      return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));
    }

    private static ProcessStartInfo GetStartInfo(string arguments)
    {
      return new ProcessStartInfo(EXEC, arguments)
      {
        UseShellExecute = false,
        CreateNoWindow = true,
        RedirectStandardOutput = true,
        RedirectStandardError = true,
      };
    }
  }
}

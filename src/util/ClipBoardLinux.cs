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
      Run(x, new ProcessStartInfo(EXEC, "-selection clipboard"), text, TIMEOUTMS);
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
      // an empty clipboard exits non-zero: "target STRING not available"
      return Run(x, new ProcessStartInfo(EXEC, "-selection clipboard -o"), null, TIMEOUTMS);
    }

    private static bool HasDisplay()
    {
      return !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));
    }

    /// <summary>
    /// Runs a clipboard program with text on its input (SetText) or none (GetText) and gives
    /// its output as UTF-8; "" when it fails, exits non-zero or takes longer than timeoutms.
    /// </summary>
    internal static string Run(string x, ProcessStartInfo info, string? input, int timeoutms)
    {
      info.UseShellExecute = false;
      info.CreateNoWindow = true;
      info.RedirectStandardInput = input != null;
      info.RedirectStandardOutput = true;
      info.RedirectStandardError = true;
      info.StandardInputEncoding = input != null ? new UTF8Encoding(false) : null;
      info.StandardOutputEncoding = new UTF8Encoding(false);
      try
      {
        using Process process = Process.Start(info)!;
        if (input != null)
        {
          process.StandardInput.Write(input);
          process.StandardInput.Close();
          if (!process.WaitForExit(timeoutms))
          {
            Tclog.E(x, "timeout");
            process.Kill(true);
          }
          return "";
        }
        var outTask = process.StandardOutput.ReadToEndAsync();
        if (!process.WaitForExit(timeoutms))
        {
          Tclog.E(x, "timeout");
          process.Kill(true);
          return "";
        }
        if (process.ExitCode != 0 || !outTask.Wait(timeoutms))
        {
          Tclog.D(x, "exit=" + process.ExitCode);
          return "";
        }
        return outTask.Result;
      }
      catch (Exception e)
      {
        // the program is not installed
        Tclog.D(x, "failed " + e.Message);
        return "";
      }
    }
  }
}

using System;
using System.Diagnostics;
using System.Text;

namespace draterel.util
{
  /// <summary>
  /// Windows clipboard through PowerShell Set-Clipboard / Get-Clipboard (text goes through
  /// stdin/stdout as UTF-8). Failures are logged, GetText then returns "".
  /// </summary>
  public static class ClipBoardWin
  {
    private const string TAG = "ClipBoardWin";
    private const string EXEC = "powershell.exe";
    private const int TIMEOUTMS = 5000;   // PowerShell starts slowly

    public static void SetText(string text)
    {
      string x = TAG + "/SetText";
      ProcessStartInfo info = GetStartInfo(
        "[Console]::InputEncoding=[Text.Encoding]::UTF8; Set-Clipboard -Value ([Console]::In.ReadToEnd())");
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
      ProcessStartInfo info = GetStartInfo(
        "[Console]::OutputEncoding=[Text.Encoding]::UTF8; Get-Clipboard -Raw");
      info.RedirectStandardOutput = true;
      info.StandardOutputEncoding = new UTF8Encoding(false);
      try
      {
        using Process process = Process.Start(info)!;
        var outTask = process.StandardOutput.ReadToEndAsync();
        if (!process.WaitForExit(TIMEOUTMS))
        {
          Tclog.E(x, "timeout");
          process.Kill(true);
          return "";
        }
        if (process.ExitCode != 0 || !outTask.Wait(TIMEOUTMS))
        {
          Tclog.D(x, "exit=" + process.ExitCode);
          return "";
        }
        // PowerShell ends its output with a line break of its own
        string text = outTask.Result;
        if (text.EndsWith("\r\n"))
        {
          text = text.Substring(0, text.Length - 2);
        }
        return text;
      }
      catch (Exception e)
      {
        Tclog.E(x, "failed", e);
        return "";
      }
    }

    private static ProcessStartInfo GetStartInfo(string command)
    {
      ProcessStartInfo info = new ProcessStartInfo(EXEC)
      {
        UseShellExecute = false,
        CreateNoWindow = true,
      };
      info.ArgumentList.Add("-NoProfile");
      info.ArgumentList.Add("-NonInteractive");
      info.ArgumentList.Add("-Command");
      info.ArgumentList.Add(command);
      return info;
    }
  }
}

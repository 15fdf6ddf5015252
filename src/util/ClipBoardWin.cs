using System;
using System.Diagnostics;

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
      ClipBoardLinux.Run(TAG + "/SetText", GetStartInfo(
        "[Console]::InputEncoding=[Text.Encoding]::UTF8; Set-Clipboard -Value ([Console]::In.ReadToEnd())"), text, TIMEOUTMS);
    }

    /// <summary>
    /// Text of the clipboard, "" when there is none or it cannot be read.
    /// </summary>
    public static string GetText()
    {
      string text = ClipBoardLinux.Run(TAG + "/GetText", GetStartInfo(
        "[Console]::OutputEncoding=[Text.Encoding]::UTF8; Get-Clipboard -Raw"), null, TIMEOUTMS);
      // PowerShell ends its output with a line break of its own
      return text.EndsWith("\r\n") ? text.Substring(0, text.Length - 2) : text;
    }

    private static ProcessStartInfo GetStartInfo(string command)
    {
      ProcessStartInfo info = new ProcessStartInfo(EXEC);
      info.ArgumentList.Add("-NoProfile");
      info.ArgumentList.Add("-NonInteractive");
      info.ArgumentList.Add("-Command");
      info.ArgumentList.Add(command);
      return info;
    }
  }
}

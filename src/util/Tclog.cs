using System;
using System.IO;
using System.Text;
using draterel.data;

namespace draterel.util
{
  /// <summary>
  /// Debug log AppConfig.debDirStr/debug.log with debug (D), trace (T) and error (E) lines.
  /// Calls before Init or while the log is closed do nothing. The file is written with System.IO
  /// only: the Tcfile write functions log themselves and would recurse.
  /// Lines are buffered until Flush or Close.
  /// </summary>
  public static class Tclog
  {
    private const string TAG = "Tclog";
    private const string LOGNAME = "debug.log";
    private const string ZIPNAME = "debug.zip";

    /// <summary>
    /// Trace level; read directly by hot paths (TplScanner) before building big messages.
    /// </summary>
    public static volatile bool traceOn = false;
    private static volatile bool debugOn = true;

    private static string? logPath;
    private static string? zipPath;
    private static volatile StreamWriter? writer;  // non-null while the log is open
    private static readonly object lockob = new object();

    /// <summary>
    /// Takes the file locations from AppConfig.debDirStr (AppConfig.Init must have run).
    /// The log is opened only in testing; in production it stays closed until Open.
    /// </summary>
    public static void Init()
    {
      lock (lockob)
      {
        logPath = AppConfig.debDirStr + Tcp.DS + LOGNAME;
        zipPath = AppConfig.debDirStr + Tcp.DS + ZIPNAME;
        debugOn = true;
        traceOn = false;
      }
      if (AppConfig.IS_TESTING)
      {
        Open();
      }
    }

    public static void D(string tag, string msg)
    {
      if (!debugOn || writer == null)
      {
        return;
      }
      Write("D", tag, msg);
    }

    public static void T(string tag, string msg)
    {
      if (!traceOn || writer == null)
      {
        return;
      }
      Write("T", tag, msg);
    }

    public static void E(string tag, string msg)
    {
      if (writer == null)
      {
        return;
      }
      Write("E", tag, msg);
    }

    public static void E(string tag, string msg, Exception e)
    {
      if (writer == null)
      {
        return;
      }
      Write("E", tag, msg + " " + e.GetType().Name + ": " + e.Message + Tcp.NL + e.StackTrace);
    }

    /// <summary>
    /// Starts a fresh debug.log (an open one is closed and truncated first).
    /// </summary>
    public static void Open()
    {
      lock (lockob)
      {
        if (logPath == null)
        {
          return;
        }
        CloseWriter();
        try
        {
          writer = new StreamWriter(logPath, false, new UTF8Encoding(false));
        }
        catch (Exception)
        {
          writer = null;
          return;
        }
      }
      Write("D", TAG + "/Open", AppConfig.APPNAME + " " + AppConfig.SWVERSIONNAME + " log " + logPath);
    }

    public static void Close()
    {
      lock (lockob)
      {
        CloseWriter();
      }
    }

    public static bool IsOpen()
    {
      return writer != null;
    }

    public static void Flush()
    {
      lock (lockob)
      {
        try
        {
          writer?.Flush();
        }
        catch (Exception)
        {
          // nowhere to report it
        }
      }
    }

    /// <summary>
    /// Debug on, trace off.
    /// </summary>
    public static void SetDebugOn()
    {
      debugOn = true;
      traceOn = false;
    }

    /// <summary>
    /// Debug and trace off; errors are still written while the log is open.
    /// </summary>
    public static void SetDebugOff()
    {
      debugOn = false;
      traceOn = false;
    }

    /// <summary>
    /// Debug and trace on.
    /// </summary>
    public static void SetTraceOn()
    {
      debugOn = true;
      traceOn = true;
    }

    /// <summary>
    /// Deletes debug.log unless it is open; debug.zip is kept.
    /// </summary>
    public static void DelDebugLog()
    {
      lock (lockob)
      {
        if (writer != null || logPath == null)
        {
          return;
        }
        try
        {
          if (File.Exists(logPath))
          {
            File.Delete(logPath);
          }
        }
        catch (Exception)
        {
          // the log is closed, nowhere to report it
        }
      }
    }

    /// <summary>
    /// Zips the closed debug.log into debug.zip, replacing an old zip.
    /// </summary>
    public static void ZipDebugLog()
    {
      string x = TAG + "/ZipDebugLog";
      if (logPath == null || zipPath == null)
      {
        return;
      }
      try
      {
        if (File.Exists(zipPath))
        {
          File.Delete(zipPath);
        }
      }
      catch (Exception e)
      {
        E(x, "delete failed " + zipPath, e);
        return;
      }
      if (!File.Exists(logPath))
      {
        D(x, "no log " + logPath);
        return;
      }
      Tcfile.Zipfile(logPath);
    }

    /// <summary>
    /// Path of debug.zip ("" before Init); the zip itself may not exist.
    /// </summary>
    public static string GetDebugFileZipPath()
    {
      if (zipPath == null)
      {
        return "";
      }
      return AppConfig.GetRealPath(zipPath);
    }

    private static void Write(string level, string tag, string msg)
    {
      lock (lockob)
      {
        if (writer == null)
        {
          return;
        }
        try
        {
          writer.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + level + " "
            + Environment.CurrentManagedThreadId + " " + tag + " " + msg);
        }
        catch (Exception)
        {
          // a failing log must not break the caller
        }
      }
    }

    // caller holds lockob
    private static void CloseWriter()
    {
      if (writer == null)
      {
        return;
      }
      try
      {
        writer.Flush();
        writer.Dispose();
      }
      catch (Exception)
      {
        // nowhere to report it
      }
      writer = null;
    }
  }
}

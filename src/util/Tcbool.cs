using System;

namespace draterel.util
{
  /// <summary>
  /// utilities for conversions between bool values and strings
  /// </summary>
  public class Tcbool
  {
    public static readonly byte DT = 111; // class data type id

    /* get a string */

    public static string GetStr(bool b)     // "true" / "false"
    {
      return b ? "true" : "false";
    }

    public static string GetSaveStr(bool b)   // value in db lines
    {
      return GetStr(b);
    }

    public static string GetViewStr(bool b)   // check mark / "-"
    {
      return b ? "&#10003;" : "-";
    }

    /* get a bool value */

    /// <summary>
    /// False for null, blank, "-", "0", "false", "no", "off" (any case); true for anything else,
    /// so GetStr, GetViewStr and values posted by forms ("on", check marks) all read back.
    /// </summary>
    public static bool GetBoolean(string? valueStr)
    {
      if (valueStr == null)
      {
        return false;
      }
      string v = valueStr.Trim().ToLowerInvariant();
      return !(v.Length == 0 || v == "-" || v == "0" || v == "false" || v == "no" || v == "off");
    }
  }
}

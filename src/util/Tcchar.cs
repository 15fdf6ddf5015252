using System;

namespace draterel.util
{
  /// <summary>
  /// utilities for conversions between char values and strings
  /// </summary>
  public class Tcchar
  {
    // class data type id; part of the file encryption key (CompanySet.InitCinfo): never change it
    public static readonly byte DT = 104;

    public static string GetStr(char c)
    {
      return c.ToString();
    }

    /// <summary>
    /// First char of valueStr, not trimmed (" " is a legal separator); def for null or "".
    /// </summary>
    public static char GetChar(string? valueStr, char def)
    {
      if (string.IsNullOrEmpty(valueStr))
      {
        return def;
      }
      return valueStr[0];
    }
  }
}

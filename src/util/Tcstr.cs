using System;
using System.Text;
using System.Text.RegularExpressions;
using draterel.data;

namespace draterel.util
{
 class Tcstr
 {
  private static readonly string TAG = "Tcstr";
  public static readonly byte DT = 13; // class data type id

  // was in Tcdata

  // Called to remove any risky characters before writing to disk
  // Can be called with "" empty string
  public static string GetEntryStr(string value)
  {
   return ReplaceRiskyCharsText(value);
  }

  // Called to remove any risky characters before writing to disk
  // Can be called with "" empty string
  public static string GetEntryMoney(string value)
  {
   return RemoveRiskyCharsMoney(value);
  }

  // Called to remove any risky characters before writing to disk
  // Can be called with "" empty string
  public static string GetEntryDate(string value)
  {
   return RemoveRiskyCharsDate(value);
  }

  // string.
  // ================================
  public static bool IsEmpty(string value)
  {
   // Null, zero-length and whitespace-only strings all count as empty.
   if (value == null)
   {
    return true;
   }

   if (value.Length == 0)
   {
    return true;
   }

   return value.Trim().Equals("");
  }

  public static bool IsNotEmpty(string value)
  {
   return !IsEmpty(value);
  }

  // standard delimiter |
  // The standard format within a FLAT file. Java split splits up a trailing empty strings
  public static string[] SplitI(string str)
  {
   // String.Split keeps trailing empty fields, e.g. "a|b|" gives three entries.
   return str.Split('|');
  }

  // standard delimiter |
  // Extends the Java split by inserting missing undefined entries
  public static string[] SplitI(string str, int len)
  {
   // Pads missing fields with "", e.g. "a|b" with len 4 gives {"a","b","",""}. Fields beyond len
   // are dropped.
   string[] strarr = str.Split('|');
   int arrlen = strarr.Length;
   if (arrlen == len)
   {
    return strarr;
   }

   string[] newarr = new string[len];
   for (int ii = 0; ii < len; ii++) newarr[ii] = ii < arrlen ? strarr[ii] : "";

   return newarr;
  }

  // explicit delimiter like a comma c
  public static string[] Splitc(string str, char c)
  {
   return str.Split(c);
  }

  // explicit delimiter like a delim
  public static string[] Splits(string str, string delim)
  {
   // Only the first character of delim is used. An empty delim throws.
   char delimch = delim.ToCharArray()[0]; // only one char assumed
   return str.Split(delimch);
  }

  // CSV imports may use company's chosen delimiters
  public static string[] Splitcsv(string str)
  {
   // Uses the delimiter from the company set's settings, so that instance must already be loaded.
   return Splits(str, CompanySet.GetInstance().GetSettings().GetSdelim());
  }

  public static string[] AddArrays(string[] array1, string[] array2)
  {
   string[] result = new string[array1.Length + array2.Length];

   int idx = 0;
   for (int ii = 0; ii < array1.Length; ii++) result[idx++] = array1[ii];

   for (int ii = 0; ii < array2.Length; ii++) result[idx++] = array2[ii];

   return result;
  }

  public static string Fill(int len, char c)
  {
   var chars = new char[len];
   for (int ii = 0; ii < len; ii++) chars[ii] = c;

   return new string(chars);
  }

  // used in FDSVIEW
  public static int CountOccurrences(string value, char c)
  {
   int count = 0;
   foreach (char x in value.ToCharArray()) // null exception if null
   {
    if (x == c)
    {
     count++;
    }
   }

   return count;
  }

  // not used in apps
  public static string RemoveAllChars(string value, char c)
  {
   var sb = new StringBuilder(value.Length);

   char[] chars = value.ToCharArray();
   for (int ii = 0; ii < chars.Length; ii++)
    if (chars[ii] != c)
    {
     sb.Append(chars[ii]);
    }

   return sb.ToString();
  }

  // allow ascii decimal char 32 and above
  /// <summary>
  /// Remove risky chars " for text entry to disk
  /// Try to keep as much as possible, but remove all outside decimal 32 space ie ASCII
  /// </summary>
  /// <param name="value"></param>
  /// <returns></returns>
  public static string RemoveRiskyCharsText(string value)
  {
   var sb = new StringBuilder(value.Length);

   char[] chars = value.ToCharArray();
   for (int ii = 0; ii < chars.Length; ii++)
    if (chars[ii] >= ' ' && chars[ii] != '"' && chars[ii] != '\'' && chars[ii] != '<' && chars[ii] != '>' &&
        chars[ii] != '&' && chars[ii] != '|')
    {
     sb.Append(chars[ii]);
    }

   return sb.ToString();
  }

  /// <summary>
  /// Replace risky chars " for text input to disk. Do not remove
  /// </summary>
  /// <param name="value"></param>
  /// <returns></returns>
  public static string ReplaceRiskyCharsText(string value)
  {
   var sb = new StringBuilder(value.Length);

   char[] chars = value.ToCharArray();
   for (int ii = 0; ii < chars.Length; ii++)
   {
    // Characters below space (tabs, newlines, other controls) are dropped, not replaced.
    if (chars[ii] >= ' ')
    {
     if (chars[ii] == '"')
     {
      sb.Append("＂");
     }
     else if (chars[ii] == '\'')
     {
      sb.Append("’");
     }
     else if (chars[ii] == '<')
     {
      sb.Append("˂");
     }
     else if (chars[ii] == '>')
     {
      sb.Append("˃");
     }
     else if (chars[ii] == '&')
     {
      sb.Append("＆");
     }
     else if (chars[ii] == '|')
     {
      // The pipe becomes a look-alike so the text can no longer split a stored record.
      sb.Append("⎪");
     }
     else
     {
      sb.Append(chars[ii]);
     }
    }
   }

   return sb.ToString();
  }

  // Removes anything but digits, - and the decimal point (probably . , or ’ )
  // eg in Switzerland, swissfran p accounts, the decimal point type is ’ (not a single quote).
  public static string RemoveRiskyCharsMoney(string value)
  {
   var company = CompanySet.GetActiveCompany();
   // With no active company, '.' is assumed as the decimal separator.
   char cdecsep = company == null ? '.' : company.GetCdecsep();
   if (cdecsep == '’')
   {
    // A typed ASCII apostrophe is turned into the company separator first, so the filter below
    // keeps it.
    value = value.Replace('\'', '’');
   }

   // MUST allow - and . in a negative entry. comparisons use negative values allowed
   return System.Text.RegularExpressions.Regex.Replace(value, @"[^\d-" + cdecsep + "]", string.Empty);
  }

  // Removes anything but decimal digits and the company's date separator
  public static string RemoveRiskyCharsDate(string value)
  {
   var company = CompanySet.GetActiveCompany();
   // With no active company, '-' is assumed as the date separator.
   char cdatsep = company == null ? '-' : company.GetCdatsep();

   return System.Text.RegularExpressions.Regex.Replace(value, @"[^\d" + cdatsep + "]", string.Empty);
  }

  // String Formatter
  // ================
  public static string Capfirst(string str)
  {
   int len = str.Length;
   if (len < 1)
    return str;

   if (len == 1)
    return str.ToUpper();

   // first is guaranteed
   return str.Substring(0, 1).ToUpper() + str.Substring(1);
  }

  // can have multiple terms, craft a title
  public static string GetTitleFormat(params string[] values)
  {
   var strbuf = new StringBuilder();
   int cnt = 0;
   // Only the first term is capitalised; later terms are added unchanged after a single space. No
   // terms gives "".
   foreach (string term in values)
   {
    if (cnt++ == 0)
    {
     strbuf.Append(Capfirst(term));
    }
    else
    {
     strbuf.Append(" ").Append(term);
    }
   }

   return strbuf.ToString();
  }

  public static string GetHexString(byte[] array)
  {
   string mytag = TAG + "/getHexString";
   // Convert.ToHexString(array) is .NET 6.0
   string retn = BitConverter.ToString(array).Replace("-", "");
   Tclog.D(mytag, "- ret=" + retn);
   return retn;
  }

  public static bool IsHexString(string hexstr)
  {
   string mytag = TAG + "/isHexString";
   if (IsEmpty(hexstr))
   {
    Tclog.E(mytag, "empty hexstr=" + (hexstr == null ? "null" : hexstr));
    return false;
   }

   // Each byte takes two hex digits, so an odd length cannot be converted.
   if (hexstr.Length % 2 != 0)
   {
    Tclog.E(mytag, "not even hexstr=" + hexstr);
    return false;
   }

   if (!Regex.IsMatch(hexstr, @"^[0-9a-fA-F]+$"))
   {
    Tclog.E(mytag, "not valid hexstr=" + hexstr);
    return false;
   }

   return true;
  }

  public static byte[] GetByteArrayFromHexString(string hexstr)
  {
   string mytag = TAG + "/getByteArrayFromHexString";
   Tclog.D(mytag, "x hexstr=" + hexstr);
   // An invalid string gives null rather than throwing, so callers must check the result.
   if (!IsHexString(hexstr))
   {
    return null;
   }

   byte[] array = new byte[hexstr.Length / 2];
   for (int i = 0; i < array.Length; ++i)
   {
    string tmp = hexstr.Substring(i * 2, 2);
    // For example, "0aFF" gives {10, 255}. Both letter cases are accepted.
    array[i] = byte.Parse(tmp, System.Globalization.NumberStyles.HexNumber,
        System.Globalization.CultureInfo.InvariantCulture);
   }

   Tclog.D(mytag, "-");
   return array;
  }

  /// <summary>
  /// Encode the string as a UTF8 byte array
  /// </summary>
  /// <param name="value">UTF8 encode</param>
  /// <returns>byte[]</returns>
  public static byte[] GetByteArrayFromString(string value)
  {
   string mytag = TAG + "/getByteArrayFromString";
   try
   {
    // A null value throws inside GetBytes and is returned as null.
    return System.Text.Encoding.UTF8.GetBytes(value);
   }
   catch (Exception e)
   {
    Tclog.E(mytag, "failed", e);
    return null;
   }
  }

  public static string ByteArrayToLogString(byte[] array)
  {
   System.Text.StringBuilder sb = new System.Text.StringBuilder();
   sb.Append("len=").Append(array.Length);
   for (int ii = 0; ii < array.Length; ii++)
   {
    // Values are written as decimals with their index, e.g. {10,255} gives "len=2 0=10 1=255".
    sb.Append(" ").Append(ii + "").Append("=").Append(array[ii]);
   }

   return sb.ToString();
  }

  // Clipboard
  public static void CopyToClipboard(string title, string value)
  {
   string mytag = TAG + "/copyToClipboard";
   Tclog.D(mytag, "x");
   // A null title copies the value alone; otherwise the clipboard gets "title:value".
   string cbtext = title == null ? value : title + ":" + value;
   if (Tcsystem.IsWin())
   {
    ClipBoardWin.SetText(cbtext);
   }
   else if (Tcsystem.IsLinux())
   {
    ClipBoardLinux.SetText(cbtext);
   }

   Tclog.D(mytag, "-");
  }

  public static void CopyFromClipboard(System.Text.StringBuilder sb)
  {
   string mytag = TAG + "/CopyFromClipboard";
   Tclog.D(mytag, "x");
   if (Tcsystem.IsWin())
   {
    // Appends to what is already in sb. On systems other than Windows and Linux, nothing is added.
    sb.Append(ClipBoardWin.GetText());
   }
   else if (Tcsystem.IsLinux())
   {
    sb.Append(ClipBoardLinux.GetText());
   }

   Tclog.D(mytag, "cbtext.Length=" + sb.Length + " cbtext=" + sb.ToString());
   Tclog.D(mytag, "-");
  }

  // Physical code processor
  // =======================
  // group, no hyphen, blanks, upper case, lower case . Devise single format

  // stored physical card code
  public static string GetGroupedCode(string code, int grouplen)
  {
   string mytag = TAG + "/getGroupedCode";
   Tclog.D(mytag, "x code=" + code);
   System.Text.StringBuilder sb = new System.Text.StringBuilder();
   int count = 0;
   char[] chars = code.ToCharArray();
   for (int ii = 0; ii < chars.Length; ii++)
   {
    // A space goes before each new group, never at the end, e.g. "ABCDEFGH" with 4 gives "ABCD
    // EFGH".
    if (count == grouplen)
    {
     sb.Append(' ');
     count = 0;
    }

    sb.Append(chars[ii]);
    count++;
   }

   string retn = sb.ToString();
   Tclog.D(mytag, "- ret=|" + retn + "| len=" + retn.Length);
   return retn;
  }

  public static string GetUngroupedCode(string code)
  {
   string mytag = TAG + "/getUngroupedCode";
   Tclog.D(mytag, "code=" + code);
   var sb = new StringBuilder();

   char[] chars = code.ToCharArray();
   for (int ii = 0; ii < chars.Length; ii++)
    if (chars[ii] != ' ')
    {
     sb.Append(chars[ii]);
    }

   string retn = sb.ToString();
   Tclog.D(mytag, "- ret=" + retn);
   return retn;
  }

  // see js Fwd80:getPCT_BALANCE
  // EXAMPLE 15F02EA40307CC06804FEF809438C0333F00E9404AF305AF1068C66050B06BC0DED0DED02A04AC93CCC075CC055500DFE088018404A46971
  // https://developer.android.com/reference/android/util/Base64
  // https://chromium.googlesource.com/chromium/src/third_party/+/HEAD/blink/renderer/bindings/tests/results/core/v8_bindings_for_core_test_partial.cc
  // base64 is defined in both c# and js always recognized
  public static string Base64Encode(byte[] array)
  {
   string mytag = TAG + "/base64Encode";
   Tclog.D(mytag, "x len=" + array.Length);
   string result = Convert.ToBase64String(array);
   Tclog.D(mytag, "- ret=|" + result + "| len=" + result.Length);
   return result;
  }

  public static byte[] Base64Decode(string value)
  {
   string mytag = TAG + "/base64Decode";
   Tclog.D(mytag, "x len=" + value.Length);
   try
   {
    // Input that is not valid base64 is logged and gives null.
    byte[] array = Convert.FromBase64String(value);
    Tclog.D(mytag, "- len=" + array.Length);
    return array;
   }
   catch (Exception e)
   {
    Tclog.E(mytag, "failed", e);
    return null;
   }
  }
 }
}

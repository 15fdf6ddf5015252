using System;
using draterel.data;

namespace draterel.util
{
 /// <summary>
 /// Money "methods".
 /// 
 /// Machine data format to store. The one stored in CDPIBR.b4.
 /// Not "pretty" format in view.
 /// No decimalSeparator (assumed fixed at 2)
 /// No groupingSeparator
 /// For simplicity treat everything as long instead of Strings
 /// 
 /// Human readable view format. Shown in MLV, MAN, CSV
 /// Uses decimalSeparator and groupingSeparator
 ///  Some may use fixed at 2, while others are fractional left to right
 /// If grouping size is 2, it is indian currency/numbering format
 /// </summary>
 class Tcmoney
 {
  /// <summary>
  /// Prefix for every log tag built in this class.
  /// </summary>
  private static readonly string TAG = "Tcmoney";
  public static readonly byte DT = 127; // class data type id

  /***** For Long *****/

  public static string GetStrData(Int64 valueLong)
  {
   return valueLong + "";
  }

  // For MLV or VMEMO or MAN
  public static string GetStrView(Company company, Int64 valueLong)
  {
   // A grouping length of 2 selects the lakh/crore layout; every other length uses the company's
   // own formatter.
   if (company.GetCgrplen() == 2)
   {
    // indian format
    return GetIndianFormat(company, valueLong);
   }

   // regular format
   return company.GetFormattedMoney(valueLong);
  }

  // For CSV print
  public static string GetStrCsv(Company company, Int64 valueLong)
  {
   string strView = GetStrView(company, valueLong);
   char cdecsep = company.GetCdecsep();
   // Only this one decimal separator is rewritten; the grouping separator is left as shown in the
   // view.
   if (cdecsep == '’')
   {
    // The decimal separator (single right quote) is special in .csv output
    // For .csv output, it is replaced with '.
    // User may pick this, eg Switzerland Bank p type accounts
    // It is OK to use it in input, as usually it occurs after digit
    return strView.Replace(cdecsep, '\'');
   }

   return strView;
  }

  // also called by Tcdata
  public static Int64 GetLong(string valueStr)
  {
   string mytag = TAG + "/getLong";
   Int64 value = 0;
   try
   {
    // A string that fails to parse is logged and yields 0, which callers cannot tell apart from a
    // real zero. A null string also gives 0.
    value = Convert.ToInt64(valueStr);
   }
   catch (Exception)
   {
    Tclog.E(mytag, "illegal money string: " + valueStr);
   }

   return value;
  }

  // from MLV or VMEMO
  // This is the preferred convert function to use
  public static Int64 GetLongFromView(Company company, string valueStr)
  {
   string mytag = TAG + "/getLongFromView";
   Int64[] retnArray = GetViewEntry(company, valueStr);
   // Index 0 holds the error code (0 means success) and index 1 holds the value. Any error is
   // reported to the caller as 0.
   if (retnArray[0] != 0)
   {
    Tclog.E(mytag, "illegal money errcode " + retnArray[0]);
    return 0;
   }

   return retnArray[1];
  }

  // also called by Tcdata
  public static Int64[] GetViewEntry(Company company, string valueStr)
  {
   // Any '-' rejects the whole entry with code 1 before cleaning. A negative view entry therefore
   // never reaches GetViewMoney from here.
   if (valueStr.IndexOf('-') >= 0)
   {
    return new Int64[] {1, 0};
   }

   // do not remove negative fror company.getViewMoney()
   return company.GetViewMoney(Tcstr.RemoveRiskyCharsMoney(valueStr));
  }

  /// <summary>
  /// Value is in hundredths. For example, 123456789 gives "12,34,567.89": the last three whole
  /// digits form one group and the rest are grouped in pairs.
  /// </summary>
  private static string GetIndianFormat(Company company, Int64 value)
  {
   string mytag = TAG + "/GetIndianFormat";
   bool neg = value < 0;
   if (neg)
   {
    value = -value;
   }

   // Below 1000000 (10,000.00) the company formatter is used. At or above it there are at least 5
   // whole digits, so the three fixed appends below cannot run past the start.
   if (value < 1000000)
   {
    if (neg)
    {
     value = -value;
    }

    return company.GetFormattedMoney(value);
   }

   char cdecsep = company.GetCdecsep();
   char cgrpsep = company.GetCgrpsep();
   // The digits are taken from the absolute value, so the string has no sign character; the sign
   // is added back at the end.
   string valueStr = value + "";

   int len = valueStr.Length;
   Tclog.D(mytag, "valueStr=" + valueStr + " len=" + len);
   string dec = valueStr.Substring(len - 2, 2);
   // remove the decimals
   valueStr = valueStr.Substring(0, len - 2);

   System.Text.StringBuilder sb = new System.Text.StringBuilder();
   char[] array = valueStr.ToCharArray();
   len = array.Length;
   // The digits are collected right to left and reversed afterwards, so each group separator lands
   // in the right place.
   int ii = len - 1;
   // add rightmost 3
   sb.Append(array[ii--]);
   sb.Append(array[ii--]);
   sb.Append(array[ii--]);
   sb.Append(cgrpsep);
   // add rest
   int count2 = 0;
   while (ii >= 0)
   {
    if (count2 == 2)
    {
     sb.Append(cgrpsep);
     count2 = 0;
    }

    sb.Append(array[ii--]);
    count2++;
   }

   System.Text.StringBuilder sb2 = new System.Text.StringBuilder();
   if (neg)
   {
    sb2.Append("-");
   }

   // reverse it
   char[] array2 = sb.ToString().ToCharArray();
   Array.Reverse(array2);
   sb2.Append(array2);

   sb2.Append(cdecsep);
   sb2.Append(dec);
   return sb2.ToString();
  }
 }
}

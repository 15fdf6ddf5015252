/*
 * Converts between int values and strings: fixed-width zero-padded formatting, and lenient parsing
 * that logs and falls back to a default instead of throwing.
 */
using System;

namespace draterel.util
{
    /// <summary>
    /// utilities for conversions between int values and strings
    /// </summary>
    internal class Tcint
    {
        private static readonly string TAG = "Tcint";

        public static readonly string DT = "]";

        /* get a string */

        public static String GetStr(int valueInt)   // default int to str0 "0"
        {
            return valueInt.ToString();
        }

        /// <summary>
        /// Zero is shown as def0, e.g. GetStrR0(0, "-") gives "-". GetIntR0 reads that text back as
        /// 0.
        /// </summary>
        public static String GetStrR0(int valueInt, String def0)
        {
            if (valueInt == 0)
            {
                return def0;
            }
            return valueInt.ToString();
        }

        public static String GetStr2(int valueInt)   /* 01-99 */
        {
            // "D2" only pads. Wider values keep all their digits (123 gives "123"), and negatives
            // keep a minus sign (-5 gives "-05").
            return valueInt.ToString("D2");
        }
        
        public static String GetStr3(int valueInt)   /* 001-999 */
        {
            return valueInt.ToString("D3");
        }

        public static String GetStr4(int valueInt) /* 0001-9999 */
        {
            return valueInt.ToString("D4");
        }

        public static String GetStr5(int valueInt)  /* 00001-99999 */
        {
            return valueInt.ToString("D5");
        }

        public static String GetStr6(int valueInt) /* 000001-999999 */
        {
            return valueInt.ToString("D6");
        }

        public static String GetStrx(int valueInt, int length) /* zero padded to length */
        {
            return valueInt.ToString("D" + length);
        }

        /* get an int value */

        public static int GetIntR0(string valueStr, int def, String r0) /* 0 is special keyword */
        {
            // Text equal to r0 is matched before any parsing and yields 0.
            if (valueStr.Equals(r0))
            {
                return 0;
            }
            return GetInt(valueStr, def);
        }

        /// <summary>
        /// Tries a whole number first. If that fails, it parses an invariant-culture decimal and
        /// rounds it with Convert.ToInt32, which rounds halves to even: "2.5" gives 2 and "3.5"
        /// gives 4. Null, blank or out-of-range text leaves def.
        /// </summary>
        public static int GetInt(String valueStr, int def)
        {
            string TAG2 = TAG + "/getInt";
            int value = def;
            try
            {
                value = int.Parse(valueStr.Trim());
            }
            catch (Exception)
            {
                // null or blank
                try
                {
                    value = Convert.ToInt32(double.Parse(valueStr.Trim(), System.Globalization.CultureInfo.InvariantCulture));
                }
                catch (Exception)
                {
                    Tclog.E(TAG2, "illegal int string " + valueStr);
                }
            }
            return value;
        }

        public static int GetInt(String valueStr)
        {
            return GetInt(valueStr, 0);
        }

        /// <summary>
        /// Stricter than GetInt: "2.5" returns false here although GetInt accepts it. Rejected text
        /// is logged as an error.
        /// </summary>
        public static bool IsInt(String valueStr)
        {
            string TAG2 = TAG + "/IsInt";
            try
            {
                int.Parse(valueStr.Trim());
                return true;
            }
            catch (Exception)
            {
                Tclog.E(TAG2, "illegal int string " + valueStr);
                return false;
            }
        }
    }
}

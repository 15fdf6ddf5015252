/*
 * Joins string lists into delimited text and splits such text back into lists. It also checks
 * whether a character or a comma-separated item appears in a set.
 */
using System;
using System.Collections.Generic;
using System.Text;
#pragma warning disable CA1416 // Validate platform compatibility

namespace draterel.util
{
    /// <summary>
    /// utilities for list, flexions and transformations between strings
    /// </summary>
    internal class Tclist
    {
        public static readonly string DT = ">";
        /// <summary>
        /// The delimiter goes only between items, so an empty list gives "".
        /// </summary>
        public static String GetStr(List<String> list, String delim)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < list.Count; i++)
            {
                if (i > 0)
                {
                    sb.Append(delim);
                }
                sb.Append(list[i]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Only the first character of delim is used. Empty fields are kept, so "a,,b" gives three
        /// items, while empty text gives an empty list.
        /// </summary>
        public static List<String> GetList(String value, string delim)
        {
            List<String> ret = new List<String>();

            if (Tcstr.IsEmpty(value))
            {   // happens only when creation
                return ret;
            }
            string[] csvarr = value.Split(delim[0]);
            for (int i = 0; i < csvarr.Length; i++)
            {
                ret.Add(csvarr[i]);
            }
            return ret;
        }

        public static void Sort(List<String> list)
        {
            // Uses the default string comparer, which orders by the current culture.
            list.Sort();
        }

        public static bool Lookup(char c, char[] ctable)
        {
            for (int i = 0; i < ctable.Length; i++)
            {
                if (c == ctable[i]) { return true; }
            }
            return false;
        }
        
        /// <summary>
        /// Items are not trimmed, so a list of "a, b" does not match "b". The comparison ignores
        /// case.
        /// </summary>
        public static bool Lookup(String searchstr, String liststr)
        {
            foreach (string one in liststr.Split(','))
            {
                if (one.Equals(searchstr, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}

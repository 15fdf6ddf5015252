/*
 * Defines the shared base for ten kinds of records, where an integer kind code (dotype) indexes
 * two parallel tables: a one-character line tag and a readable name. Each record holds its
 * position in a set, an optional parent company, an error-code list created on first use, and a
 * view-field name-to-position map built in the constructor. Subclasses supply the field names,
 * values and error messages. The base turns these into save lines, delimited CSV lines and log
 * output, and sets fields by name through the subclass's SetViewValue. Errors build up through
 * ErrorAdd until ErrorClear, and IsError reports whether any remain.
 */
using System;
using System.Collections.Generic;
using System.Text;
using draterel.util;

namespace draterel.data
{
    public abstract class BaseDataob
    {
        private static readonly string TAG = "BaseDataob";

        // 0..9
        public static readonly int DOTYPE_COMPANY = 0;
        public static readonly int DOTYPE_ACCOUNT = 1;
        public static readonly int DOTYPE_VOUCHER = 2;
        public static readonly int DOTYPE_ENTRY = 3;
        public static readonly int DOTYPE_RPARAM = 4;

        public static readonly int DOTYPE_BACKSTORE = 5;
        public static readonly int DOTYPE_SETTINGS = 6;
        public static readonly int DOTYPE_LICENSE = 7;
        public static readonly int DOTYPE_PHRASE = 8;
        public static readonly int DOTYPE_THEME = 9;

        /// <summary>
        /// Indexed by dotype, so entry order must match the DOTYPE values; a dotype outside 0..9
        /// throws IndexOutOfRangeException wherever these tables are read.
        /// </summary>
        private static readonly char[] linetag = { // same as dbfile row prefixes
             'c', /*DOTYPE_COMPANY*/
             'a', /*DOTYPE_ACCOUNT*/
             'v', /*DOTYPE_VOUCHER*/
             'e', /*DOTYPE_ENTRY*/
             'r', /*DOTYPE_RPARAM*/
             'b', /*DOTYPE_BACKSTORE*/
             's', /*DOTYPE_SETTINGS*/
             'l', /*DOTYPE_LICENSE*/
             'p', /*DOTYPE_PHRASE*/
             't'/*DOTYPE_THEME*/
        };
        /// <summary>
        /// Parallel to linetag and indexed the same way; used only for log text.
        /// </summary>
        private static readonly string[] dotypeNames = {
            "company" /*DOTYPE_COMPANY*/,
            "account" /*DOTYPE_ACCOUNT*/,
            "voucher" /*DOTYPE_VOUCHER*/,
            "entry" /*DOTYPE_ENTRY*/,
            "rparam" /*DOTYPE_RPARAM*/,
            "backstore" /*DOTYPE_BACKSTORE*/,
            "settings" /*DOTYPE_SETTINGS*/,
            "license" /*DOTYPE_LICENSE*/,
            "phrase" /*DOTYPE_PHRASE*/,
            "theme" /*DOTYPE_THEME*/
        };
        private int index; // Position Index in Set

        // unsorted -1
        private readonly int dotype;
        private Company parentCompany;
        private List<string> errorcodes;

        private readonly Dictionary<string,int> fieldviMap; // field name -> viewField

        /// <summary>
        /// GetViewFieldNames is virtual and runs here before the subclass constructor body, so an
        /// override must not depend on state that body sets. Duplicate names make Dictionary.Add
        /// throw.
        /// </summary>
        public BaseDataob(int dotype, Company company)
        {
            this.dotype = dotype;
            parentCompany = company;
            errorcodes = null;
            this.index = -1;
            fieldviMap = new Dictionary<string,int>();
            for (int i = 0; i < GetViewFieldNames().Length; i++)
            {
                fieldviMap.Add(GetViewFieldNames()[i], i);
            }
        }

        public abstract string[] GetCsvValues();

        /// <summary>
        /// Writes recsep, a space, then each value from startindex onward with its separator
        /// prefix, joined by "|"; values before startindex are skipped. Example: recsep "v", values
        /// ["x","10","abc"], seps ["a","b","c"], startindex 1 gives "v b10|cabc". fieldsep must be
        /// at least as long as saveValues.
        /// </summary>
        public string GetSaveLine(string recsep, string[] saveValues, string[] fieldsep, int startindex)
        {
            StringBuilder buf = new StringBuilder();
            buf.Append(recsep)
               .Append(" ")
               .Append(fieldsep[startindex])
               .Append(saveValues[startindex]);
            for (int i = startindex + 1; i < saveValues.Length; i++)
            {
                buf.Append("|")
                   .Append(fieldsep[i])
                   .Append(saveValues[i]);
            }
            return buf.ToString();
        }

        /// <summary>
        /// Joins the subclass CSV values with the delimiter from the global settings, without
        /// quoting; values ["a","b"] with ";" give "a;b", and no values give "".
        /// </summary>
        public string GetCsvLine()
        { // w/ user delimiter between saveValues
            StringBuilder buf = new StringBuilder();
            int c = 0;
            string delim = CompanySet.GetInstance().GetSettings().GetSdelim();
            foreach (string s in GetCsvValues())
            { 
                if (c > 0)
                {
                    buf.Append(delim);
                }
                buf.Append(s);
                c++;
            }
            return buf.ToString();
        }

        /// <summary>
        /// Both checks always run, so a line that is too short and also wrongly tagged adds code 99
        /// twice; an empty line fails only the length check. The result also reflects errors
        /// recorded before this call, since nothing is cleared here.
        /// </summary>
        public bool IsDataLineError(string line)
        {
            string TAG = BaseDataob.TAG + "/isDataLineError";
            if (line.Length < 3) // line id + | plus one char
            {
                Tclog.E(TAG, "line too short: " + line);
                ErrorAdd(99);
            }
            if (line.Length > 0 && line[0] != linetag[dotype])
            {
                Tclog.E(TAG, "wrong type: " + line);
                ErrorAdd(99);
            }
            return IsError();
        }
        /// <summary>
        /// Drops the one-character field prefix: "bxyz" gives "xyz", and a field of fewer than two
        /// characters gives "".
        /// </summary>
        public string GetLineFieldValue(string field)
        {
            if (field.Length < 2)
            {
                return "";
            }
            return field.Substring(1);
        }

        public abstract List<string> ErrorGetMessages();

        /// <summary>
        /// The shorter overloads default to no message and trace-level output.
        /// </summary>
        public virtual void ToLog(IDataob dataob)
        {
            ToLog(dataob, null);
        }
        public virtual void ToLog(IDataob dataob, string mess)
        {
            ToLog(dataob, mess, false);
        }
        /// <summary>
        /// Names and values come from the dataob argument, paired by position, so its save values
        /// must be at least as many as its field names. The kind name is written only when a
        /// message is given; d chooses debug over trace logging.
        /// </summary>
        public void ToLog(IDataob dataob, string mess, bool d)
        {
            string TAG = BaseDataob.TAG + "/toLog";
            string[] fieldNames = dataob.GetFieldNames();
            string[] saveValues = dataob.GetSaveValues();
            StringBuilder buf = new StringBuilder();
            if (mess != null)
            {
                buf.Append(dotypeNames[dotype] + " " + mess + " ");
            }
            buf.Append(" index=")
                .Append(index)
                .Append(" ");
            for (int i = 0; i < fieldNames.Length; i++)
            {
                buf.Append(fieldNames[i]);
                buf.Append("=");
                buf.Append(saveValues[i]);
                buf.Append(" ");
            }
            if (parentCompany != null)
            {
                buf.Append(" parentCompany=" + GetParentCompany().GetMapKey());
            }
            if (d)
            {
                Tclog.D(TAG, buf.ToString());
            }
            else
            {
                Tclog.T(TAG, buf.ToString());
            }
        }

        /// <summary>
        /// Linear search over the argument's view names, giving the position as a string, or "?"
        /// after logging when the name is absent.
        /// </summary>
        public string GetViewFieldNo(IDataob dataob, string fieldname)
        {
            string TAG = BaseDataob.TAG + "/GetFieldNo";
            string[] viewFieldNames = dataob.GetViewFieldNames();
            for (int i = 0; i < viewFieldNames.Length; i++)
            {
                if (viewFieldNames[i] == fieldname)
                {
                    return i.ToString();
                }
            }
            Tclog.E(TAG, "cannot find " + fieldname);
            return "?";
        }

        public bool IsError()
        {
            return errorcodes != null;
        }
        /// <summary>
        /// Joins the subclass messages with newlines, with no trailing newline.
        /// </summary>
        public string GetErrorMessages()
        {
            List<string> errorMessages = ErrorGetMessages();
            StringBuilder buf = new StringBuilder();
            int c = 0;
            foreach (string s in errorMessages)
            {
                if (c > 0)
                {
                    buf.Append("\n");
                }
                buf.Append(s);
                c++;
            }
            return buf.ToString();
        }
        /// <summary>
        /// The list exists only after the first error, which is what makes IsError true. Each call
        /// appends, so repeated codes are kept.
        /// </summary>
        public void ErrorAdd(int code)
        {
            string TAG = BaseDataob.TAG + "/errorAdd";
            if (errorcodes == null)
            {
                errorcodes = new List<string>(3);
            }
            errorcodes.Add(Tcint.GetStr(code));
            Tclog.E(TAG, "code=" + code + " " + Tcint.GetStr(code));
        }
        /// <summary>
        /// Resetting to null, not emptying, is what IsError tests.
        /// </summary>
        public void ErrorClear()
        {
            errorcodes = null;
        }
        /// <summary>
        /// Null when there are no errors; otherwise the live list, not a copy.
        /// </summary>
        public List<string> ErrorGetcodes()
        {
            return errorcodes;
        }

        public abstract bool IsOk();

        public static bool IsLinetagOk(char c)
        {
            return Tclist.Lookup(c, linetag);
        }

        public int GetIndex()
        {
            return index;
        }

        public void SetIndex(int index)
        {
            this.index = index;
        }
        /// <summary>
        /// Falls back to the globally active company when no parent was set.
        /// </summary>
        public virtual Company GetParentCompany()
        {
            if (parentCompany != null)
            {
                return parentCompany;
            }
            else
            {
                return CompanySet.GetActiveCompany();
            }
        }
        public void SetParentCompany(Company company)
        {
            this.parentCompany = company;
        }

        public string GetLineTagStr()
        {
            return "" + linetag[dotype];
        }

        public static char GetLineTagChar(int dotype)
        {
            return linetag[dotype];
        }
        /// <summary>
        /// Tag followed by a space, the same form GetSaveLine writes when given the tag as recsep.
        /// </summary>
        public static string StartsWithTagStr(int dotype)
        {
            char c = linetag[dotype];
            return c + " ";
        }

        public static string GetDotypeName(int dotype)
        {
            return dotypeNames[dotype];
        }

        public abstract string[] GetViewFieldNames();

        public abstract bool SetViewValue(int vi, string value);
        /// <summary>
        /// Unknown field names are ignored without a log, and the result of SetViewValue is
        /// discarded.
        /// </summary>
        public void SetValueByName(string fieldName, string value)
        {
            string TAG = BaseDataob.TAG + "/SetValueByName";
            if (fieldviMap.TryGetValue(fieldName, out int vi))
            {
                Tclog.D(TAG, fieldName + " <- " + value);
                SetViewValue(vi, value);
            }
        }

    }
}

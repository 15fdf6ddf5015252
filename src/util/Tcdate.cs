/*
 * Formats, parses and adjusts DateTime values, with text in a yyyy-MM-dd display layout, a
 * yyyyMMdd save layout, or a field order chosen per company. Most string formatters read
 * DateTime.MinValue as "no date" and print the current local date instead. The builders and
 * parsers return DateTime.MinValue on bad input rather than throwing. So a failed parse passed
 * straight to a formatter comes out as today's date. GetDateStrUsr reads the date-order number of
 * the company returned by data.CompanySet.GetActiveCompany on each call.
 */
using System;

namespace draterel.util
{
    /// <summary>
    /// utilities for operations on system date time
    /// </summary>
    internal class Tcdate
    {
        private static readonly string TAG = "Tcdate";
        /// <summary>
        /// Byte form of the same character that Tcint.DT holds as a string.
        /// </summary>
        public static readonly byte DT = (byte)']';
        private static readonly string stdFormat = "yyyy-MM-dd";
       private static readonly string saveFormat = "yyyyMMdd";
        private static readonly string daynameFormat = "ddd";
        /// <summary>
        /// Timestamp down to the second, used by GetBkid.
        /// </summary>
        private static readonly string bkidFormat = "yyyy-MM-dd-HHmmss";

        /* operations to get strings */

        public static String GetDateStr(DateTime d)     // user date format yyyy-MM-dd
        {
            // DateTime.MinValue stands for an unset date here, as in the other formatters that
            // share this check.
            if (d == DateTime.MinValue)
            {
                d = DateTime.Now;
            }
            return d.ToString(stdFormat);
        }

        /// <summary>
        /// Builds the text from separate parts: a 4-digit year and a 2-digit month and day, joined
        /// by "-" in the order picked by the company's date-order number. For example, order 4 with
        /// year 2023, month 3 and day 5 gives "05-03-2023".
        /// </summary>
        public static String GetDateStrUsr(DateTime dvalue)     // user date FORMAT
        {
            data.Company company = data.CompanySet.GetActiveCompany();

            int yyyy = GetYearInt(dvalue);
            int mm = GetMonthInt112(dvalue);
            int dd = GetDayOfMonth(dvalue);
            switch (company.GetDatorderNum())
            {
                case 0:             // Y-M-D
                    {
                        return Tcint.GetStr4(yyyy) + "-" +
                               Tcint.GetStr2(mm) + "-" +
                               Tcint.GetStr2(dd);
                    }
                case 1:             // Y-D-M
                    {
                        return Tcint.GetStr4(yyyy) + "-" +
                               Tcint.GetStr2(dd) + "-" +
                               Tcint.GetStr2(mm);
                    }
                case 2:             // M-D-Y
                    {
                        return Tcint.GetStr2(mm) + "-" +
                               Tcint.GetStr2(dd) + "-" +
                               Tcint.GetStr4(yyyy);
                    }
                case 3:             // M-Y-D
                    {
                        return Tcint.GetStr2(mm) + "-" +
                               Tcint.GetStr4(yyyy) + "-" +
                               Tcint.GetStr2(dd);
                    }
                case 4:             // D-M-Y
                    {
                        return Tcint.GetStr2(dd) + "-" +
                               Tcint.GetStr2(mm) + "-" +
                               Tcint.GetStr4(yyyy);
                    }
                case 5:             // D-Y-M
                    {
                        return Tcint.GetStr2(dd) + "-" +
                               Tcint.GetStr4(yyyy) + "-" +
                               Tcint.GetStr2(mm);
                    }
                // Any order number outside 0 to 5 falls back to the fixed yyyy-MM-dd layout.
                default:
                    {
                        return GetDateStr(dvalue);
                    }
            }
        }

        public static String GetBkid()
        {
            // Two calls within the same second return the same id.
            return DateTime.Now.ToString(bkidFormat) + "-W";
        }

         /// <summary>
         /// Month and day only, with no separator, e.g. month 3 and day 5 give "0305".
         /// </summary>
         public static String GetMMDD(DateTime d)
        {
            if (d == DateTime.MinValue)
            {
                d = DateTime.Now;
            }
            return d.ToString("MMdd");
        }

        public static String GetMMxDD(DateTime d)
        {
            if (d == DateTime.MinValue)
            {
                d = DateTime.Now;
            }
            return d.ToString("MM-dd");
        }

        /// <summary>
        /// Output is the text that ParseDateSave reads back with the same format.
        /// </summary>
        public static String GetDateSaveStr(DateTime d)     // save date format yyyyMMdd
        {
            if (d == DateTime.MinValue)
            {
                d = DateTime.Now;
            }
            return d.ToString(saveFormat);
        }

        /* operations to get DateTime objects */

        public static DateTime GetDateYMD(int year, int month112, int day)
        {
            // Checks each field's range before building the date, so that most bad input is logged
            // and returned as DateTime.MinValue instead of throwing.
            string TAG2 = TAG + "/getDateYMD";
            if (year < 1900 || year > 2100)
            {
                Tclog.D(TAG2, "illegal year " + year.ToString());
                return DateTime.MinValue;
            }
            if (month112 < 1 || month112 > 12)
            {
                Tclog.D(TAG2, "illegal month " + month112.ToString());
                return DateTime.MinValue;
            }
            if (day < 1 || day > 31)
            {
                // A day of 99 means "last day of the month". With month 2 it gives 29 in a leap
                // year and 28 otherwise.
                if (day == 99)
                { // special condition for last day of month
                    day = GetLastDayOfMonth(new DateTime(year, month112, 1));
                }
                else
                {
                    Tclog.D(TAG2, "illegal day " + day.ToString());
                    return DateTime.MinValue;
                }
            }
            // Fields that pass the range checks can still form no real date, such as day 31 in
            // month 4. The constructor throws for these, and the catch turns that into
            // DateTime.MinValue.
            try
            {
                return new DateTime(year, month112, day);
            }
            catch (Exception)
            {
                Tclog.D(TAG2, "illegal DateTime y=" + year.ToString() + " m=" + month112.ToString() + " d=" + day.ToString());
                return DateTime.MinValue;
            }
        }

        public static DateTime GetDateNow()
        {
            return DateTime.Now;
        }

        /* operations to get date field value of a date object */

        public static int GetYearNow()
        {
            return GetYearInt(DateTime.Now);
        }

        public static String GetYearStr(DateTime d)
        {
            if (d == DateTime.MinValue)
            {
                d = DateTime.Now;
            }
            return d.ToString("yyyy");
        }

        public static int GetYearInt(DateTime d)
        {
            if (d == DateTime.MinValue)
            {
                d = DateTime.Now;
            }
            return d.Year;
        }

        public static int GetYYYYMM(DateTime d)
        {
            // Packs year and month into one sortable number, e.g. year 2023 and month 7 give
            // 202307.
            return GetYearInt(d) * 100 + GetMonthInt112(d);
        }
        
        /// <summary>
        /// Zero-based month: January gives 0 and December gives 11.
        /// </summary>
        public static int GetMonthInt011(DateTime d)
        {
            return d.Month - 1;
        }

        public static int GetMonthInt112(DateTime d)
        {
            return d.Month;
        }

        public static int GetDayOfMonth(DateTime d)
        {
            return d.Day;
        }

        public static int GetLastDayOfMonth(DateTime d)
        {
            return DateTime.DaysInMonth(d.Year, d.Month);
        }

        public static bool IsLastDayOfMonth(DateTime d)
        {
            return d.Day == DateTime.DaysInMonth(d.Year, d.Month);
        }

        public static bool IsFirstDayOfMonth(DateTime d)
        {
            return d.Day == 1;
        }

        /* modification operations */

        public static DateTime ParseDate(String datestr)
        {
            // First tries an exact invariant yyyy-MM-dd parse. Only if that fails is the text
            // cleaned by Tcstr.RemoveRiskyCharsDate and read field by field.
            DateTime ret;
            string TAG2 = TAG + "/ParseDate";
            if (DateTime.TryParseExact(datestr, stdFormat, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out ret))
            {
                return ret;
            }

            datestr = Tcstr.RemoveRiskyCharsDate(datestr);
            Tclog.D(TAG2, "datestr=" + datestr);
            // After cleaning, the text must still be exactly 10 characters, with dashes at index 4
            // and 7. Anything else gives DateTime.MinValue.
            if (datestr == null || datestr.Length != 10)
            {
                return DateTime.MinValue;
            }
            if (!(datestr.Substring(4, 1).Equals("-") &&
                datestr.Substring(7, 1).Equals("-")))
            {
                return DateTime.MinValue;
            }

            try
            {
                int yyyy = int.Parse(datestr.Substring(0, 4));
                int mm = int.Parse(datestr.Substring(5, 2));
                int dd = int.Parse(datestr.Substring(8, 2));
                Tclog.D(TAG2, "yyyy=" + yyyy.ToString() + " mm=" + mm.ToString() + " dd=" + dd.ToString());
                // In months with fewer than 31 days, a day of 28 or more is replaced by the
                // month's last day. For example, month 4 with day 31 becomes the 30th instead of
                // failing.
                if (dd >= 28)
                {
                    switch (mm)
                    {
                        case 2:
                        case 4:
                        case 6:
                        case 9:
                        case 11:
                            Tclog.D(TAG2, "lom");
                            return new DateTime(yyyy, mm, GetLastDayOfMonth(new DateTime(yyyy, mm, 1)));
                    }
                }
                return new DateTime(yyyy, mm, dd);
            }
            catch (Exception)
            {
                // Non-numeric fields, or a month outside 1 to 12, reach this catch and give
                // DateTime.MinValue.
                Tclog.D(TAG2, "ex");
                return DateTime.MinValue;
            }
        }

        public static DateTime ParseDateSave(String datestr)
        {
            // A "####" year prefix stands for the current year, so "####0315" is read as March 15
            // of this year.
            if (datestr.StartsWith("####"))
            {
                datestr = GetYearNow().ToString() + datestr.Substring(4);
            }
            return ParseDateImp(datestr, saveFormat);
        }

        /// <summary>
        /// Empty text and text that fails the exact invariant parse both give DateTime.MinValue.
        /// The failure is logged as an error.
        /// </summary>
        private static DateTime ParseDateImp(string datestr, string format)
        {
            string TAG2 = TAG + "/ParseDateImp";
            if (Tcstr.IsEmpty(datestr))
            {
                return DateTime.MinValue;
            }
            try
            {
                return DateTime.ParseExact(datestr, format, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                Tclog.E(TAG2, "illegal datestr=" + datestr + " format=" + format);
                return DateTime.MinValue;
            }
        }

        public static DateTime SetYearTo(DateTime d, int year)
        {
            // Feb 29 becomes Feb 28 for any target year, leap or not, so the constructor never
            // meets a missing day. Other days keep their values.
            if (d.Month == 2 && d.Day == 29)
            {
                return new DateTime(year, d.Month, d.Day - 1);  // to handle 29th of Feb
            }
            return new DateTime(year, d.Month, d.Day);
        }

        /// <summary>
        /// Throws when the day does not exist in the new month, e.g. day 31 moved to month 4.
        /// </summary>
        public static DateTime SetMonth112To(DateTime d, int month)
        {
            return new DateTime(d.Year, month, d.Day);
        }

        public static DateTime SetDayTo(DateTime d, int day)
        {
            return new DateTime(d.Year, d.Month, day);
        }

        public static DateTime SetDayToFirst(DateTime d)
        {
            return new DateTime(d.Year, d.Month, 1);
        }

        public static DateTime SetDayToLast(DateTime d)
        {
            // Also drops the time of day, since only year, month and day are passed to the
            // constructor.
            return new DateTime(d.Year, d.Month, GetLastDayOfMonth(d));
        }

        public static bool IsMonthSame(DateTime d1, DateTime d2)
        {
            // Compares only the month number, so March of two different years counts as the same
            // month.
            return GetMonthInt112(d1) == GetMonthInt112(d2);
        }

        public static string GetNameOfDay3(DateTime d)
        {
            // Abbreviated weekday name in the current culture.
            return d.ToString(daynameFormat);
        }

        public static DateTime AddDateByDays(DateTime d, int days)
        {
            return d.AddDays(days);
        }

        public static DateTime AddDateByMonths(DateTime d, int months)
        {
            // DateTime.AddMonths moves a day that does not exist in the target month to that
            // month's last day, e.g. Jan 31 plus one month lands on Feb 28 or 29.
            return d.AddMonths(months);
        }

        public static DateTime AddDateByYears(DateTime d, int years)
        {
            return d.AddYears(years);
        }

        /* commonly used operations */

        public static DateTime GetLastOfMonth(DateTime d)
        {
            return SetDayToLast(d);
        }

        public static DateTime GetFirstDayOfMonth(DateTime d)
        {
            return SetDayToFirst(d);
        }

        /// <summary>
        /// Inclusive at both ends. If begin is after end, only a value equal to one of them returns
        /// true.
        /// </summary>
        public static bool Between(DateTime x, DateTime begin, DateTime end)
        {
            if (x.Equals(begin) || x.Equals(end))
            {
                return true;
            }
            if (x > begin && x < end)
            {
                return true;
            }
            return false;
        }

        public static long GetDifferenceInDays(DateTime d1, DateTime d2)
        {
            // TimeSpan.Days drops the partial day, so a gap of 1 day and 23 hours gives 1. The
            // result is negative when d1 is earlier than d2.
            return (d1 - d2).Days;
        }

        public static long GetDifferenceInMinutes(DateTime d1, DateTime d2)
        {
            // The cast drops fractional minutes toward zero.
            return (long)(d1 - d2).TotalMinutes;
        }

        public static DateTime SetTimeZero(DateTime d)
        {
            // Keeps the calendar date and sets the time to midnight. The result's Kind is
            // Unspecified.
            return new DateTime(d.Year, d.Month, d.Day, 0, 0, 0);
        }

        /* year end related */

        public static DateTime GetJan1(DateTime d)
        {
            return new DateTime(d.Year, 1, 1);
        }

        public static DateTime GetDec31(DateTime d)
        {
            return new DateTime(d.Year, 12, 31);
        }

         public static DateTime GetDec31NextYear(DateTime d)
        {
            return new DateTime(d.Year+1, 12, 31);
        }
    }
}

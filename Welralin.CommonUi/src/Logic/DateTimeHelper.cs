/*
 * Formats dates and time spans as short display text. Numeric forms pad day and month to two
 * digits and put the day first. Named forms take the month name from the localized tables below,
 * indexing with DateTime.Month minus one because the arrays start at January in slot 0. The
 * TimeSpan formatters show only the hours, minutes and seconds parts, and they read no localized
 * names.
 */
using System;
using Sitana.Framework.Ui.Core;

namespace Welralin.CommonUi.Logic
{
    /// <summary>
    /// Month and weekday names are read from AppDictionary once, when the class is first used, so a
    /// later change of language does not reach them.
    /// </summary>
    public static class DateTimeHelper
    {

        /// <summary>
        /// Full month names, January at index 0 through December at index 11. A DateTime.Month
        /// value must be reduced by one before it is used as an index here.
        /// </summary>
        public static readonly string[] Months = {
                                              AppDictionary.Instance[":jan"], 
                                              AppDictionary.Instance[":feb"], 
                                              AppDictionary.Instance[":mar"], 
                                              AppDictionary.Instance[":apr"], 
                                              AppDictionary.Instance[":may"], 
                                              AppDictionary.Instance[":jun"], 
                                              AppDictionary.Instance[":jul"], 
                                              AppDictionary.Instance[":aug"], 
                                              AppDictionary.Instance[":sep"], 
                                              AppDictionary.Instance[":oct"], 
                                              AppDictionary.Instance[":nov"], 
                                              AppDictionary.Instance[":dec"]};

        /// <summary>
        /// Abbreviated month names in the same January-first order. FormatShortDate and
        /// FormatShortDateWithoutYear read from this table.
        /// </summary>
        public static readonly string[] MonthsShort = {
                                              AppDictionary.Instance[":shortjan"],
                                              AppDictionary.Instance[":shortfeb"],
                                              AppDictionary.Instance[":shortmar"],
                                              AppDictionary.Instance[":shortapr"],
                                              AppDictionary.Instance[":shortmay"],
                                              AppDictionary.Instance[":shortjun"],
                                              AppDictionary.Instance[":shortjul"],
                                              AppDictionary.Instance[":shortaug"],
                                              AppDictionary.Instance[":shortsep"],
                                              AppDictionary.Instance[":shortoct"],
                                              AppDictionary.Instance[":shortnov"],
                                              AppDictionary.Instance[":shortdec"]};

        /// <summary>
        /// Sunday comes first, matching DayOfWeek numbering, so DaysOfWeek[(int)date.DayOfWeek]
        /// picks the right name.
        /// </summary>
        public static readonly string[] DaysOfWeek = { 
                                              AppDictionary.Instance[":sun"],
                                              AppDictionary.Instance[":mon"],
                                              AppDictionary.Instance[":tue"],
                                              AppDictionary.Instance[":wed"],
                                              AppDictionary.Instance[":th"],
                                              AppDictionary.Instance[":fr"],
                                              AppDictionary.Instance[":sat"]};

        /// <summary>
        /// Gives the day and then the month, both padded to two digits, with no year. For example,
        /// 5 March gives "05.03".
        /// </summary>
        public static string FormatShortDateNumericWithoutYear(DateTime date)
        {
            return String.Format("{0:00}.{1:00}", date.Day, date.Month);
        }

        public static string FormatShortDateNumeric(DateTime date)
        {
            // Two-digit year, e.g. 5 March 2024 gives "05.03.24".
            return String.Format("{0:00}.{1:00}.{2:00}", date.Day, date.Month, date.Year % 100);
        }

        /// <summary>
        /// Extension method. The output is the day without padding, then the short month name, then
        /// the year, separated by single spaces. An out-of-range month cannot occur, because
        /// DateTime.Month is always 1 to 12.
        /// </summary>
        public static string FormatShortDate(this DateTime date,bool shortYear = false)
        {
            // With shortYear the year is reduced by 2000, e.g. 2024 gives 24; years before 2000
            // would turn negative.
            return String.Format("{0} {1} {2}", date.Day, MonthsShort[date.Month - 1], date.Year - (shortYear ? 2000:0) ).TrimEnd();
        }

        /// <summary>
        /// The format string ends with a space, and TrimEnd removes it, so the result is the day
        /// and the short month name with nothing after. For example, 5 March gives "5" followed by
        /// the short name for March.
        /// </summary>
        public static string FormatShortDateWithoutYear(DateTime date)
        {
            return String.Format("{0} {1} ", date.Day, MonthsShort[date.Month - 1]).TrimEnd();
        }

        public static string FormatTime(this TimeSpan time)
        {
            // Hours only, so spans of a day or more lose the days, e.g. 1 day 02:30 shows "02:30".
            return String.Format("{0:00}:{1:00}", time.Hours, time.Minutes).TrimEnd();
        }

        /// <summary>
        /// Works like FormatTime with seconds added, each part padded to two digits. For example, 1
        /// hour 2 minutes 3 seconds gives "01:02:03". Whole days are dropped in the same way.
        /// </summary>
        public static string FormatTimeWithSeconds(this TimeSpan time)
        {
            return String.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds).TrimEnd();
        }
    }
}

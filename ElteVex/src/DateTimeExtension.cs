using System;

namespace ElteVex
{
    public static class DateTimeExtension
    {
        /// <summary>
        /// The time of day of time on the day of date.
        /// </summary>
        public static DateTime UpdateDate(this DateTime time, DateTime date)
        {
            return date.Date + time.TimeOfDay;
        }
    }
}

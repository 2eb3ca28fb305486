// Stand-in for the Android API: android.widget.DatePicker. The date stays inside MinDate..MaxDate
// (milliseconds since 1970 UTC), as on Android; the month is 0-based.
using System;
using Android.Views;

namespace Android.Widget
{
    public class DatePicker : ViewGroup
    {
        private DateTime _date;

        internal DatePicker(int year, int month, int dayOfMonth)
        {
            AddView(new NumberPicker("day"));
            AddView(new NumberPicker("month"));
            AddView(new NumberPicker("year"));
            _date = new DateTime(year, month + 1, dayOfMonth);
        }

        /// <summary>
        /// With no bounds set, any date is kept; Android's picker defaults to 1900 through 2100.
        /// </summary>
        public long MinDate { get; set; } = long.MinValue;

        public long MaxDate { get; set; } = long.MaxValue;

        public int Year => Clamped.Year;

        public int Month => Clamped.Month - 1;

        public int DayOfMonth => Clamped.Day;

        public void UpdateDate(int year, int month, int dayOfMonth) => _date = new DateTime(year, month + 1, dayOfMonth);

        private DateTime Clamped
        {
            get
            {
                if (MinDate != long.MinValue && _date < LocalDate(MinDate)) return LocalDate(MinDate);
                if (MaxDate != long.MaxValue && _date > LocalDate(MaxDate)) return LocalDate(MaxDate);
                return _date;
            }
        }

        private static DateTime LocalDate(long ms) => DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime.Date;
    }
}

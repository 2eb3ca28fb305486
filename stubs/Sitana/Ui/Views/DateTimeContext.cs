// Stand-in for the Sitana framework's view helpers (alignment helpers, transition effects, date
// selector context, quick data rows, html font settings, scrolled-element interface), headless.
using System;

namespace Sitana.Framework.Ui.Views
{
    /// <summary>The selected date and time of a date/time picker, kept inside an optional range.</summary>
    public class DateTimeContext
    {
        public enum Type { Day, Month, Year, Hour, Minute }

        readonly string[] _months;
        DateTime _selected = DateTime.Today;

        public DateTimeContext(string[] months) { _months = months; ResetDateRange(); }

        public DateTime MinDate { get; private set; }
        public DateTime MaxDate { get; private set; }

        public DateTime Selected
        {
            get { return _selected; }
            set { _selected = value; }
        }

        public bool IsValid => _selected >= MinDate && _selected <= MaxDate;

        public void ResetDateRange() { MinDate = DateTime.MinValue; MaxDate = DateTime.MaxValue; }

        public void SetDateRange(DateTime from, DateTime to) { MinDate = from; MaxDate = to; }

        public ISelectorContext Get(Type type) => new Selector(this, type);

        class Selector : ISelectorContext
        {
            readonly DateTimeContext _context;
            readonly Type _type;

            public Selector(DateTimeContext context, Type type) { _context = context; _type = type; }

            public string Text
            {
                get
                {
                    DateTime d = _context.Selected;
                    switch (_type)
                    {
                        case Type.Day: return d.Day.ToString();
                        case Type.Month: return _context._months != null && _context._months.Length >= 12 ? _context._months[d.Month - 1] : d.Month.ToString();
                        case Type.Year: return d.Year.ToString();
                        case Type.Hour: return d.Hour.ToString("00");
                        default: return d.Minute.ToString("00");
                    }
                }
            }
        }
    }
}

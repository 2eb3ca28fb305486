/*
 * Holds one label on a chart's time axis: its date, the size of date change it marks, and the
 * horizontal span its text covers. FormatLabel picks a date format from the change type and
 * measures the text to set the right edge. FormatFirstLabel pins the first label to the left edge,
 * and FormatLastLabel aligns the last one to a given right edge. MakeLabelEmpty and Clear reset
 * the span to an inverted range. Every date is formatted with the app's current culture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ElteVex;
using Sitana.Framework.Graphics;

namespace Welralin.CommonUi.Charts
{
    class TimeAxisData : AxisData
    {
        internal enum DateChangeType
        {
            None,
            Hour,
            Day,
            Month,
            Year
        }

        /// <summary>
        /// Every DateChangeType value in declaration order, from None to Year.
        /// </summary>
        public static List<DateChangeType> DateTimeChanges = Enum.GetValues(typeof(DateChangeType)).CastTo<DateChangeType>();

        public bool IsEmpty
        {
            get
            {
                // A label counts as empty when its text is blank or is the single-space
                // placeholder written by FormatLabel and MakeLabelEmpty.
                return Text.Length == 0 || (Text.Length == 1 && Text[0] == ' ');
            }
        }

        public DateChangeType ChangeType;
        public DateTime? DateTime = null;

        /// <summary>
        /// Right edge of the text in pixels; it starts at int.MaxValue here, while Clear and
        /// MakeLabelEmpty set int.MinValue.
        /// </summary>
        public int EndTextPosition = int.MaxValue;
               
        public TimeAxisData()
        {
            ChangeType = DateChangeType.None;
        }

        public TimeAxisData(float startTextPosition, float gridLinePosition, StringBuilder text) : base(startTextPosition, gridLinePosition, text)
        {
            ChangeType = DateChangeType.None;
        }

        internal void FormatLabel(UiFont axisFont)
        {
            // Without a date the text becomes a single space and both positions are left as they
            // were.
            if (DateTime.HasValue)
            {
                Text.Clear();
                // Coarser changes show more of the date: a year change shows day, month and year,
                // a day or month change shows day and month, an hour change shows hours and
                // minutes, and anything else, None included, shows seconds.
                switch (ChangeType)
                {
                    case DateChangeType.Year:
                        Text.Append(DateTime.Value.ToString("dd-MMM-yyyy", Services.Get<Welralin.CommonUi.Logic.AppBehavior>().CurrentCulture));
                        break;
                    case DateChangeType.Day:
                    case DateChangeType.Month:
                        Text.Append(DateTime.Value.ToString("dd-MMM", Services.Get<Welralin.CommonUi.Logic.AppBehavior>().CurrentCulture));
                        break;
                    case DateChangeType.Hour:
                        Text.Append(DateTime.Value.ToString("HH:mm", Services.Get<Welralin.CommonUi.Logic.AppBehavior>().CurrentCulture));
                        break;
                    default:
                        Text.Append(DateTime.Value.ToString("HH:mm:ss", Services.Get<Welralin.CommonUi.Logic.AppBehavior>().CurrentCulture));
                        break;
                }
                // The end is start plus measured width plus one, each truncated; a start of 12.7
                // and a width of 40.4 give 12 + 40 + 1 = 53.
                EndTextPosition = (int)StartTextPosition + (int)axisFont.MeasureString(Text).X + 1;
            }
            else
            {
                Text.Clear();
                Text.Append(" ");
            } 
        }

        /// <summary>
        /// DateTime must have a value here and in FormatLastLabel, or .Value throws
        /// InvalidOperationException.
        /// </summary>
        internal void FormatFirstLabel(UiFont axisFont)
        {
            Text.Clear();
            Text.Append(DateTime.Value.ToString("dd-MMM-yyyy", Services.Get<Welralin.CommonUi.Logic.AppBehavior>().CurrentCulture));
            ChangeType = DateChangeType.Year;
            StartTextPosition = 0;
            EndTextPosition = (int)axisFont.MeasureString(Text).X + 1;
        }

        internal void FormatLastLabel(int corXright, UiFont axisFont)
        {
            Text.Clear();
            Text.Append(DateTime.Value.ToString("HH:mm:ss", Services.Get<Welralin.CommonUi.Logic.AppBehavior>().CurrentCulture));
            ChangeType = DateChangeType.Year;
            // Right-aligned so the text ends exactly at corXright; corXright 300 and a text width
            // of 45 put the start at 255.
            StartTextPosition = corXright - axisFont.MeasureString(Text).X;
            EndTextPosition = corXright;
        }

        internal void MakeLabelEmpty()
        {
            Text.Clear();
            Text.Append(" ");
            // An inverted span, with the start at float.MaxValue and the end at int.MinValue, so
            // the label covers no horizontal range.
            StartTextPosition = float.MaxValue;
            EndTextPosition = int.MinValue;
        }

        internal override void Clear()
        {
            base.Clear();
            // After the base reset, this also drops the date and the change type.
            EndTextPosition = int.MinValue;
            ChangeType = DateChangeType.None;
            DateTime = null;
        }

        public override string ToString()
        {
            return string.Format("{0} {1} {2} {3}", StartTextPosition, EndTextPosition, ChangeType, Text);
        }
    }
}

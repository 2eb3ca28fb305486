// Stand-in for the Sitana framework's view helpers (alignment helpers, transition effects, date
// selector context, quick data rows, html font settings, scrolled-element interface), headless.
using System;
using Microsoft.Xna.Framework;
using Sitana.Framework.Graphics;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Interfaces
{
    public interface IScrolledElement
    {
        Rectangle ScreenBounds { get; }
        int MaxScrollX { get; }
        int MaxScrollY { get; }
        ScrollingService ScrollingService { get; }
    }
}

namespace Sitana.Framework.Ui.Views
{
    public delegate void LinkResolvedDelegate(string link);

    public interface IIndexedElement
    {
        int Count { get; }
    }

    public interface ISelectorContext
    {
        string Text { get; }
    }

    public static class UiHelper
    {
        public static HorizontalContentAlignment ContentAlignFromAlignment(HorizontalAlignment a) =>
            a == HorizontalAlignment.Center ? HorizontalContentAlignment.Center : a == HorizontalAlignment.Right ? HorizontalContentAlignment.Right
            : a == HorizontalAlignment.Stretch ? HorizontalContentAlignment.Stretch : HorizontalContentAlignment.Left;

        public static VerticalContentAlignment ContentAlignFromAlignment(VerticalAlignment a) =>
            a == VerticalAlignment.Center ? VerticalContentAlignment.Center : a == VerticalAlignment.Bottom ? VerticalContentAlignment.Bottom
            : a == VerticalAlignment.Stretch ? VerticalContentAlignment.Stretch : VerticalContentAlignment.Top;

        public static TextAlign TextAlignFromContentAlignment(HorizontalContentAlignment h) => TextAlignFromContentAlignment(h, VerticalContentAlignment.Center);

        public static TextAlign TextAlignFromContentAlignment(HorizontalContentAlignment h, VerticalContentAlignment v) =>
            (h == HorizontalContentAlignment.Center ? TextAlign.Center : h == HorizontalContentAlignment.Right ? TextAlign.Right : TextAlign.Left)
            | (v == VerticalContentAlignment.Top || v == VerticalContentAlignment.TopAlign ? TextAlign.Top : v == VerticalContentAlignment.Bottom ? TextAlign.Bottom : TextAlign.Middle);
    }

    public abstract class TransitionEffect
    {
        public static void Parse(XNode node, DefinitionFile file) { }

        public abstract void Get(double transition, Rectangle containerRect, Rectangle elementRect, out Matrix transform, out float opacity);

        public abstract TransitionEffect Reverse();

        protected virtual void Init(UiController controller, object binding, DefinitionFile definition) { }

        internal void DoInit(UiController controller, object binding, DefinitionFile definition) => Init(controller, binding, definition);
    }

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

namespace Sitana.Framework.Ui.Views.TransitionEffects
{
    public class None : TransitionEffect
    {
        public override void Get(double transition, Rectangle containerRect, Rectangle elementRect, out Matrix transform, out float opacity)
        {
            transform = Matrix.Identity;
            opacity = 1;
        }

        public override TransitionEffect Reverse() => new None();
    }
}

namespace Sitana.Framework.Ui.Views.QuickData
{
    public class QuickDataRow
    {
        public ColorWrapper[] Colors;
        public string[] Labels;
    }
}

namespace Sitana.Framework.Ui.Views.HtmlRendererImpl
{
    public static class HtmlViewFont
    {
        public static string BoldSuffix = "";
        public static string ItalicSuffix = "";
        public static string DefaultFont = "";
        public static double DefaultLineHeight = 1;
    }
}

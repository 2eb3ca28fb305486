// Stand-in for the Sitana framework's view helpers (alignment helpers, transition effects, date
// selector context, quick data rows, html font settings, scrolled-element interface), headless.
using Sitana.Framework.Graphics;

namespace Sitana.Framework.Ui.Views
{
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
}

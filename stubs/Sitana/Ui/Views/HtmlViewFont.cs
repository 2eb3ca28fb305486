// Stand-in for the Sitana framework's view helpers (alignment helpers, transition effects, date
// selector context, quick data rows, html font settings, scrolled-element interface), headless.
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

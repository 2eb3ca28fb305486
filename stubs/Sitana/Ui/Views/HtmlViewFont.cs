// Stand-in for the Sitana framework's view helpers (alignment helpers, transition effects, date
// selector context, quick data rows, html font settings, scrolled-element interface), headless.
using System;
using Microsoft.Xna.Framework;
using Sitana.Framework.Graphics;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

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

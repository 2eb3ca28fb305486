// Stand-in for the Sitana framework's application core (AppMain, UiUnit, StylesManager),
// headless. AppMain is the phone for a host: a fixed screen size (a placeholder GraphicsDevice
// that only knows its viewport), the main view loaded from a definition, a loop method the host
// calls every frame, taps/typing/back by view id, and the screen as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Content;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Input.Interfaces;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Misc;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;

namespace Sitana.Framework.Ui.Core
{
    public static class UiUnit
    {
        public enum ScalingMode { Actual, Proportional }

        public static double Unit = 1;
        public static double FontUnit = 1;
        public static ScalingMode FontScaling = ScalingMode.Actual;
    }
}

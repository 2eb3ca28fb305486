// Stand-in for the Sitana framework's button drawables, headless: they read their definition
// values; drawing does nothing.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views.ButtonDrawables
{
    [Flags]
    public enum ButtonState
    {
        Normal = 0,
        Pressed = 1,
        Selected = 2,
        SELECTED = Selected,
        Disabled = 4,
        NotVisible = 8,
        ONE_LINE = 16,
    }
}

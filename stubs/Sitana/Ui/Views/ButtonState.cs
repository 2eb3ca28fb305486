// Stand-in for the Sitana framework's button drawables, headless: they read their definition
// values; drawing does nothing.
using System;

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

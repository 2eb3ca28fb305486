/*
 * Field states as combinable flags, powers of two from 0x200 up; None means no flag is set.
 */
using System;
using Microsoft.Xna.Framework;
using Sitana.Framework.Graphics;

namespace Welralin.CommonUi.Views.Drawables
{
    [Flags]
    public enum EditState
    {
        None = 0,
        Invalid = 0x200,
        Required = 0x400,
        Focused = 0x800,
    }
}

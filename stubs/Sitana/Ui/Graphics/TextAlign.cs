// Stand-in for the Sitana framework's graphics (draw batch, fonts, nine-patch and partial
// textures), headless: drawing does nothing, fonts only measure text (an average glyph is half
// the font size wide), textures are blank placeholders that only know their size.
using System;

namespace Sitana.Framework.Graphics
{
    [Flags]
    public enum TextAlign
    {
        None = 0,
        Left = 1, HCenter = 2, Right = 4, HorizontalMask = 7,
        Top = 8, VCenter = 16, Bottom = 32, VerticalMask = 56,
        HorizontalCenter = HCenter, Middle = VCenter,
        Center = HCenter | VCenter, CENTER = Center,
        CENTER_TOP = HCenter | Top, CENTER_BOTTOM = HCenter | Bottom,
        TopLeft = Top | Left, MiddleRight = Right | VCenter,
    }
}

// Stand-in for the Sitana framework's graphics (draw batch, fonts, nine-patch and partial
// textures), headless: drawing does nothing, fonts only measure text (an average glyph is half
// the font size wide), textures are blank placeholders that only know their size.
namespace Sitana.Framework.Graphics
{
    public enum TextRotation
    {
        None = 0, Rotate0 = None, Degrees_0 = None,
        Degrees_90 = 1, Degrees_180 = 2, UpsideDown = Degrees_180, Degrees_270 = 3,
    }
}

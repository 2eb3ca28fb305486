// Stand-in for the Sitana framework's graphics (draw batch, fonts, nine-patch and partial
// textures), headless: drawing does nothing, fonts only measure text (an average glyph is half
// the font size wide), textures are blank placeholders that only know their size.
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Sitana.Framework.Graphics
{
    public class PartialTexture2D
    {
        public PartialTexture2D(Texture2D texture, Rectangle source) { Texture = texture; Source = source; }

        public Texture2D Texture { get; private set; }
        public Rectangle Source { get; private set; }
        public int Width => Source.Width;
        public int Height => Source.Height;
    }
}

// Stand-in for the Sitana framework's graphics (draw batch, fonts, nine-patch and partial
// textures), headless: drawing does nothing, fonts only measure text (an average glyph is half
// the font size wide), textures are blank placeholders that only know their size.
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Cs;

namespace Sitana.Framework.Graphics
{
    public class AdvancedDrawBatch
    {
        public static Texture2D OnePixelWhiteTexture { get; set; }
        public SamplerState SamplerState { get; set; }

        /// <summary>
        /// Every drawing call in this stub has an empty body, so nothing is rendered. Sitana's
        /// batch, by contrast, draws the shapes, images and text it is given.
        /// </summary>
        public void BeginPrimitive(PrimitiveType type, Texture2D texture = null) { }
        public void PushVertex(Vector2 position, Color color) { }
        public void PushVertex(Vector2 position, Color color, Vector2 uv) { }
        public void Flush() { }
        public void PushClip(Rectangle clip) { }
        public void PopClip() { }
        public void PushTransform(Matrix transform) { }
        public void PopTransform() { }
        public void DrawRectangle(Rectangle target, Color color) { }
        public void DrawRectangleBorder(Rectangle target, Color color) { }
        public void DrawLine(Point a, Point b, Color color) { }
        public void DrawTextureLine(Point a, Point b, Color color, int width) { }
        public void DrawNinePatchRect(NinePatchImage image, Rectangle target, Color color, float scale) { }
        public void DrawImage(Texture2D texture, Rectangle target, Rectangle? source, Color color) { }
        public void DrawImage(Texture2D texture, Point position, Point size, Point origin, float scale, Color color) { }
        public void DrawImage(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, float scale) { }
        public void DrawImage(Texture2D texture, Vector2 position, Rectangle? source, Color color, float rotation, Vector2 origin, double scale, SpriteEffects effects, float depth) { }

        /// <summary>
        /// DrawText draws nothing here. It only returns the font's measured size of the text,
        /// ignoring target, alignment, color, scale and rotation, and a null font gives
        /// Vector2.Zero.
        /// </summary>
        public Vector2 DrawText(UniversalFont font, string text, Rectangle target, TextAlign align, Color color, float spacing, float lineHeight, float scale, TextRotation rotation = TextRotation.None) => font?.MeasureString(text, spacing, lineHeight) ?? Vector2.Zero;
        public Vector2 DrawText(UniversalFont font, string text, Point target, TextAlign align, Color color, float spacing, float lineHeight, float scale, TextRotation rotation = TextRotation.None) => font?.MeasureString(text, spacing, lineHeight) ?? Vector2.Zero;
        public Vector2 DrawText(UniversalFont font, StringBuilder text, Rectangle target, TextAlign align, Color color, float spacing, float lineHeight, float scale, TextRotation rotation = TextRotation.None) => font?.MeasureString(text, spacing, lineHeight) ?? Vector2.Zero;
        public Vector2 DrawText(UniversalFont font, SharedString text, Rectangle target, TextAlign align, Color color, float spacing, float lineHeight, float scale, TextRotation rotation = TextRotation.None) => font?.MeasureString(text?.StringValue, spacing, lineHeight) ?? Vector2.Zero;
        public Vector2 DrawText(UniversalFont font, SharedString text, Point target, TextAlign align, Color color, float spacing, float lineHeight, float scale, TextRotation rotation = TextRotation.None) => font?.MeasureString(text?.StringValue, spacing, lineHeight) ?? Vector2.Zero;
    }
}

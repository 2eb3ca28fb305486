// Stand-in for the Sitana framework's graphics (draw batch, fonts, nine-patch and partial
// textures), headless: drawing does nothing, fonts only measure text (an average glyph is half
// the font size wide), textures are blank placeholders that only know their size.
using System;
using System.Text;
using Microsoft.Xna.Framework;

namespace Sitana.Framework.Graphics
{
    public class UniversalFont
    {
        readonly float _size;

        public UniversalFont(float size) { _size = size; }

        public float Height => _size;
        public float BaseLine => _size * 0.8f;

        public Vector2 MeasureString(string text, float spacing, float lineHeight)
        {
            string[] lines = (text ?? string.Empty).Split('\n');
            int longest = 0;
            foreach (string line in lines) longest = Math.Max(longest, line.Length);
            return new Vector2(longest * (_size * 0.5f + spacing), lines.Length * _size * (lineHeight > 0 ? lineHeight / 100f : 1));
        }

        public Vector2 MeasureString(StringBuilder text) => MeasureString(text?.ToString(), 0, 100);
        public Vector2 MeasureString(StringBuilder text, float spacing, float lineHeight) => MeasureString(text?.ToString(), spacing, lineHeight);
    }
}

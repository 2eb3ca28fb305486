// Stand-in for the Sitana framework's small static helpers in the Sitana.Framework namespace:
// UiTask, DelayedActionInvoker, Compression, Crypto, DefinedSymbols, UuidGenerator, GraphicsHelper.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Cs;

namespace Sitana.Framework
{
    public static class GraphicsHelper
    {
        /// <summary>Blends from a (factor 0) to b (factor 1).</summary>
        public static Color MixColors(Color a, Color b, float factor) => Color.Lerp(a, b, MathHelper.Clamp(factor, 0, 1));

        public static Color MultiplyColors(Color a, Color b) =>
            new Color(a.R * b.R / 255, a.G * b.G / 255, a.B * b.B / 255, a.A * b.A / 255);

        /// <summary>Texture size scaled; a missing (headless) texture has size zero.</summary>
        public static Point TextureSize(Texture2D texture, double scale) =>
            texture == null ? Point.Zero : new Point((int)(texture.Width * scale), (int)(texture.Height * scale));
    }
}

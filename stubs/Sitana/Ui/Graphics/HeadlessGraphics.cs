// Stand-in for the Sitana framework's graphics (draw batch, fonts, nine-patch and partial
// textures), headless: drawing does nothing, fonts only measure text (an average glyph is half
// the font size wide), textures are blank placeholders that only know their size.
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Sitana.Framework.Graphics
{
    /// <summary>Placeholder device and textures: MonoGame objects made without a GPU, holding only a size.</summary>
    public static class HeadlessGraphics
    {
        const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;

        public static Texture2D CreateTexture(int width, int height)
        {
            var texture = (Texture2D)RuntimeHelpers.GetUninitializedObject(typeof(Texture2D));
            GC.SuppressFinalize(texture);
            typeof(Texture2D).GetField("width", Private).SetValue(texture, width);
            typeof(Texture2D).GetField("height", Private).SetValue(texture, height);
            return texture;
        }

        public static GraphicsDevice CreateDevice(int width, int height)
        {
            var device = (GraphicsDevice)RuntimeHelpers.GetUninitializedObject(typeof(GraphicsDevice));
            GC.SuppressFinalize(device);
            SetViewport(device, width, height);
            return device;
        }

        public static void SetViewport(GraphicsDevice device, int width, int height) =>
            typeof(GraphicsDevice).GetField("_viewport", Private).SetValue(device, new Viewport(0, 0, width, height));
    }
}

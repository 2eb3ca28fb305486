// Stand-in for the Sitana framework's graphics (draw batch, fonts, nine-patch and partial
// textures), headless: drawing does nothing, fonts only measure text (an average glyph is half
// the font size wide), textures are blank placeholders that only know their size.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;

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

    public enum TextRotation
    {
        None = 0, Rotate0 = None, Degrees_0 = None,
        Degrees_90 = 1, Degrees_180 = 2, UpsideDown = Degrees_180, Degrees_270 = 3,
    }

    public interface IBackgroundDrawable
    {
        void Draw(AdvancedDrawBatch drawBatch, Rectangle target, Color color);
    }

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

    public class AdvancedDrawBatch
    {
        public static Texture2D OnePixelWhiteTexture { get; set; }
        public SamplerState SamplerState { get; set; }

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

        public Vector2 DrawText(UniversalFont font, string text, Rectangle target, TextAlign align, Color color, float spacing, float lineHeight, float scale, TextRotation rotation = TextRotation.None) => font?.MeasureString(text, spacing, lineHeight) ?? Vector2.Zero;
        public Vector2 DrawText(UniversalFont font, string text, Point target, TextAlign align, Color color, float spacing, float lineHeight, float scale, TextRotation rotation = TextRotation.None) => font?.MeasureString(text, spacing, lineHeight) ?? Vector2.Zero;
        public Vector2 DrawText(UniversalFont font, StringBuilder text, Rectangle target, TextAlign align, Color color, float spacing, float lineHeight, float scale, TextRotation rotation = TextRotation.None) => font?.MeasureString(text, spacing, lineHeight) ?? Vector2.Zero;
        public Vector2 DrawText(UniversalFont font, SharedString text, Rectangle target, TextAlign align, Color color, float spacing, float lineHeight, float scale, TextRotation rotation = TextRotation.None) => font?.MeasureString(text?.StringValue, spacing, lineHeight) ?? Vector2.Zero;
        public Vector2 DrawText(UniversalFont font, SharedString text, Point target, TextAlign align, Color color, float spacing, float lineHeight, float scale, TextRotation rotation = TextRotation.None) => font?.MeasureString(text?.StringValue, spacing, lineHeight) ?? Vector2.Zero;
    }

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

    public class UiFont
    {
        public UiFont(string name, int size, int spacing = 0, int lineHeight = 0)
        {
            Name = name;
            Spacing = spacing;
            Font = new UniversalFont((float)(size * UiUnit.FontUnit));
            LineHeight = lineHeight > 0 ? lineHeight : 100;
        }

        public string Name { get; private set; }
        public UniversalFont Font { get; private set; }
        public int LineHeight { get; private set; }
        public int Spacing { get; private set; }
        public float Scale => 1;

        public Vector2 MeasureString(string text) => Font.MeasureString(text, Spacing, LineHeight);
        public Vector2 MeasureString(StringBuilder text) => Font.MeasureString(text, Spacing, LineHeight);
        public Vector2 MeasureString(SharedString text) => Font.MeasureString(text?.StringValue, Spacing, LineHeight);

        /// <summary>The Font, FontSize, FontSpacing and LineHeight values of a definition.</summary>
        internal static UiFont FromDefinition(object controller, object binding, DefinitionFile definition) =>
            new UiFont(DefinitionResolver.Get(controller, binding, definition["Font"], "Roman"),
                       DefinitionResolver.Get(controller, binding, definition["FontSize"], 20),
                       DefinitionResolver.Get(controller, binding, definition["FontSpacing"], 0),
                       DefinitionResolver.Get(controller, binding, definition["LineHeight"], 100));
    }

    public class NinePatchImage
    {
    }

    public class PartialTexture2D
    {
        public PartialTexture2D(Texture2D texture, Rectangle source) { Texture = texture; Source = source; }

        public Texture2D Texture { get; private set; }
        public Rectangle Source { get; private set; }
        public int Width => Source.Width;
        public int Height => Source.Height;
    }

    /// <summary>Fonts are not loaded headless: text is measured by UiFont.</summary>
    public class FontManager
    {
        public void AddSitanaFont(string name, string path, params int[] sizes) { }
    }

    public static class Font
    {
        public static void LoadFontsPack(string path) { }
    }
}

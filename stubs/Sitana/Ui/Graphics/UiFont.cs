// Stand-in for the Sitana framework's graphics (draw batch, fonts, nine-patch and partial
// textures), headless: drawing does nothing, fonts only measure text (an average glyph is half
// the font size wide), textures are blank placeholders that only know their size.
using System.Text;
using Microsoft.Xna.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;

namespace Sitana.Framework.Graphics
{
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
}

// Stand-in for the Sitana framework's button drawables, headless: they read their definition
// values; drawing does nothing.
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views.ButtonDrawables
{
    public class Text : ButtonDrawable
    {
        protected UiFont _font;
        protected int _lineHeight;
        protected SharedString _text;
        protected TextAlign _textAlign;
        protected TextRotation _textRotation;

        public static new void Parse(XNode node, DefinitionFile file)
        {
            ButtonDrawable.Parse(node, file);
            UiLabel.ParseText(node, file);
        }

        protected override void Init(UiController controller, object binding, DefinitionFile definition)
        {
            base.Init(controller, binding, definition);
            _font = UiFont.FromDefinition(controller, binding, definition);
            _lineHeight = DefinitionResolver.Get(controller, binding, definition["LineHeight"], 100);
            _text = DefinitionResolver.GetSharedString(controller, binding, definition["Text"]);
            _textAlign = DefinitionResolver.Get(controller, binding, definition["TextAlign"], TextAlign.Center);
            _textRotation = DefinitionResolver.Get(controller, binding, definition["TextRotation"], TextRotation.None);
        }

        /// <summary>
        /// Draws nothing in this stub, unlike Sitana's Text drawable, which renders the resolved
        /// text with the font, alignment and rotation read in Init.
        /// </summary>
        public override void Draw(AdvancedDrawBatch drawBatch, DrawButtonInfo info) { }
    }
}

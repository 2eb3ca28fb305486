// Stand-in for the Sitana framework's controls (labels, texts, images, buttons, check and radio
// buttons, edit boxes), headless: they hold their bound values and run their bound methods when
// the host taps them or types into them; nothing is drawn.
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    public class UiImage : UiView
    {
        public SharedValue<Texture2D> Image { get; private set; }

        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiView.Parse(node, file);
            file["Image"] = new DefinitionParser(node).ParseResource<Texture2D>("Image");
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            Image = DefinitionResolver.GetShared<Texture2D>(Controller, Binding, definition["Image"], null);
            return true;
        }

        // The image's asset path (every texture is a blank placeholder).
        internal override string ScreenValue => Image?.Value?.Name;
    }
}

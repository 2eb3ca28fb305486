// Stand-in for the Sitana framework's controls (labels, texts, images, buttons, check and radio
// buttons, edit boxes), headless: they hold their bound values and run their bound methods when
// the host taps them or types into them; nothing is drawn.
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    public class UiRichView : UiView
    {
        public string Text { get; set; }

        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiView.Parse(node, file);
            UiLabel.ParseText(node, file);
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            Text = DefinitionResolver.GetString(Controller, Binding, definition["Text"]);
            return true;
        }

        internal override string ScreenValue => Text;
    }
}

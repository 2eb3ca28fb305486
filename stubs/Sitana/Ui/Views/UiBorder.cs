// Stand-in for the Sitana framework's container views (border, stack panel, scroll view, content
// slider, list box, navigation view and its pages), headless.
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    public class UiBorder : UiContainer
    {
        protected bool ProcessGestureBeforeChildren;

        public static new void Parse(XNode node, DefinitionFile file) => UiContainer.Parse(node, file);
    }
}

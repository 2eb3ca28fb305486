// Stand-in for the Sitana framework's container views (border, stack panel, scroll view, content
// slider, list box, navigation view and its pages), headless.
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    public class UiPage : UiContainer
    {
        public float HideSpeed { get; set; }
        public TransitionEffect ShowTransitionEffect { get; set; }
        public TransitionEffect HideTransitionEffect { get; set; }
        internal bool Closing { get; private set; }

        public static new void Parse(XNode node, DefinitionFile file) => UiContainer.Parse(node, file);

        internal void Close()
        {
            Closing = true;
            DisplayVisibility = 0;
        }

        internal static UiPage Wrap(UiView root)
        {
            var page = new UiPage { Controller = root.Controller };
            page.SetBinding(root.Binding);
            page.Insert(0, root);
            return page;
        }
    }
}

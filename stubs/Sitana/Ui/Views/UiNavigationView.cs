// Stand-in for the Sitana framework's container views (border, stack panel, scroll view, content
// slider, list box, navigation view and its pages), headless.
using System;
using System.Linq;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    /// <summary>A stack of pages; closed pages leave at the next update.</summary>
    public class UiNavigationView : UiContainer
    {
        public event Action<UiPage> OnPageAdded;

        public UiPage TopPage => _children.OfType<UiPage>().LastOrDefault();

        public static new void Parse(XNode node, DefinitionFile file) => UiContainer.Parse(node, file);

        internal void Push(UiPage page)
        {
            Add(page);
            OnPageAdded?.Invoke(page);
        }

        internal void CloseAll() { foreach (UiPage page in _children.OfType<UiPage>()) page.Close(); }

        internal void CloseTop() => _children.OfType<UiPage>().LastOrDefault(p => !p.Closing)?.Close();

        internal void ClearBelowTop()
        {
            UiPage top = TopPage;
            foreach (UiPage page in _children.OfType<UiPage>().Where(p => p != top).ToArray()) Remove(page);
        }

        protected override void Update(float time)
        {
            base.Update(time);
            foreach (UiPage page in _children.OfType<UiPage>().Where(p => p.Closing).ToArray()) Remove(page);
        }
    }
}

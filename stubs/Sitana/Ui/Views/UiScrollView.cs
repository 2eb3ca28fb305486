// Stand-in for the Sitana framework's container views (border, stack panel, scroll view, content
// slider, list box, navigation view and its pages), headless.
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui.Interfaces;

namespace Sitana.Framework.Ui.Views
{
    public class UiScrollView : UiContainer, IScrolledElement
    {
        public UiScrollView() { ScrollingService = new ScrollingService(this, ScrollingService.ExceedRule.Allow, Length.Zero); }

        public ScrollingService ScrollingService { get; private set; }
        public int MaxScrollX => 0;
        public int MaxScrollY => 0;

        public void ScrollToChild(UiView view, bool animate) { }
    }
}

// Stand-in for the Sitana framework's view controllers, headless. A controller is created by a
// definition element's Controller="Type.Name"; views with an Id register in it (and, unless
// RegisterElementsInParent is off, in its parents). The app loop (AppMain.Update) calls Update on
// every attached controller. A navigation controller opens definitions as pages in the nearest
// UiNavigationView and answers the back key while it is attached.
using Sitana.Framework.Content;
using Sitana.Framework.Input.Interfaces;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;

namespace Sitana.Framework.Ui.Controllers
{
    public class UiNavigationController : UiController, IBackable
    {
        /// <summary>The navigation view this controller owns, else the nearest one around its view.</summary>
        public UiNavigationView Navigation
        {
            get
            {
                for (UiView v = View; v != null; v = v.Parent)
                    if (v is UiNavigationView nav) return nav;
                return null;
            }
        }

        /// <summary>Opens the definition at path as the new top page; null closes every page.</summary>
        public void NavigateTo(string path, params InvokeParam[] args)
        {
            UiNavigationView nav = Navigation;
            if (path == null) { nav.CloseAll(); return; }

            UiView root = (UiView)ContentLoader.Current.Load<DefinitionFile>(path).CreateInstance(this, null);
            UiPage page = root as UiPage ?? UiPage.Wrap(root);
            if (page.Controller is UiNavigationController pageController && pageController != this)
                pageController.InitPage(new InvokeParameters(args));
            nav.Push(page);
        }

        /// <summary>Goes back one page.</summary>
        public void NavigateTo() => Navigation.CloseTop();

        public virtual void InitPage(InvokeParameters parameters) { }

        protected void ClearNavigation() => Navigation.ClearBelowTop();

        protected virtual bool OnBack() => false;

        bool IBackable.OnBack() => OnBack();
    }
}

// Stand-in for the Sitana framework's view controllers, headless. A controller is created by a
// definition element's Controller="Type.Name"; views with an Id register in it (and, unless
// RegisterElementsInParent is off, in its parents). The app loop (AppMain.Update) calls Update on
// every attached controller. A navigation controller opens definitions as pages in the nearest
// UiNavigationView and answers the back key while it is attached.
using System.Collections.Generic;
using Sitana.Framework.Misc;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;

namespace Sitana.Framework.Ui.Controllers
{
    public class UiController
    {
        readonly Dictionary<string, UiView> _elements = new Dictionary<string, UiView>();

        public UiView View { get; internal set; }
        public UiController Parent { get; internal set; }
        protected bool RegisterElementsInParent { get; set; } = true;
        internal bool IsAttached { get; private set; }

        internal void Register(string id, UiView view)
        {
            lock (_elements) _elements[id] = view;
            if (RegisterElementsInParent) Parent?.Register(id, view);
        }

        internal void Unregister(string id, UiView view)
        {
            lock (_elements)
                if (_elements.TryGetValue(id, out UiView v) && v == view) _elements.Remove(id);
            if (RegisterElementsInParent) Parent?.Unregister(id, view);
        }

        public UiView Find(string id)
        {
            lock (_elements) return id != null && _elements.TryGetValue(id, out UiView v) ? v : null;
        }

        public T Find<T>(string id) where T : class => Find(id) as T;

        public T FindParent<T>() where T : class
        {
            for (UiController c = Parent; c != null; c = c.Parent)
                if (c is T found) return found;
            return null;
        }

        protected void ShowElement(string id) { UiView v = Find(id); if (v != null) v.Visible = true; }
        protected void HideElement(string id) { UiView v = Find(id); if (v != null) v.Visible = false; }
        protected void ForceUpdate(int frames) { }
        protected void OpenWebsite(string url) => Platform.OpenWebsite(url);

        protected virtual void OnViewAttached() { }
        public virtual void OnViewDetached() { }
        protected virtual void Update(float time) { }

        internal void DoAttach()
        {
            if (IsAttached) return;
            IsAttached = true;
            AppMain.Current?.AddController(this);
            if (this is UiNavigationController nav) ExtendedKeyboardManager.Instance.Add(nav);
            OnViewAttached();
        }

        internal void DoDetach()
        {
            if (!IsAttached) return;
            IsAttached = false;
            AppMain.Current?.RemoveController(this);
            if (this is UiNavigationController nav) ExtendedKeyboardManager.Instance.Remove(nav);
            OnViewDetached();
        }

        internal void DoUpdate(float time) => Update(time);
    }
}

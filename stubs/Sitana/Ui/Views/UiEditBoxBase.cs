// Stand-in for the Sitana framework's controls (labels, texts, images, buttons, check and radio
// buttons, edit boxes), headless: they hold their bound values and run their bound methods when
// the host taps them or types into them; nothing is drawn.
using System.Collections.Generic;
using Sitana.Framework.Cs;

namespace Sitana.Framework.Ui.Views
{
    public class UiEditBoxBase : UiButton
    {
        readonly List<EmptyArgsVoidDelegate> _whenUnfocused = new List<EmptyArgsVoidDelegate>();

        public static UiEditBoxBase CurrentlyFocused { get; private set; }

        protected bool Focused => CurrentlyFocused == this;

        public void Focus()
        {
            if (Focused) return;
            CurrentlyFocused?.Unfocus();
            CurrentlyFocused = this;
        }

        public void Unfocus()
        {
            if (!Focused) return;
            CurrentlyFocused = null;
            OnUnfocused();
            var actions = _whenUnfocused.ToArray();
            _whenUnfocused.Clear();
            foreach (var action in actions) action();
        }

        internal virtual void OnUnfocused() { }

        public void DoActionWhenUnfocused(EmptyArgsVoidDelegate action)
        {
            if (Focused) _whenUnfocused.Add(action);
            else action();
        }
    }
}

// Stand-in for the Sitana framework's controls (labels, texts, images, buttons, check and radio
// buttons, edit boxes), headless: they hold their bound values and run their bound methods when
// the host taps them or types into them; nothing is drawn.
using System.Linq;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views.ButtonDrawables;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    /// <summary>Click="{Method(...)}" runs when tapped while enabled, Hold="{Method(...)}" when held;
    /// Pushed and Released when the finger goes down on it and lifts.</summary>
    public class UiButton : UiView
    {
        SharedValue<bool> _enabled = new SharedValue<bool>(true);

        public SharedString Text { get; set; }
        protected bool IsPushed { get; private set; }

        public bool Enabled
        {
            get { return _enabled.Value; }
            set { _enabled.Value = value; }
        }

        public virtual ButtonState ButtonState => !Enabled ? ButtonState.Disabled : IsPushed ? ButtonState.Pressed : ButtonState.Normal;

        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiView.Parse(node, file);
            UiLabel.ParseText(node, file);
            var p = new DefinitionParser(node);
            file["Enabled"] = p.ParseBoolean("Enabled");
            file["Click"] = p.ParseDelegate("Click");
            file["Hold"] = p.ParseDelegate("Hold");
            file["Pushed"] = p.ParseDelegate("Pushed");
            file["Released"] = p.ParseDelegate("Released");
            foreach (XNode child in node.Nodes.Where(n => n.Tag.EndsWith(".Drawables")))
                ParseDrawables(child, file, typeof(ButtonDrawable), "Drawables");
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            Text = DefinitionResolver.GetSharedString(Controller, Binding, definition["Text"]) ?? new SharedString();
            _enabled = DefinitionResolver.GetShared(Controller, Binding, definition["Enabled"], true);
            RegisterDelegate("Click", definition["Click"]);
            RegisterDelegate("Hold", definition["Hold"]);
            RegisterDelegate("Pushed", definition["Pushed"]);
            RegisterDelegate("Released", definition["Released"]);
            return true;
        }

        /// <summary>A tap by the host: false when the button is disabled.</summary>
        internal virtual bool Tap()
        {
            if (!Enabled) return false;
            IsPushed = true;
            CallDelegate("Pushed");
            try { OnTapped(); CallDelegate("Click"); }
            finally { IsPushed = false; CallDelegate("Released"); }
            return true;
        }

        /// <summary>A long press by the host: false when the button is disabled.</summary>
        internal bool Hold()
        {
            if (!Enabled) return false;
            CallDelegate("Pushed");
            CallDelegate("Hold");
            CallDelegate("Released");
            return true;
        }

        internal virtual void OnTapped() { }

        internal override string ScreenValue => Text?.StringValue + (Enabled ? "" : " (disabled)");
    }
}

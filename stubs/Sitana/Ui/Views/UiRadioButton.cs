// Stand-in for the Sitana framework's controls (labels, texts, images, buttons, check and radio
// buttons, edit boxes), headless: they hold their bound values and run their bound methods when
// the host taps them or types into them; nothing is drawn.
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views.ButtonDrawables;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    /// <summary>Value="1" SelectedValue="{Index}": tapping sets the bound index to Value.</summary>
    public class UiRadioButton : UiButton
    {
        SharedValue<int> _selected = new SharedValue<int>(-1);

        public int Value { get; private set; }

        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiButton.Parse(node, file);
            var p = new DefinitionParser(node);
            file["Value"] = p.ParseInt("Value");
            file["SelectedValue"] = p.ParseInt("SelectedValue");
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            Value = DefinitionResolver.Get(Controller, Binding, definition["Value"], 0);
            _selected = DefinitionResolver.GetShared(Controller, Binding, definition["SelectedValue"], -1);
            return true;
        }

        public override ButtonState ButtonState => base.ButtonState | (_selected.Value == Value ? ButtonState.Selected : ButtonState.Normal);

        internal override void OnTapped() => _selected.Value = Value;

        internal override string ScreenValue => (_selected.Value == Value ? "(o) " : "( ) ") + base.ScreenValue;
    }
}

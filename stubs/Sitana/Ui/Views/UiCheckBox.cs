// Stand-in for the Sitana framework's controls (labels, texts, images, buttons, check and radio
// buttons, edit boxes), headless: they hold their bound values and run their bound methods when
// the host taps them or types into them; nothing is drawn.
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views.ButtonDrawables;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    /// <summary>Checked="{Flag}" toggles on tap.</summary>
    public class UiCheckBox : UiButton
    {
        public SharedValue<bool> Checked { get; private set; } = new SharedValue<bool>(false);

        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiButton.Parse(node, file);
            file["Checked"] = new DefinitionParser(node).ParseBoolean("Checked");
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            Checked = DefinitionResolver.GetShared(Controller, Binding, definition["Checked"], false);
            return true;
        }

        public override ButtonState ButtonState => base.ButtonState | (Checked.Value ? ButtonState.Selected : ButtonState.Normal);

        internal override void OnTapped() => Checked.Value = !Checked.Value;

        internal override string ScreenValue => (Checked.Value ? "[x] " : "[ ] ") + base.ScreenValue;
    }
}

// Stand-in for the Sitana framework's controls (labels, texts, images, buttons, check and radio
// buttons, edit boxes), headless: they hold their bound values and run their bound methods when
// the host taps them or types into them; nothing is drawn.
using System.Collections.Generic;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    public class UiText : UiView
    {
        protected List<object> _lines = new List<object>();
        string _text = string.Empty;

        public string Text
        {
            get { return _text; }
            set { SetText(value ?? string.Empty); }
        }

        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiView.Parse(node, file);
            UiLabel.ParseText(node, file);
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            Text = DefinitionResolver.GetString(Controller, Binding, definition["Text"]);
            return true;
        }

        protected virtual void SetText(string value)
        {
            _text = value;
            _lines.Clear();
            _lines.AddRange(value.Split('\n'));
        }

        internal override string ScreenValue => _text;
    }
}

// Stand-in for the Sitana framework's controls (labels, texts, images, buttons, check and radio
// buttons, edit boxes), headless: they hold their bound values and run their bound methods when
// the host taps them or types into them; nothing is drawn.
using Sitana.Framework.Cs;
using Sitana.Framework.Input;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    /// <summary>Text="{Shared}" is edited in place. Delegates: TextChanged($text) on each change,
    /// TextApply($text) when the host's typing is done, LostFocus when unfocused.</summary>
    public class UiEditBox : UiEditBoxBase
    {
        protected Margin _gestureMargin;
        bool _password;
        bool _filtersText;

        public TextInputType InputType { get; private set; }
        SharedString _hint;

        public string Hint => _hint?.StringValue;

        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiButton.Parse(node, file);
            var p = new DefinitionParser(node);
            file["Hint"] = p.ParseString("Hint");
            file["Password"] = p.ParseBoolean("Password");
            file["InputType"] = p.ParseEnum<TextInputType>("InputType");
            file["GestureMargin"] = p.ParseMargin("GestureMargin");
            foreach (string name in new[] { "TextChanged", "TextApply", "LostFocus" })
                file[name] = p.ParseDelegate(name);
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            _hint = DefinitionResolver.GetSharedString(Controller, Binding, definition["Hint"]); // Hint="{Shared}" stays bound
            _password = DefinitionResolver.Get(Controller, Binding, definition["Password"], false);
            InputType = DefinitionResolver.Get(Controller, Binding, definition["InputType"], TextInputType.Normal);
            _gestureMargin = DefinitionResolver.Get(Controller, Binding, definition["GestureMargin"], new Margin());
            foreach (string name in new[] { "TextChanged", "TextApply", "LostFocus" })
                RegisterDelegate(name, definition[name]);
            _filtersText = definition["TextChanged"] is MethodName changed && changed.Args.Contains("$text");
            return true;
        }

        public void SetText(string text) => Text.StringValue = text ?? string.Empty;

        /// <summary>What a tap does: focus the box.</summary>
        protected virtual void DoAction() => Focus();

        internal override bool Tap()
        {
            if (!Enabled) return false;
            DoAction();
            return true;
        }

        /// <summary>The host types text: it replaces the box's text, then TextChanged and TextApply run.
        /// A TextChanged given $text filters the text before the box takes it (the box still holds the
        /// old text, and takes what it returns); one without reads the box after.</summary>
        internal void Type(string text)
        {
            Focus();
            text ??= string.Empty;
            if (!_filtersText) SetText(text);
            if (CallDelegate("TextChanged", new InvokeParam("text", text)) is string filtered) SetText(filtered);
            else if (_filtersText) SetText(text);
            CallDelegate("TextApply", new InvokeParam("text", Text.StringValue));
        }

        internal override void OnUnfocused() => CallDelegate("LostFocus", new InvokeParam("text", Text.StringValue));

        internal override string ScreenValue
        {
            get
            {
                string text = Text?.StringValue ?? string.Empty;
                if (_password) text = new string('*', text.Length);
                return "[" + text + "]" + (text.Length == 0 && !string.IsNullOrEmpty(Hint) ? " (" + Hint + ")" : "")
                     + (Focused ? " (focused)" : "") + (Enabled ? "" : " (disabled)");
            }
        }
    }
}

// Stand-in for the Sitana framework's controls (labels, texts, images, buttons, check and radio
// buttons, edit boxes), headless: they hold their bound values and run their bound methods when
// the host taps them or types into them; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Input;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views.ButtonDrawables;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    public class UiLabel : UiView
    {
        public static ColorWrapper DefaultTextColor = new ColorWrapper(Color.White);

        protected UiFont _font;
        protected int _lineHeight;
        protected TextRotation _rotation;
        protected Margin _textMargin;

        public SharedString Text { get; private set; }
        public ColorWrapper TextColor { get; set; }
        protected TextAlign TextAlign { get; private set; }
        protected virtual UiFont Font => _font;

        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiView.Parse(node, file);
            ParseText(node, file);
        }

        internal static void ParseText(XNode node, DefinitionFile file)
        {
            var p = new DefinitionParser(node);
            file["Text"] = p.ParseString("Text");
            file["Font"] = p.ParseString("Font");
            file["FontSize"] = p.ParseInt("FontSize");
            file["FontSpacing"] = p.ParseInt("FontSpacing");
            file["LineHeight"] = p.ParseInt("LineHeight");
            file["TextColor"] = p.ParseColor("TextColor");
            file["TextAlign"] = p.ParseEnum<TextAlign>("TextAlign");
            file["TextRotation"] = p.ParseEnum<TextRotation>("TextRotation");
            file["TextMargin"] = p.ParseMargin("TextMargin");
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            Text = DefinitionResolver.GetSharedString(Controller, Binding, definition["Text"]) ?? new SharedString();
            TextColor = DefinitionResolver.GetColorWrapper(Controller, Binding, definition["TextColor"]) ?? DefaultTextColor;
            _lineHeight = DefinitionResolver.Get(Controller, Binding, definition["LineHeight"], 100);
            _font = UiFont.FromDefinition(Controller, Binding, definition);
            TextAlign = DefinitionResolver.Get(Controller, Binding, definition["TextAlign"], TextAlign.Left | TextAlign.Middle);
            _rotation = DefinitionResolver.Get(Controller, Binding, definition["TextRotation"], TextRotation.None);
            _textMargin = DefinitionResolver.Get(Controller, Binding, definition["TextMargin"], new Margin());
            return true;
        }

        public override Point ComputeSize(int width, int height)
        {
            Point size = base.ComputeSize(width, height);
            Vector2 text = _font?.MeasureString(Text) ?? Vector2.Zero;
            if (PositionParameters.Width.IsAuto) size.X = (int)text.X + _textMargin.Width;
            if (PositionParameters.Height.IsAuto) size.Y = (int)text.Y + _textMargin.Height;
            return size;
        }

        internal override string ScreenValue => Text?.StringValue;
    }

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

    public class UiRichView : UiView
    {
        public string Text { get; set; }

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

        internal override string ScreenValue => Text;
    }

    public class UiHtmlView : UiRichView
    {
        public delegate void ImageLoadedDelegate(Texture2D texture);
    }

    public class UiImage : UiView
    {
        public SharedValue<Texture2D> Image { get; private set; }

        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiView.Parse(node, file);
            file["Image"] = new DefinitionParser(node).ParseResource<Texture2D>("Image");
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            Image = DefinitionResolver.GetShared<Texture2D>(Controller, Binding, definition["Image"], null);
            return true;
        }
    }

    /// <summary>Click="{Method(...)}" runs when tapped while enabled.</summary>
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
            foreach (XNode child in node.Nodes.Where(n => n.Tag.EndsWith(".Drawables")))
                ParseDrawables(child, file, typeof(ButtonDrawable), "Drawables");
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            Text = DefinitionResolver.GetSharedString(Controller, Binding, definition["Text"]) ?? new SharedString();
            _enabled = DefinitionResolver.GetShared(Controller, Binding, definition["Enabled"], true);
            RegisterDelegate("Click", definition["Click"]);
            return true;
        }

        /// <summary>A tap by the host: false when the button is disabled.</summary>
        internal virtual bool Tap()
        {
            if (!Enabled) return false;
            IsPushed = true;
            try { OnTapped(); CallDelegate("Click"); }
            finally { IsPushed = false; }
            return true;
        }

        internal virtual void OnTapped() { }

        internal override string ScreenValue => Text?.StringValue + (Enabled ? "" : " (disabled)");
    }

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

    /// <summary>Text="{Shared}" is edited in place. Delegates: TextChanged($text) on each change,
    /// TextApply($text) when the host's typing is done, LostFocus when unfocused.</summary>
    public class UiEditBox : UiEditBoxBase
    {
        protected Margin _gestureMargin;
        bool _password;

        public TextInputType InputType { get; private set; }
        public string Hint { get; private set; }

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
            Hint = DefinitionResolver.GetString(Controller, Binding, definition["Hint"]);
            _password = DefinitionResolver.Get(Controller, Binding, definition["Password"], false);
            InputType = DefinitionResolver.Get(Controller, Binding, definition["InputType"], TextInputType.Normal);
            _gestureMargin = DefinitionResolver.Get(Controller, Binding, definition["GestureMargin"], new Margin());
            foreach (string name in new[] { "TextChanged", "TextApply", "LostFocus" })
                RegisterDelegate(name, definition[name]);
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

        /// <summary>The host types text: it replaces the box's text, then TextChanged and TextApply run.</summary>
        internal void Type(string text)
        {
            Focus();
            SetText(text);
            CallDelegate("TextChanged", new InvokeParam("text", Text.StringValue));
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

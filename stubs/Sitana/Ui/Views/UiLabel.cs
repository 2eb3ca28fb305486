// Stand-in for the Sitana framework's controls (labels, texts, images, buttons, check and radio
// buttons, edit boxes), headless: they hold their bound values and run their bound methods when
// the host taps them or types into them; nothing is drawn.
using Microsoft.Xna.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui.DefinitionFiles;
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
}

// Stand-in for the Sitana framework's button drawables, headless: they read their definition
// values; drawing does nothing.
using Microsoft.Xna.Framework;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views.ButtonDrawables
{
    public abstract class ButtonDrawable
    {
        protected Margin _margin;
        ColorWrapper _color;
        ButtonState _state;

        protected float Opacity { get; private set; } = 1;
        protected Color ColorFromState => _color?.Value ?? Color.White;

        public static void Parse(XNode node, DefinitionFile file)
        {
            var p = new DefinitionParser(node);
            file["Margin"] = p.ParseMargin("Margin");
            file["Color"] = p.ParseColor("Color");
            file["Opacity"] = p.ParseDouble("Opacity");
        }

        protected virtual void Init(UiController controller, object binding, DefinitionFile definition)
        {
            _margin = DefinitionResolver.Get(controller, binding, definition["Margin"], new Margin());
            _color = DefinitionResolver.GetColorWrapper(controller, binding, definition["Color"]);
            Opacity = (float)DefinitionResolver.Get(controller, binding, definition["Opacity"], 1.0);
        }

        internal void DoInit(UiController controller, object binding, DefinitionFile definition) => Init(controller, binding, definition);

        protected void Update(float time, ButtonState state) => _state = state;

        public void DontForceRedraw() { }

        public abstract void Draw(AdvancedDrawBatch drawBatch, DrawButtonInfo info);
    }
}

// Stand-in for the Sitana framework's container views (border, stack panel, scroll view, content
// slider, list box, navigation view and its pages), headless.
using System;
using Microsoft.Xna.Framework;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    public class UiStackPanel : UiContainer
    {
        bool _horizontal;
        Length _spacing;

        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiContainer.Parse(node, file);
            var p = new DefinitionParser(node);
            file["Mode"] = p.ParseString("Mode");
            file["Spacing"] = p.ParseLength("Spacing");
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition)) return false;
            _horizontal = string.Equals(DefinitionResolver.GetString(Controller, Binding, definition["Mode"]), "Horizontal", StringComparison.OrdinalIgnoreCase);
            _spacing = DefinitionResolver.Get(Controller, Binding, definition["Spacing"], Length.Zero);
            return true;
        }

        /// <summary>Children are created with the panel.</summary>
        public void ShouldCreateChildren() { }

        public override void RecalcLayout()
        {
            int offset = 0;
            foreach (UiView child in _children.ToArray())
            {
                RecalcLayout(child);
                if (!child.Visible) continue;
                var pp = child.PositionParameters;
                Point size = child.ComputeSize(Bounds.Width, Bounds.Height);
                Rectangle r = child.Bounds;
                if (_horizontal) { r.X = offset + pp.Margin.Left; if (!pp.WidthSet) r.Width = size.X; offset = r.Right + pp.Margin.Right + _spacing.Compute(); }
                else { r.Y = offset + pp.Margin.Top; if (!pp.HeightSet) r.Height = size.Y; offset = r.Bottom + pp.Margin.Bottom + _spacing.Compute(); }
                child.Bounds = r;
            }
        }
    }
}

// Stand-in for the Sitana framework's base views (UiView, UiContainer, PositionParameters),
// headless: views hold their bound values, lifecycle (Init, OnAdded/OnRemoved, Update, display
// changes), ids registered in the controller, delegates bound to controller methods and a simple
// layout; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;

namespace Sitana.Framework.Ui.Views
{
    public class PositionParameters
    {
        public Length Width { get; set; } = new Length(0, 1);
        public Length Height { get; set; } = new Length(0, 1);
        public Length X { get; set; }
        public Length Y { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public Margin Margin { get; internal set; }
        internal bool WidthSet, HeightSet;
    }
}

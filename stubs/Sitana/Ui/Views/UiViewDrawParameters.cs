// Stand-in for the Sitana framework's base views (UiView, UiContainer, PositionParameters),
// headless: views hold their bound values, lifecycle (Init, OnAdded/OnRemoved, Update, display
// changes), ids registered in the controller, delegates bound to controller methods and a simple
// layout; nothing is drawn.
using Microsoft.Xna.Framework;
using Sitana.Framework.Graphics;

namespace Sitana.Framework.Ui.Views.Parameters
{
    public struct UiViewDrawParameters
    {
        public AdvancedDrawBatch DrawBatch;
        public float EllapsedTime;
        public float Opacity;
        public Rectangle TransitionRectangle;
    }
}

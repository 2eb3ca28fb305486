// Stand-in for the Sitana framework's base views (UiView, UiContainer, PositionParameters),
// headless: views hold their bound values, lifecycle (Init, OnAdded/OnRemoved, Update, display
// changes), ids registered in the controller, delegates bound to controller methods and a simple
// layout; nothing is drawn.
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

// Stand-in for the Sitana framework's base views (UiView, UiContainer, PositionParameters),
// headless: views hold their bound values, lifecycle (Init, OnAdded/OnRemoved, Update, display
// changes), ids registered in the controller, delegates bound to controller methods and a simple
// layout; nothing is drawn.
namespace Sitana.Framework.Ui.Views
{
    public enum HorizontalContentAlignment { Default, Left, Center, Right, Stretch }
}

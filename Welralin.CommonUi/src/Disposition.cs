/*
 * Opens screens in the disposition panel and decides which side of the content the panel sits on.
 * ShowScreen resolves the side and then either navigates in place or, when the visible panel would
 * have to move, hands over to DispositionController.CloseAndShowNext so the current screen closes
 * first. It expects DispositionController.Current to exist with its view inside a
 * UiDispositionAndContent.
 */
using Sitana.Framework.Ui.DefinitionFiles;
using Welralin.CommonUi.Views;

namespace Welralin.CommonUi
{
    public static class Disposition
    {
        /// <summary>
        /// When set, the side argument is ignored: operations always go right and other screens
        /// left.
        /// </summary>
        public static bool SmallScreenMode;

        private static UiDispositionAndContent.Side DeduceDispositionSide(UiDispositionAndContent.Side side, bool isOperation)
        {
            if (!SmallScreenMode)
            {
                return side;
            }

            return isOperation ? UiDispositionAndContent.Side.Right : UiDispositionAndContent.Side.Left;
        }
        public static void ShowScreen(string path, bool isOperation = true, UiDispositionAndContent.Side side = UiDispositionAndContent.Side.None, params InvokeParam[] parameters)
        {
            var controller = DispositionController.Current.View as Views.UiDispositionNavigation;
            var container = DispositionController.Current.View.Parent as UiDispositionAndContent;
            UiDispositionAndContent.Side currentSide = container.DispositionSide;

            side = DeduceDispositionSide(side, isOperation);
            // None keeps whatever side the panel is on now.
            if (side == UiDispositionAndContent.Side.None)
            {
                side = container.DispositionSide;
            }

            // Moving a panel that is at least partly visible goes through a close-then-open
            // sequence instead of an instant jump.
            if (currentSide != side && (DispositionController.Current.View as Views.UiDispositionNavigation).DispositionVisibility > 0)
            {
                DispositionController.Current.CloseAndShowNext(path, side, parameters);
            }
            else
            {

                // In-place case: resize for the chosen side, dock there and navigate immediately.
                controller.UpdateWidth(side == UiDispositionAndContent.Side.Right);
                container.DispositionSide = side;
                DispositionController.Current.NavigateTo(path, parameters);
            }
        }
    }
}

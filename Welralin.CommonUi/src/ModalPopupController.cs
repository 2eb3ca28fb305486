/*
 * Single navigation controller that hosts modal pages, exposed through the static Current.
 */
namespace Welralin.CommonUi
{
    using System;
    using Sitana.Framework.Ui.DefinitionFiles;

    public class ModalPopupController : DispositionNavigationController
    {
        public static ModalPopupController Current { get; private set; }

        /// <summary>
        /// A second instance throws, so Current always refers to the first one created.
        /// </summary>
        public ModalPopupController()
        {
            if (Current != null)
            {
                throw new Exception("Only one ModalPopupController is allowed.");
            }

            Current = this;
        }

        /// <summary>
        /// Navigates to the page, then clears the navigation state.
        /// </summary>
        public void Show(string uri, params InvokeParam[] args)
        {
            NavigateTo(uri, args);
            ClearNavigation();
        }

        /// <summary>
        /// Skips navigation when the top page's controller is exactly controllerType; a subclass
        /// does not count as a match.
        /// </summary>
        public void ShowConditionally(string uri, Type controllerType, params InvokeParam[] args)
        {
            if (Navigation.TopPage == null || controllerType != Navigation.TopPage.Controller.GetType())
            {
                Show(uri, args);
            }
        }
    }
}

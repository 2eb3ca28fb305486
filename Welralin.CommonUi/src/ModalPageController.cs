/*
 * Base class for pages shown inside the modal popup. While its view is attached, it is registered
 * with the extended keyboard manager, so back input reaches the subclass's OnBack, and the
 * platform is told to recheck orientation on both attach and detach. Close always goes through the
 * single ModalPopupController.
 */
namespace Welralin.CommonUi
{
    using System.Text.RegularExpressions;
    using Sitana.Framework;
    using Sitana.Framework.Cs;
    using Sitana.Framework.Input.Interfaces;
    using Sitana.Framework.Misc;
    using Sitana.Framework.Ui.Controllers;

    public abstract class ModalPageController : UiController, IBackable
    {
        private static readonly Regex RemoveWhitespace = new Regex(@"\s+");

        public ModalPageController()
        {
            RegisterElementsInParent = false;
        }

        /// <summary>
        /// Subclasses return true when they handle the back action.
        /// </summary>
        protected abstract bool OnBack();

        public void Close()
        {
            // Assumes a ModalPopupController has been created; Current is null otherwise.
            ModalPopupController.Current.Close();
        }

        bool IBackable.OnBack()
        {
            return OnBack();
        }

        protected override void OnViewAttached()
        {
            base.OnViewAttached();
            Singleton<ExtendedKeyboardManager>.Instance.Add(this);
            Platform.NotifyOrientationChange();
        }

        public override void OnViewDetached()
        {
            base.OnViewDetached();
            Singleton<ExtendedKeyboardManager>.Instance.Remove(this);
            Platform.NotifyOrientationChange();
        }

        /// <summary>
        /// Strips every whitespace run, including spaces, tabs and newlines, from the named edit
        /// box's text; for example " 12 34\n" becomes "1234".
        /// </summary>
        public string GetTextFromControlWithoutWhiteSpace(string conttrolName)
        {
            return RemoveWhitespace.Replace(Find<Sitana.Framework.Ui.Views.UiEditBox>(conttrolName).Text.StringValue, string.Empty);
        }
    }
}

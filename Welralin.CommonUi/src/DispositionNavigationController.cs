/*
 * Base controller for screens shown in the disposition panel: it carries a title, an icon and a
 * background texture chosen by the app theme, and closes the current screen on back. Close empties
 * the navigation entirely, and attaching or detaching the view reports an orientation change to
 * the platform.
 */
using Microsoft.Xna.Framework.Graphics;
using Welralin.CommonUi.Logic;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Diagnostics;
using Sitana.Framework.Platforms;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Views;


namespace Welralin.CommonUi
{
    public class DispositionNavigationController: UiNavigationController
    {
        public class DispositionHeader
        {
            public SharedString Title = new SharedString();
            public SharedValue<Texture2D> Icon = new SharedValue<Texture2D>();
        }

        public SharedString Title{ get; protected set; }
        public object Icon { get; protected set; }

        public Texture2D Background;
        public DispositionNavigationController()
            : this(false)
        {

         }
        /// <summary>
        /// The app background is used only when requested and the main controller is the mobile
        /// one; otherwise the disposition background for the theme is loaded.
        /// </summary>
        public DispositionNavigationController(bool appBackgroundInMobile)
        {
            string theme = Services.Get<AppBehavior>().Theme;

            if (appBackgroundInMobile && MainController.Current
                is MainViewMobileController)
            {
                Background = Sitana.Framework.Content.ContentLoader.Current.Load<Texture2D>("[BRAND]/[VERSION]/Ui/Background" + theme);
            }
            else
            {
                Background = Sitana.Framework.Content.ContentLoader.Current.Load<Texture2D>("[BRAND]/Ui/Background.Disposition" + theme);
            }            
        }

        /// <summary>
        /// Navigating to null removes the shown page, then the navigation history is cleared.
        /// </summary>
        public virtual void Close()
        {
            NavigateTo(null);            
            ClearNavigation();
        }

        /// <summary>
        /// Returns true to consume the back action only when a page is shown.
        /// </summary>
        protected override bool OnBack()
        {
            if(Navigation.TopPage != null)
            {
                Close();
                return true;
            }

            return false;
        }

        protected override void OnViewAttached()
        {
            // Adding or removing the panel's view reports an orientation change to the platform.
            base.OnViewAttached();

            Platform.NotifyOrientationChange();
        }

        public override void OnViewDetached()
        {
            base.OnViewDetached();

            Platform.NotifyOrientationChange();
        }
    }
}

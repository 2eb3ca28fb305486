/*
 * Sets up and drives the small-screen (mobile) layout: the static load step fixes the UI scale
 * unit and publishes layout flags as global variables, and the controller instance forwards
 * screen-level actions to the first registered screen. Each update picks landscape or portrait
 * from the main view's bounds and passes it to the screen, but only while exactly one screen is
 * registered. The fullscreen-chart flag is kept in step with every registered screen in both
 * directions, so a change on either side reaches the other.
 */
namespace Welralin.CommonUi
{
    using System;
    using Welralin.CommonUi.Logic;
    using Sitana.Framework;
    using Sitana.Framework.Cs;
    using Sitana.Framework.Misc;
    using Sitana.Framework.Ui;
    using Sitana.Framework.Ui.Controllers;
    using Sitana.Framework.Ui.Core;
    using Sitana.Framework.Ui.DefinitionFiles;
    using Sitana.Framework.Ui.Views;

    public class MainViewMobileController : MainController
    {
        /// <summary>
        /// Mirror of the registered screens' fullscreen-chart flags, wired up in RegisterScreen.
        /// </summary>
        public readonly SharedValue<bool> ShowChartFullscreen = new SharedValue<bool>();

        public override string DefaultBigPanel
        {
            get { return "SmallPanel"; }
        }

        public override string DefaultSmallPanel
        {
            get { return "SmallPanel"; }
        }

        /// <summary>
        /// True only when the main screen is shown, no disposition is visible, and the single
        /// registered screen itself allows landscape.
        /// </summary>
        public bool CanEnterLandscape
        {
            get
            {
                if (HideMainScreen.Value)
                {
                    return false;
                }

                if (DispositionController.Current != null && DispositionController.Current.DispositionVisibility > 0)
                {
                    return false;
                }

                return _screens.Count == 1 && _screens[0].CanEnterLandscape;
            }
        }

        /// <summary>
        /// Assumes at least one screen is registered and that it has a panel with Id "SmallPanel";
        /// otherwise the lookup fails.
        /// </summary>
        public SharedValue<bool> MoreVisible
        {
            get { return _screens[0].FindPanel("SmallPanel").MoreVisible; }
        }

        /// <summary>
        /// The order matters: the small-screen flag is set before resources and UI are prepared,
        /// and the unit is computed before the UI is built.
        /// </summary>
        public static void OnLoadContent(AppMain main)
        {
            Disposition.SmallScreenMode = true;
            PrepareResources();
            ComputeUnit();
            PrepareUi(main);

            int min = Math.Min(AppMain.Current.GraphicsDevice.Viewport.Width, AppMain.Current.GraphicsDevice.Viewport.Height);

            // The ratio of the long side to the short side selects the compact layout below 5:3.
            // For example, 768x1024 gives 1.33, so SmallMobileLayout is true; 1080x1920 gives
            // 1.78, so it is false.
            if ((double)Math.Max(AppMain.Current.GraphicsDevice.Viewport.Width, AppMain.Current.GraphicsDevice.Viewport.Height) / (double)min < 1.6666666666666667)
            {
                Singleton<GlobalVariables>.Instance.SetValue("SmallMobileLayout", true);
            }
            else
            {
                Singleton<GlobalVariables>.Instance.SetValue("SmallMobileLayout", false);
            }

            Singleton<GlobalVariables>.Instance.SetValue("MobileLayout", true);

            Singleton<GlobalVariables>.Instance.SetValue("ToolbarItemSize", new Length(60, 0, 0, 0, 0));
            Singleton<GlobalVariables>.Instance.SetValue("ToolbarItemSpacing", new Length(3, 0, 0, 0, 0));
            Singleton<GlobalVariables>.Instance.SetValue("ToolbarItemMargin", new Length(15, 0, 0, 0, 0));
            Singleton<GlobalVariables>.Instance.SetValue("ToolbarMaxElementsPerLine", 4);
        }

        /// <summary>
        /// One unit is 1/360 of the viewport's shorter side, so a 1080-pixel-wide portrait screen
        /// gets Unit = 3.0. Fonts use the same unit.
        /// </summary>
        public static void ComputeUnit()
        {
            Sitana.Framework.Ui.Core.UiUnit.Unit = Math.Min(AppMain.Current.GraphicsDevice.Viewport.Width, AppMain.Current.GraphicsDevice.Viewport.Height) / 360.0;
            Sitana.Framework.Ui.Core.UiUnit.FontUnit = Sitana.Framework.Ui.Core.UiUnit.Unit;
            Sitana.Framework.Ui.Core.UiUnit.FontScaling = Sitana.Framework.Ui.Core.UiUnit.ScalingMode.Actual;
        }

        public override void RecomputeUnit()
        {
            ComputeUnit();
        }

        protected override void Update(float time)
        {
            base.Update(time);
            // Re-evaluated every frame, so rotating the device switches the layout on the next
            // update.
            GoLandscape(AppMain.Current.MainView.Bounds.Width > AppMain.Current.MainView.Bounds.Height);
        }

        /// <summary>
        /// Links the two flags both ways: the screen's changes are copied here, and changes made
        /// here are copied to the screen.
        /// </summary>
        public override void RegisterScreen(ScreenController controller)
        {
            base.RegisterScreen(controller);

            controller.ShowChartFullscreen.ValueChanged += delegate(bool value)
                {
                    ShowChartFullscreen.Value = value;
                };

            ShowChartFullscreen.ValueChanged += delegate(bool value)
                {
                    controller.ShowChartFullscreen.Value = value;
                };
        }

        public void OnClickedMore()
        {
            _screens[0].FindPanel("SmallPanel").OnClickedMore();
        }

        /// <summary>
        /// With zero or several screens the orientation request is ignored.
        /// </summary>
        private void GoLandscape(bool landscape)
        {
            if (_screens.Count == 1)
            {
                _screens[0].GoLandscape(landscape);
            }
        }

        /// <summary>
        /// Stores the placeholder on the first screen, which later hosts the fullscreen chart view.
        /// </summary>
        public void OnAddedFullscreenChartPlaceholder(UiBorder sender)
        {
            _screens[0].OnAddedFullscreenChartPlaceholder(sender);
        }
    }
}

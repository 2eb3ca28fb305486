/*
 * Main controller for the large-screen layout: OnLoadContent prepares shared resources, computes
 * the UI unit from the screen and sets layout globals to non-mobile values with fixed toolbar
 * sizes. The unit is recomputed through the override when asked, and panel names and screen
 * selection by panel fill in the base controller's contract.
 */
using System;
using System.Linq;

using Sitana.Framework;

using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Diagnostics;
using Sitana.Framework.Cs;

namespace Welralin.CommonUi
{
    /// <summary>
    /// Main controller - only one controller per application instance.
    /// </summary>
    public class MainViewMaxController : MainController
    {
        /// <summary>
        /// Panel names used by other controllers, such as the main menu when adding tables or
        /// details.
        /// </summary>
        public override string DefaultBigPanel => "BigPanel";
        public override string DefaultSmallPanel => "SmallPanel";

        public static void OnLoadContent(AppMain main)
        {
            MainController.PrepareResources();
            ComputeUnit();
            // ComputeUnit runs before PrepareUi, so UiUnit values are already set when the UI is
            // prepared.
            PrepareUi(main);

            Singleton<GlobalVariables>.Instance.SetValue<bool>("SmallMobileLayout", false);
            // MobileLayout false makes the main menu's AddDetails open the instrument content
            // rather than the mobile details content.
            Singleton<GlobalVariables>.Instance.SetValue<bool>("MobileLayout", false);
            Singleton<GlobalVariables>.Instance.SetValue<Length>("ToolbarItemSize", new Length(70, 0, 0, 0, 0));
            Singleton<GlobalVariables>.Instance.SetValue<Length>("ToolbarItemSpacing", new Length(4, 0, 0, 0, 0));
            Singleton<GlobalVariables>.Instance.SetValue<Length>("ToolbarItemMargin", new Length(20, 0, 0, 0, 0));
            Singleton<GlobalVariables>.Instance.SetValue<int>("ToolbarMaxElementsPerLine", 5);
        }

        public static void ComputeUnit()
        {
            // Scales the UI by the shorter viewport side against 768; a 1366 by 768 viewport gives
            // 1.0 and 1920 by 1080 gives 1.40625, and fonts follow the same unit proportionally.
            UiUnit.Unit = Math.Min(AppMain.Current.GraphicsDevice.Viewport.Width, AppMain.Current.GraphicsDevice.Viewport.Height) / 768.0;
            UiUnit.FontUnit = UiUnit.Unit;
            UiUnit.FontScaling = UiUnit.ScalingMode.Proportional;
        }

        public override void RecomputeUnit()
        {
            ComputeUnit();
        }

        public override void SelectScreenWithPanel(TabbedPanelController panelController)
        {
            // Switches the main slider to the first screen that holds the panel; if no screen
            // holds it, nothing changes.
            UiContentSlider sliderView = Find<UiContentSlider>(@"MainSlider");
            foreach (var screen in _screens)
            {
                if (screen.HasPanel(panelController))
                {
                    sliderView.Switch(screen.View);
                    return;
                }
            }
        }
    }    
}

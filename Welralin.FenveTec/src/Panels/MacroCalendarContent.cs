using Welralin.FenveTec.Controllers;
using Welralin.CommonUi;
using System;

namespace Welralin.FenveTec.Panels
{
    /// <summary>
    /// Panel for the macroeconomic calendar; the small and narrow layouts share the narrow view and
    /// only the big layout uses the full one.
    /// </summary>
    public class MacroCalendarContent : SinglePanelContent<MacroCalendarController, MacroCalendarContent>
    {
        protected override string SmallPanelPath { get { return "[BRAND]/Views/MacroCalendarNarrow"; } }
        protected override string NarrowPanelPath { get { return "[BRAND]/Views/MacroCalendarNarrow"; } }
        protected override string BigPanelPath { get { return "[BRAND]/Views/MacroCalendar"; } }
        protected override PanelType PanelType { get { return PanelType.STS; } }

        public MacroCalendarContent()
        {
            Title = nameof(Localized.MacroCalendarControllerTitle).Localized();
            Subtitle = nameof(Localized.MacroCalendarControllerSubTitle).Localized();
            
            // Forwards visibility changes so the controller can react when the panel is shown or
            // hidden.
            VisibleChanged += MacroCalendarVisibleChanged;
        }

        protected override MacroCalendarController CreateController(string panelId)
        {
            // The controller is told whether headers may be shown for the given panel id, and
            // whether the tab is visible: a tab restored visible changed before its controller was.
            var controller = new MacroCalendarController(CanShowHeaders(panelId));
            controller.OnMacroCalendarVisibleChanged(Visible);
            return controller;
        }

        private void MacroCalendarVisibleChanged(object sender, EventArgs e)
        {
            base.Controller?.OnMacroCalendarVisibleChanged(base.Visible);
        }
    }
}

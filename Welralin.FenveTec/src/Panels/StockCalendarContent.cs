using Welralin.FenveTec.Controllers;
using Welralin.CommonUi;
using System;

namespace Welralin.FenveTec.Panels
{
    /// <summary>
    /// Panel for the stock-events calendar; the small and big layouts share one view and only the
    /// narrow layout differs.
    /// </summary>
    public class StockCalendarContent : SinglePanelContent<StockCalendarController, StockCalendarContent>
    {
        protected override string SmallPanelPath { get { return "[BRAND]/Views/StockCalendar"; } }
        protected override string NarrowPanelPath { get { return "[BRAND]/Views/StockCalendarNarrow"; } }
        protected override string BigPanelPath { get { return "[BRAND]/Views/StockCalendar"; } }

        protected override PanelType PanelType { get { return PanelType.STS; } }

        public StockCalendarContent()
        {
            Title = nameof(Localized.StockCalendarControllerTitle).Localized();
            Subtitle = nameof(Localized.StockCalendarControllerSubTitle).Localized();
            
            // Forwards visibility changes so the controller can react when the panel is shown or
            // hidden.
            VisibleChanged += StockCalendarVisibleChanged;
        }

        protected override StockCalendarController CreateController(string panelId)
        {
            // The controller is told whether headers may be shown for the given panel id, and
            // whether the tab is visible: a tab restored visible changed before its controller was.
            var controller = new StockCalendarController(CanShowHeaders(panelId));
            controller.OnStockCalendarVisibleChanged(Visible);
            return controller;
        }

        private void StockCalendarVisibleChanged(object sender, EventArgs e)
        {
            base.Controller?.OnStockCalendarVisibleChanged(base.Visible);
        }
    }
}

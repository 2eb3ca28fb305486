/*
 * Supplies the session statistics panel with its view definition paths, panel type and controller,
 * which the generic single-panel base uses to build the view. It also keeps the chart and symbol
 * panel selections as serializable values.
 */
using Sitana.Framework.Cs;
using Sitana.Framework.Serialization;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using System;

namespace Welralin.CommonUi
{

    public class SessionStatisticsContent : SinglePanelContent<SessionStatisticsController, SessionStatisticsContent>
    {

        /// <summary>
        /// Stands for a selection that was never set.
        /// </summary>
        private const int _invalidSelectionValue = -1;

        private int _selectedChartPanel = _invalidSelectionValue;

        [XSerializable]
        public int SelectedChartPanel
        {
            get
            {
                // Clamps to 0, so the unset value -1 and any other negative stored value read back
                // as 0, while the setter keeps the raw value.
                return Math.Max(0, _selectedChartPanel);
            }
            set
            {
                if (_selectedChartPanel != value)
                {
                    _selectedChartPanel = value;
                }
            }
        }

        private int _selectedSymbolPanel = _invalidSelectionValue;

        [XSerializable]
        public int SelectedSymbolPanel
        {
            get
            {
                // Same clamp as SelectedChartPanel: an unset or negative value reads as 0.
                return Math.Max(0, _selectedSymbolPanel);
            }
            set
            {
                if (_selectedSymbolPanel != value)
                {
                    _selectedSymbolPanel = value;
                }
            }
        }

        public override bool CanEnterLandscape { get { return false; } }

        /// <summary>
        /// Small and big panels share one view definition; only the narrow panel, which the base
        /// picks for the default small panel, has its own.
        /// </summary>
        protected override string SmallPanelPath { get { return "Views/SessionStatistics"; } }

        protected override string NarrowPanelPath { get { return "Views/SessionStatisticsNarrow"; } }

        protected override string BigPanelPath { get { return "Views/SessionStatistics"; } }

        protected override PanelType PanelType { get { return Welralin.CommonUi.PanelType.Statistics; } }

        public SessionStatisticsContent()
        {
            Title = AppDictionary.Instance[":StatisticsContentTitle"];
        }

        protected override SessionStatisticsController CreateController(string panelId)
        {
            // The panel id is not used; each call builds a new controller bound to this content.
            return new SessionStatisticsController(this);
        }
    }

}

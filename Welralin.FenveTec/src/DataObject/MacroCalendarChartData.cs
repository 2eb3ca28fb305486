using EvroMex;
using EvroMex.MessagesReceived;
using Sitana.Framework.Cs;
using System;
using System.Collections.Generic;

namespace Welralin.FenveTec.DataObject
{
    /// <summary>
    /// Provides data to display economic calendar chart.
    /// </summary>
    public class MacroCalendarChartData
    {
        /// <summary>
        /// Determines whether new chart should be generated based on new data.
        /// </summary>
        public bool RegenerateChart { get; private set; }

        /// <summary>
        /// Type of chart. See <see cref="EvroMex.ChartType.ChartTypeValue"/>
        /// </summary>
        public ChartType.ChartTypeValue ChartType { get; private set; }

        /// <summary>
        /// Unit of displayed data.
        /// </summary>
        public string Unit { get; private set; }

        /// <summary>
        /// Information whether the chart should be displayed.
        /// </summary>
        public SharedValue<bool> ShowChart = new SharedValue<bool>();

        /// <summary>
        /// Guarded by lock(this) when written; Count and the indexer read it without the lock.
        /// </summary>
        private readonly List<MacroCalendar.ChartPoint> _chartPoints = new List<MacroCalendar.ChartPoint>();

        /// <summary>
        /// Updates chart data.
        /// </summary>
        /// <param name="macroCalendar"><see cref="MacroCalendar"/> object which contains new data.</param>
        public void Update(MacroCalendar macroCalendar)
        {
            lock (this)
            {
                _chartPoints.Clear();
                ShowChart.Value = false;

                if (macroCalendar.ChartPoints != null)
                {
                    ChartType = macroCalendar.ChartType.Value;
                    _chartPoints.AddRange(macroCalendar.ChartPoints);
                    Unit = macroCalendar.ChartUnit;
                    ShowChart.Value = true;
                }

                RegenerateChart = true;
            }
        }

        /// <summary>
        /// Resets status of <see cref="RegenerateChart"/>.
        /// </summary>
        public void OnChartRegenerated()
        {
            lock (this)
            {
                RegenerateChart = false;
            }
        }

        /// <summary>
        /// Amount of data to display.
        /// </summary>
        public int Count
        {
            get
            {
                return _chartPoints.Count;
            }
        }

        /// <summary>
        /// Smart accessor to displayed data.
        /// </summary>
        /// <param name="index">Index to data.</param>
        /// <returns><see cref="MacroCalendar.ChartPoint"/> object</returns>
        public MacroCalendar.ChartPoint this[int index]
        {
            get
            {
                return _chartPoints[index];
            }
        }
    }
}

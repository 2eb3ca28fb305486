using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welralin.Tests.Host
{
    // The chart's tools as a user runs them after logging in: the chart settings (interval, range,
    // type) and the indicators from the chart's toolbar, and the session statistics from the menu
    // with the figures the RSQL stand-in computes from its market.
    [Collection("Host")]
    public class ChartToolsTests
    {
        const string OpenChart = "tap More\ntap Ui/Toolbar/Table/GotoChart\nwait 3\ntap More\n";

        [Fact]
        public void ChartSettingsChangeTheIntervalRangeAndType()
        {
            var screens = HostRun.Run("Tornera", HostRun.TorneraLogin + OpenChart + @"
tap Ui/Toolbar/Chart/ChartSettings
tap ChartIntervalDay
wait 2.5
tap ChartRange2R
wait 1.5
tap ChartTypeCandle
tap ChartPropertiesClose
wait 1
pinch Chart 2
tap Ui/Toolbar/Chart/ChartSettings
tap ChartIntervalTick
wait 3
quit
");
            Assert.Contains("UiRadioButton #ChartRange1R: ( ) 1R (disabled)", screens.First(s => s.Command == "tap Ui/Toolbar/Chart/ChartSettings").Screen);
            // The chart takes the daily interval at once and the long ranges are offered; the wait
            // label may show until the chart has its daily data, and is gone once it gives its range.
            string day = screens.Single(s => s.Command == "tap ChartIntervalDay").Screen;
            Assert.Contains("UiNomChart #Chart: Linear, Dzienny, ", day);
            Assert.Contains("UiRadioButton #ChartIntervalDay: (o) 1 dzień", day);
            Assert.Contains("UiRadioButton #ChartRange5R: ( ) 5R\n", day);
            string applied = screens.Single(s => s.Command == "wait 2.5").Screen;
            Assert.DoesNotContain("#ChartPropertiesWait", applied);
            Assert.Contains("UiRadioButton #ChartRange1R: (o) 1R", applied);
            // The chart draws daily candles of its model; two fingers moving apart zoom in.
            Assert.Matches(new Regex(@"UiNomChart #Chart: CandleStick, Dzienny, (\d+) of \1 points, Value [\d.]+, Open [\d.]+, Min [\d.]+, Max [\d.]+, Volume \d+"), screens.Single(s => s.Command == "wait 1").Screen);
            Assert.Matches(new Regex(@"UiNomChart #Chart: CandleStick, Dzienny, (\d+) of (?!\1 )\d+ points"), screens.Single(s => s.Command == "pinch Chart 2").Screen);
            // Opened again, the settings are read back from the chart, which has its data.
            string again = screens.Last(s => s.Command == "tap Ui/Toolbar/Chart/ChartSettings").Screen;
            Assert.Contains("UiRadioButton #ChartIntervalDay: (o) 1 dzień", again);
            Assert.Contains("UiRadioButton #ChartRange2R: (o) 2R", again);
            Assert.Contains("UiRadioButton #ChartTypeCandle: (o) Świecowy", again);
            Assert.DoesNotContain("#ChartWaiting", again);
            // Ticks have no candles: the chart falls back to the line.
            Assert.Contains("UiRadioButton #ChartTypeLine: (o) Liniowy", screens.Last().Screen);
        }

        [Fact]
        public void IndicatorIsAddedConfiguredAndRemoved()
        {
            var screens = HostRun.Run("Norsavan", HostRun.NorsavanLogin + OpenChart + @"
tap Ui/Toolbar/Chart/ChartSeriesAndPointers
tap RSI
type ""RSI (10)0"" 20
tap ChoosePointerClose
tap Ui/Toolbar/Chart/ChartSeriesAndPointers
wait 1
tap RSI
tap ChoosePointerClose
tap Ui/Toolbar/Chart/ChartSeriesAndPointers
tap MA1
tap EMA
quit
");
            string list = screens.First(s => s.Command == "tap Ui/Toolbar/Chart/ChartSeriesAndPointers").Screen;
            Assert.Contains("UiCheckBox #RSI: [ ] RSI (14)", list);
            // Each row has its own id, LOP off for a share; the moving-average pairs are named by their slot.
            Assert.Matches(new Regex(@"#Wolumen: .*\n *UiCheckBox #LOP: \[ \] LOP \(disabled\)\n *UiCheckBox #MA1: .*\n *UiCheckBox #MA2: .*\n *UiCheckBox #MA3: "), list);
            // The picker lists the chart's own indicators: RSI is on it with the period typed in.
            string added = screens.Single(s => s.Command == "wait 1").Screen;
            Assert.Contains("UiCheckBox #RSI: [x] RSI (20)", added);
            Assert.Contains("UiEditBox #RSI (10)0: [20]", added);
            Assert.Contains("UiCheckBox #RSI: [ ] RSI (14)", screens.Last(s => s.Command == "tap Ui/Toolbar/Chart/ChartSeriesAndPointers").Screen);
            // A moving average's kind is chosen from its variants.
            Assert.Contains("UiCheckBox #MA1: [x] EMA (15)", screens.Last().Screen);
        }

        [Fact]
        public void SessionStatisticsShowTheMarket()
        {
            var screens = HostRun.Run("Tornera", HostRun.TorneraLogin + @"tap Menu
tap MenuSessionStatistics
wait 2
tap StatisticsNextChart
tap StatisticsNextSymbols
tap StatisticsNextSymbols
quit
");
            string statistics = screens.Single(s => s.Command == "wait 2" && s.Screen.Contains("#StatisticsCharts")).Screen;
            // The stand-in's three GPW shares, and the market's mood from the index change.
            Assert.Contains("UiValueLabel #StatisticsSymbolsCount: 3", statistics);
            Assert.DoesNotContain("#StatisticsNoSession", statistics);
            Assert.Matches(new Regex(@"UiLabel #StatisticsSubtitle: \w"), statistics);
            string turnover = screens.Last().Screen;
            Assert.Matches(new Regex(@"UiValueLabel #StatisticsTurnOver: \d"), turnover);
            Assert.Matches(new Regex(@"UiListBox #StatisticsTurnOvers\n *UiLabel: [A-Z].*\n *UiValueLabel: \d"), turnover);
        }
    }
}

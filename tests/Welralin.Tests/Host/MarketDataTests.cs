using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welralin.Tests.Host
{
    // Market data jobs as a user runs them after logging in: searching an instrument and adding it
    // to the quotes table from the table's toolbar, pinning (the row shows it), moving and sorting
    // its rows, kept across a restart, the instrument details from the menu (quote, the session's
    // offers and transactions, the chart page), the chart of a held row with its history from the
    // RSQL stand-in, full screen in landscape, and in Norsavan a tapped row's best offers with its
    // Buy (an order) and Sell (a sale of the held count) buttons, Sell held for the row's toolbar
    // and its details with the offers, the trades and the Buy and Sell buttons, and a foreign
    // share (SAP, WAS) whose chart keeps its zoom over the live trades.
    [Collection("Host")]
    public class MarketDataTests
    {
        const string TorneraLogin = HostRun.TorneraLogin;
        const string NorsavanLogin = HostRun.NorsavanLogin;

        [Fact]
        public void SearchedInstrumentIsAddedToTheQuotesTableAndKeptAcrossARestart()
        {
            string storage = Path.Combine(Path.GetTempPath(), "welralin-table-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("WELRALIN_HOST_STORAGE", storage);
            try
            {
                var screens = HostRun.Run("Tornera", TorneraLogin + @"
tap More
tap Ui/Toolbar/Table/AssetAdd
type AssetName fw
tap FW20Z2620
tap ChooseAssetClose
wait 1
hold ORLEN
tap Ui/Toolbar/Table/AssetPin
hold FW20Z2620
tap Ui/Toolbar/Table/AssetPin
hold FW20Z2620
tap Ui/Toolbar/Table/AssetMove
tap SortChange
quit
");
                string found = screens.Single(s => s.Command == "type AssetName fw").Screen;
                Assert.Contains("UiButton #FW20Z2620: FW20Z2620", found);
                Assert.DoesNotContain("UiButton #KGHM:", found);
                Assert.Contains("UiLabel #AddedSymbolValue: FW20Z2620", screens.Single(s => s.Command == "tap FW20Z2620").Screen);
                string table = screens.Single(s => s.Command == "wait 1").Screen;
                Assert.DoesNotContain("#AssetName", table);
                Assert.Matches(new Regex(@"UiButton #FW20Z2620\n *UiLabel: FW20Z2620\n *UiValueLabel: \d"), table);
                // The row held is the toolbar's: pinned last it is on top, and it can move below ORLEN.
                string held = screens.Last(s => s.Command == "hold FW20Z2620").Screen;
                Assert.Contains("UiButton #Ui/Toolbar/Table/AssetMove: Przesuń\n", held);
                Assert.Matches(new Regex(@"UiButton #FW20Z2620\n(.*\n){3} *UiImage #TablePinned: Ui/Table/Pinned \(TablePinned#1\)\n *UiBorder #TableSelected\n"), held);
                Assert.Matches(new Regex(@"#List\n *UiButton #FW20Z2620\n(.*\n)* *UiButton #ORLEN\n"), screens.Last(s => s.Command == "tap Ui/Toolbar/Table/AssetPin").Screen);
                AssertPinnedAndSortedByChange(screens.Last().Screen);
                // Started again, the one quotes table comes back as it was left.
                string restarted = HostRun.Run("Tornera", TorneraLogin + "quit\n").Last().Screen;
                Assert.Single(Regex.Matches(restarted, ": Notowania\n"));
                AssertPinnedAndSortedByChange(restarted);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELRALIN_HOST_STORAGE", null);
                try { Directory.Delete(storage, true); } catch (IOException) { }
            }
        }

        // ORLEN and FW20Z2620 pinned on top in that order, the other rows by change, the highest first.
        static void AssertPinnedAndSortedByChange(string screen)
        {
            Assert.Matches(new Regex(@"#List\n *UiButton #ORLEN\n(.*\n)* *UiButton #FW20Z2620\n"), screen);
            var changes = Regex.Matches(screen.Substring(screen.IndexOf("#FW20Z2620")), @"UiValueLabel: (-?[\d.]+)%").Skip(1)
                .Select(m => double.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToList();
            Assert.True(changes.Count == 3 && changes.SequenceEqual(changes.OrderByDescending(c => c)), string.Join(" ", changes));
        }

        [Fact]
        public void DetailsShowTheQuoteTransactionsAndChart()
        {
            var screens = HostRun.Run("Tornera", TorneraLogin + @"
tap Menu
tap MenuAddDetails
type AssetName kghm
tap KGHM
wait 1
tap Tab1
tap Tab2
wait 1
tap Tab3
wait 2
tap Menu
tap MenuAddDetails
type AssetName fw20
tap FW20Z2620
wait 1
tap Tab2
wait 3
quit
");
            string details = screens.Single(s => s.Command == "tap KGHM").Screen;
            Assert.Contains("UiLabel #AssetName: KGHM POLSKA", details);
            Assert.Matches(new Regex(@"UiValueLabel #DetailsValue: \d"), details);
            Assert.Matches(new Regex(@"UiValueLabel #OfferBuy1: \d+\.\d\d\n(.*\n)* *UiValueLabel #OfferSell1: \d"), screens.Single(s => s.Command == "tap Tab1").Screen);
            // Each trade with its time, price and volume; a share has no LOP.
            Assert.Matches(new Regex(@"UiListBox #TransactionsPage\n *UiLabel: \d\d:\d\d:\d\d\n *UiLabel: \d+\.\d\d\n *UiLabel: \d[\d ]*\n *UiLabel: \d\d:\d\d:\d\d\n"), screens.First(s => s.Command == "tap Tab2").Screen);
            // A future's trades each with its LOP, which the trades change.
            var lops = Regex.Matches(screens.Last().Screen, @"UiLabel: \d\d:\d\d:\d\d\n *UiLabel: \d[\d ]*\n *UiLabel: \d[\d ]*\n *UiLabel: (\d[\d ]*)\n").Select(m => m.Groups[1].Value).ToList();
            Assert.True(lops.Distinct().Count() > 1, string.Join(", ", lops));
            string chart = screens[screens.FindIndex(s => s.Command == "tap Tab3") + 1].Screen;
            Assert.Contains("UiRadioButton #Tab3: (o) Wykres", chart);
            Assert.DoesNotContain("#ChartWaiting", chart);
            Assert.Matches(new Regex(@"UiLabel #ChartInfo\n"), chart);
        }

        [Fact]
        public void ChartOfTheHeldRowLoadsItsHistoryAndTurnsFullScreen()
        {
            var screens = HostRun.Run("Tornera", TorneraLogin + @"
hold ORLEN
tap Ui/Toolbar/Table/GotoChart
wait 3
rotate
rotate
quit
");
            string chart = screens.Single(s => s.Command == "wait 3").Screen;
            Assert.Contains("UiButton #Welralin.CommonUi.Controllers.Content.ChartContent: ORLEN", chart);
            Assert.Contains("UiNomChart #Chart", chart);
            // The wait label goes once the history came; no data would show "Brak transakcji".
            Assert.DoesNotContain("#ChartWaiting", chart);
            Assert.Matches(new Regex(@"UiLabel #ChartInfo\n"), chart);
            // Turned to landscape the phone shows the chart full screen, turned back the tab.
            Assert.Matches(new Regex(@"UiBorder #FullscreenChartPlaceholder\n *UiNomChart #FullscreenChart: "), screens.First(s => s.Command == "rotate").Screen);
            Assert.DoesNotContain("#FullscreenChart", screens.Last().Screen);
        }

        [Fact]
        public void NorsavanDetailsOfTheHeldRowShowItsOffersBuyAndSell()
        {
            var screens = HostRun.Run("Norsavan", NorsavanLogin + @"
tap ORLEN
wait 1
tap TableBuy
wait 1
tap MakeOrderClose
tap KGHM
wait 1
tap TableSell#1
wait 1
tap MakeOrderClose
hold TableSell
tap Ui/Toolbar/Table/GotoDetails
wait 1
tap Tab1
tap Tab2
tap Menu
tap MenuAddDetails
type AssetName sap
tap SAP
wait 1
tap Tab3
wait 2
pinch Chart 2
wait 3
quit
");
            // The tapped row shows its best offers, each side with its volume and button.
            Assert.Matches(new Regex(@"UiButton #ORLEN\n(.*\n){3} *UiTurnPage #TablePanels\n *UiContainer #TableOffers\n *UiButton #TableBuy: Kupno\n *UiLabel #TableBuyValue: \d+\.\d\d\n *UiLabel: wol\.\n *UiLabel #TableBuyVolume: \d+\n *UiButton #TableSell: Sprzedaż\n *UiLabel #TableSellValue: \d+\.\d\d\n"),
                screens.First(s => s.Command == "wait 1").Screen);
            string order = screens.Single(s => s.Command == "tap TableBuy").Screen;
            Assert.Contains("UiButton #OrderAsset: ORLEN", order);
            Assert.Contains("UiRadioButton #OrderBuy: (o) Kupno", order);
            // Sell on a held row opens a sale of the held count.
            string sale = screens.Single(s => s.Command == "tap TableSell#1").Screen;
            Assert.Contains("UiRadioButton #OrderSell: (o) Sprzedaż", sale);
            Assert.Contains("UiEditBox #OrderCount: [100]", sale);
            Assert.Matches(new Regex(@"UiButton #ORLEN\n(.*\n){3} *UiBorder #TableSelected\n"), screens.Single(s => s.Command == "hold TableSell").Screen);
            Assert.Matches(new Regex(@"UiValueLabel #DetailsValue: \d"), screens[screens.FindIndex(s => s.Command == "tap Ui/Toolbar/Table/GotoDetails") + 1].Screen);
            string offers = screens.Single(s => s.Command == "tap Tab1").Screen;
            Assert.Contains("UiLabel #AssetName: ORLEN", offers);
            // The book's first two levels a side, from the RSQL stand-in's market.
            Assert.Matches(new Regex(@"#OfferBuyVolume1: +\d+\n *UiValueLabel #OfferBuy1: \d+\.\d\d\n *UiValueLabel #OfferBuyVolume2: +\d+\n *UiValueLabel #OfferBuy2: \d"), offers);
            Assert.Matches(new Regex(@"#OfferSell2: \d+\.\d\d\n *UiValueLabel #OfferSellVolume2: +\d"), offers);
            Assert.Contains("UiButton #DetailsBuy: Kup", offers);
            Assert.Contains("UiButton #DetailsSell: Sprzedaj", offers);
            Assert.Matches(new Regex(@"UiListBox #TransactionsPage\n *UiLabel: \d\d:\d\d:\d\d\n *UiLabel: \d+\.\d\d\n *UiLabel: \d[\d ]*\n *UiLabel: \d\d:\d\d:\d\d\n"), screens.Single(s => s.Command == "tap Tab2").Screen);
            // Zoomed in, SAP's tick chart keeps the points in view while the feed's trades add points.
            var zoomed = Regex.Match(screens.Single(s => s.Command == "pinch Chart 2").Screen, @"UiNomChart #Chart: Linear, Tik, (\d+) of (\d+) points");
            var traded = Regex.Match(screens.Last().Screen, @"UiNomChart #Chart: Linear, Tik, (\d+) of (\d+) points");
            Assert.True(zoomed.Success && traded.Groups[1].Value == zoomed.Groups[1].Value
                && int.Parse(traded.Groups[2].Value) > int.Parse(zoomed.Groups[2].Value), zoomed.Value + " / " + traded.Value);
        }
    }
}

using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welralin.Tests.Host
{
    // Norsavan orders panel on the stand-in servers: a resting limit buy of KGHM with a deferred
    // payment (OTP) is modified from the review (OrderChange), keeping the OTP that Tallelio
    // reports, and, once cancelled, sent again from the archive (NewOrder); an executed buy shows
    // on the transactions page (filtered by its instrument, with the summary) and in the orders
    // history (after a direction and a start date filter are accepted, then an instrument); the
    // outlook page lists the broker's outlook news, and the older on "more"; the history of past
    // days pages on "more" without repeats.
    [Collection("Host")]
    public class NorsavanOrdersTests
    {
        const string Buy = HostRun.NorsavanLogin + @"tap Menu
tap MenuMakeOrder
type AssetName KGHM
tap OrderAssetItem
wait 2
tap OrderBuy
wait 1
type OrderCount 10
type OrderLimit {0}
tap OrderProcess
wait 2
tap SummarySend
wait 2
tap MessageBoxOk
tap Menu
tap MenuOrders
wait 1
tap OrdersShowAll
wait 1
";

        static string Run(int limit, string script)
        {
            return HostRun.Run("Norsavan", string.Format(Buy, limit) + script + "quit\n").Last().Screen;
        }

        [Fact]
        public void RestingOrderIsModifiedWithANewLimit()
        {
            var screens = HostRun.Run("Norsavan", string.Format(Buy, 100).Replace("tap OrderProcess", "tap OrderOtp\ntap Secure\ntap OrderProcess") + @"
tap OrderModify
wait 2
type OrderLimit 95
tap OrderModifyProcess
wait 2
tap SummarySend
wait 2
quit
");
            Assert.Contains("UiLabel #SummaryOtp: OTP z zabezpieczeniem", screens[screens.FindIndex(s => s.Command == "tap OrderProcess") + 1].Screen);
            string summary = screens[screens.FindIndex(s => s.Command == "tap OrderModifyProcess") + 1].Screen;
            Assert.Contains("UiLabel #SummaryHeader: Modyfikacja zlecenia", summary);
            Assert.Matches(new Regex(@"UiLabel #SummaryLimit: 95.00\n *UiLabel #SummaryUnit: pln\n"), summary);
            Assert.Contains("UiLabel #SummaryOtp: OTP z zabezpieczeniem", summary);
            string screen = screens.Last().Screen;
            Assert.Matches(new Regex(@"UiLabel #MessageBoxText: Zlecenie \d+ zostało zmodyfikowane\."), screen);
            Assert.Matches(new Regex(@"UiListBox #ActiveOrders\n *UiLabel: KGHM POLSKA MIEDZ\n *UiLabel: Kupno\n *UiLabel: \d+\n *UiLabel: 10\n *UiLabel: 95.00\n *UiLabel: Przyjęte"), screen);
        }

        [Fact]
        public void CancelledOrderIsSentAgainFromTheArchive()
        {
            string screen = Run(100, @"
tap OrderCancel
wait 1
tap SummarySend
wait 2
tap MessageBoxOk
tap OrdersArchiveTab
wait 1
tap OrderResend
wait 2
tap OrderProcess
wait 2
tap SummarySend
wait 2
tap MessageBoxOk
tap OrdersActiveTab
wait 1
");
            Assert.Matches(new Regex(@"UiListBox #ActiveOrders\n *UiLabel: KGHM POLSKA MIEDZ\n *UiLabel: Kupno\n *UiLabel: 1000000002\n *UiLabel: 10\n *UiLabel: 100.00\n *UiLabel: Przyjęte"), screen);
        }

        [Fact]
        public void ExecutedOrderIsListedInTheTransactions()
        {
            var screens = HostRun.Run("Norsavan", string.Format(Buy, 200) + "tap OrdersTabTransactions\nwait 2\ntap TransactionsFilter\ntap Instrument\nwait 1\ntap KGHM\n"
                + "tap Strona\ntap NoSide\ntap TransactionsFilterAccept\nwait 2\nquit\n");
            // "Dowolna" is the side -1 (named NoSide), the transactions' any side: a choice closes the list.
            Assert.DoesNotContain("#ChooseList", screens.Single(s => s.Command == "tap NoSide").Screen);
            // Filtered by the instrument and any side, the summary of its one buy: its value,
            // commission and price.
            string screen = screens.Last().Screen;
            Assert.Matches(new Regex(@"UiListBox #Transactions\n *UiLabel: KGHM POLSKA MIEDZ\n *UiLabel: Kupno\n *UiLabel: \d+\n *UiValueLabel: 10\n *UiValueLabel: (\d+\.\d\d)\n *UiLabel: Wartość \[PLN\]\n *UiValueLabel: ([\d ]+\.\d\d)\n *UiLabel: Prowizja \[PLN\]\n *UiValueLabel: (\d+\.\d\d)\n"
                + @" *UiLabel: Podsumowanie\n *UiLabel: Kupno\n *UiLabel #TransactionsSummaryBuyValue: \2\n *UiLabel #TransactionsSummaryBuyCommision: \3\n *UiValueLabel #TransactionsSummaryBuyAvgPrice: \1\n"), screen);
        }

        [Fact]
        public void HistoryPagesOnMoreWithoutRepeats()
        {
            var screens = HostRun.Run("Norsavan", Buy.Remove(Buy.IndexOf("tap Menu")) + @"
tap Menu
tap MenuOrders
wait 1
tap OrdersTabHistory
wait 1
tap HistoryDirection
tap Buy
tap HistoryAccept
wait 2
tap HistoryMore
wait 2
quit
");
            string first = screens[screens.FindIndex(s => s.Command == "tap HistoryMore") - 1].Screen;
            Assert.Equal(30, Regex.Matches(first, @"UiLabel: 9000000\d\d").Count);
            Assert.Contains("UiButton #HistoryMore", first);
            var ids = Regex.Matches(screens.Last().Screen, @"UiLabel: 9000000\d\d").Select(m => m.Value).ToList();
            Assert.Equal(32, ids.Distinct().Count());
            Assert.Equal(32, ids.Count);
        }

        [Fact]
        public void OutlookPageListsTheBrokersNewsAndTheOlderOnMore()
        {
            string screen = Run(200, "tap OrdersTabOutlook\nwait 2\ntap OutlookMore\nwait 2\n");
            Assert.Matches(new Regex(@"UiListBox #Outlook\n *UiLabel: [\d:]+\n *UiLabel: Sesja otwarta bez wiekszych zmian\.\n.*\n *UiLabel: [\d:]+\n *UiLabel: Wczoraj WIG20 zyskal 1%\."), screen);
            Assert.DoesNotContain("#OutlookMore", screen);
        }

        [Fact]
        public void HistoryListsTheExecutedBuyOnceAFilterIsAccepted()
        {
            string screen = Run(200, "tap OrdersTabHistory\nwait 1\ntap HistoryDirection\ntap Buy\ntap HistoryDateFrom\ntype DatePicker "
                + System.DateTime.Today.ToString("dd.MM.yyyy") + "\ntap HistoryAccept\nwait 2\ntap HistoryFilter\ntap HistorySymbol\nwait 1\ntap KGHM\ntap HistoryAccept\nwait 2\n");
            Assert.Matches(new Regex(@"#HistoryFilter: .*?KGHM.*?(\d+ \w+ \d{4}) - \1\n"), screen);
            Assert.Matches(new Regex(@"UiListBox #HistoryOrders\n *UiLabel: KGHM POLSKA MIEDZ\n *UiLabel: Kupno\n *UiLabel: \d+\n *UiLabel: 10\n *UiLabel: 200.00\n *UiLabel: Wykonane"), screen);
        }
    }
}

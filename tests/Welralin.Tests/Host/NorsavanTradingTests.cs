using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welralin.Tests.Host
{
    // Norsavan trading on the stand-in servers: Tallelio refuses a wrong password and the login
    // screen shows its refusal; a limit buy of KGHM under the market (so that it rests) is made
    // from the quotes table's held row, confirmed in its summary, accepted by Tallelio and shown
    // in the orders review (a future's form asks for its limit in points); one valid from
    // tomorrow to a chosen day, with an activation limit that its summary shows, waits behind
    // "show all"; a resting order is cancelled from the review and moves to the archive, and its
    // cancellation comes as an outlook toast that opens the outlook;
    // the review filtered by instrument and side lists only the orders that match; a foreign share
    // (AAPL, WAS; its summary names its market and currency) is bought once the foreign-orders
    // application is accepted, and the next order of it asks for none.
    [Collection("Host")]
    public class NorsavanTradingTests
    {
        const string Login = HostRun.NorsavanLogin;

        // An order placed after the session counts for the next one: the review then lists it
        // only after "show all" (the tap is ignored when there is no such button).
        const string BuyAndOpenOrders = Login + @"
hold KGHM
tap Norsavan/Ui/Toolbar/MakeOrderBuy
wait 2
tap OrderBuy
wait 1
type OrderCount 10
type OrderLimit 100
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

        [Fact]
        public void WrongPasswordShowsTheServersRefusal()
        {
            var screens = HostRun.Run("Norsavan", @"
type UserName jan
type Password zle-haslo
tap Login
wait 2
tap MessageBoxButton2
wait 3
quit
");
            string screen = screens.Last().Screen;
            Assert.Contains("UiLabel #MessageBoxCaption: Wiadomość z serwera", screen);
            Assert.Contains("UiLabel #MessageBoxText: Niepoprawny login lub haslo", screen);
            Assert.Contains("UiButton #Login", screen);
            Assert.DoesNotContain("#Working", screen);
        }

        [Fact]
        public void LimitBuyIsConfirmedAcceptedAndListedInTheReview()
        {
            var screens = HostRun.Run("Norsavan", BuyAndOpenOrders + "quit\n");
            string summary = screens[screens.FindIndex(s => s.Command == "tap OrderProcess") + 1].Screen;
            Assert.Contains("UiLabel #SummaryHeader: Potwierdzenie zlecenia", summary);
            Assert.Contains("UiLabel #SummaryCount: 10", summary);
            Assert.Contains("UiLabel #SummaryLimit: 100.00", summary);
            Assert.Contains("UiLabel #MessageBoxText: Zlecenie zostało przyjęte.", screens.Last(s => s.Command == "wait 2").Screen);
            Assert.Matches(new Regex(@"UiListBox #ActiveOrders\n *UiLabel: KGHM POLSKA MIEDZ\n *UiLabel: Kupno\n *UiLabel: \d+\n *UiLabel: 10\n *UiLabel: 100.00\n *UiLabel: Przyjęte\n *UiButton #OrderCancel"), screens.Last().Screen);
            // A future's limit is in points (anna's derivatives account may trade FW20Z2620).
            string future = HostRun.Run("Norsavan", Login.Replace("jan", "anna").Replace("tajne123", "haslo456")
                + "tap MessageBoxButton2\ntap Menu\ntap MenuMakeOrder\ntype AssetName FW20\ntap OrderAssetItem\nwait 2\nquit\n").Last().Screen;
            Assert.Matches(new Regex(@"UiLabel: Limit \[pkt\]\n *UiEditBox #OrderLimit"), future);
        }

        [Fact]
        public void ReviewFilteredByInstrumentAndSideListsOnlyItsOrders()
        {
            string orlen = BuyAndOpenOrders.Substring(BuyAndOpenOrders.IndexOf("tap OrderBuy")).Replace("OrderLimit 100", "OrderLimit 50");
            var screens = HostRun.Run("Norsavan", BuyAndOpenOrders + "tap Menu\ntap MenuMakeOrder\ntype AssetName ORLEN\ntap OrderAssetItem\nwait 2\n" + orlen + @"
tap OrdersFilter
tap OrdersSymbol
wait 1
tap KGHM
tap OrdersDirection
tap Buy
tap OrdersAccept
wait 2
quit
");
            Assert.Contains("UiLabel: ORLEN", screens.Single(s => s.Command == "tap OrdersFilter").Screen);
            string screen = screens.Last().Screen;
            Assert.Contains("UiButton #OrdersFilter: K, KGHM, GPW", screen);
            Assert.Matches(new Regex(@"UiListBox #ActiveOrders\n *UiLabel: KGHM POLSKA MIEDZ\n *UiLabel: Kupno\n *UiLabel: \d+\n *UiLabel: 10\n *UiLabel: 100.00"), screen);
            Assert.DoesNotContain("UiLabel: ORLEN", screen);
        }

        [Fact]
        public void ForeignShareIsBoughtAfterTheForeignOrdersApplication()
        {
            const string Aapl = "tap Menu\ntap MenuMakeOrder\ntype AssetName AAPL\ntap OrderAssetItem\nwait 2\n";
            var screens = HostRun.Run("Norsavan", Login + Aapl + "tap MessageBoxButton1\nwait 2\n" + BuyAndOpenOrders.Substring(BuyAndOpenOrders.IndexOf("tap OrderBuy")) + Aapl + "quit\n");
            Assert.Contains("UiLabel #MessageBoxText: **Zlecenia na rynkach zagranicznych**", screens[screens.FindIndex(s => s.Command == "tap OrderAssetItem") + 1].Screen);
            string summary = screens[screens.FindIndex(s => s.Command == "tap OrderProcess") + 1].Screen;
            Assert.Contains("UiLabel #SummaryName: AAPL", summary);
            Assert.Contains("UiLabel #SummaryNameSuffix: (NSQ-USD US0378331005)", summary);
            Assert.Contains("UiLabel #SummaryUnit: usd", summary);
            Assert.Matches(new Regex(@"UiListBox #ActiveOrders\n *UiLabel: AAPL\n *UiLabel: Kupno\n *UiLabel: \d+\n *UiLabel: 10\n *UiLabel: 100.00\n *UiLabel: Przyjęte"), screens.Single(s => s.Command == "tap OrdersShowAll").Screen);
            Assert.Contains("UiButton #OrderAsset: AAPL", screens.Last().Screen);
            Assert.DoesNotContain("UiLabel #MessageBoxText: **Zlecenia na rynkach zagranicznych**", screens.Last().Screen);
        }

        [Fact]
        public void OrderFromTomorrowToAChosenDayWaitsBehindShowAll()
        {
            var screens = HostRun.Run("Norsavan", BuyAndOpenOrders.Replace("tap OrderProcess", $@"tap OrderValidity
tap ToDay
tap OrderFrom
type DatePicker {System.DateTime.Today.AddDays(1):dd.MM.yyyy}
tap OrderTo
type DatePicker {System.DateTime.Today.AddDays(2):dd.MM.yyyy}
tap OrderProcess").Replace("OrderLimit 100", "OrderLimit 145\ntype OrderLimitAct 140") + "quit\n");
            string summary = screens[screens.FindIndex(s => s.Command == "tap OrderProcess") + 1].Screen;
            Assert.Matches(new Regex(@"UiLabel #SummaryLimit: 145.00\n *UiLabel #SummaryUnit: pln\n *UiLabel #SummaryLimitAct: 140.00\n *UiLabel #SummaryValidity: do \d+ \w+ \d{4}"), summary);
            Assert.Matches(new Regex(@"UiListBox #ActiveOrders\n *UiButton #OrdersShowAll"), screens.Single(s => s.Command == "tap MenuOrders").Screen);
            Assert.Matches(new Regex(@"UiListBox #ActiveOrders\n *UiLabel: KGHM POLSKA MIEDZ\n *UiLabel: Kupno\n *UiLabel: \d+\n *UiLabel: 10\n *UiLabel: 145.00"), screens.Last().Screen);
        }

        [Fact]
        public void RestingOrderIsCancelledAndArchived()
        {
            var runs = HostRun.Restarted("Norsavan", BuyAndOpenOrders + @"
tap OrderCancel
wait 1
tap SummarySend
wait 2
tap MessageBoxOk
tap OrdersArchiveTab
wait 1
doubletap NotificationOutlook
wait 1
quit
", Login + "tap Menu\ntap MenuOrders\nwait 1\ntap OrdersTabOutlook\nwait 2\nquit\n");
            var screens = runs[0];
            string summary = screens.First(s => s.Command == "tap OrderCancel").Screen;
            Assert.Contains("UiLabel #SummaryHeader: Anulowanie zlecenia", summary);
            Assert.Contains("UiLabel #SummaryValidity: Na sesję", summary);
            Assert.Matches(new Regex(@"UiLabel #MessageBoxText: Zlecenie \d+ zostało anulowane\."), screens.Last(s => s.Command == "wait 2").Screen);
            string archive = screens.Single(s => s.Command == "tap OrdersArchiveTab").Screen;
            Assert.Matches(new Regex(@"UiNotificationClassView #NotificationOutlook\n *UiLabel: Zlecenie KGHM na 10 szt. zostalo anulowane.\n"), archive);
            Assert.DoesNotContain("#OrderCancel", archive);
            Assert.Matches(new Regex(@"UiListBox #ArchiveOrders\n *UiLabel: KGHM POLSKA MIEDZ\n *UiLabel: Kupno\n *UiLabel: \d+\n *UiLabel: 10\n *UiLabel: 100.00\n *UiLabel: Anulowane"), archive);
            Assert.Contains("UiLabel: Zlecenie KGHM na 10 szt. zostalo anulowane.", screens.Last().Screen);
            // The outlook still lists it after a restart.
            Assert.Contains("UiLabel: Zlecenie KGHM na 10 szt. zostalo anulowane.", runs[1].Last().Screen);
        }
    }
}

using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welralin.Tests.Host
{
    // Norsavan jobs on the stand-in servers: a DDM+ Stop order (buy KGHM with an activation
    // limit) made from the details toolbar through the wizard's pages, confirmed in its summary
    // and accepted by Tallelio, then a trailing stop with a limit (sell KGHM) that the market
    // triggers and fills, and a Stop order of FW20Z2620 on jan's shares account, which Tallelio
    // refuses; an ORO order's second order (the order types Tallelio allows in
    // conditional legs) and its summary; an OCO order, from the main menu, whose main buy fills,
    // whose stop loss triggers and fills and whose take profit is cancelled; a buy that trades at
    // once comes back as an execution notice, a toast over the main screen that a swipe brings in
    // and another takes away; the next one, brought in by a double tap, opens the orders outlook
    // on a second; a one-time offer alert met at once is one alert toast; a message to the broker,
    // sent from the page the main menu opens, is answered by a help-desk toast that opens the
    // messages centre.
    [Collection("Host")]
    public class NorsavanDdmAndNotificationsTests
    {
        const string Login = HostRun.NorsavanLogin;

        // The DDM+ wizard opened from KGHM's details toolbar.
        const string OpenDdm = Login + @"
tap Menu
tap MenuAddDetails
type AssetName kghm
tap KGHM
wait 1
tap More
tap Norsavan/Ui/Toolbar/MakeOrderDdm
wait 2
";

        // A Stop order from the wizard's first page, with its side, count, limit and activation
        // limit, sent from its summary.
        static string Stop(string side, int count, int limit, int activation) => $@"
tap DdmNext
wait 1
tap Ddm{side}
wait 1
type DdmCount {count}
type DdmLimit {limit}
type DdmLimitAct {activation}
tap DdmNext
wait 1
tap DdmProcess
wait 2
tap SummarySend
wait 2
";

        [Fact]
        public void StopOrderIsAcceptedAndATrailingStopFilled()
        {
            var screens = HostRun.Run("Norsavan", OpenDdm + Stop("Buy", 10, 135, 134) + @"tap MessageBoxOk
tap Menu
tap MenuMakeDdmOrder
type AssetName kghm
tap DdmAssetItem
wait 2
tap ""Trailing stop (kroczący próg aktywacji)""
tap DdmNext
wait 1
tap DdmSell
wait 1
type DdmCount 10
type DdmLimit 120
type DdmLimitAct 0.01
tap DdmNext
wait 1
tap DdmProcess
wait 2
tap SummarySend
wait 5
tap MessageBoxOk
tap Menu
tap MenuOrders
wait 1
tap OrdersArchiveTab
wait 1
tap Menu
tap MenuMakeDdmOrder
type AssetName FW20
tap DdmAssetItem
wait 2
" + Stop("Sell", 1, 2000, 2500) + "quit\n");
            Assert.Contains("UiCheckBox #Stop (zlecenie z limitem aktywacji): [x] Stop (zlecenie z limitem aktywacji)", screens.First(s => s.Command == "wait 2" && s.Screen.Contains("#DdmTypes")).Screen);
            string summary = screens[screens.FindIndex(s => s.Command == "tap DdmProcess") + 1].Screen;
            Assert.Contains("UiLabel #DdmSummaryKind: ZLECENIE Z LIMITEM AKTYWACJI", summary);
            Assert.Contains("**Kupno** KGHM POLSKA MIEDZ, liczba **10**, limit **135.00**, cena aktywacji &nbsp;**134.00**", summary);
            Assert.Matches(new Regex(@"UiLabel: Prowizja\n *UiLabel: [\d.]+\n *UiLabel: pln\n"), summary);
            Assert.Contains("UiLabel #MessageBoxText: Zlecenie zostało przyjęte.", screens[screens.FindIndex(s => s.Command == "tap SummarySend") + 1].Screen);
            Assert.Contains(screens, s => s.Screen.Contains("UiLabel #DdmSummaryKind: KROCZĄCY PRÓG AKTYWACJI"));
            Assert.Matches(new Regex(@"UiListBox #ArchiveOrders\n *UiLabel: KGHM POLSKA MIEDZ\n *UiLabel: Sprzedaż\n *UiLabel: \d+\n *UiLabel: 10\n *UiLabel: \d+\.\d\d\n *UiLabel: Wykonane"), screens[screens.FindIndex(s => s.Command == "tap OrdersArchiveTab") + 1].Screen);
            Assert.Contains("UiLabel #MessageBoxText: Account does not trade the instrument", screens.Last().Screen);
        }

        [Fact]
        public void OroOrderGoesFromItsFirstOrderToTheSecondAndItsSummary()
        {
            // The first order's start date is chosen in the date picker.
            var screens = HostRun.Run("Norsavan", OpenDdm + @"
tap ""ORO (jedno zastępuje drugie)""
tap DdmNext
wait 1
tap DdmBuy
wait 1
type DdmCount 10
type DdmLimit 120
tap DdmNext
tap DdmFrom
type DatePicker " + System.DateTime.Today.ToString("dd.MM.yyyy") + @"
type DdmDetailsLimitAct 121
tap DdmNext
wait 1
type DdmSubLimitAct 119
tap DdmProcess
wait 2
quit
");
            Assert.Contains("UiLabel #DdmTitle: ORO  - zlecenie drugie", screens.Single(s => s.Command == "wait 1" && s.Screen.Contains("#DdmSubLimitAct")).Screen);
            string summary = screens.Last().Screen;
            Assert.Contains("UiLabel #DdmSummaryKind: JEDNO ZASTĘPUJE DRUGIE", summary);
            Assert.Contains("**Sprzedaż**\\n**KGHM POLSKA MIEDZ** &nbsp;liczba **10**, limit", summary);
        }

        [Fact]
        public void OcoOrderFillsItsStopLossAndCancelsItsTakeProfit()
        {
            var screens = HostRun.Run("Norsavan", Login + @"
tap Menu
tap MenuMakeDdmOrder
type AssetName kghm
tap DdmAssetItem
wait 2
tap ""OCO (jedno anuluje drugie)""
tap DdmNext
wait 1
tap DdmBuy
wait 1
type DdmCount 10
type DdmLimit 150
tap DdmNext
wait 1
tap DdmNext
wait 1
type DdmTakeProfit 160
type DdmStopLoss 140
tap DdmProcess
wait 2
tap SummarySend
wait 2
tap MessageBoxOk
wait 2
tap Menu
tap MenuOrders
wait 1
tap OrdersArchiveTab
wait 1
quit
");
            string summary = screens.Single(s => s.Command == "tap DdmProcess").Screen;
            Assert.Contains("UiLabel #DdmSummaryKind: JEDNO ANULUJE DRUGIE", summary);
            Assert.Contains("UiRichView #DdmSummaryText1: **Kupno** KGHM POLSKA MIEDZ, liczba **10**, limit **150.00**, ważne **Na sesję**", summary);
            // The three orders may share one second, so each row is found on its own, by the number
            // that the main order, its take-profit and its stop-loss get in that order.
            string archive = screens.Last().Screen, row = @"UiLabel: KGHM POLSKA MIEDZ\n *UiLabel: {0}\n *UiLabel: {1}\n *UiLabel: 10\n *UiLabel: {2}\n *UiLabel: {3}\n";
            Assert.Matches(string.Format(row, "Kupno", "1000000001", "150.00", "Wykonane"), archive);
            Assert.Matches(string.Format(row, "Sprzedaż", "1000000002", "PKC", "Anulowane"), archive);
            Assert.Matches(string.Format(row, "Sprzedaż", "1000000003", "PKC", "Wykonane"), archive);
        }

        [Fact]
        public void ExecutionShowsAToastThatOpensTheOutlook()
        {
            // A buy of KGHM over its price, which trades at once.
            const string Buy = @"
tap Menu
tap MenuMakeOrder
type AssetName KGHM
tap OrderAssetItem
wait 2
tap OrderBuy
wait 1
type OrderCount 10
type OrderLimit 200
tap OrderProcess
wait 2
tap SummarySend
wait 2
tap MessageBoxOk
wait 1
";
            var screens = HostRun.Run("Norsavan", Login + Buy + @"drag NotificationRealisation -0.6
drag NotificationRealisation -0.6
" + Buy + @"doubletap NotificationRealisation
doubletap NotificationRealisation
wait 1
" + AlertsTests.Alert("BuyOffer", "1000") + @"tap AlertSave
wait 3
quit
");
            // The toast comes in slid aside, its kind on the screen's edge; a swipe to the left
            // brings it in, another one past a quarter of its width takes it away.
            string toast = screens.First(s => s.Command == "tap MessageBoxOk").Screen;
            Assert.Matches(new Regex(@"UiNotificationClassView #NotificationRealisation\n *UiLabel: Realizacja zlecenia\n"), toast);
            Assert.DoesNotContain("#NotificationAsset", toast);
            string swiped = screens.First(s => s.Command == "drag NotificationRealisation -0.6").Screen;
            Assert.Contains("UiLabel #NotificationAsset: KGHM", swiped);
            Assert.Contains("UiLabel #NotificationQuantity: 10", swiped);
            Assert.DoesNotContain("#NotificationRealisation", screens.Last(s => s.Command == "drag NotificationRealisation -0.6").Screen);
            // The next one is brought in and opened by double taps.
            Assert.Contains("UiLabel #NotificationAsset: KGHM", screens.First(s => s.Command == "doubletap NotificationRealisation").Screen);
            string outlook = screens.Last(s => s.Command == "wait 1").Screen;
            Assert.DoesNotContain("#NotificationRealisation", outlook);
            Assert.Contains("UiRadioButton #OrdersTabOutlook: (o) Przegląd", outlook);
            string alert = screens.Last().Screen;
            Assert.Matches(new Regex(@"#Notifications\n *UiNotificationClassView #NotificationAlert\n *UiLabel: Alert cenowy\n(?! *UiLabel #NotificationNumber)"), alert);
        }

        [Fact]
        public void MessageToTheBrokerIsAnsweredInAHelpdeskToastThatOpensTheMessagesCentre()
        {
            var screens = HostRun.Run("Norsavan", Login + @"
tap Menu
tap MenuSendMessage
wait 1
tap SendMessageSend
tap MessageBoxOk
type SendMessageEmail jan@example.com
type SendMessageText Prosze o kontakt
tap SendMessageSend
wait 2
doubletap NotificationHelpdesk
doubletap NotificationHelpdesk
wait 1
quit
");
            Assert.Contains("UiLabel #SendMessageTitle: Wyślij wiadomość do biura", screens.First(s => s.Command == "wait 1").Screen);
            Assert.Contains("UiLabel #MessageBoxText: Niepoprawny argument: email", screens.First(s => s.Command == "tap SendMessageSend").Screen);
            int toast = screens.FindIndex(s => s.Command == "doubletap NotificationHelpdesk");
            Assert.Matches(new Regex(@"UiNotificationClassView #NotificationHelpdesk\n *UiLabel: Wiadomość z biura\n"), screens[toast - 1].Screen);
            Assert.Contains("UiLabel #NotificationMessage: Dziekujemy za wiadomosc \"Prosze o kontakt\". Odpowiemy na adres jan@example.com.", screens[toast].Screen);
            string centre = screens.Last().Screen;
            Assert.DoesNotContain("#NotificationHelpdesk", centre);
            Assert.Contains("UiCheckBox #Message: [ ] Odpowiedz biura", centre);
        }
    }
}

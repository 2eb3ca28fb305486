using System.Linq;
using Xunit;

namespace Welralin.Tests.Host
{
    // Norsavan jobs on the stand-in servers: a DDM+ Stop order (buy KGHM with an activation
    // limit) made from the details toolbar through the wizard's pages, confirmed in its summary
    // and accepted by Tallelio; a buy that trades at once comes back as an execution notice, a
    // toast over the main screen that expands on a tap and opens the orders outlook; a message to
    // the broker, sent from the page the main menu opens, is answered by a help-desk toast that
    // opens the messages centre.
    [Collection("Host")]
    public class NorsavanDdmAndNotificationsTests
    {
        const string Login = @"
type UserName jan
type Password tajne123
tap Login
wait 2
tap MessageBoxButton2
wait 3
";

        [Fact]
        public void StopOrderIsMadeInTheWizardAndAccepted()
        {
            var screens = HostRun.Run("Norsavan", Login + @"
tap Menu
tap MenuAddDetails
type AssetName kghm
tap KGHM
wait 1
tap More
tap [BRAND]/Ui/Toolbar/MakeOrderDdm
wait 2
tap DdmNext
wait 1
tap DdmBuy
wait 1
type DdmCount 10
type DdmLimit 135
type DdmLimitAct 134
tap DdmNext
wait 1
tap DdmProcess
wait 2
tap SummarySend
wait 2
quit
");
            Assert.Contains("UiCheckBox #DdmType: [x] Stop (zlecenie z limitem aktywacji)", screens.First(s => s.Command == "wait 2" && s.Screen.Contains("#DdmTypes")).Screen);
            string summary = screens[screens.FindIndex(s => s.Command == "tap DdmProcess") + 1].Screen;
            Assert.Contains("UiLabel #DdmSummaryKind: ZLECENIE Z LIMITEM AKTYWACJI", summary);
            Assert.Contains("**Kupno** KGHM POLSKA MIEDZ, liczba **10**, limit **135.00**, cena aktywacji &nbsp;**134.00**", summary);
            Assert.Contains("UiLabel #MessageBoxText: Zlecenie zostało przyjęte.", screens.Last().Screen);
        }

        [Fact]
        public void ExecutionShowsAToastThatOpensTheOutlook()
        {
            var screens = HostRun.Run("Norsavan", Login + @"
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
tap NotificationRealisation
tap NotificationOpen
wait 1
quit
");
            string toast = screens.Single(s => s.Command == "tap MessageBoxOk").Screen;
            Assert.Contains("UiCheckBox #NotificationRealisation: [ ] Realizacja zlecenia", toast);
            Assert.Contains("UiLabel #NotificationAsset: KGHM", toast);
            Assert.Contains("UiLabel #NotificationQuantity: 10", toast);
            Assert.DoesNotContain("#NotificationOpen", toast);
            Assert.Contains("UiButton #NotificationOpen: Otwórz", screens.Single(s => s.Command == "tap NotificationRealisation").Screen);
            string outlook = screens.Last().Screen;
            Assert.DoesNotContain("#NotificationRealisation", outlook);
            Assert.Contains("UiRadioButton #OrdersTabOutlook: (o) Przegląd", outlook);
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
tap NotificationHelpdesk
tap NotificationOpen
wait 1
quit
");
            Assert.Contains("UiLabel #SendMessageTitle: Wyślij wiadomość do biura", screens.First(s => s.Command == "wait 1").Screen);
            Assert.Contains("UiLabel #MessageBoxText: Niepoprawny argument: email", screens.First(s => s.Command == "tap SendMessageSend").Screen);
            string toast = screens[screens.FindIndex(s => s.Command == "tap NotificationHelpdesk") - 1].Screen;
            Assert.Contains("UiCheckBox #NotificationHelpdesk: [ ] Wiadomość z biura", toast);
            Assert.Contains("UiLabel #NotificationMessage: Dziekujemy za wiadomosc \"Prosze o kontakt\". Odpowiemy na adres jan@example.com.", toast);
            string centre = screens.Last().Screen;
            Assert.DoesNotContain("#NotificationHelpdesk", centre);
            Assert.Contains("UiCheckBox #Message: [ ] Odpowiedz biura", centre);
        }
    }
}

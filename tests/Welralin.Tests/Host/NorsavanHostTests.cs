using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welralin.Tests.Host
{
    // The Norsavan app on the stand-in servers, as a new user runs it: the login screen refuses an
    // empty password itself; a user of Data/users.json logs in to Tallelio (accepting the
    // stand-in's self-signed certificate in the app's own prompt), then to RSQL and WAS with the
    // tokens Tallelio gave; the main screen shows the quotes and the main menu opens from it.
    [Collection("Host")]
    public class NorsavanHostTests
    {
        [Fact]
        public void UserLogsInThroughTallelioAndOpensTheMenu()
        {
            var screens = HostRun.Run("Norsavan", @"
screen
type UserName jan
tap Login
tap MessageBoxOk
type Password tajne123
tap Login
wait 2
tap MessageBoxButton1
tap MessageBoxOk
tap Login
wait 2
tap MessageBoxButton2
wait 3
tap Menu
quit
");
            Assert.Contains("UiButton #Login", screens[0].Screen);
            Assert.Contains("- hasło (co najmniej 3 znaki)", screens[2].Screen);
            Assert.Contains("UiButton #MessageBoxButton2: Połącz", screens[6].Screen);
            // Refusing the certificate ends the login in the app's message.
            Assert.DoesNotContain("#Working", screens[7].Screen);
            Assert.Contains("UiLabel #MessageBoxCaption: Błąd połączenia", screens[7].Screen);
            string menu = screens.Last().Screen;
            Assert.DoesNotContain("#Login", menu);
            Assert.Matches(new Regex(@"UiLabel: KGHM POLSKA MIEDZ\n *UiValueLabel: \d"), menu);
            Assert.Contains("UiButton #MenuLogout: Wyloguj", menu);
        }

        [Fact]
        public void ChosenServerIsTheOneShown()
        {
            var screens = HostRun.Run("Norsavan", "tap ChooseServer\ntap test.api.broker.example\nquit\n");
            Assert.Contains("UiButton #akcept.api.broker.example: akcept.api.broker.example", screens[0].Screen);
            Assert.Contains("UiButton #ChooseServer: test.api.broker.example", screens[1].Screen);
        }

        // anna may have CBOE quotes (Tallelio's permissions): after the logon the app asks whether
        // to activate them, and the menu's CBOE option sends the application that Tallelio names;
        // accepted, a toast names it too and Tallelio sends the permissions again, so the menu
        // shows CBOE as active when opened anew.
        [Fact]
        public void CboeIsActivatedFromTheQuestionAfterLogon()
        {
            var screens = HostRun.Run("Norsavan", @"
type UserName anna
type Password haslo456
tap Login
wait 2
tap MessageBoxButton2
wait 3
tap MessageBoxButton1
tap CboeCheckBox
wait 1
tap MessageBoxButton1
wait 1
tap MessageBoxOk
tap MenuClose
drag NotificationApplication -0.6
tap Menu
tap MenuCboe
quit
");
            Assert.Contains("UiLabel #MessageBoxText: Czy aktywować notowania CBOE?", screens[5].Screen);
            Assert.Contains("UiCheckBox #CboeCheckBox: [ ] Aktywuj notowania CBOE", screens[6].Screen);
            Assert.Contains("UiLabel #MessageBoxText: **Notowania CBOE w czasie rzeczywistym**\\nWnioskuję o notowania CBOE w czasie rzeczywistym.", screens[8].Screen);
            Assert.Contains("UiLabel #MessageBoxText: Notowania CBOE zostały aktywowane.", screens[10].Screen);
            Assert.Contains("UiLabel #NotificationName: Notowania CBOE w czasie rzeczywistym", screens.Single(s => s.Command == "drag NotificationApplication -0.6").Screen);
            Assert.Contains("UiCheckBox #CboeCheckBox: [x] Notowania CBOE aktywne (disabled)", screens.Last().Screen);
        }
    }
}

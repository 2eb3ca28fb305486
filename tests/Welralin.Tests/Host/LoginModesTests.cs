using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welralin.Tests.Host
{
    // The login modes other than user and password, from the app's start on the stand-in servers:
    // the demo (Tornera: the RSQL server's demo login; Norsavan: the registration form, the four
    // consents, then Tallelio's demo logon, which registers the device and opens a demo account).
    [Collection("Host")]
    public class LoginModesTests
    {
        [Fact]
        public void TorneraDemoLogsInWithoutCredentials()
        {
            var screens = HostRun.Run("Tornera", @"
tap Demo
tap Login
wait 2
quit
");
            Assert.Contains("UiEditBoxEx #UserName: [] (Nazwa użytkownika) (disabled)", screens[0].Screen);
            string main = screens.Last().Screen;
            Assert.DoesNotContain("#Login", main);
            Assert.Matches(new Regex(@"UiLabel: KGHM POLSKA MIEDZ\n *UiValueLabel: \d"), main);
        }

        [Fact]
        public void NorsavanDemoRegistersAfterTheConsentsAndOpensADemoAccount()
        {
            var screens = HostRun.Run("Norsavan", @"
tap Demo
type FirstName Jan
type LastName Nowak
type Email jan@example.pl
type Mobile 600100200
tap Register
tap DisclaimerCheckbox1
tap DisclaimerCheckbox2
tap DisclaimerCheckbox4
tap Agree
tap DisclaimerCheckbox3
tap Agree
wait 2
tap MessageBoxButton2
wait 3
tap Menu
quit
");
            Assert.Contains("UiButton #Register", screens[0].Screen);
            Assert.Contains("UiCheckBox #DisclaimerCheckbox1: [ ] Zapoznałem się z regulaminem.", screens[5].Screen);
            // Agreeing with a consent left out keeps the disclaimer and shows its reminder.
            Assert.Contains("UiImage #DisclaimerReminder3", screens[9].Screen);
            Assert.DoesNotContain("UiImage #DisclaimerReminder1", screens[9].Screen);
            string menu = screens.Last().Screen;
            Assert.DoesNotContain("#DisclaimerView", menu);
            Assert.Matches(new Regex(@"UiCheckBox #MenuAccount: \[.\] Rachunek 99-00-\d{6}"), menu);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welralin.Tests.Host
{
    // The login modes other than user and password, from the app's start on the stand-in servers:
    // the demo (Tornera: the RSQL server's demo login; Norsavan: the registration form, the four
    // consents, then Tallelio's demo logon, which registers the device and opens a demo account),
    // and the fingerprint login.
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
tap Register
tap MessageBoxOk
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
            Assert.Contains("UiLabel #MessageBoxText: Uzupełnij formularz rejestracji:\\n- imię\\n- nazwisko", screens[1].Screen);
            Assert.Contains("UiCheckBox #DisclaimerCheckbox1: [ ] Zapoznałem się z regulaminem.", screens[7].Screen);
            // Agreeing with a consent left out keeps the disclaimer and shows its reminder.
            Assert.Contains("UiImage #DisclaimerReminder3", screens[11].Screen);
            Assert.DoesNotContain("UiImage #DisclaimerReminder1", screens[11].Screen);
            string menu = screens.Last().Screen;
            Assert.DoesNotContain("#DisclaimerView", menu);
            Assert.Matches(new Regex(@"UiCheckBox #MenuAccount: \[.\] Rachunek 99-00-\d{6}"), menu);
        }

        // The scripts one after another on a phone with an enrolled finger, each run a restart of
        // the app on the storage of the one before (the key store's keys, Tallelio's state).
        static List<List<(string Command, string Screen)>> RunWithFinger(string brand, params string[] scripts)
        {
            try
            {
                Environment.SetEnvironmentVariable("WELRALIN_HOST_FINGERPRINT", "1");
                return HostRun.Restarted(brand, scripts);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELRALIN_HOST_FINGERPRINT", null);
            }
        }

        // On a phone with an enrolled finger: the menu's security option turns fingerprint login on
        // after the password is confirmed; after a restart (the key store keeps its keys) the login
        // page waits for the finger (a wrong one is refused, the enrolled one logs in); the option
        // then turns it off.
        [Fact]
        public void TorneraUserTurnsOnFingerprintLogsInWithItAfterARestartAndTurnsItOff()
        {
            var runs = RunWithFinger("Tornera", HostRun.TorneraLogin + @"tap Menu
tap MenuSecurity
tap SecurityBiometric
type AuthorizationPassword tajne123
tap AuthorizationLogin
wait 1
quit
", @"
wait 1
finger wrong
finger ok
wait 2
tap Menu
tap MenuSecurity
tap SecurityBiometric
wait 1
quit
");
            var (first, screens) = (runs[0], runs[1]);
            Assert.Contains("UiContainer #AuthorizarionBox", first[7].Screen);
            Assert.Contains("UiContainer #BiometricPage", screens[1].Screen);
            Assert.Contains("UiLabel #MessageBoxText: Nie rozpoznano", screens[1].Screen);
            Assert.Matches(new Regex(@"UiLabel: KGHM POLSKA MIEDZ\n *UiValueLabel: \d"), screens[3].Screen);
            Assert.DoesNotContain("#BiometricPage", screens[3].Screen);
            string last = screens.Last().Screen;
            Assert.Contains("UiCheckBox #SecurityBiometric: [ ] odcisk palca", last);
            Assert.Contains("Logowanie odciskiem palca zostało wyłączone.", last);
        }

        // Norsavan: the security option asks for the password (an empty one is refused), then
        // Tallelio confirms the fingerprint logon, which it accepts from then on, after a restart
        // too; after logging out, and after the restart, a wrong finger is refused and the
        // enrolled one logs in; turned off, Tallelio confirms that too.
        [Fact]
        public void NorsavanUserTurnsOnFingerprintLogsInWithItAfterARestartAndTurnsItOff()
        {
            const string Finger = @"finger wrong
tap MessageBoxOk
finger ok
wait 2
tap MessageBoxButton2
wait 3
";
            var runs = RunWithFinger("Norsavan", HostRun.NorsavanLogin + @"tap MessageBoxButton2
tap Menu
tap MenuSecurity
tap SecurityBiometric
tap AuthorizationLogin
tap MessageBoxOk
type AuthorizationPassword tajne123
tap AuthorizationLogin
wait 1
tap MenuLogout
wait 1
" + Finger + "quit\n", "\nwait 1\n" + Finger + @"tap Menu
tap MenuSecurity
tap SecurityBiometric
wait 1
quit
");
            var (first, screens) = (runs[0], runs[1]);
            Assert.Contains("UiLabel #SecurityInfo: Logowanie biometryczne zapisuje dane", first[8].Screen);
            Assert.Contains("UiLabel #MessageBoxText: Uzupełnij formularz logowania:\\n- hasło", first[10].Screen);
            Assert.Contains("UiCheckBox #SecurityBiometric: [x] odcisk palca", first[14].Screen);
            Assert.Contains("UiContainer #BiometricPage", first[15].Screen);
            Assert.Contains("UiLabel #MessageBoxText: Nie rozpoznano", first[17].Screen);
            Assert.Contains("UiButton #MessageBoxButton2: Połącz", first[19].Screen);
            Assert.Matches(new Regex(@"UiLabel: KGHM POLSKA MIEDZ\n *UiValueLabel: \d"), first[22].Screen);
            Assert.Contains("UiContainer #BiometricPage", screens[0].Screen);
            Assert.Contains("UiLabel #MessageBoxText: Nie rozpoznano", screens[1].Screen);
            Assert.Matches(new Regex(@"UiLabel: KGHM POLSKA MIEDZ\n *UiValueLabel: \d"), screens[6].Screen);
            string last = screens.Last().Screen;
            Assert.Contains("UiCheckBox #SecurityBiometric: [ ] odcisk palca", last);
            Assert.Contains("Logowanie odciskiem palca zostało wyłączone.", last);
        }
    }
}

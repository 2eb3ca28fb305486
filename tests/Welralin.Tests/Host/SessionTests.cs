using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Welralin.Tests.Host
{
    // Access, session and settings as a user runs them: saved credentials, the connection status
    // page, disconnecting, leaving the app and coming back, the display settings in the menu and
    // closing the app.
    [Collection("Host")]
    public class SessionTests
    {
        const string TorneraLogin = "type Group demo\ntype UserName jan\ntype Password tajne123\n";

        [Fact]
        public void TorneraLogsInAtStartWithRememberedCredentials()
        {
            string storage = Path.Combine(Path.GetTempPath(), "welralin-session-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("WELRALIN_HOST_STORAGE", storage);
            try
            {
                // The instrument added to the table is kept after the app is left and started again.
                HostRun.Run("Tornera", TorneraLogin + "tap Remember\ntap Login\nwait 2\ntap More\ntap Ui/Toolbar/Table/AssetAdd\ntype AssetName fw\ntap FW20Z2620\ntap ChooseAssetClose\nquit\n");
                // On a phone with a fingerprint, the automatic login asks to turn fingerprint login on.
                Environment.SetEnvironmentVariable("WELRALIN_HOST_FINGERPRINT", "1");
                string start = HostRun.Run("Tornera", "wait 2\nquit\n").Last().Screen;
                Assert.DoesNotContain("#Login", start);
                Assert.Contains("UiLabel: KGHM POLSKA MIEDZ", start);
                Assert.Contains("UiLabel: FW20Z2620", start);
                Assert.Contains("UiLabel #MessageBoxText: Czy włączyć logowanie odciskiem palca?", start);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELRALIN_HOST_STORAGE", null);
                Environment.SetEnvironmentVariable("WELRALIN_HOST_FINGERPRINT", null);
                try { Directory.Delete(storage, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void NorsavanStatusShowsEveryLinkUpAndReconnects()
        {
            var screens = HostRun.Run("Norsavan", HostRun.NorsavanLogin + @"tap Menu
tap MenuConnectionStatus
background
foreground
wait 3
tap StatusConnect
wait 4
quit
");
            string status = screens[7].Screen;
            Assert.Contains("UiLabel #RsqlStatus: Połączony\nUiLabel #RsqlGreen", status);
            Assert.Contains("UiLabel #BosStatus: Zalogowany\nUiLabel #BosGreen", status);
            Assert.Contains("UiLabel #WasStatus: Połączony\nUiLabel #WasGreen", status);
            Assert.Contains("UiButton #StatusClose", status);
            // Leaving the app logs out silently; coming back connects again.
            Assert.DoesNotContain("#StatusClose", screens[9].Screen);
            Assert.Contains("UiLabel #BosStatus: Zalogowany", screens[10].Screen);
            Assert.Contains("UiButton #StatusClose", screens[10].Screen);
            Assert.Contains("UiLabel #BosStatus: Rozłączony", screens[11].Screen);
            Assert.DoesNotContain("#StatusClose", screens[11].Screen);
            Assert.Contains("UiLabel #BosStatus: Zalogowany", screens[12].Screen);
            Assert.Contains("UiButton #StatusClose", screens[12].Screen);
        }

        // The RSQL server sends a user's notices after each login: one is shown once a notice id,
        // and one telling of a logout ends the session, at each login.
        [Fact]
        public void ServerNoticeShowsOnceAndALogoutNoticeEndsTheSession()
        {
            const string Ewa = "type Group demo\ntype UserName ewa\ntype Password haslo789\ntap Login\nwait 2\n";
            var screens = HostRun.Run("Tornera", Ewa + "tap MessageBoxOk\ntap Menu\ntap MenuConnection\n" + Ewa + "quit\n");
            Assert.Contains("UiLabel #MessageBoxText: W sobotę od 6:00 do 8:00 przerwa techniczna serwera notowań.", screens[4].Screen);
            Assert.DoesNotContain("#MessageBox", screens.Last().Screen);
            Assert.Contains("UiLabel: KGHM POLSKA MIEDZ", screens.Last().Screen);
            var tornera = HostRun.Run("Tornera", "type Group demo\ntype UserName piotr\ntype Password haslo321\ntap Login\nwait 2\ntap MessageBoxOk\n"
                + "type Password haslo321\ntap Login\nwait 2\nquit\n");
            foreach (string ended in tornera.Where(s => s.Command == "wait 2").Select(s => s.Screen))
            {
                Assert.Contains("UiLabel #MessageBoxText: Zostałeś wylogowany Hasło wymaga zmiany w serwisie.", ended);
                Assert.Contains("UiButton #Login", ended);
            }
            // In Norsavan the notice comes while the login still waits for WAS: the session ends
            // on the login page, where he logs in again and is logged out again, and then another
            // user logs in.
            const string Piotr = "type Password haslo321\ntap Login\nwait 2\ntap MessageBoxButton2\nwait 3\ntap MessageBoxOk\n";
            var norsavan = HostRun.Run("Norsavan", "type UserName piotr\n" + Piotr + Piotr + HostRun.NorsavanLogin + "quit\n");
            foreach (string logout in norsavan.Where(s => s.Command == "wait 3").Take(2).Select(s => s.Screen))
            {
                Assert.Contains("UiLabel #MessageBoxText: Zostałeś wylogowany Hasło wymaga zmiany w serwisie.", logout);
                Assert.Contains("UiEditBoxEx #UserName: [piotr]", logout);
            }
            Assert.Contains("UiButton #Menu", norsavan.Last().Screen);
            Assert.Contains("UiLabel: KGHM POLSKA MIEDZ", norsavan.Last().Screen);
        }

        [Fact]
        public void TorneraDisconnectShowsTheLoginAgain()
        {
            // The status page from the menu; then a wrong quotes address in the hidden server menu
            // (six quick taps) makes the next login end in the app's message.
            var screens = HostRun.Run("Tornera", TorneraLogin + "tap Login\nwait 2\ntap Menu\ntap MenuConnectionStatus\ntap StatusClose\ntap Menu\n"
                + string.Concat(Enumerable.Repeat("tap MenuStocksQuotes\n", 7)) + "type SecretIPMain 127.0.0.2\ntap SecretIPApply\ntap MenuConnection\n"
                + "type Password tajne123\ntap Login\nwait 3\nquit\n");
            Assert.Contains("UiButton #MenuConnection: Rozłącz", screens[5].Screen);
            // The status shows the connection's state in its colour and the time of the last message.
            Assert.Matches(@"UiLabel #RsqlLabel: Notowania\nUiProviderStatus #RsqlStatus: Połączony \(#2eb82e\) \d\d:\d\d:\d\d\nUiButton #StatusClose", screens[6].Screen);
            Assert.DoesNotContain("#RsqlStatus", screens[7].Screen);
            string login = screens.Single(s => s.Command == "tap MenuConnection").Screen;
            Assert.Contains("UiButton #Login", login);
            Assert.DoesNotContain("KGHM", login);
            string refused = screens.Last().Screen;
            Assert.DoesNotContain("#Working", refused);
            Assert.Contains("Nie udało się połączyć z serwerem notowań.", refused);
        }

        [Fact]
        public void DisplaySettingsChangeAndResetToDefaults()
        {
            var screens = HostRun.Run("Tornera", TorneraLogin + @"tap Login
wait 2
tap Menu
tap MenuLongNames
tap MenuContinuousHighlight
tap MenuTheme
tap ThemeWhite
tap MenuResetDefaults
tap MessageBoxButton1
tap Menu
tap MenuTheme
quit
");
            Assert.Contains("UiLabel: PKOBP", screens[6].Screen);
            Assert.Contains("Platform: DisableLock True", screens[7].Screen);
            Assert.Contains("UiRadioButton #ThemeWhite: (o) Jasny", screens[9].Screen);
            string reset = screens.Last().Screen;
            Assert.Contains("UiLabel: PKO BANK POLSKI", reset);
            Assert.Contains("UiCheckBox #MenuLongNames: [x] Długie nazwy", reset);
            Assert.Contains("UiCheckBox #MenuContinuousHighlight: [ ]", reset);
            Assert.Contains("UiRadioButton #ThemeBlue: (o) Niebieski", reset);
        }

        [Fact]
        public void BackOnTheMainScreenClosesTheApp()
        {
            var screens = HostRun.Run("Tornera", TorneraLogin + "tap Login\nwait 2\nback\nscreen\nquit\n");
            Assert.Contains("UiButton #Menu", screens[4].Screen);
            Assert.Equal("back", screens.Last().Command);
        }
    }
}

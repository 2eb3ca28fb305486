using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Welralin.Tests.Host
{
    // The workspace and the settings in the menu as a user runs them: tabs added from the empty
    // tab, cut, pasted, locked (its menu then can't move it) and removed through the tab toolbar
    // and kept across a restart; the alerts cloud account (e-mail, phone confirmed with the code
    // sent by SMS, default channels); own instruments from the positions in the quotes table; the
    // order defaults; the help page and video tutorial.
    [Collection("Host")]
    public class WorkspaceAndSettingsTests
    {
        const string NorsavanLogin = HostRun.NorsavanLogin;
        const string TorneraLogin = HostRun.TorneraLogin;
        const string TableTab = "Welralin.CommonUi.TableContent";
        const string AlertsTab = "Welralin.CommonUi.Panels.AlertsManagerContent";

        static string Tabs(string screen) => Regex.Match(screen, @"UiListBox #Tabs\n((?: {8}UiButton.*\n)*)").Groups[1].Value;

        [Fact]
        public void TabsAreAddedMovedLockedAndKeptAcrossARestart()
        {
            string storage = Path.Combine(Path.GetTempPath(), "welralin-tabs-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("WELRALIN_HOST_STORAGE", storage);
            try
            {
                var first = HostRun.Run("Norsavan", NorsavanLogin + $@"
tap More
tap Ui/Toolbar/Tab/Add
tap AddAlertsManager
tap More
tap Ui/Toolbar/Tab/Cut
tap {TableTab}
tap More
tap Ui/Toolbar/Tab/Paste
tap More
tap Ui/Toolbar/Tab/Lock
quit
");
                Assert.Contains("UiButton #AddAlertsManager: Dodaj alerty", first.Single(s => s.Command == "tap Ui/Toolbar/Tab/Add").Screen);
                Assert.Matches($"^ *UiButton #{TableTab}: Notowania\n *UiButton #{AlertsTab}: Alerty\n", Tabs(first.Single(s => s.Command == "tap AddAlertsManager").Screen));

                // The locked tab's menu, held, can't remove or move it; the other tab's can.
                var second = HostRun.Run("Norsavan", NorsavanLogin + $"hold {TableTab}\nback\nhold {AlertsTab}\nback\n"
                    + "tap More\ntap Ui/Toolbar/Tab/Unlock\ntap More\ntap Ui/Toolbar/Tab/Delete\nquit\n");
                Assert.Contains("UiButton #TabCut: Przenieś\n", second.Single(s => s.Command == $"hold {TableTab}").Screen);
                Assert.Matches("UiButton #TabRemove: Usuń \\(disabled\\)\n *UiButton #TabCut: Przenieś \\(disabled\\)", second.Single(s => s.Command == $"hold {AlertsTab}").Screen);
                string restarted = second.First(s => s.Command == "tap More").Screen;
                Assert.Matches($"^ *UiButton #{AlertsTab}: Alerty\n *UiButton #{TableTab}: Notowania\n", Tabs(restarted));
                Assert.Contains("UiButton #Ui/Toolbar/Tab/Delete: Usuń (disabled)", restarted);
                Assert.Contains("UiButton #Ui/Toolbar/Tab/Unlock: Odblokuj", restarted);
                string removed = Tabs(second.Last().Screen);
                Assert.DoesNotContain(AlertsTab, removed);
                Assert.Contains(TableTab, removed);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELRALIN_HOST_STORAGE", null);
                try { Directory.Delete(storage, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void AlertSettingsSetTheEmailAndPhoneConfirmedBySmsAndTheChannels()
        {
            // The mail sink keeps the mails in the app's storage folder.
            string storage = Path.Combine(Path.GetTempPath(), "welralin-mail-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("WELRALIN_HOST_STORAGE", storage);
            List<(string Command, string Screen)> screens;
            try
            {
                screens = RunReadingSms("Tornera", TorneraLogin + @"tap Menu
tap MenuAlertsOptions
wait 2
type AlertsSettingsEmail jan@example.com
type AlertsSettingsPhone 600100200
tap AlertsSettingsSave
wait 2
", code =>
                {
                    // The e-mail is confirmed by opening the link the alerts cloud mailed to it.
                    var mails = Directory.Exists(storage) ? Directory.GetFiles(storage, "*.eml", SearchOption.AllDirectories) : new string[0];
                    Match link = Regex.Match(string.Concat(mails.Select(File.ReadAllText)), @"http://\S+/confirm/\w+");
                    if (link.Success) new System.Net.Http.HttpClient().GetAsync(link.Value).Wait();
                    return $@"tap MessageBoxOk
type AlertsSettingsToken {code}
wait 2
tap MessageBoxOk
tap AlertsSettingsSms
tap AlertsSettingsEmailOn
tap AlertsSettingsSave
wait 2
quit
";
                });
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELRALIN_HOST_STORAGE", null);
                try { Directory.Delete(storage, true); } catch (IOException) { }
            }
            string saved = screens.Last().Screen;
            Assert.Contains("Zapisano nowy adres e-mail. Potwierdź go linkiem wysłanym na ten adres.\\nZapisano nowy numer telefonu. Wpisz kod z SMS.", screens[11].Screen);
            Assert.Contains("UiEditBox #AlertsSettingsToken: [] (Kod z SMS)", screens[11].Screen);
            string confirmed = screens.Single(s => s.Command.StartsWith("type AlertsSettingsToken")).Screen;
            Assert.Contains("UiLabel #MessageBoxText: Numer telefonu został potwierdzony.", confirmed);
            Assert.Contains("UiCheckBox #AlertsSettingsSms: [ ] SMS", confirmed);
            Assert.Contains("UiEditBox #AlertsSettingsEmail: [jan@example.com]", confirmed);
            Assert.Contains("UiLabel #MessageBoxText: Zapisano domyślne sposoby powiadomienia.", saved);
            Assert.Contains("UiCheckBox #AlertsSettingsSms: [x] SMS", saved);
            Assert.Contains("UiCheckBox #AlertsSettingsEmailOn: [x] E-mail", saved);
        }

        [Fact]
        public void MyInstrumentsFromPositionsFollowTheMenuSwitch()
        {
            // jan holds KGHM (Data/users.json): it is his own instrument in the table and cannot be
            // removed. A row of the default table stays when it is no longer his own.
            var screens = HostRun.Run("Norsavan", NorsavanLogin + "tap More\ntap Menu\ntap MenuSyncMyInstruments\ntap MenuSyncMyInstruments\nquit\n");
            Assert.Contains("UiButton #Ui/Toolbar/Table/AssetDelete: Usuń (disabled)", screens[6].Screen);
            Assert.Contains("UiCheckBox #MenuSyncMyInstruments: [x]", screens[7].Screen);
            Assert.Contains("UiImage #TableOwned", screens[7].Screen);
            Assert.DoesNotContain("#TableOwned", screens[8].Screen);
            Assert.Contains("UiLabel: KGHM POLSKA MIEDZ", screens[8].Screen);
            Assert.Contains("UiImage #TableOwned", screens[9].Screen);
        }

        [Fact]
        public void OrderDefaultsAreKeptAcrossARestart()
        {
            string storage = Path.Combine(Path.GetTempPath(), "welralin-orders-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("WELRALIN_HOST_STORAGE", storage);
            try
            {
                // An amount over 9 999 999 is refused by the app's own check.
                var first = HostRun.Run("Norsavan", NorsavanLogin + "tap Menu\ntap MenuBrokerOptions\ntap MenuOrderOptions\ntap ShareOrderValue1\n"
                    + "type OrderShareAmount 12500\ntype OrderShareAmount 12000000\nquit\n");
                Assert.Contains("UiEditBox #OrderShareAmount: [] (disabled)", first[8].Screen);
                Assert.Contains("UiEditBox #OrderShareAmount: [12500]", first.Last().Screen);
                // anna has a multi-currency account, so the currency template is offered; then the
                // account balance sets the count of a new buy order.
                var second = HostRun.Run("Norsavan", NorsavanLogin.Replace("jan", "anna").Replace("tajne123", "haslo456")
                    + "tap MessageBoxButton2\ntap Menu\ntap MenuBrokerOptions\ntap MenuOrderOptions\ntap ShareOrderValue0\ntap MenuOrderCurrencyOptions\n"
                    + "tap OrderCurrencyXET\ntap ISOCode978\ntap MenuMakeOrder\ntype AssetName KGHM\ntap OrderAssetItem\nwait 2\ntap OrderBuy\nwait 2\nquit\n");
                string restarted = second.Single(s => s.Command == "tap MenuOrderOptions").Screen;
                Assert.Contains("UiRadioButton #ShareOrderValue1: (o) Kwota", restarted);
                Assert.Contains("UiEditBox #OrderShareAmount: [12500]", restarted);
                Assert.Contains("UiButton #OrderCurrencyXET: EUR", second.Single(s => s.Command == "tap ISOCode978").Screen);
                Assert.Matches(new Regex(@"UiEditBox #OrderCount: \[[1-9]\d*\]"), second.Last().Screen);
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELRALIN_HOST_STORAGE", null);
                try { Directory.Delete(storage, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void HelpOpensTheHelpPageAndTheVideoTutorial()
        {
            var screens = HostRun.Run("Tornera", "tap LoginHelp\ntap LoginVideoTutorial\n" + TorneraLogin
                + "tap Menu\ntap MenuHelp\ntap Menu\ntap MenuNewAlert\ntype AssetName KGHM\nwait 2\ntap AlertKind\ntap ChooseHelp\nquit\n");
            const string page = "Platform: OpenWebsite http://help.example/pomoc/welralin.2/help/index.html";
            Assert.Contains(page, screens[0].Screen);
            Assert.Contains("Platform: PlayVideo http://media.example/help/tutorial/nom3max.mp4", screens[1].Screen);
            Assert.Contains(page, screens.Single(s => s.Command == "tap MenuHelp").Screen);
            // The help row of the alert type chooser opens the page on the event types.
            Assert.Contains("Platform: OpenWebsite http://help.example/pomoc/welralin.2/help/typy_zdarzen.html", screens.Last().Screen);
        }

        // Runs the host as HostRun does, but the script's rest is written only once the alerts
        // cloud has sent its SMS code (to standard error), as the phone's user would read it.
        static List<(string Command, string Screen)> RunReadingSms(string brand, string script, Func<string, string> rest)
        {
            var bin = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            string host = Path.GetFullPath(Path.Combine(bin.FullName, "../../../../../stubs/Host/bin", bin.Parent.Name, bin.Name, "Host.dll"));
            var start = new ProcessStartInfo("dotnet", new[] { host, brand }) { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var process = Process.Start(start))
            {
                var code = new TaskCompletionSource<string>();
                process.ErrorDataReceived += (sender, e) =>
                {
                    Match sms = Regex.Match(e.Data ?? "", @"^alerts cloud: SMS to .*: (\d+)$");
                    if (sms.Success) code.TrySetResult(sms.Groups[1].Value);
                };
                process.BeginErrorReadLine();
                var output = process.StandardOutput.ReadToEndAsync();
                process.StandardInput.Write(script);
                process.StandardInput.Flush();
                code.Task.Wait(60_000);
                process.StandardInput.Write(rest(code.Task.IsCompleted ? code.Task.Result : "none"));
                process.StandardInput.Close();
                Assert.True(process.WaitForExit(120_000), "host did not end");
                return ("\n" + output.Result).Split("\n--- ", StringSplitOptions.RemoveEmptyEntries)
                    .Select(part => (part.Split('\n')[0], part.Substring(part.IndexOf('\n') + 1))).ToList();
            }
        }
    }
}

using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welralin.Tests.Host
{
    // Price alerts on the alerts cloud stand-in, as a user sets them: the wizard from the main menu
    // saves a sell alert "KGHM below 128.50" (the market's walk is seeded: KGHM stays above it for
    // some 20 seconds after the login, then falls through it), the alerts manager lists it, and the
    // pop-up shows when the price crosses.
    [Collection("Host")]
    public class AlertsTests
    {
        const string NewAlert = @"
tap Menu
tap MenuNewAlert
type AssetName KGHM
wait 2
tap AlertNext
tap AlertActive
type AlertValue 128.5
tap AlertNext
tap AlertSave
wait 1
";

        static string After(System.Collections.Generic.List<(string Command, string Screen)> screens, string command)
        {
            return screens.Last(s => s.Command == command).Screen;
        }

        [Fact]
        public void NewAlertIsListedAndPopsUpWhenThePriceCrosses()
        {
            var screens = HostRun.Run("Tornera", @"
type Group demo
type UserName jan
type Password tajne123
tap Login
wait 2" + NewAlert + @"
wait 25
tap AlertEventClose
tap AlertsHistory
tap AlertsDefined
quit
");
            Assert.Contains("UiCheckBox #AlertMail: [ ] E-mail", After(screens, "tap AlertNext"));
            string saved = After(screens, "tap AlertSave");
            Assert.DoesNotContain("#AlertEventBox", saved);
            Assert.Matches(new Regex(@"#AlertsDefinedCount: 1\n *UiListBox #AlertsDefinedList\n *UiLabel: KGHM POLSKA MIEDZ \(1\)"), saved);

            string fired = After(screens, "wait 25");
            Assert.Contains("UiLabel #AlertEventName: KGHM POLSKA MIEDZ (1)", fired);
            double value = double.Parse(Regex.Match(fired, @"#AlertEventValue: ([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
            Assert.True(value < 128.5, "fired at " + value);
            Assert.DoesNotContain("#AlertEventBuy", fired);

            string history = After(screens, "tap AlertsHistory");
            Assert.DoesNotContain("#AlertEventBox", history);
            Assert.Matches(new Regex(@"#AlertsHistoryList\n *UiLabel: KGHM POLSKA MIEDZ \(1\)\n *UiLabel: [\d:]+\n *UiLabel: " + Regex.Escape(value.ToString("0.00", CultureInfo.InvariantCulture))), history);
            // The one-time alert has ended: the reload lists it, not editable, and keeps its event above.
            Assert.Contains("UiButton #AlertModify: Zmień (disabled)", After(screens, "tap AlertsDefined"));
        }

        // The alert fires with the app in the background: its push is a notification, whose tap brings
        // the app back on the alert history (under the connection status the return shows).
        [Fact]
        public void AlertPushedInTheBackgroundOpensTheHistoryAndTheManagerDeletesIt()
        {
            var screens = HostRun.Run("Norsavan", @"
type UserName jan
type Password tajne123
tap Login
wait 2
tap MessageBoxButton2
wait 3" + NewAlert + @"
background
wait 25
notifications
notification 1
wait 3
tap StatusClose
tap Menu
tap MenuAlerts
tap AlertsDefined
tap AlertDelete
wait 1
quit
");
            Assert.DoesNotContain("#AlertMail", After(screens, "tap AlertNext"));
            Assert.Matches(@"\nNotification: KGHM POLSKA MIEDZ \(1\): KGHM sprzedaż [\d.]+ \([\d:]+\)$", After(screens, "notifications"));
            Assert.Matches(new Regex(@"#AlertsHistoryList\n *UiLabel: KGHM POLSKA MIEDZ \(1\)\n"), After(screens, "tap StatusClose"));
            string manager = After(screens, "tap AlertsDefined");
            Assert.Matches(new Regex(@"#AlertsDefinedCount: 1\n *UiListBox #AlertsDefinedList\n *UiLabel: KGHM POLSKA MIEDZ \(1\)\n *UiLabel: KGHM POLSKA MIEDZ\n *UiButton #AlertModify: Zmień \(disabled\)\n"), manager);
            string deleted = After(screens, "wait 1");
            Assert.Contains("UiLabel #AlertsDefinedEmpty: Brak zdefiniowanych alertów", deleted);
            Assert.DoesNotContain("KGHM POLSKA MIEDZ (1)", deleted);
        }
    }
}

using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welralin.Tests.Host
{
    // Price alerts on the alerts cloud stand-in, as a user sets them: the wizard from the main menu
    // saves a sell alert "KGHM below 128.50", its kind (the rate) picked from the list of kinds (the
    // market's walk is seeded: KGHM stays above it for some 20 seconds after the login, then falls
    // through it, and its change from the reference 128.50 below 0 %), the alerts manager lists
    // it, and the pop-up shows when the price crosses; an offer alert "best ask below 128.50", met
    // a trade later, fires too, without a pop-up as its "Okno" channel is off.
    [Collection("Host")]
    public class AlertsTests
    {
        // The wizard from the main menu up to its channels: a sell alert on KGHM of the kind and value given.
        internal static string Alert(string kind, string value) => $@"
tap Menu
tap MenuNewAlert
type AssetName KGH
tap KGHM
wait 2
tap AlertNext
tap AlertKind
tap {kind}
tap AlertActive
type AlertValue {value}
tap AlertNext
";

        static readonly string NewAlert = Alert("Value", "128.5") + "tap AlertSave\nwait 1\n";

        const string TorneraLogin = HostRun.TorneraLogin;

        static string After(System.Collections.Generic.List<(string Command, string Screen)> screens, string command)
        {
            return screens.Last(s => s.Command == command).Screen;
        }

        [Fact]
        public void NewAlertIsListedAndPopsUpWhenThePriceCrosses()
        {
            var screens = HostRun.Run("Tornera", TorneraLogin + NewAlert + Alert("SellOffer", "128.5") + @"tap AlertWindow
tap AlertSave
wait 25
tap AlertEventClose
tap AlertsHistory
tap AlertsDefined
quit
");
            Assert.Contains("UiCheckBox #AlertMail: [ ] E-mail", After(screens, "tap AlertNext"));
            // Each kind the editor handles once, with its label.
            Assert.Matches(new Regex(@"#ChooseList\n *UiButton #Value: Kurs\n *UiButton #BuyOffer: Oferta kupna\n *UiButton #SellOffer: .+\n"
                + @" *UiButton #ChangePt: .+\n *UiButton #ChangePtABS: .+\n *UiButton #ChangePrc: .+\n *UiButton #ChangePercent: .+\n"
                + @" *UiButton #VolumeInUnit: Wolumen\n *UiButton #TradesCount: Obrót sesji \(PLN\)\n"), After(screens, "tap AlertKind"));
            string saved = screens.First(s => s.Command == "tap AlertSave").Screen;
            Assert.DoesNotContain("#AlertEventBox", saved);
            Assert.Matches(new Regex(@"#AlertsDefinedCount: 1\n *UiListBox #AlertsDefinedList\n *UiLabel: KGHM POLSKA MIEDZ \(1\)"), saved);

            // The offer alert's event came after the price's and popped up nothing over its box.
            string fired = After(screens, "wait 25");
            Assert.Contains("UiLabel #AlertEventName: KGHM POLSKA MIEDZ (1)", fired);
            double value = double.Parse(Regex.Match(fired, @"#AlertEventValue: ([\d.]+)").Groups[1].Value, CultureInfo.InvariantCulture);
            Assert.True(value < 128.5, "fired at " + value);
            Assert.DoesNotContain("#AlertEventBuy", fired);

            string history = After(screens, "tap AlertsHistory");
            Assert.DoesNotContain("#AlertEventBox", history);
            Assert.Matches(new Regex(@"#AlertsHistoryList\n *UiLabel: KGHM POLSKA MIEDZ \(2\)\n *UiLabel: [\d:]+\n *UiLabel: 128\.[0-4]\d\n"
                + @"(.*\n)* *UiLabel: KGHM POLSKA MIEDZ \(1\)\n *UiLabel: [\d:]+\n *UiLabel: " + Regex.Escape(value.ToString("0.00", CultureInfo.InvariantCulture))), history);
            // The one-time alert has ended: the reload lists it, not editable, and keeps its event above.
            Assert.Contains("UiButton #AlertModify: Zmień (disabled)", After(screens, "tap AlertsDefined"));
        }

        // The alert (KGHM's change below -0.1 %, met as the price falls through 128.50 the second
        // time) fires with the app in the background: its push is a notification, its value written
        // with the instrument's precision, whose tap brings the app back on the alert history. jan
        // and anna each saved theirs in a run before; anna logs in on this phone and disconnects
        // before jan logs in, so only jan's push reaches it.
        [Fact]
        public void AlertFiredInTheBackgroundIsANotificationThatOpensTheHistory()
        {
            const string AnnaLogin = "\ntype Group pro\ntype UserName anna\ntype Password haslo456\ntap Login\nwait 2\n";
            string saved = Alert("ChangePrc", "-0.1") + "tap AlertSave\nwait 1\nquit\n";
            var runs = HostRun.Restarted("Tornera", TorneraLogin + saved, AnnaLogin + saved, AnnaLogin + "tap Menu\ntap MenuConnection\n" + TorneraLogin + @"background
wait 30
notifications
notification 1
quit
");
            var screens = runs[2];
            string listed = After(screens, "notifications");
            Assert.Single(Regex.Matches(listed, "Notification: "));
            Assert.Matches(@"\nNotification: KGHM POLSKA MIEDZ \(1\): KGHM sprzedaż -\d+\.\d\d \([\d:]+\)$", listed);
            Assert.DoesNotContain("#AlertsHistoryList", listed);
            Assert.Matches(new Regex(@"#AlertsHistoryList\n *UiLabel: KGHM POLSKA MIEDZ \(1\)\n"), After(screens, "notification 1"));
        }

        // The alert left is still on the alerts cloud when the app starts again.
        [Fact]
        public void AlertsManagerFromTheMenuDeletesTheChosenAlert()
        {
            var runs = HostRun.Restarted("Norsavan", HostRun.NorsavanLogin + NewAlert + NewAlert + @"
tap Menu
tap MenuAlerts
tap AlertDelete#1
wait 1
quit
", HostRun.NorsavanLogin + "tap Menu\ntap MenuAlerts\nwait 1\nquit\n");
            var screens = runs[0];
            Assert.DoesNotContain("#AlertMail", After(screens, "tap AlertNext"));
            string manager = After(screens, "tap MenuAlerts");
            // Rows share their buttons' ids: the screen numbers them and the tap names the first.
            Assert.Matches(new Regex(@"#AlertsDefinedCount: 2\n *UiListBox #AlertsDefinedList\n *UiLabel: KGHM POLSKA MIEDZ \(1\)\n *UiLabel: KGHM POLSKA MIEDZ\n *UiButton #AlertModify: Zmień \(AlertModify#1\)\n(.*\n)* *UiLabel: KGHM POLSKA MIEDZ \(2\)\n *UiLabel: KGHM POLSKA MIEDZ\n *UiButton #AlertModify: Zmień \(AlertModify#2\)\n"), manager);
            string deleted = After(screens, "wait 1");
            Assert.Contains("UiLabel #AlertsDefinedCount: 1", deleted);
            Assert.Contains("KGHM POLSKA MIEDZ (2)", deleted);
            Assert.DoesNotContain("KGHM POLSKA MIEDZ (1)", deleted);
            Assert.Matches(new Regex(@"#AlertsDefinedCount: 1\n *UiListBox #AlertsDefinedList\n *UiLabel: KGHM POLSKA MIEDZ \(2\)\n"), runs[1].Last().Screen);
        }
    }
}

using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welralin.Tests.Host
{
    // The Tornera app on the stand-in servers, as a new user runs it: the login screen refuses an
    // empty password itself and a wrong one with the RSQL server's text, then a user of
    // Data/users.json logs in and the main screen shows the quotes table filled from RSQL; a tapped
    // row shows the session's last five transactions right after the login and, turned by a
    // swipe, its best offers (no Buy or Sell in this brand).
    [Collection("Host")]
    public class TorneraHostTests
    {
        [Fact]
        public void UserLogsInAndSeesTheQuotes()
        {
            var screens = HostRun.Run("Tornera", @"
type Group demo
type UserName jan
tap Login
tap MessageBoxOk
type Password zle
tap Login
wait 1
tap MessageBoxOk
type Password tajne123
tap Login
wait 2
tap KGHM
wait 1
drag TablePanels 0.5
quit
");
            Assert.Contains("UiButton #Login", screens[0].Screen);
            Assert.Contains("- hasło (co najmniej 3 znaki)", screens[2].Screen);
            Assert.Contains("Nieprawidłowy login lub hasło", screens[6].Screen);
            string main = screens.Single(s => s.Command == "wait 2").Screen;
            Assert.DoesNotContain("#Login", main);
            Assert.Matches(new Regex(@"UiLabel: KGHM POLSKA MIEDZ\n *UiValueLabel: \d"), main);
            Assert.Matches(new Regex(@"UiButton #KGHM\n(.*\n){3} *UiTurnPage #TablePanels\n *UiListBox #TableTransactions\n( *UiLabel: \d\d:\d\d:\d\d\n *UiLabel: \d+\.\d\d\n *UiLabel: \d+\n){5}"),
                screens.Single(s => s.Command == "tap KGHM").Screen);
            string offers = screens.Last().Screen;
            Assert.Matches(new Regex(@"UiContainer #TableOffers\n *UiLabel #TableBuyValue: \d+\.\d\d\n *UiLabel: wol\.\n *UiLabel #TableBuyVolume: \d+\n *UiLabel #TableSellValue: \d"), offers);
            Assert.DoesNotContain("#TableBuy:", offers);
        }
    }
}

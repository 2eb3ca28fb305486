using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welralin.Tests.Host
{
    // The Tornera app on the stand-in servers, as a new user runs it: the login screen refuses an
    // empty password itself and a wrong one with the RSQL server's text, then a user of
    // Data/users.json logs in and the main screen shows the quotes table filled from RSQL.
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
quit
");
            Assert.Contains("UiButton #Login", screens[0].Screen);
            Assert.Contains("- hasło (co najmniej 3 znaki)", screens[2].Screen);
            Assert.Contains("Nieprawidłowy login lub hasło", screens[6].Screen);
            string main = screens.Last().Screen;
            Assert.DoesNotContain("#Login", main);
            Assert.Matches(new Regex(@"UiLabel: KGHM POLSKA MIEDZ\n *UiValueLabel: \d"), main);
        }
    }
}

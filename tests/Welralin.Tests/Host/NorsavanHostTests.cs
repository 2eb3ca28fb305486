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
tap MessageBoxButton2
wait 3
tap Menu
quit
");
            Assert.Contains("UiButton #Login", screens[0].Screen);
            Assert.Contains("- hasło (co najmniej 3 znaki)", screens[2].Screen);
            Assert.Contains("UiButton #MessageBoxButton2: Połącz", screens[6].Screen);
            string menu = screens.Last().Screen;
            Assert.DoesNotContain("#Login", menu);
            Assert.Matches(new Regex(@"UiLabel: KGHM POLSKA MIEDZ\n *UiValueLabel: \d"), menu);
            Assert.Contains("UiButton #MenuLogout: Wyloguj", menu);
        }
    }
}

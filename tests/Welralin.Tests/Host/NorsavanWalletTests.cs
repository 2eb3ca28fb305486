using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welralin.Tests.Host
{
    // The Norsavan wallet on the stand-in servers, opened from the main menu after logging in as
    // jan of Data/users.json (50 000 PLN cash, 100 KGHM): the account summary shows the cash and
    // the papers' value that Tallelio reports, the papers page the KGHM position.
    [Collection("Host")]
    public class NorsavanWalletTests
    {
        const string Login = @"
type UserName jan
type Password tajne123
tap Login
wait 2
tap MessageBoxButton2
wait 3
tap Menu
";

        [Fact]
        public void AccountSummaryShowsTheCashAndTheWholeValue()
        {
            string screen = HostRun.Run("Norsavan", Login + "tap MenuWallet\nwait 2\nquit\n").Last().Screen;
            Assert.Contains("UiRadioButton #WalletTabSummary: (o) Podsumowanie rachunku", screen);
            Assert.Contains("UiValueLabel #SummaryCash: 50 000.00", screen);
            // The whole account is the cash plus 100 KGHM at the last price.
            var papers = Regex.Match(screen, @"#SummaryPapersValue: ([\d ]+\.\d\d)\n.*\n.*#SummaryAllCash: ([\d ]+\.\d\d)");
            Assert.True(papers.Success, screen);
            double value = double.Parse(papers.Groups[1].Value.Replace(" ", ""));
            Assert.True(value > 0);
            Assert.Equal(50000 + value, double.Parse(papers.Groups[2].Value.Replace(" ", "")), 2);
        }

        [Fact]
        public void PapersPageShowsTheHeldPosition()
        {
            string screen = HostRun.Run("Norsavan", Login + "tap MenuPapers\nwait 2\nquit\n").Last().Screen;
            Assert.Contains("UiRadioButton #WalletTabPapers: (o) Papiery wartościowe", screen);
            Assert.Matches(new Regex(@"UiListBox #Papers\n *UiLabel: KGHM POLSKA MIEDZ\n *UiValueLabel: 100\n *UiValueLabel: [1-9][\d ]*\.\d\d\n *UiLabel: PLN"), screen);
        }
    }
}

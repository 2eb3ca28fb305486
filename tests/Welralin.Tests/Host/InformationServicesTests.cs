using System.Linq;
using Xunit;

namespace Welralin.Tests.Host
{
    // The Norsavan messages and information services opened from the main menu after login, each
    // showing what the stand-in servers hold (Data/tallelio.json, Data/youtube.json).
    [Collection("Host")]
    public class InformationServicesTests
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
        public void MessagesCentreShowsTheWelcomeMessageAndOpensIt()
        {
            var screens = HostRun.Run("Norsavan", Login + "tap MenuMessagesCenter\nwait 1\ntap Message\nquit\n");
            string screen = screens.Last().Screen;
            Assert.Contains("UiCheckBox #Message: [x] Witamy", screen);
            Assert.Contains("Rachunek jest gotowy do skladania zlecen.", screen);
        }

        [Fact]
        public void VideoCommentsListTheRecentVideosAndSwitchToOnePlaylist()
        {
            var screens = HostRun.Run("Norsavan", Login + "tap MenuVideo\nwait 2\ntap ChangePlayList\ntap PlayList\nquit\n");
            string all = screens.Last(s => s.Command == "wait 2").Screen;
            Assert.Contains("UiButton #Video: Morning comment: banks lead the index", all);
            Assert.DoesNotContain("Index futures expiry", all);
            string school = screens.Last().Screen;
            Assert.Contains("UiLabel #PlayListTitle: Trading school", school);
            Assert.DoesNotContain("Morning comment", school);
        }

        [Fact]
        public void PapNewsOpensItsBodyAndFiltersByPhrase()
        {
            var screens = HostRun.Run("Norsavan", Login + @"tap MenuPap
wait 2
tap PapItem
wait 1
tap PapFilter
type PapPhrase ORLEN
tap PapDateFrom
type DatePicker " + System.DateTime.Today.ToString("dd.MM.yyyy") + @"
tap PapApply
wait 2
quit
");
            Assert.Contains("UiRichView #PapBody: <html><body>Spolka podala wyniki za kwartal.</body></html>",
                screens.Single(s => s.Command == "wait 1").Screen);
            string filtered = screens.Last().Screen;
            Assert.Contains("UiButton #PapItem: ORLEN: raport biezacy", filtered);
            Assert.DoesNotContain("KGHM: wyniki kwartalne", filtered);
            // The end date, not set, follows the start date chosen in the date picker.
            Assert.Contains(System.DateTime.Today.ToString("'#PapFilterDates: 'dd.MM.yyyy' - 'dd.MM.yyyy"), filtered);
        }

        [Fact]
        public void StraightFromMarketOpensTodaysComment()
        {
            var screens = HostRun.Run("Norsavan", Login + "tap MenuStraightFromMarket\nwait 2\ntap Comment\nquit\n");
            string screen = screens.Last().Screen;
            Assert.Contains("UiCheckBox #Comment: [x] Komentarz poranny (Dzial analiz)", screen);
            Assert.Contains("Rynki w Europie otwieraja sie wzrostami.", screen);
        }

        [Fact]
        public void CalendarsShowTheirNearestDay()
        {
            var screens = HostRun.Run("Norsavan", Login + "tap MenuStockCalendar\nwait 2\ntap Menu\ntap MenuMacroCalendar\nwait 2\nquit\n");
            Assert.Contains("UiLabel #StockCalendarSymbol: KGHM", screens[screens.FindIndex(s => s.Command == "tap MenuStockCalendar") + 1].Screen);
            Assert.Contains("UiCheckBox #MacroCalendarItem: [ ] Decyzja RPP", screens.Last().Screen);
        }
    }
}

/*
 * Drives the Norsavan host through scripted sessions that log in, open the menu and then one
 * information service, and checks the text screens HostRun splits out per command. Most screens
 * are picked by the command that printed them, or by an index offset from one (the screen before
 * or after it), so reordering script lines changes which screen an assertion reads. Restarted runs
 * share one storage folder, so the second login shows what the first kept. The class sits in the
 * Host collection, which runs without parallelization.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Welralin.Tests.Host
{
    // The Norsavan messages and information services opened from the main menu after login, each
    // showing what the stand-in servers hold (Data/tallelio.json, Data/youtube.json).
    [Collection("Host")]
    public class InformationServicesTests
    {
        /// <summary>
        /// A verbatim string whose line break ends the "tap Menu" command, so each test's script
        /// continues on a new line.
        /// </summary>
        const string Login = HostRun.NorsavanLogin + @"tap Menu
";

        [Fact]
        public void MessagesCentreOpensTheWelcomeMessageAndKeepsItOpenWithTheOlderOnes()
        {
            // The menu is opened twice, before and after the message is tapped, so the first and
            // last "tap Menu" screens show the icon with and without its suffix.
            var screens = HostRun.Run("Norsavan", Login + "tap MenuMessagesCenter\nwait 1\ntap Message\ntap Menu\ntap MessagesGetMore\nwait 1\nquit\n");
            Assert.Contains("UiImage #MessagesCenterIcon: Norsavan/Ui/MessagesCenter1\n", screens.First(s => s.Command == "tap Menu").Screen);
            Assert.Contains("UiImage #MessagesCenterIcon: Norsavan/Ui/MessagesCenter\n", screens.Last(s => s.Command == "tap Menu").Screen);
            // The last screen follows "wait 1" after MessagesGetMore: the opened message is still
            // ticked and the older one is listed unticked.
            string screen = screens.Last().Screen;
            Assert.Contains("UiCheckBox #Message: [x] Witamy", screen);
            Assert.Contains("Rachunek jest gotowy do skladania zlecen.", screen);
            Assert.Contains("UiCheckBox #Message: [ ] Zmiana regulaminu", screen);
        }

        [Fact]
        public void VideoCommentsListTheRecentVideosAndSwitchToOnePlaylist()
        {
            // The second script only logs in and waits, to show which tab the first run left open.
            var runs = HostRun.Restarted("Norsavan", Login + "tap MenuVideo\nwait 2\ntap ChangePlayList\ntap PlayList\nquit\n",
                HostRun.NorsavanLogin + "wait 1\nquit\n");
            var screens = runs[0];
            // "wait 2" occurs once in the first script, right after MenuVideo, so this is the list
            // of recent videos before a playlist is chosen.
            string all = screens.Last(s => s.Command == "wait 2").Screen;
            Assert.Contains("UiButton #Video: Morning comment: banks lead the index", all);
            Assert.DoesNotContain("Index futures expiry", all);
            // The last screen follows "tap PlayList", with only that playlist's videos.
            string school = screens.Last().Screen;
            Assert.Contains("UiLabel #PlayListTitle: Trading school", school);
            Assert.DoesNotContain("Morning comment", school);
            // The tab kept at quit lists the videos once the playlist ids come with the login.
            Assert.Contains("UiButton #Video: Morning comment: banks lead the index", runs[1].Last().Screen);
        }

        [Fact]
        public void PapNewsOpensTodaysBodyAndSearchesInTheBodies()
        {
            // The script pages today's news, opens an item, filters by phrase from yesterday,
            // repeats that with the search in bodies, opens a found item's attachment, then
            // filters by another phrase and pages again.
            var screens = HostRun.Run("Norsavan", Login + @"tap MenuPap
wait 2
tap PapMore
wait 2
tap PapItem#1
wait 1
tap PapFilter
type PapPhrase podala
tap PapDateFrom
type DatePicker " + System.DateTime.Today.AddDays(-1).ToString("dd.MM.yyyy") + @"
tap PapApply
wait 2
tap PapFilter
tap PapSearchInBody
tap PapApply
wait 2
tap PapItem
wait 1
tap PapAttachments
tap PapAttachment
wait 1
tap PapFilter
type PapPhrase komunikat
tap PapApply
wait 2
tap PapMore
wait 2
quit
");
            // Each news row with its day and hour.
            Assert.Matches(new Regex(@"UiButton #PapItem: ORLEN: raport biezacy \(PapItem#1\)\n *UiLabel: " + Regex.Escape(System.DateTime.Today.ToString("dd.MM.yyyy")) + @"\n *UiLabel: \d\d:\d\d\n"),
                screens.Single(s => s.Command == "tap PapItem#1").Screen);
            // A body with no table is shown in the rich view as plain text, without the HTML wrapper.
            Assert.Contains("UiRichView #PapBody: Zarzad poinformowal o umowie.\n",
                screens.First(s => s.Command == "wait 1").Screen);
            // Two steps before "tap PapSearchInBody" is the "wait 2" after the first apply, where
            // the phrase searched only in titles finds nothing.
            Assert.Contains("UiLabel #PapMessage: Brak wiadomości spełniających kryteria", screens[screens.FindIndex(s => s.Command == "tap PapSearchInBody") - 2].Screen);
            // One step before "tap PapItem" is the "wait 2" after the apply that searches in
            // bodies.
            string found = screens[screens.FindIndex(s => s.Command == "tap PapItem") - 1].Screen;
            Assert.Contains("UiButton #PapItem: KGHM: wyniki kwartalne", found);
            Assert.DoesNotContain("ORLEN: raport biezacy", found);
            // The end date, not set, follows the start date chosen in the date picker.
            Assert.Contains(System.DateTime.Today.AddDays(-1).ToString("'#PapFilterDates: 'dd.MM.yyyy' - 'dd.MM.yyyy"), found);
            // The attachment is opened through the platform's download call, which the host prints
            // instead of performing.
            Assert.Contains("Platform: DownloadAndOpenFile https://127.0.0.1/zalaczniki/1010/raport-kwartalny-kghm.pdf", screens.Single(s => s.Command == "tap PapAttachment").Screen);
            // Yesterday's 35 notices in the bodies: a page of 30, then the rest on "more", though
            // today's list was paged to its end; today's are not of that day.
            Assert.DoesNotContain("#PapMore", screens[screens.FindIndex(s => s.Command == "tap PapMore") + 1].Screen);
            // The last "tap PapMore" comes after the final filter; the screen before it is that
            // filter's first page, which still offers more.
            Assert.Contains("UiButton #PapMore", screens[screens.FindLastIndex(s => s.Command == "tap PapMore") - 1].Screen);
            string pages = screens.Last().Screen;
            // The notices are numbered, so counting distinct matches gives the number of different
            // rows: 30 from the first page plus 5 from "more" makes 35.
            Assert.Equal(35, Regex.Matches(pages, @"#PapItem: PKO BP: komunikat \d+ ").Select(m => m.Value).Distinct().Count());
            Assert.DoesNotContain("ORLEN: komunikat", pages);
            Assert.DoesNotContain("#PapMore", pages);
        }

        [Fact]
        public void StraightFromMarketOpensTodaysCommentWithItsLinkAndAttachmentAndTheArchive()
        {
            // Again a second run that only logs in, to see what the quit tab subscribes to.
            var runs = HostRun.Restarted("Norsavan", Login + @"tap MenuStraightFromMarket
wait 2
tap Comment
tap CommentBody
wait 1
tap CommentAttachments
tap 2010
wait 1
tap CommentsArchive
wait 2
quit
", HostRun.NorsavanLogin + "wait 1\nquit\n");
            var screens = runs[0];
            // The screen before "tap Comment" shows two unread; opening one lowers the count to 1.
            Assert.Contains("UiLabel #UnreadComments: 2", screens[screens.FindIndex(s => s.Command == "tap Comment") - 1].Screen);
            string screen = screens.Single(s => s.Command == "tap Comment").Screen;
            Assert.Contains("UiLabel #UnreadComments: 1", screen);
            Assert.Contains("UiButton #Comment: Komentarz poranny (Dzial analiz)", screen);
            Assert.Contains("UiLabel #CommentIntroduction: Dobry poczatek tygodnia.", screen);
            Assert.Contains("UiHtmlView #CommentBody: Rynki w Europie otwieraja sie wzrostami. Szczegoly w raporcie (2010).", screen);
            // The same attachment URL is reached two ways: tapping the body downloads the file,
            // tapping the 2010 entry opens it as a website.
            Assert.Contains("Platform: DownloadAndOpenFile https://127.0.0.1/zalaczniki/2010/raport-poranny.pdf", screens.Single(s => s.Command == "tap CommentBody").Screen);
            Assert.Contains("Platform: OpenWebsite https://127.0.0.1/zalaczniki/2010/raport-poranny.pdf", screens.Single(s => s.Command == "tap 2010").Screen);
            // The last screen follows "wait 2" after CommentsArchive, which lists the earlier
            // comment.
            Assert.Contains("UiButton #Comment: Komentarz wczorajszy (Dzial analiz)", screens.Last().Screen);
            // The tab shown at quit subscribes again at the next login.
            Assert.Contains("UiButton #Comment: Komentarz poranny (Dzial analiz)", runs[1].Last().Screen);
        }

        [Fact]
        public void CalendarsShowTheirNearestDayAndAnotherChosenOne()
        {
            // Tapping the tab named by the panel type leaves the stock calendar shown at quit; the
            // second run taps the macro calendar's tab.
            var runs = HostRun.Restarted("Norsavan", Login + @"tap MenuStockCalendar
wait 2
tap StockCalendarDate
wait 2
tap Menu
tap MenuMacroCalendar
wait 2
tap MacroCalendarDate
wait 2
tap Menu
tap MenuStraightFromMarket
wait 2
tap Welralin.FenveTec.Panels.StockCalendarContent
quit
", HostRun.NorsavanLogin + @"wait 1
tap Welralin.FenveTec.Panels.MacroCalendarContent
wait 1
quit
");
            var screens = runs[0];
            // Two days ahead in the day label's short format; the values row below uses the
            // four-digit year.
            string last = System.DateTime.Today.AddDays(2).ToString("dd.MM.yy");
            // Before the date is tapped the nearest day lists KGHM; the chosen day two days ahead
            // lists ORLEN.
            Assert.Contains("UiLabel #StockCalendarSymbol: KGHM", screens[screens.FindIndex(s => s.Command == "tap StockCalendarDate") - 1].Screen);
            string stock = screens.Single(s => s.Command == "tap StockCalendarDate").Screen;
            Assert.Contains("UiLabel #StockCalendarDay: " + last, stock);
            Assert.Contains("UiLabel #StockCalendarSymbol: ORLEN", stock);
            Assert.Contains("UiLabel #StockCalendarBody: Wyplata dywidendy.", stock);
            // The screen before "tap MacroCalendarDate" is the "wait 2" after opening the macro
            // calendar, on its nearest day.
            string macro = screens[screens.FindIndex(s => s.Command == "tap MacroCalendarDate") - 1].Screen;
            Assert.Contains("UiCheckBox #MacroCalendarItem: [ ] Decyzja RPP", macro);
            Assert.Contains("UiFlag #MacroCalendarCountry: PL", macro);
            Assert.Contains("UiImage #MacroCalendarImportance: Norsavan/Ui/MacroCalendarDataImportance_3", macro);
            Assert.Contains("UiMacroCalendarRow #MacroCalendarValues: 5.75 | 5.75 | 5.75 | " + System.DateTime.Today.ToString("dd.MM.yyyy"), macro);
            // The last "tap Menu" is followed by Straight from market; the screen before it is the
            // "wait 2" after the macro date was tapped.
            string other = screens[screens.FindLastIndex(s => s.Command == "tap Menu") - 1].Screen;
            Assert.Contains("UiLabel #MacroCalendarDay: " + last, other);
            Assert.Contains("UiCheckBox #MacroCalendarItem: [ ] Stopa bezrobocia", other);
            Assert.Contains("UiMacroCalendarRow #MacroCalendarValues: 5.1 | 5.0 | " + System.DateTime.Today.AddDays(2).ToString("dd.MM.yyyy"), other);
            // Straight from market opened after both calendars has its own subscription.
            Assert.Contains("UiButton #Comment: Komentarz poranny (Dzial analiz)", screens.Last(s => s.Command == "wait 2").Screen);
            // After a restart the stock calendar shown at quit and the macro one kept hidden are
            // back with their days.
            Assert.Contains("UiLabel #StockCalendarSymbol: KGHM", runs[1].First(s => s.Command == "wait 1").Screen);
            // The second run's last screen follows the tap on the macro calendar's tab and its
            // wait.
            Assert.Contains("UiCheckBox #MacroCalendarItem: [ ] Decyzja RPP", runs[1].Last().Screen);
        }
    }
}

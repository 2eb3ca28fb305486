using System.Linq;
using Xunit;

namespace Welralin.Tests.Host
{
    // Tornera's menu sends the service log and then the app state by mail (the menu stays open
    // after the first): each confirmation box comes from the client's MessageSent, so it shows
    // only after the stand-in SMTP sink took the login and accepted the message.
    [Collection("Host")]
    public class SendLogTests
    {
        [Fact]
        public void MenuSendsTheServiceLogAndTheAppStateToTheMailSink()
        {
            var screens = HostRun.Run("Tornera", @"
type Group demo
type UserName jan
type Password tajne123
tap Login
wait 2
tap Menu
tap MenuSendLog
tap MessageBoxOk
tap MenuSendState
quit
");
            Assert.Contains("UiLabel #MessageBoxText: Log serwisowy został wysłany.", screens.Single(s => s.Command == "tap MenuSendLog").Screen);
            Assert.Contains("UiLabel #MessageBoxText: Stan aplikacji został wysłany.", screens.Last().Screen);
        }
    }
}

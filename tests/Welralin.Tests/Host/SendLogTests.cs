using System;
using System.Collections.Generic;
using System.IO;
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
            string storage = Path.Combine(Path.GetTempPath(), "welralin-mail-" + Guid.NewGuid().ToString("N"));
            List<(string Command, string Screen)> screens;
            string[] mails;
            Environment.SetEnvironmentVariable("WELRALIN_HOST_STORAGE", storage);
            try
            {
                screens = HostRun.Run("Tornera", HostRun.TorneraLogin + @"tap Menu
tap MenuSendLog
tap MessageBoxOk
tap MenuSendState
quit
");
                // The sink keeps each mail in the app's storage folder.
                mails = Directory.GetFiles(Path.Combine(storage, "Mails")).OrderBy(f => f).Select(File.ReadAllText).ToArray();
            }
            finally
            {
                Environment.SetEnvironmentVariable("WELRALIN_HOST_STORAGE", null);
                try { Directory.Delete(storage, true); } catch (IOException) { }
            }
            Assert.Contains("UiLabel #MessageBoxText: Log serwisowy został wysłany.", screens.Single(s => s.Command == "tap MenuSendLog").Screen);
            Assert.Contains("UiLabel #MessageBoxText: Stan aplikacji został wysłany.", screens.Last().Screen);
            Assert.Equal(2, mails.Length);
            Assert.Contains("filename=log.txt", mails[0]);
            Assert.Contains("filename=state.zip", mails[1]);
        }
    }
}

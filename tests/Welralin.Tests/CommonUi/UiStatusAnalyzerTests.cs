/*
 * Checks how UiStatusAnalyzer turns a main server status into a traffic-light InformationType, and
 * into the dictionary key for the status text.
 */
using ElteVex.Enums;
using Welralin.CommonUi.Logic;
using Xunit;

namespace Welralin.Tests.CommonUi
{
    public class UiStatusAnalyzerTests
    {
        [Fact]
        public void ConnectionStatesMapToTrafficLights()
        {
            Assert.Equal(InformationType.Green, UiStatusAnalyzer.StatusToInformationType(MainServerStatus.Connected, false));
            // The boolean argument turns a connected status from green to yellow.
            Assert.Equal(InformationType.Yellow, UiStatusAnalyzer.StatusToInformationType(MainServerStatus.Connected, true));
            // Initialization is yellow even without the flag.
            Assert.Equal(InformationType.Yellow, UiStatusAnalyzer.StatusToInformationType(MainServerStatus.Initialization, false));
            Assert.Equal(InformationType.Red, UiStatusAnalyzer.StatusToInformationType(MainServerStatus.LoggedOut, false));
            Assert.Equal(InformationType.Red, UiStatusAnalyzer.StatusToInformationType(MainServerStatus.ActionNeeded, false)); // not listed
        }

        [Fact]
        public void ConnectedTextShowsLatenessOnlyAboveTenSeconds()
        {
            // Unknown dictionary keys read as the key itself.
            Assert.Equal(":ServerStatusConnected", UiStatusAnalyzer.StatusToString(MainServerStatus.Connected, 10));
            // The second argument is compared against ten: 10 still gives the plain connected key
            // and 11 gives the lateness key, while ActionNeeded gets the unknown-status key.
            Assert.Equal(":ServerStatusLateness", UiStatusAnalyzer.StatusToString(MainServerStatus.Connected, 11));
            Assert.Equal(":ServerStatusUnknownStatus", UiStatusAnalyzer.StatusToString(MainServerStatus.ActionNeeded, 0));
        }
    }
}

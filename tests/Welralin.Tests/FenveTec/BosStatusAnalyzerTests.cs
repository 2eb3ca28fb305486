/*
 * Checks how BosStatusAnalyzer maps a TallelioClientStatus to an Ok, Waiting or Error
 * InformationType, and to the dictionary key for its text.
 */
using EvroMex;
using Welralin.CommonUi.Logic;
using Welralin.FenveTec.Logic;
using Xunit;

namespace Welralin.Tests.FenveTec
{
    public class BosStatusAnalyzerTests
    {
        [Fact]
        public void BrokerLinkStatesMapToTrafficLights()
        {
            // LogOn is what the client raises after a good logon.
            Assert.Equal(InformationType.Ok, BosStatusAnalyzer.StatusToInformationType(TallelioClientStatus.LogOn));
            Assert.Equal(InformationType.Waiting, BosStatusAnalyzer.StatusToInformationType(TallelioClientStatus.Connecting));
            Assert.Equal(InformationType.Error, BosStatusAnalyzer.StatusToInformationType(TallelioClientStatus.LogOnError));
            // Error is therefore what a status gets when it has no colour of its own.
            Assert.Equal(InformationType.Error, BosStatusAnalyzer.StatusToInformationType(TallelioClientStatus.NotApproved)); // not listed

            // Unknown dictionary keys read as the key itself.
            Assert.Equal(":BosConnectionStatusLogged", BosStatusAnalyzer.StatusToString(TallelioClientStatus.LogOn));
            // AccountExpired has no text of its own and gets the unknown key, which the dictionary
            // returns unchanged.
            Assert.Equal(":BosConnectionStatusUnknown", BosStatusAnalyzer.StatusToString(TallelioClientStatus.AccountExpired));
        }
    }
}

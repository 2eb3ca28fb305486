/*
 * Turns a client connection state into two display forms: a localized text, looked up in
 * AppDictionary by a fixed key for each state, and an InformationType severity. The two switches
 * are independent of each other, so a state handled in one and not the other gets that method's
 * default.
 */
using EvroMex;
using Welralin.CommonUi.Logic;
using Sitana.Framework.Ui.Core;

namespace Welralin.FenveTec.Logic
{
    public static class BosStatusAnalyzer
    {
        public static string StatusToString(TallelioClientStatus status)
        {
            switch (status)
            {
                case TallelioClientStatus.Disconnected:
                    return AppDictionary.Instance[":BosConnectionStatusDisconnected"];

                case TallelioClientStatus.Connecting:
                    return AppDictionary.Instance[":BosConnectionStatusConnecting"];

                case TallelioClientStatus.ConnectionError:
                    return AppDictionary.Instance[":BosConnectionStatusConnectionError"];

                case TallelioClientStatus.Logging:
                    return AppDictionary.Instance[":BosConnectionStatusLogging"];

                case TallelioClientStatus.Logged:
                    return AppDictionary.Instance[":BosConnectionStatusLogged"];

                case TallelioClientStatus.LoggedOut:
                    return AppDictionary.Instance[":BosConnectionStatusLoggedOut"];

                case TallelioClientStatus.LoginError:
                    return AppDictionary.Instance[":BosConnectionStatusLoginError"];

                case TallelioClientStatus.RegistrationError:
                    return AppDictionary.Instance[":BosConnectionStatusRegistrationError"];

                // Any value not listed above reads as the Unknown text rather than throwing.
                default:
                    return AppDictionary.Instance[":BosConnectionStatusUnknown"];
            }
        }

        public static InformationType StatusToInformationType(TallelioClientStatus status)
        {
            switch (status)
            {
                // Every state that is neither in progress nor fully logged in counts as an error,
                // including a plain LoggedOut.
                case TallelioClientStatus.Disconnected:
                case TallelioClientStatus.ConnectionError:
                case TallelioClientStatus.LoggedOut:
                case TallelioClientStatus.LoginError:
                case TallelioClientStatus.RegistrationError:
                    return InformationType.Error;
                // Both in-progress states, connecting and logging in, map to Waiting.
                case TallelioClientStatus.Connecting:
                case TallelioClientStatus.Logging:
                    return InformationType.Waiting;
                case TallelioClientStatus.Logged:
                    return InformationType.Ok;
                // Unlisted states default to Error, which pairs with the Unknown text given by
                // StatusToString.
                default:
                    return InformationType.Error;
            }
        }
    }
}

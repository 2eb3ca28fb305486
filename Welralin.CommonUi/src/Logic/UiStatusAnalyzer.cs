/*
 * Turns a MainServerStatus into user text and a colour level. Errors and ended sessions are red,
 * the connecting stages yellow, and a live connection green, or yellow with a lateness text when
 * it is delayed. A status added to the enum needs a case in both methods, or it gets the fallback
 * text and red.
 */
using ElteVex.Enums;

namespace Welralin.CommonUi.Logic
{
    using Sitana.Framework.Ui.Core;

    /// <summary>
    /// Maps the connection state to localized text and a red/yellow/green status; any state not
    /// listed falls back to "unknown" text and red.
    /// </summary>
    public static class UiStatusAnalyzer
    {
        /// <summary>
        /// delayInSecond matters only for Connected and MarketInformationAvailable. For those,
        /// ProviderStatus.IsDelayed chooses between the lateness text and the connected text; every
        /// other status ignores the delay.
        /// </summary>
        public static string StatusToString(MainServerStatus status, double delayInSecond) 
        {
            switch (status)
            {
                case MainServerStatus.Disconnected:
                    return AppDictionary.Instance[":ServerStatusDisconnected"];

                case MainServerStatus.ConnectingGate1:
                    return AppDictionary.Instance[":ServerStatusConnectingGate1"];

                case MainServerStatus.ConnectingGate2:
                    return AppDictionary.Instance[":ServerStatusConnectingGate2"];

                case MainServerStatus.Connecting:
                    return AppDictionary.Instance[":ServerStatusConnecting"];

                case MainServerStatus.Autorization:
                    return AppDictionary.Instance[":ServerStatusAutorization"];

                case MainServerStatus.Initialization:
                    return AppDictionary.Instance[":ServerStatusInitialization"];

                case MainServerStatus.AutorizationError:
                    return AppDictionary.Instance[":ServerStatusAutorizationError"];

                case MainServerStatus.AutorizationRefused:
                    return AppDictionary.Instance[":ServerStatusAutorizationRefused"];

                // Both states count as a live connection and share one outcome.
                case MainServerStatus.MarketInformationAvailable:
                case MainServerStatus.Connected:
                    if (ProviderStatus.IsDelayed(delayInSecond))
                    {
                        // The lateness text is a format string whose {0} takes the delay in
                        // seconds.
                        return string.Format(AppDictionary.Instance[":ServerStatusLateness"], delayInSecond);
                    }
                    return AppDictionary.Instance[":ServerStatusConnected"];

                case MainServerStatus.ConnectionError:
                    return AppDictionary.Instance[":ServerStatusConnectionError"];

                case MainServerStatus.LoggedOut:
                    return AppDictionary.Instance[":ServerStatusLoggedOut"];

            }

            // Reached by any status without a case, so such a status shows the unknown text.
            return AppDictionary.Instance[":ServerStatusUnknownStatus"];
        }

        /// <summary>
        /// The delay arrives here already judged as a bool, while StatusToString takes seconds. For
        /// the colour to match the text, isDelayed has to agree with what ProviderStatus.IsDelayed
        /// says about the delay passed to StatusToString.
        /// </summary>
        public static InformationType StatusToInformationType(MainServerStatus status, bool isDelayed)
        {
            switch (status)
            {
                case MainServerStatus.Disconnected:
                case MainServerStatus.ConnectionError:
                case MainServerStatus.AutorizationError:
                case MainServerStatus.AutorizationRefused:
                case MainServerStatus.LoggedOut:
                    // Every failure or ended session is red, the same as the fallback for statuses
                    // without a case.
                    return InformationType.Red;

                case MainServerStatus.ConnectingGate1:
                case MainServerStatus.ConnectingGate2:
                case MainServerStatus.Connecting:
                case MainServerStatus.Autorization:
                case MainServerStatus.Initialization:
                    // The stages on the way to a connection are all yellow.
                    return InformationType.Yellow;

                case MainServerStatus.MarketInformationAvailable:
                case MainServerStatus.Connected:
                    // A connection that lags is shown as yellow rather than green; the caller
                    // decides what counts as delayed.
                    if (isDelayed)
                    {
                        return InformationType.Yellow;
                    }
                    return InformationType.Green;

            }

            return InformationType.Red;
        }
    }
}

/*
 * Integer error codes the server reports, numbered 1 to 13 with no gaps. A code with no entry
 * here, such as 0, has no named meaning in this class.
 */
namespace WasClient.ConnectionEngine.Enum
{
    /// <summary>
    /// List of error code. Send by Server.
    /// </summary>
    internal static class WasErrorCode
    {
        public const int EmptyAuthorizationData = 1;
        public const int NoAuthorization = 2;
        public const int NoSymbol = 3;
        public const int SubscriptionDataError = 4;
        public const int SubscriptionTypeError = 5;
        public const int PermitionError = 6;
        public const int ProtocolError = 7;
        public const int InstrumentLimitExceeded = 8;
        public const int SessionExpired = 9;
        public const int NewSessionWasOpened = 10;
        public const int ServerNotSupportDelayedQuotes = 11;
        public const int NoAuthorizationAllSources = 12;
        public const int AuthServerError = 13;
    }
}

/*
 * Lists client connection and login states; the later names are aliases sharing a base member's
 * number, so Connected, LoggedIn and LogOn all equal 4.
 */
namespace EvroMex
{
    /// <summary>
    /// Covers both connection and login phases, including their distinct failure states.
    /// </summary>
    public enum TallelioClientStatus
    {
        /// <summary>
        /// Base members number from zero in declaration order, making Disconnected both 0 and the
        /// default value.
        /// </summary>
        Disconnected,
        Connecting,
        ConnectionError,
        Logging,
        LogOn,
        LogOut,
        LogOnError,
        RegistrationError,
        /// <summary>
        /// None is 8, not 0.
        /// </summary>
        None,
        NotApproved,
        AccountExpired,
        /// <summary>
        /// An alias equals its base, so a switch cannot list both, and ToString may return any name
        /// sharing the value.
        /// </summary>
        LoggedIn = LogOn,
        LOGGED_IN = LogOn,
        Logged = LogOn,
        Login = LogOn,
        Connected = LogOn,
        Started = LogOn,
        Ready = LogOn,
        Ok = LogOn,
        Synchronised = LogOn,
        LoggedOut = LogOut,
        LoggedOff = LogOut,
        Disconnecting = LogOut,
        Stopped = Disconnected,
        CONNECTION_LOST = ConnectionError,
        LoginError = LogOnError,
        LOGON_REJECT = LogOnError,
        InvalidLoginOrPassword = LogOnError,
        DEMO_REGISTRATION_REJECT = RegistrationError,
    }
}

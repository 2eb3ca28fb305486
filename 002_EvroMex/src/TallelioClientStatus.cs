namespace EvroMex
{
    /// <summary>
    /// Covers both connection and login phases, including their distinct failure states.
    /// </summary>
    public enum TallelioClientStatus
    {
        Disconnected,
        Connecting,
        ConnectionError,
        Logging,
        LogOn,
        LogOut,
        LogOnError,
        RegistrationError,
    }
}

namespace ElteVex.Enums
{
    /// <summary>
    /// States follow the connection and sign-in sequence up to log off.
    /// </summary>
    public enum MainServerStatus
    {
        Disconnected,
        ConnectingClusterOne,
        ConnectingClusterTwo,
        Connecting,
        Connected,
        AuthorizationRefused,
        AuthorizationOK,
        AuthorizationFailed,
        ReceivedSymbols,
        ConnectionError,
        LogOff
    }
}

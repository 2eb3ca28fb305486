/*
 * Connection states of the history server, including a separate error state.
 */
namespace RSQLClient.Enums
{
    public enum HistoryServerStatus
    {
        Disconnected,
        Connecting,
        Connected,
        ConnectionError
    }
}

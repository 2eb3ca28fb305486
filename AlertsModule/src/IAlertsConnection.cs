namespace AlertsModule;

/// <summary>
/// What the request factory and the request providers need from a connection to the alerts cloud.
/// </summary>
public interface IAlertsConnection
{
    string CloudAddress { get; }
    string EncodeCloudAuthorizationToken { get; }

    void SendServiceMsg(string Msg);
}

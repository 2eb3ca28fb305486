using RSQLClient;

namespace AlertsModule;

/// <summary>
/// Gives the Basic credential that the cloud exchanges for a token, built from the brand's
/// authorization data.
/// </summary>
public interface IAlertsConnectionTokenProvider
{
    string GetToken(RsqlAuthorizationData AutorizationData);
}

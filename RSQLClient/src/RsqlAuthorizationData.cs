using ElteVex;

namespace RSQLClient
{
    /// <summary>
    /// Klasa bazowa do przekazania danych, które odblokują dostęp do danych LanratraRSQL.dll
    /// </summary>
    public abstract class RsqlAuthorizationData
    {
        /// <summary>
        /// Returns the authorization bytes for the given platform and branding.
        /// </summary>
        internal abstract byte[] GetAuthorizationData(TargetPlatform targetPlatform, BrandingVersion brandingVersion);
    }
}

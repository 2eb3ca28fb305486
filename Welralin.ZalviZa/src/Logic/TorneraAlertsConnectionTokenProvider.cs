/*
 * Builds the alerts token as Base64 of "login:password". First, LoginHelper.GetLoginAndPassword
 * may rewrite the login, password and activation number for test users or the current branding;
 * the activation number is not part of the token.
 */
using System.Linq;
using AlertsModule.Helpers;
using ElteVex;
using ElteVex.Interfaces;
using AlertsModule;
using RSQLClient;
using Welralin.CommonUi;

namespace Welralin.ZalviZa.Logic
{
    /// <summary>
    /// Provides the alerts connection token built from the login and password
    /// </summary>
    public class TorneraAlertsConnectionTokenProvider : IAlertsConnectionTokenProvider
    {
        public string GetToken(RsqlAuthorizationData AutorizationData)
        {
            // Any data that is not a RsqlAuthorizationCommon throws InvalidCastException here.
            var rsqlAuthorization = (RsqlAuthorizationCommon)AutorizationData;
            var login = rsqlAuthorization.Login;
            var password = rsqlAuthorization.Password;
            var activationNumber = rsqlAuthorization.ActivationNumber;

            LoginHelper.GetLoginAndPassword(rsqlAuthorization.IsTestUser, Services.Get<AuthorizationSettings>().BrandingVersion, ref login, ref password, ref activationNumber);

            return CryptHelper.Base64Encode(login + ":" + password);
        }
    }
}

/*
 * Two kinds of authorization data, each building its byte payload through SendMessageHelper in its
 * GetAuthorizationData override. The token variant falls back to the common format for test users.
 */
using System;
using ElteVex;

namespace RSQLClient
{
    /// <summary>
    /// Dane do autoryzacji usługa NORSAVAN
    /// </summary>
    public class RsqlAuthorizationNorsavan : RsqlAuthorizationData
    {
        public byte[] Token { get; set; }
        public bool IsTestUser { get; set; }

        internal override byte[] GetAuthorizationData(TargetPlatform targetPlatform, BrandingVersion brandingVersion)
        {
            // Test users skip the token check entirely; the payload uses the common format with
            // RSQLProvider.AppId as the activation number.
            if (IsTestUser)
            {
                var rsqlAuthorizationCommon = new RsqlAuthorizationCommon {ActivationNumber = RSQLProvider.AppId};
                return SendMessageHelper.CreateAuthorizationData(rsqlAuthorizationCommon, targetPlatform, brandingVersion);
            }
            // A null or empty token fails here with InvalidOperationException instead of building
            // a payload.
            if (Token == null || Token.Length == 0)
                throw new InvalidOperationException("Brak tokenu logowania");

            return SendMessageHelper.CreateNorsavanAuthorizationData(this, targetPlatform);
        }
    }

    /// <summary>
    /// Dane do autoryzacji usługa RSQL
    /// </summary>
    public class RsqlAuthorizationCommon : RsqlAuthorizationData
    {
        private string _activationNumber;

        public string Login { get; set; }
        public string Password { get; set; }
        public string ActivationNumber
        {
            // Null, empty or whitespace-only values are returned as string.Empty, so the getter
            // never yields null.
            get
            {
                if (string.IsNullOrWhiteSpace(_activationNumber))
                {
                    return string.Empty;
                }
                return _activationNumber;
            }
            set
            {
                _activationNumber = value;
            }
        }
        public bool IsTestUser
        {
            // True exactly when a non-blank activation number is set; Login and Password play no
            // part.
            get
            {
                return !(string.IsNullOrWhiteSpace(ActivationNumber));
            }
        }
        internal override byte[] GetAuthorizationData(TargetPlatform targetPlatform, BrandingVersion brandingVersion)
        {
            return SendMessageHelper.CreateAuthorizationData(this, targetPlatform, brandingVersion);
        }
    }
}

/*
 * Builds token-based authorization data, throwing when no token is set and otherwise passing this
 * object and the target platform to a helper.
 */
using System;
using ElteVex;

namespace RSQLClient
{
    public class RsqlAuthorizationSh : RsqlAuthorizationData
    {
        public byte[]  Token { get; set; }

        internal override byte[] GetAuthorizationData(ElteVex.TargetPlatform targetPlatform, BrandingVersion brandingVersion)
        {
            if (Token == null || Token.Length == 0)
                throw new InvalidOperationException("Brak tokenu logowania");

            return SendMessageHelper.CreateShAuthorizationData(this,targetPlatform);
        }
    }
}

/*
 * Builds the alerts connection token from the authorization data, with one path for test users and
 * one for all other users. Test users get their login and password, joined by a colon, passed
 * through CryptHelper.Base64Encode. Other users get the logon static token, rewritten with a
 * branding-based prefix, then passed through the same encoder.
 */
using System;
using AlertsModule;
using AlertsModule.Helpers;
using EvroMex;
using ElteVex;
using RSQLClient;
using Welralin.CommonUi;

namespace Welralin.FenveTec.Logic
{
	/// <summary>
	/// NORSAVAN Alerts Connection Token Provider
	/// </summary>
	public class NorsavanAlertsConnectionTokenProvider : IAlertsConnectionTokenProvider
	{
		/// <summary>
		/// Gets the token.
		/// </summary>
		/// <param name="AutorizationData">The autorization data.</param>
		/// <returns></returns>
		public string GetToken(RsqlAuthorizationData AutorizationData)
		{
			// The direct cast throws InvalidCastException for any other authorization data type.
			RsqlAuthorizationNorsavan rsqlAuthorizationNorsavan = (RsqlAuthorizationNorsavan) AutorizationData;
			string tokenString = string.Empty;

			BrandingVersion brandingVersion = Services.Get<AuthorizationSettings>().BrandingVersion;

			if (rsqlAuthorizationNorsavan.IsTestUser)
			{
				string login = string.Empty;
				string pwd = string.Empty;

				string uuid = Services.Get<AuthorizationSettings>().Uuid;
				// Fills login and pwd through their ref parameters.
				LoginHelper.GetLoginAndPassword(rsqlAuthorizationNorsavan.IsTestUser, brandingVersion, ref login, ref pwd, ref uuid);

				string tokenPlain = login + ":" + pwd;
				tokenString = CryptHelper.Base64Encode(tokenPlain);
			}
			else
			{
				string token = Convert.ToBase64String(Services.Get<TallelioClient>().LogonData.StaticaToken);
				// Drops padding and swaps "+" and "/" for "-" and "_", giving URL-safe Base64,
				// then prefixes "_key_" plus the lowercased branding version and a colon.
				token = token.Replace("=", "").Replace("+", "-").Replace("/", "_").Insert(0, "_key_" + brandingVersion.ToString().ToLower() + ":");
				tokenString = CryptHelper.Base64Encode(token);
			}

			return tokenString;
		}
	}
}

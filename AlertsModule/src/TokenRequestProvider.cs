/*
 * Sends the cloud token request and the mobile registration request. Registration wraps the push
 * token in two nested labels and only checks that a response comes back.
 */
using AlertsModule.DataObjects;
using AlertsModule.Factories;
using ElteVex.RequestHandler;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace AlertsModule;

public class TokenRequestProvider : RequestProviderBase
{
    /// <summary>
    /// The order sets the nesting: the user label outside and the register-mobile label inside,
    /// around the push token.
    /// </summary>
    static readonly IEnumerable<string> Labels = new List<string>() { AlertsRequestFactory.LabelUser, AlertsRequestFactory.LabelRegisterMobile };

    public TokenRequestProvider(IAlertsConnection Connection) : base(Connection) { }

    public async Task<string> GetCloudToken(string EncodeAuthorization)
    {
        var request = RequestFactory.GetCloudToken(EncodeAuthorization);
        // The whole response body is deserialized as one string, and that string is the token.
        return await ItemFromRequestAsync<string>(request);
    }

    public async Task<bool> RegisterMobileWithPushToken(TokenData PushToken)
    {
        var request = RequestFactory.RegisterMobile();
        if (WriteItemToRequest(request, PushToken, Labels))
        {
            // The response is only opened and disposed; its content is never read, so true only
            // means the request returned without throwing.
            using (var response = await request.GetResponseAsync())
            {
                return true;
            }
        }
        return false;
    }
}

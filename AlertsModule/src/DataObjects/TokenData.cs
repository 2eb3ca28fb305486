/*
 * Payload that registers a device's push token: the token, its platform, the app version, the
 * device token and a name. Only these five attributed properties are serialized.
 */
using Newtonsoft.Json;

namespace AlertsModule.DataObjects
{
    /// <summary>
    /// A device's push token, registered under user/register_mobile.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class TokenData
    {
        [JsonProperty("token")]
        public string Token { get; set; }
        [JsonProperty("platform")]
        public OsPlatform Platform { get; set; }
        [JsonProperty("appversion")]
        public string Appversion { get; set; }
        [JsonProperty("devicetoken")]
        public string Devicetoken { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
    }
}

using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlertsModule.DataObjects
{
    /// <summary>
    /// Reply to a definition change, and the body of a refused request: status 1 is OK, errors
    /// maps a field to the server's message.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class AlertResponseData
    {
        [JsonProperty("status")]
        public int Status { get; set; }

        [JsonProperty(PropertyName = "errors", NullValueHandling = NullValueHandling.Ignore)]
        public Dictionary<string, object> Errors { get; set; }
    }
}

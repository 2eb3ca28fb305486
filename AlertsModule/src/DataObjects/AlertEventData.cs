/*
 * Maps one alert event from the alert service's JSON. Being opt-in, only the attributed properties
 * below are read or written, and both timestamps pass through JsonUnixDateTimeConverter.
 */
using AlertsModule.Helpers;
using Newtonsoft.Json;
using System;

namespace AlertsModule.DataObjects
{
    /// <summary>
    /// One generated alert, as the alertevent list gives it. Dates are unix seconds.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class AlertEventData
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("id_alert")]
        public int IdAlert { get; set; }
        /// <summary>
        /// The server send time and the source time are separate stamps decoded by the same
        /// converter, so any change to that converter affects both.
        /// </summary>
        [JsonProperty("dt_server_send"), JsonConverter(typeof(JsonUnixDateTimeConverter))]
        public DateTime DateReciveFromServer { get; set; }
        [JsonProperty("dt_source"), JsonConverter(typeof(JsonUnixDateTimeConverter))]
        public DateTime DateSource { get; set; }
        [JsonProperty("side")]
        public StartfromSide Side { get; set; }
        [JsonProperty("value")]
        public double Value { get; set; }
        [JsonProperty("transaction_no")]
        public int NumberSourceTransaction { get; set; }
    }
}

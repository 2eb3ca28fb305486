// Stand-in servers: a broker account of a stand-in user (Data/users.json).
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Servers.Users
{
    public class UserAccount
    {
        [JsonProperty("number")] public string Number { get; set; }
        // Kind as the trading server names it: M shares (the default), P derivatives, K foreign.
        [JsonProperty("type")] public string Type { get; set; } = "M";
        // PLN cash; a multi-currency account holds its other currencies' cash in Currencies.
        [JsonProperty("cash")] public double Cash { get; set; }
        [JsonProperty("currencies")] public Dictionary<string, double> Currencies { get; set; } = new Dictionary<string, double>();
        // Quantity held, by ISIN and the currency it is settled in.
        [JsonProperty("positions")] public Dictionary<string, Dictionary<string, long>> Positions { get; set; } = new Dictionary<string, Dictionary<string, long>>();
    }
}

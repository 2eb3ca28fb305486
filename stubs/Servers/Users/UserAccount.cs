// Stand-in servers: a broker account of a stand-in user (Data/users.json).
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Servers.Users
{
    public class UserAccount
    {
        [JsonProperty("number")] public string Number { get; set; }
        [JsonProperty("cash")] public double Cash { get; set; }
        // Quantity held, by ISIN.
        [JsonProperty("positions")] public Dictionary<string, long> Positions { get; set; } = new Dictionary<string, long>();
    }
}

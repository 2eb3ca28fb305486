// Stand-in servers: a user known to every stand-in server (Data/users.json).
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Servers.Users
{
    public class User
    {
        [JsonProperty("login")] public string Login { get; set; }
        [JsonProperty("password")] public string Password { get; set; }
        [JsonProperty("group")] public string Group { get; set; }
        [JsonProperty("activation")] public string Activation { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        // The deferred payment (OTP) the user may choose in a buy order: N none, T unsecured,
        // P secured too (Tallelio's security info, 10500).
        [JsonProperty("deferredPayment")] public string DeferredPayment { get; set; } = "N";
        [JsonProperty("accounts")] public List<UserAccount> Accounts { get; set; } = new List<UserAccount>();
        // The notices the RSQL server sends after each login: id and text ("##" parts a line); a
        // forced logout's id is a new one each time.
        [JsonProperty("notices")] public Dictionary<int, string> Notices { get; set; } = new Dictionary<int, string>();
    }
}

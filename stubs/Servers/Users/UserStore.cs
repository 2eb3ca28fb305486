// Stand-in servers: the users that the stand-in servers check, and the tokens one server hands
// out for another (the trading server's logon gives the quote servers' tokens).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Servers.Market;

namespace Servers.Users
{
    public class UserStore
    {
        readonly ConcurrentDictionary<string, User> _tokens = new ConcurrentDictionary<string, User>();

        public List<User> Users { get; }

        public UserStore(List<User> users)
        {
            Users = users;
        }

        public static UserStore Load(string dataDir = null)
        {
            string path = Path.Combine(dataDir ?? MarketState.DataDir, "users.json");
            return new UserStore(JsonConvert.DeserializeObject<List<User>>(File.ReadAllText(path)));
        }

        public User Find(string login)
        {
            return Users.FirstOrDefault(u => string.Equals(u.Login, login, StringComparison.OrdinalIgnoreCase));
        }

        // The user whose login and password match, or null.
        public User Check(string login, string password)
        {
            var user = Find(login);
            return user != null && user.Password == password ? user : null;
        }

        // Activation numbers are compared without their dashes.
        public User FindByActivation(string activation)
        {
            string plain = (activation ?? "").Replace("-", "");
            return Users.FirstOrDefault(u => (u.Activation ?? "").Replace("-", "") == plain && plain.Length > 0);
        }

        public string IssueToken(User user, string kind)
        {
            string token = kind + Guid.NewGuid().ToString("N");
            _tokens[token] = user;
            return token;
        }

        // The user a token was issued to, or null.
        public User FromToken(string token)
        {
            return token != null && _tokens.TryGetValue(token, out var user) ? user : null;
        }

        public void Revoke(string token)
        {
            _tokens.TryRemove(token, out _);
        }
    }
}

/*
 * Fetches a user identifier and per-instrument operation lists over HTTP, and chooses which feed,
 * cookie and history servers the client connects to. CookieProvider and OperationsProvider each
 * build one GET request through RequestHandler and return the HTTP status paired with the
 * deserialized JSON body, or null when anything throws. WasConnectionData keeps an index into a
 * fixed list of server entries. InitializeRandomEntry picks and remembers a start index, and
 * InitializeNextEntry then walks the list circularly. Each switch rebuilds an optional override
 * from the debugging custom-server settings, and that override shadows the chosen entry.
 */
namespace WasClient.ConnectionEngine
{
    using System;
    using System.Net;
    using System.Threading.Tasks;
    using ElteVex.RequestHandler;
    using Newtonsoft.Json;

    public static class CookieProvider
    {
        /// <summary>
        /// Sends a GET with Basic authorization and a 10-second (10000 ms) timeout. The result is
        /// null on any exception, including malformed JSON. Otherwise it holds the status with the
        /// parsed body, or with null data when the status is not 200, the body is null or it
        /// deserializes to null.
        /// </summary>
        public static async Task<Tuple<HttpStatusCode, ResponseJsonShort>> GetCookie(string uri,
            string authorizationHeaderInfo)
        {
            try
            {
                var request = RequestHandler.GetCompatibleQuery();
                request.Url = uri;
                request.Method = "GET";
                // The caller passes the already-encoded credential; only the scheme prefix is
                // added here.
                request.Authorization = "Basic " + authorizationHeaderInfo;
                request.Accept = "application/json";
                request.Timeout = (int)TimeSpan.FromSeconds(10).TotalMilliseconds;
                
                using (var response = await request.GetResponseAsync())
                {
                    var responseString = await response.GetResponseString();
                    HttpStatusCode status = (HttpStatusCode)response.StatusCode;
                    if (response.StatusCode == (int)HttpStatusCode.OK && responseString != null)
                    {
                        var responseData = JsonConvert.DeserializeObject<ResponseJsonShort>(responseString);
                        if (responseData != null)
                        {
                            return new Tuple<HttpStatusCode, ResponseJsonShort>(status, responseData);
                        }
                    }
                    return new Tuple<HttpStatusCode, ResponseJsonShort>(status, null);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Maps only the user.wasid path of the reply; other JSON fields are ignored by the
        /// deserializer.
        /// </summary>
        public class ResponseJsonShort
        {
            public user_Impl user;
            
            public class user_Impl
            {
                public string wasid;
            }
        }
    }

    public static class OperationsProvider
    {
        /// <summary>
        /// For market short name "ABC" and isin "X1" this yields
        /// "?filters[markets][name][$eq]=ABC&amp;filters[isin][$eq]=X1"; the values are inserted as
        /// given.
        /// </summary>
        private static string OperationsQueryFormat(ElteVex.Market market, string isin)
        {
            return "?filters[markets][name][$eq]=" + market.ShortName + "&filters[isin][$eq]=" + isin;
        }

        /// <summary>
        /// Same return rules as GetCookie, but with Bearer authorization and no explicit timeout.
        /// </summary>
        public static async Task<Tuple<HttpStatusCode, ResponseJson>> GetOperations(
            Uri uri, string bearerKey, ElteVex.Market market, string isin)
        {
            try
            {
                var request = RequestHandler.GetCompatibleQuery();
                // The query is appended straight onto the base string, so uri must not already
                // carry a query; a null uri leaves only the escaped query.
                request.Url = uri?.ToString() + Uri.EscapeUriString(OperationsQueryFormat(market, isin));
                request.Method = "GET";
                request.Authorization = "Bearer " + bearerKey;
                request.Accept = "application/json";
                
                using (var response = await request.GetResponseAsync())
                {
                    var responseString = await response.GetResponseString();
                    HttpStatusCode status = (HttpStatusCode)response.StatusCode;
                    if (response.StatusCode == (int)HttpStatusCode.OK && responseString != null)
                    {
                        var responseData = JsonConvert.DeserializeObject<ResponseJson>(responseString);
                        if (responseData != null)
                        {
                            return new Tuple<HttpStatusCode, ResponseJson>(status, responseData);
                        }
                    }
                    return new Tuple<HttpStatusCode, ResponseJson>(status, null);
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public class ResponseJson
        {
            public data_impl[] data;

            public class data_impl
            {
                public int id;
                public attributes_impl attributes;

                public class attributes_impl
                {
                    public string isin;
                    public DateTime createdAt;
                    public DateTime updatedAt;
                    public string[] operations;
                }
            }
        }
    }

    public class WasConnectionData
    {
        public class ConnectionEntry
        {
            public string Host;
            public string CookieResource;
            public string HistoryRestServer;
            public string Target;
            
            /// <summary>
            /// An entry can serve the feed only when both Host and CookieResource are non-empty;
            /// the history server is checked separately.
            /// </summary>
            public bool IsMainServerConfigured => !string.IsNullOrEmpty(Host) && !string.IsNullOrEmpty(CookieResource);
            public bool IsHistoryServerConfigured => !string.IsNullOrEmpty(HistoryRestServer);
        }

        private readonly ConnectionEntry[] _entries = new []
        {
            new ConnectionEntry
            {
                Host = "wss://feed1.example:443",
                CookieResource = "https://rest1.example/rest/user",
                HistoryRestServer = "https://rest1.example/rest",
                Target = "/ws/feed/"
            },
            new ConnectionEntry
            {
                Host = "wss://feed2.example:443",
                CookieResource = "https://rest2.example/rest/user",
                HistoryRestServer = "https://rest2.example/rest",
                Target = "/ws/feed/"
            }
        };

        private ConnectionEntry _customEntry = null;
        /// <summary>
        /// Index into _entries; it stays 0 until one of the initializers runs.
        /// </summary>
        private int _currentEntry;
        /// <summary>
        /// Start index recorded by InitializeRandomEntry, compared against to detect a full cycle.
        /// </summary>
        private int _loopEntry;
        /// <summary>
        /// When present, the override supplies every field in place of the indexed entry.
        /// </summary>
        private ConnectionEntry _currentEntryObj => _customEntry ?? _entries[_currentEntry];
        
        public string Host => _currentEntryObj.Host;
        public string CookieResource => _currentEntryObj.CookieResource;
        public string HistoryRestServer => _currentEntryObj.HistoryRestServer;
        public string Target => _currentEntryObj.Target;

        public static string OperationsServer = "https://operations.example/api/instruments";
        public string OperationsResource => OperationsServer;
        public string OperationsAuthKey => "YOUR_OPERATIONS_AUTH_KEY";

        /// <summary>
        /// True right after InitializeRandomEntry and again once InitializeNextEntry comes back
        /// round. With two entries starting at 1, the next call gives 0 (false) and the one after
        /// gives 1 (true).
        /// </summary>
        public bool IsEntryListLooped => _currentEntry == _loopEntry;
        public bool IsMainServerConfigured => _currentEntryObj.IsMainServerConfigured;
        public bool IsHistoryServerConfigured => _currentEntryObj.IsHistoryServerConfigured;

        public void InitializeRandomEntry()
        {
            Random rand = new Random();
            _currentEntry = rand.Next(_entries.Length);
            _loopEntry = _currentEntry;
            SetCustomServerData();
        }

        public void InitializeNextEntry()
        {
            _currentEntry = (_currentEntry + 1) % _entries.Length;
            SetCustomServerData();
        }

        /// <summary>
        /// Cleared first, so switching the debug override off restores the plain entry.
        /// </summary>
        private void SetCustomServerData()
        {
            _customEntry = null;

            if (!ElteVex.Debugging.CustomServerIPHandler.Instance.UseCustomGlobalServerIP) return;
            
            // new Uri throws on a malformed or relative string, and that exception leaves both
            // initializers.
            var server = new Uri(ElteVex.Debugging.CustomServerIPHandler.Instance.GlobalServerIP);
            var defEntry = _entries[_currentEntry];
            _customEntry = new ConnectionEntry
            {
                Host = server.GetLeftPart(UriPartial.Scheme | UriPartial.Authority),
                CookieResource = ElteVex.Debugging.CustomServerIPHandler.Instance.UseCustomGlobalCookieServerIP
                    ? ElteVex.Debugging.CustomServerIPHandler.Instance.GlobalCookieServerIP
                    : defEntry.CookieResource,
                HistoryRestServer = ElteVex.Debugging.CustomServerIPHandler.Instance.UseCustomGlobalHistoryServerIP
                    ? ElteVex.Debugging.CustomServerIPHandler.Instance.GlobalHistoryServerIP
                    : defEntry.HistoryRestServer,
                Target = server.LocalPath
            };
        }
    }
}

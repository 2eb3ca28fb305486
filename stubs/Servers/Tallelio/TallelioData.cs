// Stand-in of the trading (Tallelio) server: the per-user extras that the shared users file does
// not hold (Data/tallelio.json): news, research (PAP), comments, calendars, credit lines, bank
// accounts for transfers, exchange rates, notification settings and applications. Dates are days
// from today.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Servers.Market;

namespace Servers.Tallelio
{
    public class TallelioData
    {
        public class Item
        {
            [JsonProperty("id")] public int Id { get; set; }
            [JsonProperty("kind")] public string Kind { get; set; }
            [JsonProperty("title")] public string Title { get; set; }
            [JsonProperty("text")] public string Text { get; set; }
            [JsonProperty("author")] public string Author { get; set; }
            [JsonProperty("company")] public string Company { get; set; }
            [JsonProperty("day")] public int Day { get; set; }
            // A PAP item's minutes after 9:00, and how many alike it stands for (past days' news).
            [JsonProperty("minute")] public int Minute { get; set; }
            [JsonProperty("count")] public int Count { get; set; }
            [JsonProperty("attachment")] public string Attachment { get; set; }
            // The account an outlook notice is for.
            [JsonProperty("account")] public string Account { get; set; }
            // An earlier cash operation's value (its kind is the operation type).
            [JsonProperty("value")] public double Value { get; set; }
            // The attachment's address, which the attachment request (U27) gives the phone.
            [JsonProperty("url")] public string Url { get; set; }
            // A market comment's introduction; a stock event's market; a macro event's country,
            // period, importance (1-3), values (actual, forecast, previous, revised), the chart's
            // unit and its points, one a month up to the event.
            [JsonProperty("introduction")] public string Introduction { get; set; }
            [JsonProperty("market")] public string Market { get; set; }
            [JsonProperty("country")] public string Country { get; set; }
            [JsonProperty("period")] public string Period { get; set; }
            [JsonProperty("importance")] public int? Importance { get; set; }
            [JsonProperty("values")] public List<string> Values { get; set; } = new List<string>();
            [JsonProperty("unit")] public string Unit { get; set; }
            [JsonProperty("points")] public List<double> Points { get; set; } = new List<double>();
            // When an outlook notice that the users' orders made came, in place of Day and Minute.
            [JsonProperty("time")] public DateTime? Time { get; set; }

            public DateTime Date => Time ?? DateTime.Today.AddDays(Day).AddHours(9).AddMinutes(Minute);
        }

        // Cancelled orders of a past day, Count alike a minute apart from 9:00.
        public class PastOrders
        {
            [JsonProperty("account")] public string Account { get; set; }
            [JsonProperty("isin")] public string Isin { get; set; }
            [JsonProperty("side")] public string Side { get; set; }
            [JsonProperty("quantity")] public double Quantity { get; set; }
            [JsonProperty("price")] public double Price { get; set; }
            [JsonProperty("day")] public int Day { get; set; }
            [JsonProperty("count")] public int Count { get; set; }
        }

        [JsonProperty("welcome")] public List<Item> Welcome { get; set; } = new List<Item>();
        // Older messages of the messages centre, sent page by page on request.
        [JsonProperty("history")] public List<Item> History { get; set; } = new List<Item>();
        [JsonProperty("outlook")] public List<Item> Outlook { get; set; } = new List<Item>();
        [JsonProperty("pap")] public List<Item> Pap { get; set; } = new List<Item>();
        // Kind U23 market comment, U24 session comment, U25 macro calendar, U26 stock calendar.
        [JsonProperty("information")] public List<Item> Information { get; set; } = new List<Item>();
        // Credit line by account number.
        [JsonProperty("credits")] public Dictionary<string, double> Credits { get; set; } = new Dictionary<string, double>();
        // Each currency's rates against PLN by the code the client reads (10725): QTNBLK, then S
        // for an order of one session or D for one over dates, then B for a buy or S for a sale.
        [JsonProperty("rates")] public Dictionary<string, Dictionary<string, double>> Rates { get; set; } = new Dictionary<string, Dictionary<string, double>>();
        // Bank account for transfers by broker account number and currency.
        [JsonProperty("bankAccounts")] public Dictionary<string, Dictionary<string, string>> BankAccounts { get; set; } = new Dictionary<string, Dictionary<string, string>>();
        // Earlier cash operations of the accounts, oldest first, in their financial history.
        [JsonProperty("operations")] public List<Item> Operations { get; set; } = new List<Item>();
        // Notification category code and its name.
        [JsonProperty("notifications")] public Dictionary<string, string> Notifications { get; set; } = new Dictionary<string, string>();
        // Application type code (NorsavanAppRequestType) and its form: name (title) and text.
        [JsonProperty("applications")] public Dictionary<string, Item> Applications { get; set; } = new Dictionary<string, Item>();
        // Permissions (U32: key 10712, value 10714) by user login; an accepted NCBOE application
        // turns BMTQuotationsForeign on, a BMTORFRN one BMTOrderForeign.
        [JsonProperty("permissions")] public Dictionary<string, Dictionary<string, bool>> Permissions { get; set; } = new Dictionary<string, Dictionary<string, bool>>();
        // Ids of the YouTube playlists of video comments (Data/youtube.json holds the playlists).
        [JsonProperty("youtubePlaylists")] public List<string> YoutubePlaylists { get; set; } = new List<string>();
        // The orders history before today, so that it runs over more than one page.
        [JsonProperty("pastOrders")] public List<PastOrders> Past { get; set; } = new List<PastOrders>();
        // Cash of the account a demo registration opens.
        [JsonProperty("demoCash")] public double DemoCash { get; set; }

        public static TallelioData Load(string dataDir = null)
        {
            return JsonConvert.DeserializeObject<TallelioData>(File.ReadAllText(Path.Combine(dataDir ?? MarketState.DataDir, "tallelio.json")));
        }
    }
}

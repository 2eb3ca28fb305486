/*
 * Declares the shapes Json.NET fills from instrument and statistics messages. Most fields are
 * nullable so absent keys stay null, and short JSON keys are mapped to readable names through
 * JsonProperty. Offer-book columns arrive as parallel arrays read by WasNullArrayConverter, and
 * Offers_Impl turns them into Line rows by index.
 */
namespace WasClient.ConnectionModels.Messages.Received.Objects
{
    using System;
    using System.Linq;
    using static ElteVex.Containers.OffersLines;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Converters;

    /// <summary>
    /// Top-level fields bind by their own names; each nested group stays null when its key is
    /// absent.
    /// </summary>
    internal class InstrumentData
    {
        public Data1_Impl data1;
        public Data2_Impl data2;
        public Data3_Impl data3;
        public Offers_Impl offers;
        public Trades_Impl[] trades;
        public int? lastTradeNo;
        public int? lastTradeDt;
        public Instrument info;
        public string status;

        public class Data1_Impl
        {
            [JsonProperty("a")]
            public double? StaticMaxCollars;
            [JsonProperty("b")]
            public double? StaticMinCollars;
            [JsonProperty("y")]
            public double? DynamicMaxCollars;
            [JsonProperty("z")]
            public double? DynamicMinCollars;
            [JsonProperty("r")]
            public double? ReferencePrice;
            [JsonProperty("o")]
            public double? DailyOpen;
            [JsonProperty("c")]
            public double? DailyClose;
            [JsonProperty("s")]
            public double? SettlementsValue;
        }

        public class Data2_Impl
        {
            /// <summary>
            /// UnixDateTimeConverter reads the number as seconds since the Unix epoch.
            /// </summary>
            [JsonConverter(typeof(UnixDateTimeConverter))]
            [JsonProperty("f")]
            public DateTime? TkoTwoTime;
            [JsonProperty("g")]
            public double? Tko;
            [JsonProperty("h")]
            public int? Two;
        }

        public class Data3_Impl
        {
            [JsonConverter(typeof(UnixDateTimeConverter))]
            [JsonProperty("t")]
            public DateTime? PriceTime;
            [JsonProperty("p")]
            public double? Price;
            [JsonProperty("v")]
            public int? Volume;
            [JsonProperty("i")]
            public int? Lop;
            [JsonProperty("m")]
            public double? DailyMin;
            [JsonProperty("x")]
            public double? DailyMax;
            [JsonProperty("l")]
            public int? TotalVolume;
            [JsonProperty("e")]
            public double? SessionTurnOver;
            [JsonProperty("u")]
            public double? TransactionTurnOver;
            [JsonProperty("q")]
            public int? TransactionCount;
        }

        /// <summary>
        /// Index n across the six arrays describes one price level; an array that is empty or
        /// begins with null deserializes to null.
        /// </summary>
        public class Offers_Impl
        {
            [JsonProperty("ap")]
            [JsonConverter(typeof(Converters.WasNullArrayConverter<double>))]
            public double[] Sell;

            [JsonProperty("as")]
            [JsonConverter(typeof(Converters.WasNullArrayConverter<int>))]
            public int[] qSell;

            [JsonProperty("an")]
            [JsonConverter(typeof(Converters.WasNullArrayConverter<int>))]
            public int[] nSell;

            [JsonProperty("bp")]
            [JsonConverter(typeof(Converters.WasNullArrayConverter<double>))]
            public double[] Buy;

            [JsonProperty("bs")]
            [JsonConverter(typeof(Converters.WasNullArrayConverter<int>))]
            public int[] qBuy;

            [JsonProperty("bn")]
            [JsonConverter(typeof(Converters.WasNullArrayConverter<int>))]
            public int[] nBuy;

            /// <summary>
            /// The row count is the longest array, so lengths 3 and 5 give 5; a null array counts
            /// as 0.
            /// </summary>
            public int GetOffersCount()
            {
                return (new[] { Sell?.Length ?? 0, qSell?.Length ?? 0, nSell?.Length ?? 0,
                    Buy?.Length ?? 0, qBuy?.Length ?? 0, nBuy?.Length ?? 0 }).Max();
            }

            /// <summary>
            /// A null array yields 0 for its column, but n must be below the length of every
            /// non-null array, since a shorter one throws IndexOutOfRangeException.
            /// </summary>
            public Line GetLine(int n)
            {
                return new Line()
                {
                    Sell = Sell?[n] ?? 0.00,
                    QSell = qSell?[n] ?? 0,
                    NSell = nSell?[n] ?? 0,
                    Buy = Buy?[n] ?? 0.00,
                    QBuy = qBuy?[n] ?? 0,
                    NBuy = nBuy?[n] ?? 0
                };
            }
        }

        /// <summary>
        /// Uses the same one-letter keys as Data3_Impl for t, p, v, u and i, plus n for the record
        /// number; here i is read as a double.
        /// </summary>
        public class Trades_Impl
        {
            [JsonConverter(typeof(UnixDateTimeConverter))]
            [JsonProperty("t")]
            public DateTime? TransactionTime;
            [JsonProperty("p")]
            public double? TransactionPrice;
            [JsonProperty("v")]
            public int? TransactionVolume;
            [JsonProperty("u")]
            public double? TransactionTurnover;
            [JsonProperty("i")]
            public double? TransactionLop;
            [JsonProperty("n")]
            public int? RecordNumber;
        }
    }

    /// <summary>
    /// Fields bind by name; the three summaries and four company lists stay null when absent.
    /// </summary>
    internal class StatisticsData
    {
        public StatSummary down;
        public StatSummary up;
        public StatSummary same;
        public StatCompany[] gainers;
        public StatCompany[] losers;
        public StatCompany[] turnover;
        public StatCompany[] trades;

        public class StatSummary
        {
            public int? ct;
            public double? to;
            public int? v;
            public int? tr;
        }

        public class StatCompany
        {
            public string isin;
            public double? chg;
            public double? to;
            public int? v;
            public int? tr;
            public double? l;
        }
    }
}

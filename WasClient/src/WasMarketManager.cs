/*
 * Keeps one MarketData per source code, created the first time a hello or source-structure message
 * names the source and never removed. Hello messages bring session dates, and OnSessionStart
 * decides whether a date opens a new session; only then are receivers and operations told, outside
 * the lock. Source-structure messages replace each source's category table, which GetSeriesIds and
 * IsNoVolumeInMetadata read later. Lookups by code go through the dictionary, while GetMarketCode
 * scans every entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElteVex;
using ElteVex.Enums;
using WasClient.ConnectionEngine;
using WasClient.ConnectionModels.Messages.Received;
using WasClient.Interfaces;

namespace WasClient
{
    /// <summary>
    /// One market per WAS source: its session from hello/st and the record series of each
    /// category from the source structure. Every access goes under _marketsSync.
    /// </summary>
    internal class WasMarketManager : IMarketManager
    {
        private class MarketData
        {
            public Market Market;
            public DateTime? SessionDate;
            public bool SessionActive;
            /// <summary>
            /// Keyed by category value and rebuilt as a whole by each source-structure message that
            /// names the source.
            /// </summary>
            public Dictionary<AssetCategory.CategoryValue, SourceStructure.sourceStructure_Impl.categories_Impl> Categories = new();
        }

        private readonly object _marketsSync = new();
        private readonly Dictionary<string, MarketData> _markets = new();

        public DateTime? GetMarketTime(string marketCode)
        {
            lock (_marketsSync)
            {
                // Null for a null or unknown code, and also for a known market that has no session
                // date yet.
                return marketCode != null && _markets.TryGetValue(marketCode, out var data) ? data.SessionDate : null;
            }
        }

        public Market GetMarket(string marketCode)
        {
            return TryGetMarket(marketCode);
        }

        /// <summary>
        /// Null for a market that no source gives.
        /// </summary>
        public string GetMarketCode(Market market)
        {
            lock (_marketsSync)
            {
                // A linear scan using Market.Equals. With no match, FirstOrDefault returns a
                // default pair whose Key is null. If several sources hold equal markets, the first
                // in dictionary order wins.
                return _markets.FirstOrDefault(item => item.Value.Market.Equals(market)).Key;
            }
        }

        /// <summary>
        /// A category missing from the source structure gives the series every trade has.
        /// </summary>
        public SeriesId[] GetSeriesIds(string marketCode, AssetCategory.CategoryValue category)
        {
            var structure = FindCategory(marketCode, category);
            // For example, before any source-structure message arrives, every category gets {
            // Value, Volume }.
            return structure?.GetCategorySeries() ?? new[] { SeriesId.Value, SeriesId.Volume };
        }

        public bool IsNoVolumeInMetadata(string marketCode, AssetCategory.CategoryValue category)
        {
            // False both when the category reports false and when the category is not known.
            return FindCategory(marketCode, category)?.IsNoVolumeInMetadata() ?? false;
        }

        public bool ContainMarket(Market market)
        {
            return GetMarketCode(market) != null;
        }

        public Market TryGetMarket(string source)
        {
            lock (_marketsSync)
            {
                return source != null && _markets.TryGetValue(source, out var data) ? data.Market : null;
            }
        }

        public void OnSessionEnd(string source)
        {
            lock (_marketsSync)
            {
                // An unknown source is ignored rather than added. The session date is kept, so a
                // later start with the same date still counts as a new session.
                if (source != null && _markets.TryGetValue(source, out var data))
                {
                    data.SessionActive = false;
                }
            }
        }

        /// <summary>
        /// True when the date starts a new session: another date than the known one, or any date
        /// after the session ended.
        /// </summary>
        public bool OnSessionStart(string source, DateTime sessionDate)
        {
            lock (_marketsSync)
            {
                var data = GetOrAdd(source);
                // Example: with known date D and the session active, D again gives false and any
                // other date gives true. After OnSessionEnd, even D gives true. On a first
                // sighting SessionDate is null, so the result is always true.
                bool newSession = data.SessionDate != sessionDate || !data.SessionActive;
                data.SessionDate = sessionDate;
                data.SessionActive = true;
                return newSession;
            }
        }

        public void ParseSourceStructureMessage(SourceStructure message, WasReceiverManager receivers)
        {
            if (message.sourceStructure == null)
            {
                return;
            }
            lock (_marketsSync)
            {
                foreach (var source in message.sourceStructure)
                {
                    var data = GetOrAdd(source.Key);
                    // Clearing first makes a category dropped from the message disappear instead
                    // of lingering. If two keys map to the same value, the last one wins.
                    data.Categories.Clear();
                    foreach (var category in source.Value.categories ?? new())
                    {
                        data.Categories[AssetCategory.FromString(category.Key).Value] = category.Value;
                    }
                }
            }
        }

        /// <summary>
        /// Adds the markets of the hello's sources. A source whose session changed tells its
        /// receivers and operations. Returns the source codes.
        /// </summary>
        public List<string> ParseHelloMessage(Hello message, WasReceiverManager receivers, WasOperations operations)
        {
            var sources = new List<string>();
            foreach (var source in message.source)
            {
                sources.Add(source.Key);
                DateTime? sessionDate = source.Value.GetSessionDate();
                if (sessionDate == null)
                {
                    // A source without a session date is still registered, so TryGetMarket and
                    // GetMarketCode find it.
                    lock (_marketsSync) { GetOrAdd(source.Key); }
                }
                else if (OnSessionStart(source.Key, sessionDate.Value))
                {
                    ((IReceiverManager)receivers).SendSessionDateToReceivers(source.Key, sessionDate.Value);
                    // Receivers and operations hear of a session only when it is new, so repeated
                    // hellos for an unchanged active session cause no notifications.
                    operations.SubscribeOperationsOnSession(TryGetMarket(source.Key), sessionDate.Value);
                }
            }
            return sources;
        }

        private SourceStructure.sourceStructure_Impl.categories_Impl FindCategory(string marketCode, AssetCategory.CategoryValue category)
        {
            lock (_marketsSync)
            {
                return marketCode != null && _markets.TryGetValue(marketCode, out var data) && data.Categories.TryGetValue(category, out var found) ? found : null;
            }
        }

        /// <summary>
        /// Callers must hold _marketsSync. A null source throws from Dictionary.TryGetValue.
        /// </summary>
        private MarketData GetOrAdd(string source)
        {
            if (!_markets.TryGetValue(source, out var data))
            {
                data = new MarketData { Market = new Market(source) };
                _markets.Add(source, data);
            }
            return data;
        }
    }
}

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using WasClient.ConnectionModels.Messages.Received.Objects;

namespace WasClient.ConnectionModels.Messages.Received
{
    /// <summary>
    /// Dane w momencie otrzymiania danych
    /// </summary>
    class Data : BaseWasMessage
    {
        /// <summary>
        /// Wszystkie dane
        /// </summary>
        public Dictionary<string, JObject> data;
        /// <summary>
        /// Statusy źródeł
        /// </summary>
        public Dictionary<string, int> status;

        /// <summary>
        /// Dane dla instrumentów
        /// </summary>
        [NonSerialized]
        public IEnumerable<KeyValuePair<string, InstrumentData>> Instruments;

        /// <summary>
        /// Dane dla statystyk
        /// </summary>
        [NonSerialized]
        public IEnumerable<KeyValuePair<string, StatisticsData>> Statistics;

        /// <summary>
        /// odczytanie wszstkiego co może przyjść w tych danych
        /// </summary>
        /// <param name="context"></param>
        [System.Runtime.Serialization.OnDeserialized]
        public void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // When data is absent, Instruments and Statistics stay null, not empty.
            if (data != null)
            {
                // Keys ending in "stat" are statistics and all other keys are instruments. Both
                // projections are lazy and are re-run on each enumeration.
                Statistics = data
                    .Where(pair => pair.Key.EndsWith("stat"))
                    .Select(pair => new KeyValuePair<string, StatisticsData>(pair.Key, pair.Value.ToObject<StatisticsData>()));

                Instruments = data
                    .Where(pair => !pair.Key.EndsWith("stat"))
                    .Select(pair => new KeyValuePair<string, InstrumentData>(pair.Key, pair.Value.ToObject<InstrumentData>()));
            }
        }
    }
}

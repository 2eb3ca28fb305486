using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WasClient.ConnectionModels.Messages.Received
{
    /// <summary>
    /// We wszystkich miejscach tam, gdzie data oznacza, że dotarliśmy do końca sesji (sesja przekroczyła upperdelay: kiedyś po prostu interwały się będą wyświetlały) data to ISO date
    /// </summary>
    class Status : BaseWasMessage
    {
        /// <summary>
        /// Dodatkowe nazwy pól z statusami
        /// </summary>
        [NonSerialized]
        public IEnumerable<KeyValuePair<string, int>> Data;

        /// <summary>
        /// odczytywanie poprzez reflekcję i nazwy pól
        /// </summary>
        [JsonExtensionData]
        private Dictionary<string, JToken> _extensionData;
        /// <summary>
        /// odczytywanie poprzez reflekcję i nazwy pól
        /// </summary>
        /// <param name="context"></param>
        [System.Runtime.Serialization.OnDeserialized]
        public void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // Every field other than op is read as an integer status keyed by its name. A
            // non-integer value throws during enumeration, because the projection is lazy.
            if (_extensionData != null)
                Data = _extensionData.Select(pair => new KeyValuePair<string, int>(pair.Key, pair.Value.ToObject<int>()));
        }
    }
}

using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace WasClient.ConnectionModels.Messages.Received.Objects
{
    /// <summary>
    /// Dane instrumentu
    /// </summary>
    class Instrument
    {
        /// <summary>
        /// Dostawca danego Instrumentu
        /// </summary>
        public string source;
        /// <summary>
        /// Isin danego instrumentu
        /// </summary>
        public string isin;
        /// <summary>
        /// Instrument jest dostępny dla aktualnie skasowanej sesji (na razie true cały czas)
        /// </summary>
        public bool? act;
        /// <summary>
        /// Nazwa instrumentu dostawcy
        /// </summary>
        public string name;
        /// <summary>
        /// Ticker instrumentu
        /// </summary>
        public string ticker;
        /// <summary>
        /// MarketData dla instrumentu
        /// </summary>
        public int? md;
        /// <summary>
        /// Walut instrumentu
        /// </summary>
        public string curr;
        /// <summary>
        /// Precysja danego instrumentu
        /// </summary>
        public int? prec;
        /// <summary>
        /// Mnożnik precyzji danego instrumentu
        /// </summary>
        public int? precm;
        /// <summary>
        /// Precyzja walutowa
        /// </summary>
        public int? precmc;
        /// <summary>
        /// Kategoria instrumentu
        /// </summary>
        public string cat;
        /// <summary>
        /// Mnożnik wartości
        /// </summary>
        public double? mult;
        /// <summary>
        /// MIC Giełdy
        /// </summary>
        public string mic;
        /// <summary>
        /// Segment giełdy danego instrumentu
        /// </summary>
        public string seg;
        /// <summary>
        /// Bazowy instrument
        /// </summary>
        public string bi;
        /// <summary>
        /// Nominał instrumentu
        /// </summary>
        public int? nom;
        /// <summary>
        /// Data wygaśnięci instrumentu terminowego
        /// </summary>
        public DateTime? exp;
        /// <summary>
        /// Jednostki wolumenu
        /// </summary>
        public int? unit;
        /// <summary>
        /// Step actions - dla obligacji i innych instrumentów, dla poszczególnych przedziałów wyceny
        /// </summary>
        public JToken pt;

        /// <summary>
        /// Step actions - dla obligacji i innych instrumentów, dla poszczególnych przedziałów wyceny
        /// </summary>
        [NonSerialized]
        public string StepId;

        /// <summary>
        /// Informacja o kroku ceny (wymagane przez niektórych dostawców)
        /// </summary>
        [NonSerialized]
        public IEnumerable<pt_Impl> StepArray;

        /// <summary>
        /// Dane wysyłane przez serwer, dotyczące Instrumentu
        /// </summary>
        internal class pt_Impl
        {
            /// <summary>
            /// These defaults apply only to properties missing from a pt entry. An explicit JSON
            /// null still overwrites them.
            /// </summary>
            public double? min = 0;
            public double? max = 0;
            public double? tick = 0;
            public int? precision = 0;
        }

        /// <summary>
        /// Odczyt danych instrumentu
        /// </summary>
        /// <param name="context"></param>
        [System.Runtime.Serialization.OnDeserialized]
        public void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
        {
            // pt is either an array of step ranges or a single identifier. Only one of StepArray
            // and StepId is set, and both stay null otherwise. StepArray is lazy and is
            // re-deserialized on each enumeration.
            if (pt is JArray)
            {
                StepArray = (from value in pt as JArray select value.ToObject<pt_Impl>());
            }
            else if (pt is JValue)
            {
                StepId = pt.Value<string>();
            }
        }
    }
}

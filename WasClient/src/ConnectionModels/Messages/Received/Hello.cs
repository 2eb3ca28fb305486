using ElteVex.Proxy.DataStructs;
using System;
using System.Collections.Generic;

namespace WasClient.ConnectionModels.Messages.Received
{
    /// <summary>
    /// Wyświetla informację ile czasu przeminęło od początku danej sesji (sesja ustawiona jeżeli ma więcej jak 'dt' pełnych sekund)
    /// </summary>
    class Hello : BaseWasMessage
    {
        /// <summary>
        /// Informacje o źródłach
        /// </summary>
        public Dictionary<string, source_Impl> source = new Dictionary<string, source_Impl>();

        /// <summary>
        /// Dodane źródło
        /// </summary>
        public class source_Impl
        {
            /// <summary>
            /// Źródło danych
            /// </summary>
            public string source;
            /// <summary>
            /// Start sesji w formacie ISO z microsekundami
            /// </summary>
            public string session;
            /// <summary>
            /// Czy sesja jest aktywna
            /// </summary>
            public bool? sessionActive;
            /// <summary>
            /// Ile sekund minęło od ostatniego wysłania danych
            /// </summary>
            public int? dt;
            /// <summary>
            /// Strefa dla danych
            /// </summary>
            public string timezone;
            /// <summary>
            /// Przesunięcie w minutach dla strefy "timezone"
            /// </summary>
            public int? offset;
            /// <summary>
            /// Status źródła, jakie ma informację - można np. zignorować
            /// </summary>
            public string sync;

            /// <summary>
            /// Data początku sesji, jeżeli jest
            /// </summary>
            public DateTime? GetSessionDate()
            {
                // A missing session gives null. The ISO text with microseconds is parsed by
                // WasHelper.
                return session == null ? null : (DateTime?)WasHelper.ParseDateIso8601(session);
            }
        }
    }
}

using ElteVex.Proxy.DataStructs;
using System;

namespace WasClient.ConnectionModels.Messages.Received
{
    /// <summary>
    /// Status dla danego źródła
    /// </summary>
    class St : BaseWasMessage
    {
        /// <summary>
        /// Źródło danych z serwera
        /// </summary>
        public string source;

        /// <summary>
        /// Start sesji w formacie ISO z microsekundami
        /// </summary>
        public string session;

        /// <summary>
        /// Strefa dla danych
        /// </summary>
        public string timezone;
        /// <summary>
        /// Przesunięcie w minutach dla strefy "timezone"
        /// </summary>
        public int? offset;
        /// <summary>
        /// Czy sesja jest aktywna
        /// </summary>
        public bool? sessionActive;

        /// <summary>
        /// Status źródła, jakie ma informację - można np. zignorować
        /// </summary>
        public string sync;

        /// <summary>
        /// Data początku sesji, jeżeli jest
        /// </summary>
        public DateTime? GetSessionDate()
        {
            // A missing session gives null, with no parsing attempted.
            return session == null ? null : (DateTime?)WasHelper.ParseDateIso8601(session);
        }
    }
}

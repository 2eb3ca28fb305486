using System;
using System.Collections.Generic;

namespace WasClient.ConnectionModels.Messages.Received.Objects
{
    /// <summary>
    /// Lista instrumentów dla danych źródeł
    /// </summary>
    class InstrumentList : BaseWasMessage
    {
        /// <summary>
        /// Źródła, przychodzi, kiedy był pobierany request o listę instrumentów
        /// </summary>
        public string[] source;

        /// <summary>
        /// Lista instrumentów z serwera
        /// </summary>
        public Dictionary<string, Instrument> instrumentList;

        /// <summary>
        /// Id prośby
        /// </summary>
        public string reqId = String.Empty;
    }
}

namespace WasClient.ConnectionModels.Messages.Sent
{
    /// <summary>
    /// Zapytanie o szczegóły instrumentu
    /// </summary>
    class GetInstrumentInfo : BaseWasMessage
    {
        /// <summary>
        /// Id w formacie:
        /// 
        ///     MARKET:ISIN:SERIE_INTERWAŁOWE
        ///     
        /// </summary>
        public string id;

        /// <summary>
        /// Request Id
        /// 
        /// Id musi być unikalny w obrębie połączenia, jednak nie musi być unikalny w obrębie wielu połączeń/sesji
        /// 
        /// Np. jeżeli jest to zapytanie dyrektyw, to danemu zapytaniu o dyrektywę musi odpowiadać jedna wiadomość, z takim samym numerem Request Id
        /// 
        /// </summary>
        public string reqId;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public GetInstrumentInfo() : base()
        {
            // The id uses the same colon format that HeaderToId parses. The reply is matched to
            // its request by reqId.
            this.op = "getInstrumentInfo";
        }
    }
}

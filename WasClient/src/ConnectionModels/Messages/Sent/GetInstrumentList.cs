namespace WasClient.ConnectionModels.Messages.Sent
{
    /// <summary>
    /// Wiadomość do serwera, aby pobrać listę instrumentów dla danej/danych giełdy
    /// </summary>
    class GetInstrumentList : BaseWasMessage
    {
        /// <summary>
        /// Markety (źródła) do pobrania
        /// </summary>
        public string[] source;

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
        public GetInstrumentList() : base()
        {
            // The reqId has to be set by the caller, because null fields are left out of the JSON.
            this.op = "getInstrumentList";
        }
    }
}

namespace WasClient.ConnectionModels.Messages.Sent
{
    /// <summary>
    /// Wiadomość do serwera, aby pobrać strukturę danych (typy serii wraz z danymi meta serii)
    /// </summary>
    class GetSourceStructure : BaseWasMessage
    {
        /// <summary>
        /// Markety (źródła) do pobrania
        /// </summary>
        public string[] source;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public GetSourceStructure() : base()
        {
            // The reply arrives with op "sourceStructure" and is parsed into SourceStructure.
            this.op = "getSourceStructure";
        }
    }
}

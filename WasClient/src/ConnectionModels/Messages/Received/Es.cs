namespace WasClient.ConnectionModels.Messages.Received
{
    /// <summary>
    /// Notyfikacja o daniu źródle, czy wszystkie dane zostały przesłane
    /// </summary>
    class Es : BaseWasMessage
    {
        /// <summary>
        /// Źródło danych
        /// </summary>
        public string source;
    }
}

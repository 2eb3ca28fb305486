using WasClient.ConnectionModels.Messages.Received.Objects;

namespace WasClient.ConnectionModels.Messages.Received
{
    /// <summary>
    /// Odpowież z informacjami o danym instrumencie
    /// </summary>
    class InstrumentInfo : BaseWasMessage
    {
        /// <summary>
        /// Informacja o danym instrumencie
        /// </summary>
        public Instrument instrumentInfo;
    }
}

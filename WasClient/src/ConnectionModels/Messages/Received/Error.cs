using Newtonsoft.Json.Linq;

namespace WasClient.ConnectionModels.Messages.Received
{
    /// <summary>
    /// Błąd z serwera
    /// </summary>
    class Error : BaseWasMessage
    {
        /// <summary>
        /// REQID powiązane z błedem
        /// </summary>
        public string reqId = string.Empty;
        /// <summary>
        /// Kod błędu
        /// </summary>
        public int? code;
        /// <summary>
        /// Opis kodu błędu
        /// </summary>
        public string text;
        /// <summary>
        /// Informacja o polu i dlaczego błąd
        /// </summary>
        public JObject data;
    }
}

namespace WasClient.ConnectionModels.Messages.Sent
{
    /// <summary>
    /// Wiadomość do serwera w celu autoryzacji
    /// </summary>
    public class Authorization : BaseWasMessage
    {
        /// <summary>
        /// Klucz do autoryzacji
        /// </summary>
        public string key = string.Empty;
        /// <summary>
        /// Nazwa aplikacji logującej się
        /// </summary>
        public string app = string.Empty;
        /// <summary>
        /// Wersja aplikacji logującej się
        /// </summary>
        public string appVersion = string.Empty;

        /// <summary>
        /// Konstruktor
        /// </summary>
        public Authorization() : base()
        {
            // The op value selects the server command and is serialized together with the key and
            // app fields.
            this.op = "auth";
        }
    }
}

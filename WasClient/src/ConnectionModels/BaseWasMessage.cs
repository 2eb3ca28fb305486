using Newtonsoft.Json;

namespace WasClient.ConnectionModels
{
    /// <summary>
    /// Bazowa wiadomość
    /// </summary>
    public class BaseWasMessage
    {
        /// <summary>
        /// Operacja do wykonania
        /// </summary>
        public string op;

        /// <summary>
        /// Odczytanie wiadomości z json
        /// </summary>
        /// <returns></returns>
        internal string GetMessageString()
        {
            // Null fields are left out of the JSON, so unset optional request fields are not sent
            // to the server.
            var result = JsonConvert.SerializeObject(this, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

            return result;
        }
    }
}

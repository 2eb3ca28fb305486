/*
 * Turns a failed web call into one of three messages on an IExceptionMessageProvider. A readable
 * JSON error body becomes a definition error, other HTTP responses become a service error carrying
 * the status, and an exception with no HTTP response becomes an undefined error.
 */
using AlertsModule.DataObjects;
using System.Net;
using System.Linq;

namespace AlertsModule.Helpers
{
    public class AlertExceptionHelper : IExceptionHelper
    {
        public IExceptionMessageProvider MessageProvider { get; }

        public AlertExceptionHelper(IExceptionMessageProvider MessageProvider)
        {
            this.MessageProvider = MessageProvider;
        }

        /// <summary>
        /// Returns false only for null input; every other exception counts as handled. A status
        /// below 500 whose body parses to a non-null AlertResponseData goes to SendDefinitionError,
        /// with each error value turned into a string, or a null dictionary when Errors is null.
        /// All other responses go to SendServiceError, and the response is closed in both branches.
        /// </summary>
        public bool ProcessWebException(WebException Excep)
        {
            if (Excep == null) return false;
            HttpWebResponse response = Excep.Response as HttpWebResponse;

            if (response != null)
            {
                AlertResponseData data;
                if (response.StatusCode < HttpStatusCode.InternalServerError && response.GetResponseStream().CanRead && JsonHelper.TryItemFromStream(response.GetResponseStream(), out data) && data != null)
                {
                    MessageProvider.SendDefinitionError(data, data.Errors?.ToDictionary(x => x.Key, x => x.Value.ToString()));
                }
                else
                {
                    MessageProvider.SendServiceError(response.StatusCode);
                }
                response.Close();
            }
            else
            {
                MessageProvider.SendUndefinedError(Excep);
            }
            return true;
        }
    }
}

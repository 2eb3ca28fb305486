/*
 * Contract for handling a WebException; what the returned bool means is left to each
 * implementation.
 */
using System.Net;

namespace AlertsModule.Helpers
{
    public interface IExceptionHelper
    {
        bool ProcessWebException(WebException Excep);
    }
}

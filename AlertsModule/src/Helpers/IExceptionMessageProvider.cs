using AlertsModule.DataObjects;
using System.Collections.Generic;
using System.Net;

namespace AlertsModule.Helpers
{
    /// <summary>
    /// Shows the user what went wrong in a cloud request.
    /// </summary>
    public interface IExceptionMessageProvider
    {
        void SendDefinitionError(AlertResponseData Response, IEnumerable<KeyValuePair<string, string>> Errors);
        void SendServiceError(HttpStatusCode ErrorCode);
        void SendUndefinedError(WebException Excep);
    }
}

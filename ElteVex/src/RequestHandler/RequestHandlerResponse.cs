/*
 * Wraps an HttpWebResponse. It copies the selected headers once, at construction, and forwards
 * body reads and disposal to the wrapped response. The implicit conversion hands back the wrapped
 * response for code that needs it directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;

namespace ElteVex.RequestHandler
{
    /// <summary>
    /// The response of a RequestHandlerQuery: StatusCode as an int, the headers asked for in
    /// RetrieveHeaders, and the body. It converts to the underlying HttpWebResponse.
    /// </summary>
    public class RequestHandlerResponse : IDisposable
    {
        private readonly HttpWebResponse _response;

        public int StatusCode => (int)_response.StatusCode;

        /// <summary>
        /// Keys keep the spelling given in RetrieveHeaders and use the default case-sensitive
        /// comparer, so look them up with that same spelling. A header absent from the response
        /// gets no key.
        /// </summary>
        public Dictionary<string, string> Headers { get; } = new Dictionary<string, string>();

        public RequestHandlerResponse(HttpWebResponse response, string[] retrieveHeaders)
        {
            _response = response;
            foreach (var name in retrieveHeaders ?? Array.Empty<string>())
            {
                string value = response.Headers[name];
                if (value != null)
                {
                    Headers[name] = value;
                }
            }
        }

        public Stream GetResponseStream()
        {
            return _response.GetResponseStream();
        }

        public async Task<string> GetResponseString()
        {
            // Disposing the reader also closes the response stream, so the body can be read this
            // way only once.
            using (var reader = new StreamReader(_response.GetResponseStream()))
            {
                return await reader.ReadToEndAsync().ConfigureAwait(false);
            }
        }

        public void Dispose()
        {
            _response.Dispose();
        }

        public static implicit operator HttpWebResponse(RequestHandlerResponse response)
        {
            return response._response;
        }
    }
}

/*
 * Builds an HttpWebRequest from the settable properties, writes Content as a UTF-8 body when it is
 * set, awaits the response and wraps it in a RequestHandlerResponse. The wrapper copies the
 * headers named in RetrieveHeaders. A property left null or zero leaves the matching request
 * setting untouched. The caller owns the returned response and must dispose it.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace ElteVex.RequestHandler
{
    /// <summary>
    /// One HTTP request, sent with HttpWebRequest. As with HttpWebRequest, a status outside 2xx
    /// ends in a WebException whose Response is the HttpWebResponse.
    /// </summary>
    public class RequestHandlerQuery
    {
        public enum ContentType
        {
            Json
        }

        public string Url { get; set; }
        public string Method { get; set; } = "GET";
        /// <summary>
        /// The whole Authorization header value, e.g. "Basic ...".
        /// </summary>
        public string Authorization { get; set; }
        public string Accept { get; set; }
        public bool SetDecompression { get; set; }
        /// <summary>
        /// Milliseconds; 0 keeps the HttpWebRequest default.
        /// </summary>
        public int Timeout { get; set; }
        public string Content { get; set; }
        public ContentType Type { get; set; }
        public Dictionary<string, string> CustomHeaders { get; set; }
        /// <summary>
        /// Response headers to copy into RequestHandlerResponse.Headers.
        /// </summary>
        public string[] RetrieveHeaders { get; set; }

        public async Task<RequestHandlerResponse> GetResponseAsync()
        {
            var request = WebRequest.CreateHttp(Url);
            request.Method = Method;
            if (Authorization != null)
            {
                request.Headers[HttpRequestHeader.Authorization] = Authorization;
            }
            if (Accept != null)
            {
                request.Accept = Accept;
            }
            if (SetDecompression)
            {
                request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            }
            if (Timeout > 0)
            {
                request.Timeout = Timeout;
            }
            // Applied after Authorization, so an Authorization entry here replaces the value set
            // from the Authorization property.
            if (CustomHeaders != null)
            {
                foreach (var header in CustomHeaders)
                {
                    request.Headers[header.Key] = header.Value;
                }
            }
            // The body is written before the response is requested. With Content null, neither a
            // body nor a content type is sent.
            if (Content != null)
            {
                request.ContentType = Type == ContentType.Json ? "application/json" : "text/plain";
                // Encoding.GetBytes adds no UTF-8 preamble, so body.Length is exactly the number
                // of bytes written.
                byte[] body = Encoding.UTF8.GetBytes(Content);
                using (Stream stream = await request.GetRequestStreamAsync().ConfigureAwait(false))
                {
                    await stream.WriteAsync(body, 0, body.Length).ConfigureAwait(false);
                }
            }
            // Because of ConfigureAwait(false), the rest of this method may run on a thread-pool
            // thread rather than on the caller's context.
            var response = (HttpWebResponse)await request.GetResponseAsync().ConfigureAwait(false);
            return new RequestHandlerResponse(response, RetrieveHeaders);
        }
    }
}

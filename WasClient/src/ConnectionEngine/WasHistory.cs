/*
 * Manages an authenticated session with the history REST server and dispatches queued history
 * requests. SetupHistory stores the base URI and Basic credential. AuthorizeHistory posts to base
 * + "/token", turns the returned token into a Base64 credential, sets the state to Active and then
 * drains the queue. EnqueueHistoryRequest queues a request and, depending on the state, starts
 * authorization or drains at once; each dequeued request is served from its cache file when
 * usable, otherwise fetched and cached. Results reach WasHistoryResponseEventHandler from tasks
 * started with Task.Run, while _wasHistoryLock guards state, queue and token and is released
 * before every network call.
 */
namespace WasClient.ConnectionEngine
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Threading.Tasks;
    using ElteVex.RequestHandler;
    using Newtonsoft.Json;
    using WasClient.History;

    internal class WasHistory
    {
        #region Comms

        /// <summary>
        /// Carries the HTTP status so AuthorizeHistory can return it to its caller.
        /// </summary>
        public class WasRequestException : Exception
        {
            public HttpStatusCode StatusCode;

            public WasRequestException(string message, HttpStatusCode code) : base(message)
            {
                StatusCode = code;
            }
        }

        /// <summary>
        /// The default value, Disconnected, is the starting state. Error is set by any failed
        /// authorization, disconnect or data request, and a new request treats it like
        /// Disconnected.
        /// </summary>
        public enum WasHistoryState
        {
            Disconnected,
            Authorizing,
            Active,
            Error,
            NoPermission
        }

        /// <summary>
        /// RestPath is appended to the history base URI, and RequestId travels in the
        /// X-Client-Request-ID header. FileDirectory and FileName must both be set for caching, and
        /// VerifySessionDate, when set, rejects a cached file that ends before it.
        /// </summary>
        public class HistoryRequest
        {
            public string RequestId;
            public string RestPath;
            public string FileDirectory;
            public string FileName;
            public DateTime? VerifySessionDate;
        }

        private class TokenResponseJson
        {
            public string token;
        }

        #endregion

        private readonly object _wasHistoryLock = new object();

        /// <summary>
        /// Requests waiting for the Active state; only ProcessQueuedRequests removes them.
        /// </summary>
        private readonly Queue<HistoryRequest> _historyRequests = new Queue<HistoryRequest>();

        private WasHistoryState _state;
        private Uri _historyUri;
        private string _historyAuthorize;
        /// <summary>
        /// Base64 credential derived from the server token; empty until authorization succeeds.
        /// </summary>
        private string _historyToken;

        public event EventHandler<WasClient.ConnectionEngine.WasHistoryEvent.WasHistoryResponseEventArgs>
            WasHistoryResponseEventHandler;

        public WasHistoryState State
        {
            get
            {
                lock (_wasHistoryLock)
                {
                    return _state;
                }
            }
        }

        /// <summary>
        /// Empties the token and pending requests but leaves _state untouched, so the token stays
        /// empty until the next AuthorizeHistory even if the state still reads Active.
        /// </summary>
        public void SetupHistory(Uri host, string authorizationHeaderInfo)
        {
            lock (_wasHistoryLock)
            {
                _historyUri = host;
                _historyAuthorize = authorizationHeaderInfo;
                _historyToken = String.Empty;
                _historyRequests.Clear();
            }
        }

        /// <summary>
        /// Returns Unused when another authorization is running and throws
        /// InvalidOperationException when already Active. From Disconnected, Error or NoPermission
        /// it proceeds.
        /// </summary>
        public async Task<HttpStatusCode> AuthorizeHistory()
        {
            Uri authUri;
            string authStr;
            HttpStatusCode userFeedback;
            lock (_wasHistoryLock)
            {
                switch (_state)
                {
                    case WasHistoryState.Authorizing:
                        return HttpStatusCode.Unused;
                    case WasHistoryState.Active:
                        throw new InvalidOperationException("historia już jest połączona");
                }

                // Marking Authorizing under the lock makes concurrent callers return Unused before
                // any request is sent; the copies below let the request itself run outside the
                // lock.
                _state = WasHistoryState.Authorizing;
                authUri = new Uri(_historyUri?.ToString() + "/token");
                authStr = _historyAuthorize;
            }

            TokenResponseJson response;
            try
            {
                var request = RequestHandler.GetCompatibleQuery();
                request.Url = authUri.ToString();
                request.Method = "POST";
                request.Authorization = "Basic " + authStr;
                request.Accept = "application/json";

                using (var httpResponse = await request.GetResponseAsync())
                {
                    var responseString = await httpResponse.GetResponseString();
                    userFeedback = (HttpStatusCode)httpResponse.StatusCode;
                    // Any reply other than 200 with a body, or a body without a token, becomes a
                    // WasRequestException so its status reaches the caller.
                    if (userFeedback == HttpStatusCode.OK && responseString != null)
                    {
                        response = JsonConvert.DeserializeObject<TokenResponseJson>(responseString);
                        if (response == null || string.IsNullOrEmpty(response.token))
                        {
                            throw new WasRequestException("błąd parsowania AuthorizeHistory", userFeedback);
                        }
                    }
                    else
                    {
                        throw new WasRequestException("błąd autoryzacji", userFeedback);
                    }
                }
            }
            catch (WasRequestException e)
            {
                lock (_wasHistoryLock)
                {
                    _state = WasHistoryState.Error;
                }

                // A failed authorization returns the server status and other exceptions return
                // Unused. Both leave the state Error, so the next EnqueueHistoryRequest retries.
                return e.StatusCode;
            }
            catch (Exception)
            {
                lock (_wasHistoryLock)
                {
                    _state = WasHistoryState.Error;
                }

                return HttpStatusCode.Unused;
            }

            lock (_wasHistoryLock)
            {
                // State and token change in one locked block, so no thread sees Active without the
                // new token.
                _state = WasHistoryState.Active;
                // The UTF-8 bytes of "_token:" + token are Base64-encoded with '+' and '/' swapped
                // for '-' and '_', keeping '=' padding. The result is later sent as a Basic
                // credential.
                byte[] btArray = System.Text.Encoding.UTF8.GetBytes("_token:" + response.token);
                _historyToken = Convert.ToBase64String(btArray, 0, btArray.Length)
                    .Replace('+', '-').Replace('/', '_'); // base64url-safe
            }

            // Requests queued while authorization was running are dispatched now.
            ProcessQueuedRequests();
            return userFeedback;
        }

        /// <summary>
        /// Being async void, it cannot be awaited and handles all its own exceptions. Only an
        /// Authorizing or Active session sends the DELETE.
        /// </summary>
        public async void DisconnectHistory()
        {
            Uri authUri;
            lock (_wasHistoryLock)
            {
                var state = _state;
                if (state == WasHistoryState.Disconnected ||
                    state == WasHistoryState.Error || state == WasHistoryState.NoPermission)
                {
                    return;
                }

                // Same token endpoint as authorization, called without an Authorization header.
                authUri = new Uri(_historyUri?.ToString() + "/token");
            }

            try
            {
                var request = RequestHandler.GetCompatibleQuery();
                request.Url = authUri.ToString();
                request.Method = "DELETE";
                request.Accept = "application/json";

                (await request.GetResponseAsync()).Dispose();
                lock (_wasHistoryLock)
                {
                    // The token and the queue are left in place after a successful disconnect.
                    _state = WasHistoryState.Disconnected;
                }
            }
            catch (Exception)
            {
                lock (_wasHistoryLock)
                {
                    // A failed DELETE still ends the session, as Error.
                    _state = WasHistoryState.Error;
                }
            }
        }

        /// <summary>
        /// The request is built outside the lock. Disconnected or Error queue it and start
        /// authorization; Authorizing queues it for the drain that follows; NoPermission drops it;
        /// Active queues it and drains at once.
        /// </summary>
        public void EnqueueHistoryRequest(ElteVex.Provider.SubscribeParams historyParams, DateTime sessionDate,
            string marketCode)
        {
            var historyRequest =
                HistoryMessageGenerator.GenerateSubscriptionRequestMessage(historyParams, sessionDate, marketCode);
            bool processQueue = false;
            lock (_wasHistoryLock)
            {
                switch (_state)
                {
                    case WasHistoryState.Disconnected:
                    case WasHistoryState.Error:
                        _historyRequests.Enqueue(historyRequest);
                        // AuthorizeHistory takes this same lock, so its work waits until the lock
                        // is released here.
                        Task.Run<HttpStatusCode>(AuthorizeHistory);
                        return;
                    case WasHistoryState.Authorizing:
                        _historyRequests.Enqueue(historyRequest);
                        break;
                    case WasHistoryState.NoPermission:
                        break;
                    case WasHistoryState.Active:
                        _historyRequests.Enqueue(historyRequest);
                        processQueue = true;
                        break;
                    default:
                        processQueue = true;
                        break;
                }
            }

            // Draining runs outside the lock because ProcessQueuedRequests takes it for each item.
            if (processQueue)
            {
                ProcessQueuedRequests();
            }
        }

        /// <summary>
        /// Throws when requests are waiting but no token is set, and the exception reaches
        /// whichever caller triggered the drain.
        /// </summary>
        private void ProcessQueuedRequests()
        {
            string token;
            lock (_wasHistoryLock)
            {
                if (_historyRequests.Count == 0)
                {
                    return;
                }

                token = _historyToken;
                if (string.IsNullOrEmpty(token))
                {
                    throw new Exception("brakujący token dla komunikacji z historią");
                }
            }

            // Each locked pass dequeues one item. The loop stops when the queue is empty or the
            // state has left Active, which leaves the remaining items queued.
            HistoryRequest nextRequest;
            do
            {
                lock (_wasHistoryLock)
                {
                    if (_state != WasHistoryState.Active)
                    {
                        break;
                    }

                    nextRequest = _historyRequests.Count != 0 ? _historyRequests.Dequeue() : null;
                }

                if (nextRequest != null)
                {
                    // A per-iteration copy binds each task to its own request.
                    var processedRequest = nextRequest;
                    Uri targetUri = new Uri(_historyUri?.ToString() + processedRequest.RestPath);
                    // Each request runs in its own task, so requests overlap and their events can
                    // arrive in any order.
                    Task.Run(async () =>
                    {
                        // The network is used only when the cache is missing, unreadable or stale.
                        if (!ProcessHistoryLocalData(processedRequest))
                        {
                            await SendHistoryDataRequest(targetUri, token, processedRequest);
                        }
                    });
                }
            } while (nextRequest != null);
        }

        /// <summary>
        /// Returns true only after it has raised the event from a cached file.
        /// </summary>
        private bool ProcessHistoryLocalData(HistoryRequest currentRequest)
        {
            if (string.IsNullOrEmpty(currentRequest.FileDirectory) ||
                string.IsNullOrEmpty(currentRequest.FileName))
            {
                return false;
            }

            string localData;
            if (ElteVex.HistoryStorageHelper.ReadFile(
                    currentRequest.FileDirectory, currentRequest.FileName, out localData))
            {
                var headerId = HistoryMessageParser.FilenameToId(
                    currentRequest.FileDirectory, currentRequest.FileName);

                var eventArgs = new WasClient.ConnectionEngine.WasHistoryEvent.WasHistoryResponseEventArgs()
                {
                    Header = headerId,
                    Data = HistoryMessageParser.ParseHistoryData(headerId, localData),
                };

                // Only the date part of the last cached time is compared, against the full
                // VerifySessionDate value. Null or empty parsed data skips this check and is still
                // raised.
                if (currentRequest.VerifySessionDate != null && eventArgs.Data != null &&
                    eventArgs.Data.Times.Count > 0 &&
                    eventArgs.Data.Times.Last().Date < currentRequest.VerifySessionDate.Value)
                {
                    // cached data ends before the session date, fetch it from the server instead
                    return false;
                }

                WasHistoryResponseEventHandler?.Invoke(this, eventArgs);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The token is the already-encoded credential from AuthorizeHistory, sent with the Basic
        /// scheme.
        /// </summary>
        private async Task SendHistoryDataRequest(Uri targetUri, string token, HistoryRequest currentRequest)
        {
            try
            {
                var request = RequestHandler.GetCompatibleQuery();
                request.Url = targetUri.ToString();
                request.Method = "GET";
                request.Authorization = "Basic " + token;
                request.Accept = "application/json";
                request.SetDecompression = true;
                // The response must carry this header back; RetrieveHeaders names it so that it is
                // returned with the response.
                request.CustomHeaders = new Dictionary<string, string>
                {
                    { "X-Client-Request-ID", currentRequest.RequestId }
                };
                request.RetrieveHeaders = new[] { "X-Client-Request-ID" };

                using (var response = await request.GetResponseAsync())
                {
                    var responseString = await response.GetResponseString();
                    var userFeedback = (HttpStatusCode)response.StatusCode;
                    if (userFeedback == HttpStatusCode.OK && responseString != null &&
                        response.Headers != null)
                    {
                        // Names are compared case-insensitively; when none matches, FirstOrDefault
                        // yields a default pair whose Key is null.
                        var headerStr = response.Headers
                            .FirstOrDefault(head => head.Key != null &&
                                                    head.Key.ToLowerInvariant() ==
                                                    "X-Client-Request-ID".ToLowerInvariant());

                        if (string.IsNullOrEmpty(headerStr.Key))
                        {
                            throw new WasRequestException("nieprawidłowe nagłówki w odpowiedzi serwera historii",
                                userFeedback);
                        }

                        // The returned header value, not the order of calls, tells overlapping
                        // responses apart.
                        var headerId = headerStr.Value == null
                            ? default(IdData?)
                            : HistoryMessageParser.HeaderToId(headerStr.Value.ToString());

                        if (!headerId.HasValue)
                        {
                            throw new WasRequestException("błąd parsowania nagłówka odpowiedzi serwera historii",
                                userFeedback);
                        }
                        
                        // The event is raised before the cache write, so listeners get the data
                        // even if writing then throws and sets Error.
                        WasHistoryResponseEventHandler?.Invoke(this, 
                            new WasClient.ConnectionEngine.WasHistoryEvent.WasHistoryResponseEventArgs()
                            {
                                Header = headerId.Value,
                                Data = HistoryMessageParser.ParseHistoryData(headerId.Value, responseString),
                            });

                        if (!string.IsNullOrEmpty(currentRequest.FileDirectory) &&
                            !string.IsNullOrEmpty(currentRequest.FileName))
                        {
                            ElteVex.HistoryStorageHelper.WriteFile(
                                currentRequest.FileDirectory, currentRequest.FileName, responseString);
                        }
                    }
                    else
                    {
                        throw new WasRequestException("błąd komunikacji z historią", userFeedback);
                    }
                }
            }
            catch (WasRequestException)
            {
                // Any failure marks the whole session Error. That halts a running drain and makes
                // the next EnqueueHistoryRequest reauthorize; the failed request is not requeued.
                lock (_wasHistoryLock)
                {
                    _state = WasHistoryState.Error;
                }
            }
            catch (Exception)
            {
                lock (_wasHistoryLock)
                {
                    _state = WasHistoryState.Error;
                }
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;

namespace WasClient.ConnectionEngine
{
    /// <summary>
    /// Opens the feed socket at host + target with the given request headers. A faulted or
    /// cancelled task means the connection failed.
    /// </summary>
    internal static class WasSocketFactory
    {
        public static async Task<WasSocketWrapper> CreateSocket(Uri host, string target, Dictionary<string, string> httpHeaders, TimeSpan timeout)
        {
            var socket = new ClientWebSocket();
            foreach (var header in httpHeaders)
            {
                socket.Options.SetRequestHeader(header.Key, header.Value);
            }
            using (var cancelToken = new CancellationTokenSource(timeout))
            {
                try
                {
                    await socket.ConnectAsync(new Uri(host, target), cancelToken.Token);
                }
                catch (Exception)
                {
                    socket.Dispose();
                    throw;
                }
            }
            return new WasSocketWrapper(socket);
        }
    }
}

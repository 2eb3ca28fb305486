/*
 * Holds a connected WebSocket and closes it. An open socket is sent a normal close frame in the
 * background; a socket in any other state is aborted at once.
 */
using System;
using System.Net.WebSockets;
using System.Threading;

namespace WasClient.ConnectionEngine
{
    /// <summary>
    /// A connected feed socket.
    /// </summary>
    internal class WasSocketWrapper
    {
        public WebSocket Socket { get; }

        public WasSocketWrapper(WebSocket socket)
        {
            Socket = socket;
        }

        /// <summary>
        /// Gives the close handshake three seconds, then aborts the socket.
        /// </summary>
        public void CloseConnection()
        {
            if (Socket.State != WebSocketState.Open)
            {
                Socket.Abort();
                return;
            }
            var cancelToken = new CancellationTokenSource(TimeSpan.FromSeconds(3));
            // The call is not awaited, so CloseConnection returns at once. A close that faults or
            // outlasts the three-second token ends in Abort, and the token source is disposed
            // either way.
            Socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", cancelToken.Token).ContinueWith(task =>
            {
                cancelToken.Dispose();
                if (task.IsFaulted || task.IsCanceled)
                {
                    Socket.Abort();
                }
            });
        }
    }
}

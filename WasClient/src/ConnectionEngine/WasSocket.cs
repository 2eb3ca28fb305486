/*
 * Owns at most one WebSocket connection at a time. ConfigureConnection builds it asynchronously
 * through WasSocketFactory, sending the cookie stored earlier by SetConnectionCookie, and then
 * starts ReceiveMessageLoop. That loop joins frames into whole UTF-8 messages and raises
 * WebSocketResponseEventHandler. Sends are serialised by a semaphore. _socketLock guards the
 * current wrapper, the cookie and the timer. Connection state changes and send failures are
 * reported through WebSocketStatusEventHandler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using WasClient.ConnectionEngine.WasSocketEvent;

namespace WasClient.ConnectionEngine
{
    /// <summary>
    /// Class for communication with server via Web Socket.
    /// After configure connection by ConfigureConnection function you can easy send message to server by calling SendMessage function.
    /// If you got some response <see cref="WebSocketResponseEventHandler"/> event is fire.
    /// </summary>
    internal class WasSocket
    {
        /// <summary>
        /// Object for locking purpose.
        /// </summary>
        private readonly object _socketLock = new();
        /// <summary>
        /// Mutex semaphore dor locking send operation.
        /// </summary>
        private readonly SemaphoreSlim _sendSemaphore = new(1, 1);

        /// <summary>
        /// Current socket connection.
        /// </summary>
        private WasSocketWrapper? _socket;
        /// <summary>
        /// Cookie authorization value.
        /// </summary>
        private string _cookie = string.Empty;
        /// <summary>
        /// Timer for sending message on timer.
        /// </summary>
        private Timer? _messageTimer;

        /// <summary>
        /// Event called while any changes in web socket connection.
        /// </summary>
        public event EventHandler<WebSocketStatusEventArgs>? WebSocketStatusEventHandler;
        /// <summary>
        /// Event called while receiving a response from server.
        /// </summary>
        public event EventHandler<WebSocketResponseEventArgs>? WebSocketResponseEventHandler;

        /// <summary>
        /// Configure Web Socket Cookie connection authorization.
        /// </summary>
        /// <param name="cookie">Authorization string.</param>
        public void SetConnectionCookie(string cookie)
        {
            lock (_socketLock)
            {
                _cookie = cookie;
            }
        }

        /// <summary>
        /// Create Web Socket connection.
        /// </summary>
        /// <param name="host">URL server address.</param>
        /// <param name="target">Target endpoint.</param>
        /// <param name="onConnectedAction">Action after connected.</param>
        /// <param name="onFailedConnection">Action for failed connection.</param>
        public void ConfigureConnection(Uri host, string target, Action onConnectedAction, Action<WebSocketStatusEventArgs> onFailedConnection)
        {
            lock (_socketLock)
            {
                // The previous connection is closed and cleared before a new one is built. Its
                // receive loop ends once that socket leaves the Open state or a receive throws.
                if (_socket != null)
                {
                    _socket.CloseConnection();
                    _socket = null;
                }
                
                // Create client-websocket
                const int secondsToTimeout = 10;
                // The cookie value is read here, so SetConnectionCookie must run before this call
                // to take effect. The Origin header is a fixed value.
                Dictionary<string, string> httpHeaders = new()
                {
                    {"Cookie", "WASID=" + _cookie},
                    {"Origin", "https://app.example/"}
                };
                // The continuation runs after this lock is released, so it has to take _socketLock
                // again before storing the new socket.
                WasSocketFactory
                    .CreateSocket(host, target, httpHeaders, TimeSpan.FromSeconds(secondsToTimeout))
                    .ContinueWith(task =>
                    {
                        // On failure _socket stays null, so SendMessage does nothing until a later
                        // configure succeeds. Info is null when the task was cancelled rather than
                        // faulted.
                        if (task.IsFaulted || task.IsCanceled)
                        {
                            WebSocketStatusEventArgs newStatusEventArgs = new()
                            {
                                State = WebSocketState.Aborted,
                                Info = task.Exception?.Message
                            };

                            onFailedConnection.Invoke(newStatusEventArgs);
                            return;
                        }

                        lock (_socketLock)
                        {
                            _socket = task.Result;
                            // The loop captures this socket instance and keeps reading it even if
                            // _socket is replaced later.
                            Task.Run(() => ReceiveMessageLoop(_socket.Socket));
                        }
                        
                        // The callback runs after the receive loop is scheduled and outside the
                        // lock, so it can call SendMessage right away.
                        onConnectedAction.Invoke();
                    });
            }
        }

        /// <summary>
        /// End Web Socket connection.
        /// </summary>
        public void Disconnect()
        {
            lock (_socketLock)
            {
                var socket = _socket;
                if (socket == null)
                {
                    // With no socket the method returns before the timer is disposed, so a message
                    // already scheduled with SendMessageOnTimer still fires and then finds no
                    // socket.
                    return;
                }
                
                WebSocket currentSocket = socket.Socket;
                if (currentSocket.State == WebSocketState.Open)
                {
                    // The close is limited to 3 seconds. The token source is disposed in the
                    // continuation once the close task finishes.
                    CancellationTokenSource cancelToken = new(TimeSpan.FromSeconds(3));
                
                    currentSocket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "", cancelToken.Token).ContinueWith(task =>
                    {
                        // release cancellation token
                        cancelToken.Dispose();
                                        
                        // Only a faulted close leads to Abort. A close that completes or is
                        // cancelled leaves the socket as it is. _socket is not cleared here.
                        if (!task.IsFaulted)
                        {
                            return;
                        }
                    
                        // abort connection
                        lock (_socketLock)
                        {
                            currentSocket.Abort();
                        }
                    });
                }

                // Disposing the timer stops any message that was scheduled but not yet sent.
                _messageTimer?.Dispose();
            }
        }

        /// <summary>
        /// Method for sending message to server.
        /// </summary>
        /// <param name="message">string of message to send.</param>
        public async void SendMessage(string message)
        {
            // This method is async void, so callers cannot await it or observe exceptions. Send
            // failures are reported only through WebSocketStatusEventHandler.
            WebSocket currentSocket;
            
            // The socket is captured under the lock, and the lock is released before awaiting,
            // because C# does not allow await inside a lock.
            lock (_socketLock)
            {
                var socket = _socket;
                if (socket == null)
                {
                    return;
                }
                     
                currentSocket = socket.Socket;
            }
            
            // A WebSocket allows only one SendAsync at a time, so concurrent callers and the timer
            // queue here.
            await _sendSemaphore.WaitAsync();
            
            try
            {
                byte[] byteMessage = Encoding.UTF8.GetBytes(message);
                // The whole message goes out as one text frame with endOfMessage set.
                await currentSocket.SendAsync(new ArraySegment<byte>(byteMessage, 0, byteMessage.Length),
                    WebSocketMessageType.Text, true, CancellationToken.None);
            }
            catch (Exception e)
            {
                // Aborting after a failed send also makes the receive loop stop on its next
                // iteration.
                currentSocket.Abort();
                
                WebSocketStatusEventHandler?.Invoke(this, new WebSocketStatusEventArgs
                {
                    State = currentSocket.State,
                    Info = e.Message
                });
            }
            finally
            {
                _sendSemaphore.Release();
            }
        }
        
        public void SendMessageOnTimer(string message, int seconds)
        {
            lock (_socketLock)
            {
                _messageTimer?.Dispose();
                // The timer fires once: the due time is seconds times 1000 milliseconds and the
                // period is Infinite. For example, seconds = 5 gives one send after 5000 ms. Each
                // call replaces any message scheduled earlier, and the millisecond product must
                // fit in an int.
                _messageTimer = new Timer(t =>
                {
                    SendMessage(message);
                }, null, 1000 * seconds, Timeout.Infinite);
            }
        }

        /// <summary>
        /// Background task / data consuming
        /// </summary>
        private async Task ReceiveMessageLoop(WebSocket currentSocket)
        {
            // The buffer collects frame bytes across receives until EndOfMessage; 4096 is only its
            // starting capacity.
            List<byte> receivedMessageBuffer = new(4096);
            
            // The first event reports the state at loop start, which lets listeners see that the
            // connection is up.
            WebSocketStatusEventHandler?.Invoke(this, new WebSocketStatusEventArgs
            {
                State = currentSocket.State
            });
            
            while (currentSocket.State == WebSocketState.Open)
            {
                try
                {
                    byte[] receiveBuffer = new byte[4096];
                    ArraySegment<byte> segment = new (receiveBuffer, 0, receiveBuffer.Length);
                    WebSocketReceiveResult response =
                        await currentSocket.ReceiveAsync(segment, CancellationToken.None);

                    // A close frame is reported at once. The socket then leaves the Open state, so
                    // the loop ends after this pass.
                    if (response.CloseStatus != null)
                    {
                        WebSocketStatusEventHandler?.Invoke(this, new WebSocketStatusEventArgs
                        {
                            State = currentSocket.State,
                            Info = response.CloseStatusDescription
                        });
                    }
                    
                    // Only the first response.Count bytes of the buffer hold received data.
                    receivedMessageBuffer.AddRange(segment.Take(response.Count));
                    if (response.EndOfMessage)
                    {
                        // Decoding waits for the full message so multibyte UTF-8 characters split
                        // across frames decode correctly. For example, frames of 4096, 4096 and
                        // 1808 bytes raise one event with ReceivedByteCount 10000. Text is decoded
                        // whatever the message type.
                        string messageString = Encoding.UTF8.GetString(receivedMessageBuffer.ToArray(), 0,
                            receivedMessageBuffer.Count);
                        int receivedByteCount = receivedMessageBuffer.Count;
                        receivedMessageBuffer.Clear();

                        WebSocketResponseEventHandler?.Invoke(this, new WebSocketResponseEventArgs
                        {
                            ReceivedMessage = messageString,
                            ReceivedByteCount = receivedByteCount,
                            ReceivedMessageType = response.MessageType,
                            SocketCloseStatus = response.CloseStatus ?? WebSocketCloseStatus.Empty,
                            SocketCloseMessage = response.CloseStatusDescription
                        });
                    }
                }
                catch (Exception)
                {
                    // Any receive error aborts the socket and leaves the loop without raising a
                    // response event.
                    currentSocket.Abort();
                    break;
                }
            }

            // The final event reports the state the socket ended in after the loop exits.
            WebSocketStatusEventHandler?.Invoke(this, new WebSocketStatusEventArgs
            {
                State = currentSocket.State
            });
        }
    }
}

/*
 * Payload of one complete received WebSocket message: its decoded text, its byte count, its type
 * and any close status.
 */
using System;
using System.Net.WebSockets;

namespace WasClient.ConnectionEngine.WasSocketEvent
{
    internal class WebSocketResponseEventArgs : EventArgs
    {
        public string ReceivedMessage = string.Empty;
        public int ReceivedByteCount;
        public WebSocketMessageType ReceivedMessageType;
        public WebSocketCloseStatus SocketCloseStatus = WebSocketCloseStatus.Empty;
        public string SocketCloseMessage = string.Empty;
    }
}

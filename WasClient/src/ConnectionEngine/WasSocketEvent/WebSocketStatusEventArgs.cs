/*
 * Payload reporting a WebSocket state change with optional explanatory text.
 */
using System;
using System.Net.WebSockets;

namespace WasClient.ConnectionEngine.WasSocketEvent
{
    internal class WebSocketStatusEventArgs : EventArgs
    {
        public WebSocketState State;
        public string Info = string.Empty;
    }
}

using System;

namespace ElteVex
{
    /// <summary>
    /// Payload of SocketConnector.ConnectEventHandler: connected or not, and the error that ended
    /// the connection (null for a plain disconnect).
    /// </summary>
    public class ConnectionEventArgs : EventArgs
    {
        public static readonly ConnectionEventArgs Connected = new ConnectionEventArgs(true, null);

        public bool IsConnected { get; private set; }

        public Exception ConnectionError { get; private set; }

        public ConnectionEventArgs(bool isConnected, Exception connectionError)
        {
            IsConnected = isConnected;
            ConnectionError = connectionError;
        }
    }
}

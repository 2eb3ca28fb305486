using System;

namespace ElteVex
{
    /// <summary>
    /// Thrown by SocketConnector when a connection cannot be made or the server closes it.
    /// </summary>
    public class ConnectorException : Exception
    {
        public enum Error
        {
            CannotConnect,
            DisconnectByServer
        }

        public ConnectorException(Error error, string ip, int port)
            : base(string.Format("{0} {1}:{2}", error, ip, port))
        {
        }
    }
}

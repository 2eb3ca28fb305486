/*
 * TcpClient that sets IsDead once disposed; since Close also disposes, SocketConnector.IsConnected
 * can reject a closed client without touching its socket.
 */
using System.Net.Sockets;


namespace ElteVex
{
    public class TcpClientEx : TcpClient
    {
        public bool IsDead { get; private set; }

        public TcpClientEx()
        {
        }

        public TcpClientEx(AddressFamily addressFamily) : base(addressFamily)
        {
        }
        
        protected override void Dispose(bool disposing)
        {
            IsDead = true;
            base.Dispose(disposing);
        }
    }
}

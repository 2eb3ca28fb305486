// Stand-in servers: the RSQL servers that RSQLClient talks to, on 127.0.0.1 and free ports:
// the address service (the quote server's address, ending with a zero byte), the quote server
// (RsqlQuoteSession) and the history server (RsqlHistorySession). Quotes come from MarketState,
// users from UserStore.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Servers.Market;
using Servers.Users;

namespace Servers.Rsql
{
    public class RsqlServer
    {
        public const string Host = "127.0.0.1";

        readonly List<RsqlQuoteSession> _sessions = new List<RsqlQuoteSession>();
        readonly List<TcpClient> _clients = new List<TcpClient>();
        TcpListener _address, _quote, _history;

        public MarketState Market { get; }
        public UserStore Users { get; }

        public int AddressPort { get; private set; }
        public int QuotePort { get; private set; }
        public int HistoryPort { get; private set; }

        // Sent in the IP message: the history server's host and the alerts cloud's REST base.
        public string HistoryHost { get; set; } = Host;
        public string CloudBaseUrl { get; set; } = "http://127.0.0.1/rest/";

        public RsqlServer(MarketState market, UserStore users)
        {
            Market = market;
            Users = users;
        }

        public void Start()
        {
            _address = Listen(c => SendAddress(c));
            _quote = Listen(c => new RsqlQuoteSession(this, c).Run());
            _history = Listen(c => new RsqlHistorySession(this, c).Run());
            AddressPort = ((IPEndPoint)_address.LocalEndpoint).Port;
            QuotePort = ((IPEndPoint)_quote.LocalEndpoint).Port;
            HistoryPort = ((IPEndPoint)_history.LocalEndpoint).Port;
            Market.Traded += OnTraded;
        }

        public void Stop()
        {
            Market.Traded -= OnTraded;
            foreach (var listener in new[] { _address, _quote, _history })
            {
                listener?.Stop();
            }
            lock (_clients)
            {
                _clients.ForEach(c => c.Close());
                _clients.Clear();
            }
        }

        // A CA message (alert) to every logged-in session of the user. The body follows the type
        // as it is; the client skips its first byte and reads the rest with a BinaryReader.
        public int SendAlert(string login, byte[] body)
        {
            return SendTo(login, RsqlFraming.Plain("CA", body));
        }

        // A KO message: text parts separated by "##", an optional trailing error number.
        public int SendUserMessage(string login, string text)
        {
            return SendTo(login, RsqlFraming.Plain("KO", "," + text));
        }

        internal List<RsqlQuoteSession> Sessions(string login)
        {
            lock (_sessions)
            {
                return _sessions.Where(s => s.User != null && string.Equals(s.User.Login, login, StringComparison.OrdinalIgnoreCase)).ToList();
            }
        }

        internal void Add(RsqlQuoteSession session)
        {
            lock (_sessions)
            {
                _sessions.Add(session);
            }
        }

        internal void Remove(RsqlQuoteSession session)
        {
            lock (_sessions)
            {
                _sessions.Remove(session);
            }
        }

        int SendTo(string login, byte[] frame)
        {
            var sessions = Sessions(login);
            sessions.ForEach(s => s.Send(frame));
            return sessions.Count;
        }

        void OnTraded(Instrument instrument, Trade trade)
        {
            List<RsqlQuoteSession> sessions;
            lock (_sessions)
            {
                sessions = _sessions.ToList();
            }
            sessions.ForEach(s => s.OnTraded(instrument, trade));
        }

        // The client sends nothing and closes once it has the zero byte.
        void SendAddress(TcpClient client)
        {
            var stream = client.GetStream();
            byte[] address = Encoding.UTF8.GetBytes(Host + "\0");
            stream.Write(address, 0, address.Length);
            stream.ReadTimeout = 10000;
            while (stream.Read(new byte[16], 0, 16) > 0)
            {
            }
        }

        TcpListener Listen(Action<TcpClient> serve)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = await listener.AcceptTcpClientAsync();
                    }
                    catch (Exception)
                    {
                        return;
                    }
                    lock (_clients)
                    {
                        _clients.Add(client);
                    }
                    _ = Task.Run(() =>
                    {
                        try
                        {
                            serve(client);
                        }
                        catch (Exception)
                        {
                        }
                        finally
                        {
                            client.Close();
                            lock (_clients)
                            {
                                _clients.Remove(client);
                            }
                        }
                    });
                }
            });
            return listener;
        }
    }
}

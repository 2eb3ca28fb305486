// Stand-in of the trading (Tallelio) server: TLS on 127.0.0.1 with a self-signed certificate
// made at start; each connection is a TallelioSession over the shared TallelioBook.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Servers.Market;
using Servers.Users;

namespace Servers.Tallelio
{
    public class TallelioServer
    {
        // The client's connector always dials this port; only the host is a setting.
        public const int DefaultPort = 1581;

        readonly List<TallelioSession> _sessions = new List<TallelioSession>();
        TcpListener _listener;

        public TallelioBook Book { get; }
        public X509Certificate2 Certificate { get; private set; }
        public int Port { get; private set; }

        // stateFolder: where the book keeps the state that outlives a restart (null: in memory only).
        public TallelioServer(MarketState market, UserStore users, TallelioData data = null, string stateFolder = null)
        {
            Book = new TallelioBook(market, users, data ?? TallelioData.Load(), stateFolder);
        }

        public List<TallelioSession> Sessions
        {
            get { lock (_sessions) { return new List<TallelioSession>(_sessions); } }
        }

        // A price alert of the user fired (on the alerts cloud): a notification to each of the
        // user's sessions.
        public void OnAlert(string login, string instrument)
        {
            Sessions.Where(s => s.User?.Login == login).ToList().ForEach(s => s.OnAlert(instrument));
        }

        public void Start(int port = DefaultPort)
        {
            Certificate = CreateCertificate();
            // No ReuseAddress: on Linux it also sets SO_REUSEPORT, so a second server (a host
            // process, another test run) would bind the port too and take some of the connections.
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        public void Stop()
        {
            _listener?.Stop();
            _listener = null;
            foreach (var session in Sessions)
            {
                session.Close();
            }
        }

        async Task AcceptLoop()
        {
            var listener = _listener;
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
                var session = new TallelioSession(client, Certificate, Book);
                lock (_sessions)
                {
                    _sessions.Add(session);
                }
                session.Closed += () => { lock (_sessions) { _sessions.Remove(session); } };
                _ = Task.Run(session.Run);
            }
        }

        internal static X509Certificate2 CreateCertificate()
        {
            using var key = RSA.Create(2048);
            var request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            var names = new SubjectAlternativeNameBuilder();
            names.AddIpAddress(IPAddress.Loopback);
            names.AddDnsName("localhost");
            request.CertificateExtensions.Add(names.Build());
            using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
            return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
        }
    }
}

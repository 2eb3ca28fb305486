using System;
using System.Threading;
using ElteVex;
using Servers.Market;
using Servers.Tallelio;
using Servers.Users;
using Xunit;

namespace Welralin.Tests.Tallelio
{
    // The trading stand-in on 127.0.0.1, on a free port that the client's port setting is pointed
    // at, shared by the tests of the "Tallelio" collection. The client accepts its self-signed
    // certificate through the connector's own hook, the answer the app's certificate box gives when the user accepts.
    public sealed class TallelioStandIn : IDisposable
    {
        public MarketState Market { get; } = MarketState.Load();
        public UserStore Users { get; } = UserStore.Load();
        public TallelioServer Server { get; }

        public TallelioStandIn()
        {
            Server = new TallelioServer(Market, Users);
            Server.Start(0);
            EvroMex.Defines.NorsavanServerPort = Server.Port;
            SocketConnector.OnCertificateNotVerified = (certificate, errors) => certificate.Thumbprint == Server.Certificate.Thumbprint;
        }

        public void Dispose()
        {
            Server.Stop();
        }

        // Waits up to 10 s for the condition.
        public static bool WaitFor(Func<bool> condition)
        {
            return SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(10));
        }
    }

    [CollectionDefinition("Tallelio")]
    public class TallelioCollection : ICollectionFixture<TallelioStandIn>
    {
    }
}

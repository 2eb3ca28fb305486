using RSQLClient;
using Servers.Rsql;

namespace Welralin.Tests.Rsql
{
    // Points RSQLClient's settings (cluster hosts and ports) at a running RSQL stand-in; set
    // before an RSQLProvider is made. Classes that call it share the "RSQL stand-in" collection.
    static class RsqlSettings
    {
        public static void PointAt(RsqlServer server)
        {
            Defines.IPCluster1 = Defines.IPCluster2 = RsqlServer.Host;
            Defines.ClusterPort = server.AddressPort;
            Defines.MainServerPort = server.QuotePort;
            Defines.HistoryServerPort = server.HistoryPort;
        }
    }
}

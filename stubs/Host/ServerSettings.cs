// Stand-in for the phone's network: starts the stand-in servers a brand talks to and points the
// app's own server settings at them (127.0.0.1), as the hidden server-address menu would.
using System;
using System.Net.Security;
using ElteVex.Debugging;
using RSQLClient;
using Servers;
using Servers.Rsql;
using WasClient.ConnectionEngine;
using Youtube;
using Welralin.CommonUi;

namespace Host
{
    static class ServerSettings
    {
        // Before the app is made: the clients read these when they are created or connect.
        public static StandInServers Start(string brand)
        {
            // Tallelio on a free port (port 0): hosts running side by side must not share one.
            // The mail sink stores the mails in the app's storage folder (Mails), Tallelio and the
            // alerts cloud the state that outlives a restart (Tallelio, Alerts: what the users did).
            string storage = Sitana.Framework.IO.IsolatedStorageManager.RootFolder;
            var servers = new StandInServers(brand == "Norsavan" ? new WasConnectionData().OperationsAuthKey : null, 0, TimeSpan.FromSeconds(1),
                System.IO.Path.Combine(storage, "Mails"), System.IO.Path.Combine(storage, "Tallelio"), System.IO.Path.Combine(storage, "Alerts"));
            Defines.IPCluster1 = Defines.IPCluster2 = RsqlServer.Host;
            Defines.ClusterPort = servers.Rsql.AddressPort;
            Defines.MainServerPort = servers.Rsql.QuotePort;
            Defines.HistoryServerPort = servers.Rsql.HistoryPort;
            MainMenuController.SmtpHost = RsqlServer.Host;
            MainMenuController.SmtpPort = servers.Smtp.Port;
            // The sink's self-signed certificate is trusted, any other only when it is valid.
            MainMenuController.SmtpCertificateValidation = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || certificate?.GetCertHashString() == servers.Smtp.Certificate.Thumbprint;
            if (servers.Was != null)
            {
                CustomServerIPHandler.Instance.GlobalServerIP = servers.Was.FeedAddress;
                CustomServerIPHandler.Instance.GlobalCookieServerIP = servers.Was.CookieAddress;
                CustomServerIPHandler.Instance.GlobalHistoryServerIP = servers.Was.HistoryAddress;
                WasConnectionData.OperationsServer = servers.Was.OperationsAddress;
                EvroMex.Defines.NorsavanServerPort = servers.Tallelio.Port;
                YoutubeApi.BaseAddress = new Uri(servers.Youtube.BaseUrl);
            }
            Console.Error.WriteLine("host: stand-in servers for {0} on {1}", brand, RsqlServer.Host);
            return servers;
        }

        // After the activity is created: the brand's saved settings exist from then on.
        public static void PointApp(string brand)
        {
            if (brand == "Norsavan")
            {
                Services.Get<AuthorizationSettings>().Server = RsqlServer.Host;
            }
        }
    }
}

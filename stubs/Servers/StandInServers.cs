// Stand-in servers: starts the stand-ins a brand app talks to, on 127.0.0.1, over one shared
// market and one set of users, and gives their addresses. The quote servers (RSQL and the alerts
// cloud, which RSQL names in its address message) always run; trading adds WAS, Tallelio and the
// video list; the crash-log mail sink always runs. Pointing the app's settings at them is the
// caller's job.
using System;
using Servers.Alerts;
using Servers.Fcm;
using Servers.Market;
using Servers.Rsql;
using Servers.Smtp;
using Servers.Tallelio;
using Servers.Users;
using Servers.Was;
using Servers.Youtube;

namespace Servers
{
    public sealed class StandInServers : IDisposable
    {
        public MarketState Market { get; } = MarketState.Load();
        public UserStore Users { get; } = UserStore.Load();
        public RsqlServer Rsql { get; }
        public AlertsCloud Alerts { get; }
        public WasServer Was { get; }
        public TallelioServer Tallelio { get; }
        public YoutubeServer Youtube { get; }
        public SmtpSink Smtp { get; }
        public FcmServer Fcm { get; } = new FcmServer();

        // wasOperationsKey: the key the WAS client sends with its instruments request; null runs
        // no trading servers. tick: how often the market trades (null: only by orders). mailFolder:
        // where the mail sink stores the mails, tallelioFolder and alertsFolder: where the trading
        // server and the alerts cloud keep the state that outlives a restart (null: in memory only).
        public StandInServers(string wasOperationsKey = null, int tallelioPort = TallelioServer.DefaultPort, TimeSpan? tick = null, string mailFolder = null,
            string tallelioFolder = null, string alertsFolder = null)
        {
            Rsql = new RsqlServer(Market, Users);
            Rsql.Start();
            Alerts = new AlertsCloud(Market, Users, Rsql, alertsFolder);
            Alerts.Start();
            // The account the apps send their service log and state with.
            Smtp = new SmtpSink("crashlog@reports.example", "<SMTP_PASSWORD>", mailFolder);
            Smtp.Start();
            Alerts.Mail = Smtp;
            Alerts.Fcm = Fcm;
            if (wasOperationsKey != null)
            {
                Was = new WasServer(Market, Users, wasOperationsKey);
                Was.Start();
                Tallelio = new TallelioServer(Market, Users, null, tallelioFolder);
                Tallelio.Start(tallelioPort);
                Alerts.Fired += Tallelio.OnAlert;
                Youtube = new YoutubeServer();
                Youtube.Start();
            }
            if (tick != null)
            {
                Market.Start(tick.Value);
            }
        }

        public void Dispose()
        {
            Market.Stop();
            Youtube?.Stop();
            Tallelio?.Stop();
            Was?.Stop();
            Alerts.Stop();
            Smtp.Stop();
            Rsql.Stop();
        }
    }
}

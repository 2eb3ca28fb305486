using System;
using System.Collections.Concurrent;
using ElteVex;
using ElteVex.Enums;
using Servers.Market;
using Servers.Rsql;
using Servers.Users;
using Sitana.Framework;
using Welralin.CommonUi;
using Welralin.Tests.Rsql;
using Welralin.ZalviZa;
using Welralin.ZalviZa.Logic;
using Xunit;

namespace Welralin.Tests.ZalviZa
{
    // TorneraServiceProvider.Login against the RSQL stand-in (users in stubs/Servers/Data/users.json):
    // a demo login is known by its activation number (the settings' Uuid), any other by login and
    // password. The brand's settings and provider are registered once, as the app does at start.
    [Collection("RSQL stand-in")]
    public class TorneraServiceProviderTests : IClassFixture<TorneraServiceProviderTests.StandIn>
    {
        const string AnnasActivation = "8765-4321";

        public class StandIn : IDisposable
        {
            readonly RsqlServer _server = new RsqlServer(MarketState.Load(), UserStore.Load());

            public StandIn()
            {
                _server.Start();
                RsqlSettings.PointAt(_server);
                if (Services.Get<TorneraServiceProvider>() == null)
                {
                    AuthorizationSettingsTornera.Init();
                    TorneraServiceProvider.Create(TargetPlatform.Android);
                }
            }

            public void Dispose()
            {
                Services.Get<TorneraServiceProvider>().SilentLogout();
                _server.Stop();
            }
        }

        // Sets what the login screen saves, logs in and runs the UI loop until the callback comes.
        static MainServerStatus LogIn(bool demo, string user, string password, string uuid)
        {
            var settings = Services.Get<AuthorizationSettingsTornera>();
            settings.Demo = demo;
            settings.UserName = user;
            settings.Password = password;
            settings.Uuid = uuid;
            var results = new BlockingCollection<MainServerStatus>();
            Services.Get<TorneraServiceProvider>().Login((status, message) => results.Add(status));
            var until = DateTime.UtcNow.AddSeconds(10);
            MainServerStatus result;
            while (!results.TryTake(out result, 20))
            {
                UiTask.Process();
                if (DateTime.UtcNow > until)
                {
                    throw new TimeoutException("no login answer");
                }
            }
            return result;
        }

        [Fact]
        public void UserLogsInWithLoginAndPassword()
        {
            Assert.Equal(MainServerStatus.SymbolListPresent, LogIn(false, "jan", "tajne123", null));
        }

        [Fact]
        public void DemoLogsInByTheActivationNumberWhateverTheTypedCredentials()
        {
            Assert.Equal(MainServerStatus.SymbolListPresent, LogIn(true, "jan", "zle", AnnasActivation));
        }

        [Fact]
        public void OutsideDemoTheActivationNumberIsNotSent()
        {
            Assert.Equal(MainServerStatus.ConnectionRefused, LogIn(false, "jan", "zle", AnnasActivation));
        }
    }
}

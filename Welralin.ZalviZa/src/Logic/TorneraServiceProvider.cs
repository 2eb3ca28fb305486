/*
 * Connects Tornera to the main server. The constructor is private, so instances come only from
 * Create, which passes the new object to Init. Login sets ShouldConnect and connects with the
 * credentials from the AuthorizationSettings service; demo users send the device Uuid as
 * activation number. Reconnecting reuses Login with no callback, and deactivation clears the
 * activated flag under the shared lock before a silent logout.
 */
using Welralin.ZalviZa;
using ElteVex;
using Sitana.Framework;
using Sitana.Framework.Ui.Core;
using RSQLClient;
using AlertsModule.Helpers;
using Welralin.CommonUi;
using ElteVex.Enums;
using ElteVex.EventArguments;

namespace Welralin.ZalviZa.Logic
{
    public class TorneraServiceProvider : CommonUi.NomServiceProvider
    {
        private readonly object _ssProviderSynchronizatoin = new object();

        private TorneraServiceProvider()
        {
        }

        public static void Create(TargetPlatform platform)
        {
            var torneraAsyncService = new TorneraServiceProvider();
            torneraAsyncService.Init(platform);
        }

        public void Login(OnFinishedProviderLogging finishedRsql)
        {
            this.ShouldConnect = true;

            var authorization = Services.Get<AuthorizationSettings>();
            var activationNumber = authorization.Demo ? authorization.Uuid : null;

            this.ConnectRsql(authorization.BrandingVersion, new RsqlAuthorizationCommon
            {
                 Login = authorization.UserName, Password = authorization.Password, ActivationNumber = activationNumber
            }, finishedRsql);
        }

        public override AlertsModule.IAlertsConnectionTokenProvider TokenProvider { get; } = new TorneraAlertsConnectionTokenProvider();

        public override void ConnectToLastKnowConfiguration()
        {
            Login(null);
        }

        public override void OnAppDeactivated()
        {
            lock (_nomServiceLock)
            {
                _isActivated = false;
            }

            SilentLogout();
        }

        /// <summary>
        /// Stops if FinishedLogging handles the status or the login screen is already open;
        /// otherwise it shows the login popup and logs out.
        /// </summary>
        protected override void OnAuthorizationFaild(ProviderStatusEventArgs eventArgs)
        {
            if (this.FinishedLogging(eventArgs.Status, eventArgs.AdditionalInfo))
            {
                return;
            }

            if (MainController.Current.IsOpenedLoginScreen.Value)
            {
                return;
            }

            this.ShowLoginPopupAndLogout();
        }


        private void SaveInfoAboutDemo()
        {
            var authorization = Services.Get<AuthorizationSettings>();
            if (authorization.Demo)
            {
                authorization.CanRunDemo = true;
                authorization.Serialize();
            }
        }
    }
}

/*
 * Adds one menu button that either reconnects or logs out, chosen by the provider's disconnected
 * state as read once in the constructor. The label and the click action both follow that cached
 * flag, so they stay consistent even if the connection changes while the menu is open. It also
 * limits security option validation to groups that require a password.
 */
using Welralin.ZalviZa.Logic;
using Welralin.CommonUi;
using Welralin.CommonUi.Logic;
using ElteVex;
using ElteVex.EventArguments;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;

namespace Welralin.ZalviZa.Controllers
{
    public class MainMenuTorneraController : MainMenuController
    {
        #region __________________________ CONSTANTS AND READONLY __________________________

        #endregion

        #region __________________________ STAIC FIELDS, PROPERTIES AND DELEGATES __________________________

        #endregion

        #region __________________________ PUBLIC FIELDS, PROPERTIES AND DELEGATES __________________________

        public SharedValue<bool> OptionsExpanded = new SharedValue<bool>();

        #endregion

        #region __________________________ PRIVATE FIELDS, PROPERTIES AND DELEGATES __________________________

        /// <summary>
        /// Read only at construction and never refreshed afterwards.
        /// </summary>
        private readonly bool _isDisconnected;

        #endregion

        #region __________________________ CONSTRUCTORS / DESCTRUCTORS __________________________

        public MainMenuTorneraController()
            : base()
        {
            _isDisconnected = Services.Get<TorneraServiceProvider>().IsRsqlDisconected;
            if (_isDisconnected)
            {
                this.ConnectionButtonLabel = AppDictionary.Instance[":Connect"];
            }
            else
            {
                this.ConnectionButtonLabel = AppDictionary.Instance[":DisConnect"];
            }
        }

        #endregion

        #region __________________________ PUBLIC METHODS __________________________

        public readonly string ConnectionButtonLabel;

        /// <summary>
        /// When disconnected, this reconnects with the stored settings and closes the menu;
        /// otherwise it goes through the base logout.
        /// </summary>
        public void OnConnectionButtonClick()
        {
            if (_isDisconnected)
            {
                Services.Get<TorneraServiceProvider>().ConnectToLastKnowConfiguration();
                this.Close();
            }
            else
            {
                base.OnLogout();
            }
        }

        public void OpenHelp()
        {
            OpenWebsite(Services.Get<AppBehavior>().HelpUrl);
        }

        #endregion

        #region __________________________ PROTECTED AND PRIVATE METHODS __________________________

        /// <summary>
        /// Validation is needed only if the base class asks for it and the saved group needs a
        /// password. For example, group MULTI never needs it.
        /// </summary>
        protected override bool SecurityOptionsNeedValidation()
        {
            var authorization = Services.Get<AuthorizationSettingsTornera>();
            return base.SecurityOptionsNeedValidation() && AuthorizationSettingsTornera.NeedsPassword(authorization.Group);
        }

        #endregion
    }
}

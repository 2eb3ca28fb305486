/*
 * Supplies the app-wide behavior for this brand: the app id and help pages depend on the tablet
 * flag, and the theme suffix comes from the stored settings. The constructor registers
 * authorization settings, a table item type and an empty-content controller. On start, stored
 * non-demo credentials trigger an automatic login. Its callback either turns on biometric
 * authentication or falls back to the login popup with an optional message. Details views are
 * built from a definition file bound to a new controller.
 */
using ElteVex.Enums;
using Welralin.CommonUi;
using Welralin.CommonUi.BiometricAuthentication;
using Welralin.CommonUi.Controllers.Assets;
using Welralin.CommonUi.Controllers.Content;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using Sitana.Framework.Content;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;

namespace Welralin.ZalviZa.Logic
{
    public class TorneraBehavior : AppBehavior
    {
        public override bool CloudAvailable { get { return true; } }
        public override string AppId { get { return IsTablet ? "NoM3Max" : "WelraLin"; } }

        public override string Theme
        {
            get
            {
                // A stored Theme of 1 gives "-White"; any other value, including 0, gives "-Blue".
                return SingletonSettings<CommonSettings>.Instance.Theme == 1 ? "-White" : "-Blue";
            }
        }

        public TorneraBehavior(bool tablet) : base(tablet)
        {
            // Done in the constructor, so these registrations exist before any other method runs
            // on this instance.
            AuthorizationSettingsTornera.Init();
            TableItemTornera.Register();

            EmptyContent.RegisterControllerType(typeof(EmptyController));
        }

        protected override void InitApplication()
        {
            base.InitApplication();

            // Maps the special folder "BRAND" to "Tornera"; the login popup paths below start with
            // "[BRAND]".
            ContentLoader.Current.AddSpecialFolder("BRAND", "Tornera");
        }

        public override void OnAppStart()
        {
            base.OnAppStart();

            AuthorizationSettings settings = Services.Get<AuthorizationSettings>();

            // Only a non-demo session with both login and password stored logs in automatically;
            // every other case opens the login popup.
            if (settings.Demo == false && settings.IsSetLoginAndPassword)
            {
                Services.Get<TorneraServiceProvider>().Login(OnFinishedRsqlLogging);
            }
            else
            {
                ModalPopupController.Current.Show("[BRAND]/[VERSION]/Views/Login/Popup");
            }
        }

        /// <summary>
        /// Login callback. Success turns on biometrics and returns without a popup. Every other
        /// status shows the login popup, followed by a message box if a message remains.
        /// UnknownServerError replaces the message with a localized connection error; other
        /// statuses keep the message passed in.
        /// </summary>
        private void OnFinishedRsqlLogging(MainServerStatus status, string message)
        {
            switch (status)
            {
                case MainServerStatus.Success:
                    BiometricAuthenticationActivator.Activate(Services.Get<IBiometricAuthenticationHelper>(), Services.Get<IBiometricPasswordManager>());
                    return;

                case MainServerStatus.UnknownServerError:
                    message = AppDictionary.Instance[":connectionError_TextTornera"];
                    break;

                case MainServerStatus.UnhandledException:
                    break;
            }

            ModalPopupController.Current.Show("[BRAND]/[VERSION]/Views/Login/Popup");

            if (message != null)
            {
                MessageBox.Message(message, AppDictionary.Instance[":LoginMessageTitle"]);
            }
        }

        public override UiView GenerateDetailsView(InstrumentContent content)
        {
            DefinitionFile df = ContentLoader.Current.Load<DefinitionFile>("[VERSION]/Views/Details");

            // Returns no view when the definition file does not load.
            if (df == null)
            {
                return null;
            }

            DetailsController controller = new DetailsController(content);
            UiView view = (UiView)df.CreateInstance(controller, null);
            // The controller is attached to the view before UpdateAssetData runs.
            view.Controller = controller;

            controller.UpdateAssetData();

            return view;
        }

        public override string HelpUrl { get { return IsTablet ? "http://help.example/pomoc/welralin.2max/help/index.html" : "http://help.example/pomoc/welralin.2/help/index.html"; } } 
        public override string HelpAlertEventTypeUrl { get { return IsTablet ? "http://help.example/pomoc/welralin.2max/help/typy_zdarzen.html" : "http://help.example/pomoc/welralin.2/help/typy_zdarzen.html"; } } 
        public override bool AlertEmailEnabled { get { return true; } } 
        public override bool CloudShowID { get { return true; } } 
    }

    public class TableItemTornera : TableItem
    {
        /// <summary>
        /// The setter discards every value assigned to it.
        /// </summary>
        public override int SlidePosition { set { } }

        public static void Register()
        {
            TableItem.Register(typeof(TableItemTornera));
        }
    }
}

/*
 * Runs the login screen. It fills the fields from the stored Tornera settings and chooses between
 * the password form and the biometric option. It also validates input, writes the values back into
 * the settings, starts the server login and reacts to the returned status. Init must be called
 * once the view exists, because it looks up controls by id and subscribes to app and text events;
 * OnViewRemoved removes the app subscriptions and leaves the exclusive mode that the constructor
 * entered. The manual path (Login) and the biometric path (BiometricLogin) both end in
 * InternalLogin, which saves the settings and passes OnFinishedRsqlLogging to the service provider
 * as its callback.
 */
using Welralin.CommonUi;
using Welralin.CommonUi.BiometricAuthentication;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.Views;
using Welralin.ZalviZa.Logic;
using ElteVex;
using ElteVex.Enums;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Content;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Graphics;
using RSQLClient;

namespace Welralin.ZalviZa.Controllers
{
    public class LoginController : BiometricAuthenticationLoginControllerBase
    {
        #region CONST | READONLY

        /// <summary>
        /// These are ids of view controls used with Find and HideElement.
        /// </summary>
        private const string USERNAME = "UserName";
        private const string GROUP = "Group";
        private const string PASSWORD = "Password";
        private const string REMEMBER = "Remember";
        private const string PLAYTUTORIAL = "PlayTutorial";
        private const string DEMO = "Demo";

        /// <summary>
        /// These are page indices for PageSelectedIndex: 0 is the password form and 1 the biometric
        /// page.
        /// </summary>
        private const int PASSWORDLOGIN_ID = 0;
        private const int AUTHENTICATION_ID = 1;

        #endregion

        #region FIELDS

        private readonly AuthorizationSettingsTornera _authorizationSettingsTornera = Services.Get<AuthorizationSettingsTornera>();

        #endregion

        #region PUBLICS

        public readonly SharedValue<bool> DemoMode = new SharedValue<bool>();
        public readonly SharedValue<bool> EnableLoginFields = new SharedValue<bool>();
        public readonly SharedValue<bool> FocusPasswordOnBack = new SharedValue<bool>();
        /// <summary>
        /// Starts as true, so a password is required until UpdateGroup evaluates the group text.
        /// </summary>
        public readonly SharedValue<bool> NeedsPassword = new SharedValue<bool>(true);
        public readonly SharedValue<int> PageSelectedIndex = new SharedValue<int>(PASSWORDLOGIN_ID);

        private LoginControllerState _loginState;

        /// <summary>
        /// Setting the state also switches the page. On the biometric page, the question mark shows
        /// only on a known platform other than Windows. Any other state changes only the stored
        /// value.
        /// </summary>
        public override LoginControllerState LoginState
        {
            get => _loginState;
            set
            {
                _loginState = value;
                if(_loginState == LoginControllerState.PASSWORD_LOGIN)
                {
                    PageSelectedIndex.Value = PASSWORDLOGIN_ID;
                    QuestionMarkVisible.Value = true;
                }
                else
                if (_loginState == LoginControllerState.SCANFINGERPRINT || _loginState == LoginControllerState.FACEID_DETECT)
                {
                    PageSelectedIndex.Value = AUTHENTICATION_ID;
                    QuestionMarkVisible.Value = this.TargetPlatform != TargetPlatform.UNKNOWN && this.TargetPlatform != TargetPlatform.WINDOWS;
                }
            }
        }

        #endregion

        #region PRIVATES

        /// <summary>
        /// Tells the result handler whether the running attempt came from biometrics. It then
        /// either stores fresh biometric data or reports stale data.
        /// </summary>
        private bool _loginByBiometricAuthentication = false;

        #endregion

        #region CONSTRUCTORS | DESTRUCTORS

        public LoginController()
        {
            // DemoMode is still false here, so the fields start enabled. DemoMode_ValueChanged
            // keeps them in step once Init loads the stored Demo flag.
            this.EnableLoginFields.Value = !this.DemoMode.Value;
            this.DemoMode.ValueChanged += DemoMode_ValueChanged;
            MainController.Current.EnterExclusiveMode();
            this.Logo = ContentLoader.Current.Load<Texture2D>("[BRAND]/[VERSION]/Ui/Logo" + Services.Get<AppBehavior>().Theme);
        }

        #endregion

        #region PUBLIC METHODS

        public readonly Texture2D Logo;

        public string DisclaimerText;

        public void OnViewRemoved()
        {
            AppMain.Current.AppActivated -= Current_AppActivated;
            AppMain.Current.AppDeactivated -= Current_AppDeactivated;
            MainController.Current.IsOpenedLoginScreen.Value = false;
            MainController.Current.LeaveExclusiveMode();
        }

        public void Init()
        {
            try
            {
                AppMain.Current.AppActivated += Current_AppActivated;
                AppMain.Current.AppDeactivated += Current_AppDeactivated;
                this._loginByBiometricAuthentication = false;

                MainController.Current.IsOpenedLoginScreen.Value = true;
                // The fields are filled before the text-change handlers are attached below, so
                // loading stored values does not fire those handlers.
                base.Find<UiEditBox>(GROUP).Text.StringValue = _authorizationSettingsTornera.Group;
                base.Find<UiEditBox>(USERNAME).Text.StringValue = _authorizationSettingsTornera.UserName;
                base.Find<UiCheckBox>(REMEMBER).Checked.Value = _authorizationSettingsTornera.Remember;
                // The saved password goes into the field only with Remember set, matching
                // Serialize, which drops it otherwise.
                if (_authorizationSettingsTornera.Remember)
                {
                    base.Find<UiEditBox>(PASSWORD).Text.StringValue = _authorizationSettingsTornera.Password;
                }

                this.DemoMode.Value = _authorizationSettingsTornera.Demo;
                // The tutorial and the biometric grid are kept only on iOS and Android.
                if (this.TargetPlatform != TargetPlatform.IOS && this.TargetPlatform != TargetPlatform.ANDROID)
                {
                    this.HideElement(PLAYTUTORIAL);
                    this.TouchFaceIDGridVisible.Value = false;
                }

                UpdateGroup();

                this.InitBiometricAuthentication(true);

                // The choice is re-evaluated whenever the password text changes. Changes to the
                // login text matter only in groups without a password, see OnUserNameChanged.
                WhatTypeOfLoginToDisplay();
                Find<UiEditBox>(PASSWORD).Text.ValueChanged += WhatTypeOfLoginToDisplay;
                Find<UiEditBox>(USERNAME).Text.ValueChanged += OnUserNameChanged;
            }
            catch(System.Exception)
            {

            }
        }

        private void Current_AppActivated()
        {
            this.ResumeAuthenticationAfterWakeUp();
        }

        private void Current_AppDeactivated()
        {
            // the grid can be visible before app get suspended in Android
            // if we don't cancel authentication here, it will stay open and LoginController will not react 
            if(this.TargetPlatform == TargetPlatform.IOS || this.TargetPlatform == TargetPlatform.ANDROID)
            {
                var biometricHelper = Services.Get<IBiometricAuthenticationHelper>();
                if(biometricHelper != null && biometricHelper.InProgress)
                {
                    biometricHelper.CancelAuthentication(BiometricCancelReasone.LeaveCalled);
                    MessageBox.Close();
                }
            }
        }

        /// <summary>
        /// When the group needs a password, Enter moves focus to the password field; otherwise the
        /// login alone is enough, so Enter logs in at once.
        /// </summary>
        public void OnLoginEntered()
        {
            if(NeedsPassword.Value)
            {
                Focus(PASSWORD);
            }
            else
            {
                Login();
            }
        }

        public void UpdateGroup()
        {
            // The group is read from the edit box rather than the saved settings, so the result
            // reflects unsaved edits.
            NeedsPassword.Value = AuthorizationSettingsTornera.NeedsPassword(GetTextFromControlWithoutWhiteSpace(GROUP));
            WhatTypeOfLoginToDisplay();
        }

        /// <summary>
        /// The focus is deferred through UiTask.BeginInvoke, and the method returns true in every
        /// case.
        /// </summary>
        public bool Focus(string id)
        {
            UiTask.BeginInvoke(() =>
            {
                Find<UiEditBox>(id).Focus();
            });

            return true;
        }

        // Keeps only letters, digits and the characters - _ . @ of the login.
        public static string RemoveAdditionalChartsFromLogin(string input)
        {
            return new string((from ch in input.ToCharArray() where char.IsLetterOrDigit(ch) || ch == '-' || ch == '_' || ch == '.' || ch == '@' select ch).ToArray());
        }

        public void PlayVideoTutorial()
        {
            Sitana.Framework.Platform.PlayVideo("http://media.example/help/tutorial/nom3max.mp4", false);
        }

        public void OnGroupEnter()
        {
            // Focus moves to the login field 0.25 s later through DelayedActionInvoker rather than
            // immediately.
            DelayedActionInvoker.Instance.AddAction(0.25f, (x) =>
            {
                Find<UiEditBox>(USERNAME).Focus();
            });
        }

        public void Login()
        {
            // A validation error stops here, before any setting is changed.
            string error = ValidateLogin();
            if (error.Length > 0)
            {
                ShowMessageBox(error, "Błąd", false);
                return;
            }

            // Disallowed characters are stripped from the username, so the stored value can differ
            // from what was typed.
            var username = LoginController.RemoveAdditionalChartsFromLogin(GetTextFromControlWithoutWhiteSpace(USERNAME));
            string group = GetTextFromControlWithoutWhiteSpace(GROUP);
            string password = GetTextFromControlWithoutWhiteSpace(PASSWORD);
            var remember = Find<UiCheckBox>(REMEMBER).Checked.Value;
            if (!NeedsPassword.Value)
            {
                password = null; //username and group should be enough to login
            }

            // --------------------------------------
            // save authorization login settings state
            _authorizationSettingsTornera.Demo = DemoMode.Value;
            _authorizationSettingsTornera.Group = group;
            _authorizationSettingsTornera.UserName = username;
            _authorizationSettingsTornera.Password = password;
            _authorizationSettingsTornera.Remember = remember;

            this.InternalLogin();
        }


        public void OpenHelp()
        {
            OpenWebsite(Services.Get<AppBehavior>().HelpUrl);
        }

        #endregion

        #region PROTECTED METHODS

        protected override bool OnBack()
        {
            MainController.Current.ExitApplication();
            return true;
        }

        /// <summary>
        /// The stored login data is loaded only after a successful biometric check, then copied
        /// into the settings before InternalLogin runs with the biometric flag. If the stored data
        /// cannot be parsed, GetData returns null and a new TorneraLoginDataManager is used
        /// instead, so the settings receive that object's default values.
        /// </summary>
        protected override async Task BiometricLogin()
        {
            this.Working(true);
            var helper = Services.Get<IBiometricAuthenticationHelper>();
            if (helper.ReturnState != BiometricAuthenticationStatus.Success)
            {
                return;
            }

            var passwordManager = Services.Get<IBiometricPasswordManager>();
            var loginDataManager = Services.Get<TorneraLoginDataManager>();
            var loginData = await passwordManager.LoadAsync();
            var possiblePasData = loginDataManager.GetData(loginData) ?? new TorneraLoginDataManager();

            _authorizationSettingsTornera.Group = possiblePasData.Group;
            _authorizationSettingsTornera.UserName = possiblePasData.Login;
            _authorizationSettingsTornera.Password = possiblePasData.Password;
            _authorizationSettingsTornera.Demo = possiblePasData.DemoUser;

            this.InternalLogin(true);
        }

        /// <summary>
        /// This clears the field that WhatTypeOfLoginToDisplay checks, the password or, in groups
        /// without one, the login. An empty field lets it offer the biometric option again when
        /// biometrics are enabled.
        /// </summary>
        protected override void ShowPasswordPageAndGoodTypeOfLogin()
        {
            if (NeedsPassword.Value)
            {
                Find<UiEditBox>(PASSWORD).Text.StringValue = string.Empty;
            }
            else
            {
                Find<UiEditBox>(USERNAME).Text.StringValue = string.Empty;
            }
            WhatTypeOfLoginToDisplay();
            ShowPasswordPage(true);
        }

        /// <summary>
        /// Demo mode disables the fields, so no focus is scheduled. The delayed action reads
        /// FocusPasswordOnBack only when it runs 0.2 s later, so a call passing false within that
        /// time cancels a pending focus.
        /// </summary>
        protected override void ShowPasswordPage(bool FocusPasswordOrLogin)
        {
            LoginState = LoginControllerState.PASSWORD_LOGIN;

            if (!DemoMode.Value)
            {
                FocusPasswordOnBack.Value = FocusPasswordOrLogin;

                DelayedActionInvoker.Instance.AddAction(0.2f, (x) =>
                {
                    if (FocusPasswordOnBack.Value == true)
                    {
                        if (this.NeedsPassword.Value)
                        {
                            Find<UiEditBox>(PASSWORD).Focus();
                        }
                        else
                        {
                            Find<UiEditBox>(USERNAME).Focus();
                        }
                    }
                });
            }
        }

        protected override void Working(bool show)
        {
            // The view is found on the calling thread and shown or hidden through
            // UiTask.BeginInvoke; if no Working view exists, nothing happens.
            UiView workObj = Find("Working");
            UiTask.BeginInvoke(() =>
            {
                if (workObj != null)
                {
                    workObj.Visible = show;
                }
            });
        }

        #endregion

        #region PRIVATE METHODS

        /// <summary>
        /// Only in groups without a password does the login text decide between the password form
        /// and the biometric option.
        /// </summary>
        private void OnUserNameChanged()
        {
            if (!NeedsPassword.Value)
            {
                WhatTypeOfLoginToDisplay();
            }
        }

        /// <summary>
        /// An empty deciding field shows the biometric option and any text shows the password form;
        /// with biometrics off or in demo mode the password form is always shown. Example: password
        /// needed, password box empty, biometrics on, not demo, so BiometricAuthenticationVisible
        /// becomes true.
        /// </summary>
        private void WhatTypeOfLoginToDisplay()
        {
            bool know = NeedsPassword.Value
                ? Find<UiEditBox>(PASSWORD).Text.StringValue.IsNullOrEmpty()
                : Find<UiEditBox>(USERNAME).Text.StringValue.IsNullOrEmpty();
            if (!BiometricAuthenticationEnabled.Value || DemoMode.Value) //is false in demo mode
            {
                PasswordAuthenticationVisible.Value = true;
                BiometricAuthenticationVisible.Value = false;
                return;
            }

            if (!know)
            {
                PasswordAuthenticationVisible.Value = true;
                BiometricAuthenticationVisible.Value = false;
            }
            else
            {
                PasswordAuthenticationVisible.Value = false;
                BiometricAuthenticationVisible.Value = true;
            }
        }

        private void DemoMode_ValueChanged(bool demoMode)
        {
            EnableLoginFields.Value = !demoMode;
            WhatTypeOfLoginToDisplay();
        }

        /// <summary>
        /// The settings are saved before connecting, so the entered data is kept even if the login
        /// fails. The provider reads the credentials from the AuthorizationSettings service, not
        /// from the form.
        /// </summary>
        private void InternalLogin(bool IsLoginByFinger = false)
        {
            this._loginByBiometricAuthentication = IsLoginByFinger;
            _authorizationSettingsTornera.Serialize();
            MessageBox.Close();
            this.Working(true);

            var serviceProvider = Services.Get<TorneraServiceProvider>();
            serviceProvider.IntendedDisconnected = false;
            serviceProvider.Login(OnFinishedRsqlLogging);

            AppMain.Redraw(View);

            AppMain.RedrawNextFrame();
        }

        /// <summary>
        /// On success, the login and password are read from the form before ClearAllData and Close.
        /// New biometric data is stored only after a manual, non-demo login with biometrics
        /// enabled; a demo login calls BiometricAuthenticationActivator instead.
        /// </summary>
        private void OnFinishedRsqlLogging(MainServerStatus status, string message)
        {
            switch (status)
            {
                case MainServerStatus.RSQL_ANSWERED_CORRECT:
                    var username = Find<UiEditBox>(USERNAME).Text.StringValue;
                    var password = Find<UiEditBox>(PASSWORD).Text.StringValue;
                    MainController.Current.ClearAllData();
                    this.Close();
                    if (!this._loginByBiometricAuthentication && BiometricAuthenticationEnabled.Value && !DemoMode.Value)
                    {
                        UpdateAuthenticationData(
                            new LoginDataBase()
                            {
                                DemoUser = false,
                                Login = username,
                                Password = password
                            });
                    }
                    else
                    if (DemoMode.Value)
                    {
                        BiometricAuthenticationActivator.Activate(
                            Services.Get<IBiometricAuthenticationHelper>(),
                            Services.Get<IBiometricPasswordManager>());
                    }
                    break;

                case MainServerStatus.RSQL_WRONG_PASSWORD_OR_LOGIN:
                    // wrong login from fingerprint
                    // let him type required data
                    if (_loginByBiometricAuthentication)
                    {
                        // Only a biometric attempt replaces the server message and returns to the
                        // password page; a manual attempt keeps the server's message.
                        message = AppDictionary.Instance[":BiometricErrorFailLoginOrOutOfDateUserData"];
                        this.ShowPasswordPage(false);
                    }
                    break;
                case MainServerStatus.CONNECTING_TO_SERVICE_FAIL:
                case MainServerStatus.RSQL_NO_LOGIN_NO_PASS:
                    // Connection failures and missing credentials get a fixed message and log the
                    // provider out. For a biometric attempt, they also restart the biometric
                    // prompt.
                    message = AppDictionary.Instance[":connectionError_TextTornera"];
                    Services.Get<TorneraServiceProvider>().Logout();
                    if (BiometricAuthenticationEnabled.Value && _loginByBiometricAuthentication)
                    {
                        this.EnterAuthentication();
                    }
                    break;
            }

            // Any non-null message, success included, ends in a message box, and the busy
            // indicator is hidden on every path.
            if (message != null)
            {
                ShowMessageBox(message, AppDictionary.Instance[":LoginMessageTitle"], false);
            }

            this.Working(false);
        }

        /// <summary>
        /// Demo mode skips every check. Each field needs more than 2 characters and is marked
        /// invalid otherwise. The dictionary texts for the failing fields are joined, a leading '|'
        /// is trimmed, the remaining '|' become line breaks, and the :FulifyLoginForm text is put
        /// in front.
        /// </summary>
        private string ValidateLogin()
        {
            string result = string.Empty;

            if (DemoMode.Value)
            {
                return result;
            }

            bool valid = Find<UiEditBoxEx>(USERNAME).Text.Length > 2;
            Find<UiEditBoxEx>(USERNAME).Invalid.Value = !valid;
            if (!valid)
            {
                result = AppDictionary.Instance[":UserName"];
            }

            if (NeedsPassword.Value)
            {
                valid = Find<UiEditBoxEx>(PASSWORD).Text.Length > 2;
                Find<UiEditBoxEx>(PASSWORD).Invalid.Value = !valid;
                if (!valid)
                {
                    result += AppDictionary.Instance[":Password"];
                }
            }

            if (result.Length > 0)
            {
                result = result.TrimStart('|');
                result = result.Replace('|', '\n');
                result = AppDictionary.Instance[":FulifyLoginForm"] + result;
            }

            return result;
        }

        #endregion
    }
}

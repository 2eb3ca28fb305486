/*
 * Drives the main menu panel: its SharedValue fields are bound by the menu view, and its public
 * methods are called from the view's inline script to toggle option sections, open panels and
 * alerts, log out, reset settings and email diagnostics. The constructor loads persisted settings
 * into shared values and writes each later change back to CommonSettings, and InitPage then fills
 * the biometric fields and may open the security section. Biometric enabling and removal go
 * through the biometric password manager, update AuthorizationSettings and serialize them, and
 * reset the checkbox when the step does not finish. A hidden server-address menu reads and writes
 * CustomServerIPHandler, and the service log and app state are mailed as attachments over SMTP.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using MimeKit;
using MailKit;
using MailKit.Net.Smtp;
using MailKit.Security;

using Microsoft.Xna.Framework.Graphics;

using Sitana.Framework;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Content;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Cs;
using Sitana.Framework.Diagnostics;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Content;
using ElteVex;
using ElteVex.Debugging;

using Welralin.CommonUi.BiometricAuthentication;
using Welralin.CommonUi.Panels;
using Welralin.CommonUi.Controllers.Alerts;
using Welralin.CommonUi.Controllers.Content;
using Welralin.CommonUi.Logic;
using static Welralin.CommonUi.Views.UiDispositionAndContent;

namespace Welralin.CommonUi
{
    /// <summary>
    /// Controller reprezentujący panel główny.
    /// </summary>
    public class MainMenuController : DispositionNavigationController
    {
        /// <summary>
        /// Key under which InitPage reads a MainMenuInitState from the invoke parameters.
        /// </summary>
        public const string InitSateInvokeParamName = @"InitState";

        // Mail server of SendLog/SendState; a null certificate callback leaves MailKit's own check.
        public static string SmtpHost = @"smtp.reports.example";
        /// <summary>
        /// Used with SecureSocketOptions.SslOnConnect, so TLS starts as soon as the connection
        /// opens rather than through STARTTLS.
        /// </summary>
        public static int SmtpPort = 465;
        /// <summary>
        /// Assigned to the SMTP client before each connect in SendLog and SendState.
        /// </summary>
        public static System.Net.Security.RemoteCertificateValidationCallback SmtpCertificateValidation;

        /// <summary>
        /// Set once in the constructor from the assembly build and revision numbers; see the trace
        /// there.
        /// </summary>
        public readonly string Version;

        /// <summary>
        /// Rok bieżący.
        /// </summary>
        public readonly string Year;

        /// <summary>
        /// Serwisowy.
        /// </summary>
        public readonly bool ServiceModeEnabled;

        /// <summary>
        /// Counts quick taps on the hidden stocks checkbox; SecretStocksIPButtonClick resets it to
        /// zero after a pause of a second or more.
        /// </summary>
        private int _secretIPMenuClicks;

        /// <summary>
        /// Flags bound by the menu view; the first five are toggled by the show/hide script methods
        /// or the constructor, and LongNames and ContinuousHighlight mirror CommonSettings.
        /// </summary>
        public SharedValue<bool> ShowStocksOptions = new ();
        public SharedValue<bool> ContinuousHighlight = new ();
        public SharedValue<bool> LongNames = new ();
        public SharedValue<bool> SendVisible = new ();
        public SharedValue<bool> ShowThemeOptions = new ();

        /// <summary>
        /// Security section state; InitSecurityPage fills the biometric flags and name, and the
        /// activate and remove paths change SecurityBiometricChecked back when they do not finish.
        /// </summary>
        public SharedValue<bool> ShowSecurityOptions = new ();
        public SharedValue<bool> SecurityOptionsVisible = new ();
        public SharedValue<bool> SecurityBiometricChecked = new ();
        public SharedValue<bool> SecurityBiometricEnabled = new ();
        public SharedValue<bool> SecurityBiometricVisible = new ();
        /// <summary>
        /// Shares the CloudService instance's own SharedValue rather than a copy, so it follows
        /// that service's availability.
        /// </summary>
        public readonly SharedValue<bool> CloudAvailable = Singleton<CloudService>.Instance.IsAvailable;
        public readonly SharedValue<bool> CloudVisible = new SharedValue<bool>(false);

        public SharedValue<Texture2D> MenuBackground = new ();
        public SharedValue<int> Theme = new ();

        /// <summary>
        /// Hidden server-address menu: SecretStocksIPButtonClick fills the strings from
        /// CustomServerIPHandler and sets the enabled flag, and SecretIPApply writes the strings
        /// back.
        /// </summary>
        public SharedValue<bool> SecretIPMenuEnabled = new (false);
        public SharedString SecretIPMenuMain = new ();
        public SharedString SecretIPMenuHistory = new ();
        public SharedString SecretIPMenuCloud = new ();
        public SharedString SecretIPMenuGlobal = new ();
        public SharedString SecretIPMenuGlobalHistory = new ();
        public SharedString SecretIPMenuGlobalCookie = new ();
        public SharedString SecurityBiometricName = new ();

        /// <summary>
        /// Time of the previous hidden-checkbox tap; MinValue makes the first gap large enough to
        /// reset the counter.
        /// </summary>
        private DateTime _secretIPMenuTicks = DateTime.MinValue;

        public MainMenuController()
        {
            // Loads the menu background for the current theme before any setting is read.
            LoadBackground();
            ServiceModeEnabled = false;
            SendVisible.Value = true;

            var appBehavior = Services.Get<AppBehavior>();
            // Cloud entries are shown only when the app behavior reports cloud support,
            // independent of CloudAvailable.
            CloudVisible.Value = appBehavior.CloudAvailable;

            System.Version build = Platform.MainAssembly.GetName().Version;
            // Build counts days after 1 January 2000 (864000000000 ticks is one day) and Revision
            // counts two-second steps (20000000 ticks); for example build 1 and revision 1800 give
            // 2 January 2000 01:00.
            DateTime buildTime = new DateTime(2000, 1, 1).Add(new TimeSpan(864000000000 * build.Build + 20000000L * build.Revision));
            // The format string ends in a literal ')', so the example above becomes "(build
            // 000102.0100)".
            Version = "ver. " + Platform.CurrentVersion + " (build " + buildTime.ToString("yyMMdd.HHmm)");

            Year = DateTime.Now.Year.ToString();

            // Each of these three settings is copied into its shared value first and then written
            // back to CommonSettings on every change, so the view and the stored settings stay in
            // step.
            LongNames.Value = SingletonSettings<CommonSettings>.Instance.LongNames;
            LongNames.ValueChanged += v => {
                SingletonSettings<CommonSettings>.Instance.LongNames = v;
            };

            ContinuousHighlight.Value = SingletonSettings<CommonSettings>.Instance.ContinuousHighlight;
            ContinuousHighlight.ValueChanged += v => {
                SingletonSettings<CommonSettings>.Instance.ContinuousHighlight = v;
            };

            Theme.Value = SingletonSettings<CommonSettings>.Instance.Theme;
            Theme.ValueChanged += v => {
                SingletonSettings<CommonSettings>.Instance.Theme = v;
                // LoadBackground chooses the texture by AppBehavior.Theme, so the background
                // changes only as far as that value follows the new setting.
                LoadBackground();
            };
        }

        public override void InitPage(InvokeParameters parameters)
        {
            // Any exception from service lookup, parameter read or biometric setup is caught and
            // ignored, leaving the remaining steps undone and the menu open as is.
            try
            {
                AuthorizationSettings authorizationSettings = Services.Get<AuthorizationSettings>();
                IBiometricPasswordManager biometricManager = Services.Get<IBiometricPasswordManager>();
                IBiometricAuthenticationHelper biometricHelper = Services.Get<IBiometricAuthenticationHelper>();
                MainMenuInitState initState = parameters.Get<MainMenuInitState>(InitSateInvokeParamName);
                // Runs before the init-state check so the biometric fields are filled even when
                // the security section is not opened.
                InitSecurityPage(authorizationSettings, biometricHelper, biometricManager);

                if (initState == MainMenuInitState.Authorization && biometricHelper != null && biometricHelper.IsAvailable)
                {
                    //Opening settings sector with biometric options
                    SecurityOptionsShow();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Invoked from inline script.
        /// </summary>
        public void ThemeOptions()
        {
            ShowThemeOptions.Value = true;
        }

        /// <summary>
        /// Invoked from inline script.
        /// </summary>
        public void HideThemeOptions()
        {
            ShowThemeOptions.Value = false;
        }

        /// <summary>
        /// Invoked from inline script.
        /// </summary>
        public void SecurityOptionsShow()
        {
            ShowSecurityOptions.Value = true;
        }

        /// <summary>
        /// Invoked from inline script.
        /// </summary>
        public void SecurityOptionsHide()
        {
            ShowSecurityOptions.Value = false;
        }

        /// <summary>
        /// Called when the biometric checkbox changes; the new checked value decides whether to
        /// enable or remove biometric login, and the work runs on a thread-pool task.
        /// </summary>
        public virtual async Task SecurityAuthenticationActivateRemove()
        {
            await Task.Run(async () =>
            {
                if (SecurityBiometricChecked.Value)
                {
                    await SecurityOptionsFingerprintActivate();
                }
                else
                {
                    await SecurityOptionsFingerprintRemove();
                }
            });
        }

        /// <summary>
        /// Extra confirmation hook for subclasses; Active is true when enabling and false when
        /// removing, and returning false stops either step, which here never happens.
        /// </summary>
        public virtual bool CheckAdditionalConfirm(bool Active, IBiometricAuthenticationHelper Helper)
        {
            return true;
        }

        /// <summary>
        /// Returns true only after the password manager is updated and the setting is saved; every
        /// other path, including an unavailable helper, a failed or cancelled password prompt, a
        /// refused extra confirmation or an exception, falls through to uncheck the box and return
        /// false.
        /// </summary>
        public async Task<bool> SecurityOptionsFingerprintActivate()
        {
            try
            {
                IBiometricAuthenticationHelper authHelper = Services.Get<IBiometricAuthenticationHelper>();
                if (authHelper.IsAvailable)
                {
                    AuthorizationSettings settings = Services.Get<AuthorizationSettings>();
                    bool needValidation = SecurityOptionsNeedValidation();
                    string pass = string.Empty;
                    // When validation is needed the authorization prompt passes the typed password
                    // into pass; otherwise res is true and pass stays empty, as for demo accounts.
                    bool res = !needValidation ? true : await AuthorizationController.Current.Show(x => pass = x);
                    if (res)
                    {
                        if (CheckAdditionalConfirm(true, authHelper))
                        {
                            ILoginDataManager loginDataManager = Services.Get<ILoginDataManager>();
                            IBiometricPasswordManager passwordManager = Services.Get<IBiometricPasswordManager>();
                            LoginDataBase loginData = new LoginDataBase();
                            loginData.DemoUser = settings.Demo;
                            loginData.Login = settings.UserName;
                            loginData.Password = pass;
                            // The login data is held through SetSecurityData only while
                            // UpdateAsync runs and is released by the using block afterwards.
                            using (loginDataManager.SetSecurityData(loginData))
                            {
                                await passwordManager.UpdateAsync();
                            }

                            //After adding biometric data, change the setting.
                            settings.BiometricAuthorizationEnabled = true;
                            settings.Serialize();

                            // Only the path without a password prompt shows the confirmation
                            // message.
                            if (!needValidation)
                            {
                                MessageBox.Message(authHelper.Dictionary(":BiometricWasEnabled"), authHelper.Dictionary(":BiometricAuthneticationTitle"));
                            }
                            return true;
                        }
                    }
                    else
                    {
                        // A cancelled prompt closes without a message; only a failed confirmation
                        // reports an error.
                        if (!AuthorizationController.Current.IsCanceled)
                        {
                            MessageBox.Message((AppDictionary.Instance)[@":AuthorizationConfirmError"], authHelper.Dictionary(@":BiometricAuthneticationTitle"));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // The helper is fetched again because the one from the try block is out of scope
                // here.
                IBiometricAuthenticationHelper authHelper = Services.Get<IBiometricAuthenticationHelper>();
                MessageBox.Message(authHelper.Dictionary(":BiometricErrorUpdateFingerData"), authHelper.Dictionary(@":BiometricAuthneticationTitle"));
            }

            SecurityBiometricChecked.Value = false;
            return false;
        }

        /// <summary>
        /// Removes biometric data and clears the setting; if the extra confirmation is refused, the
        /// checkbox is set back to checked, while an exception only shows an error and leaves the
        /// checkbox unchecked.
        /// </summary>
        public async Task SecurityOptionsFingerprintRemove()
        {
            try
            {
                IBiometricAuthenticationHelper authHelper = Services.Get<IBiometricAuthenticationHelper>();
                IBiometricPasswordManager passwordManager = Services.Get<IBiometricPasswordManager>();
                AuthorizationSettings settings = Services.Get<AuthorizationSettings>();

                if (CheckAdditionalConfirm(false, authHelper))
                {
                    await passwordManager.RemoveAsync();

                    // The message is shown before the setting is cleared and saved, so a failure
                    // in Serialize still reports the error after the success message.
                    MessageBox.Message(authHelper.Dictionary(":BiometricWasDisabled"), authHelper.Dictionary(@":BiometricAuthneticationTitle"));

                    //After removing biometric data, change the setting.
                    settings.BiometricAuthorizationEnabled = false;
                    settings.Serialize();
                }
                else
                {
                    SecurityBiometricChecked.Value = true;
                }
            }
            catch (Exception)
            {
                IBiometricAuthenticationHelper authHelper = Services.Get<IBiometricAuthenticationHelper>();
                MessageBox.Message(authHelper.Dictionary(":BiometricErrorRemove"), authHelper.Dictionary(@":BiometricAuthneticationTitle"));
            }
        }

        /// <summary>
        /// Wysłanie logu serwisowego.
        /// </summary>
        public void SendLog()
        {
            // Builds a message with the service log as a UTF-8 log.txt attachment and sends it
            // synchronously, so the caller waits until it is sent or fails.
            string log = ServiceMode.LoadLog(true);
            string from = MainController.ApplicationName;
            string subject = string.Format(@"{0}. Log serwisowy z dnia {1}.", from, DateTime.Now.ToString(@"yyyy-MM-dd HH:mm"));

            var attachment = new MemoryStream(Encoding.UTF8.GetBytes(log));

            var message = new MimeMessage();
            message.From.Add(new MailboxAddress(null, from));
            message.To.Add(new MailboxAddress(@"crashlog@reports.example", @"crashlog@reports.example"));

            message.Subject = subject;

            var builder = new BodyBuilder();

            builder.Attachments.Add(@"log.txt", attachment);

            message.Body = builder.ToMessageBody();

            try
            {
                using (var client = new SmtpClient())
                {
                    client.Timeout = 12000000;
                    // The success message comes from the MessageSent event, so it appears only
                    // after the server accepts the message.
                    client.MessageSent += (s, e) => MessageBox.Message((AppDictionary.Instance)[@":ServiceLogSent"], @"");

                    client.ServerCertificateValidationCallback = SmtpCertificateValidation;
                    client.Connect(SmtpHost, SmtpPort, SecureSocketOptions.SslOnConnect);

                    client.Authenticate("crashlog@reports.example", "<SMTP_PASSWORD>");

                    client.Send(message);
                    client.Disconnect(true);
                }
            }
            catch (Exception e)
            {
                // Any failure in connect, authentication or send shows the localized failure text
                // followed by the exception message.
                MessageBox.Message((AppDictionary.Instance)[@":ServiceLogSentFailed"] + e.Message, @"");
            }
        }

        /// <summary>
        /// Resetowanie ustawień
        /// </summary>
        public void ResetDefaults()
        {
            // The reset runs only through the callback given to the prompt, and Close is called
            // right after the prompt is shown.
            MessageBox.YesNo((AppDictionary.Instance)[@":ResetDefaults"], (AppDictionary.Instance)[@":DefaultSettings"], ResetSettingsToDefaults, null, null);
            Close();
        }

        /// <summary>
        /// Dodawanie dodatkowego panelu ze szczegółami.
        /// </summary>
        public void AddDetails()
        {
            MainController.Current.CloseFullScreen();
            // The chosen symbol opens the mobile details content when the MobileLayout global is
            // true and the instrument content otherwise, in the default small panel.
            ChooseAssetController.Show(Side.Right, symbol => {
                if (Singleton<GlobalVariables>.Instance.Get<bool>(@"MobileLayout"))
                {
                    Singleton<PanelsManager>.Instance.SwitchOrAddContent(MainController.Current.DefaultSmallPanel, new MobileDetailsTransactionsOffersContent(symbol));
                }
                else
                {
                    Singleton<PanelsManager>.Instance.SwitchOrAddContent(MainController.Current.DefaultSmallPanel, new InstrumentContent(symbol));
                }
            }, true);
        }

        /// <summary>
        /// Invoked from inline script.
        /// </summary>
        public void StocksOptions()
        {
            ShowStocksOptions.Value = true;
        }

        /// <summary>
        /// Invoked from inline script.
        /// </summary>
        public void HideStocksOptions()
        {
            // Hiding the stocks options also hides the hidden server-address menu, so it must be
            // unlocked again by tapping.
            SecretIPMenuEnabled.Value = false;
            ShowStocksOptions.Value = false;
        }

        /// <summary>
        /// Forces the checkbox to stay checked and unlocks the server-address menu after enough
        /// quick taps; starting from idle, the first tap resets the count to zero, so seven taps
        /// each within a second of the previous one are needed to reach six.
        /// </summary>
        public void SecretStocksIPButtonClick(UiCheckBox sender)
        {
            sender.Checked.Value = true;

            _secretIPMenuClicks++;

            DateTime ticks = DateTime.Now;
            TimeSpan diff = ticks - _secretIPMenuTicks;
            _secretIPMenuTicks = ticks;
            if (diff.TotalMilliseconds < 1000)
            {
                if (_secretIPMenuClicks >= 6)
                {
                    // Only addresses whose custom flag is set are copied into the fields; the
                    // others keep whatever the fields already hold.
                    if (CustomServerIPHandler.Instance.UseCustomMainServerIP)
                    {
                        SecretIPMenuMain.StringValue = CustomServerIPHandler.Instance.MainServerIP;
                    }

                    if (CustomServerIPHandler.Instance.UseCustomHistoryServerIP)
                    {
                        SecretIPMenuHistory.StringValue = CustomServerIPHandler.Instance.HistoryServerIP;
                    }

                    if (CustomServerIPHandler.Instance.UseCustomCloudServerIP)
                    {
                        SecretIPMenuCloud.StringValue = CustomServerIPHandler.Instance.CloudServerIP;
                    }

                    if (CustomServerIPHandler.Instance.UseCustomGlobalServerIP)
                    {
                        SecretIPMenuGlobal.StringValue = CustomServerIPHandler.Instance.GlobalServerIP;
                    }

                    if (CustomServerIPHandler.Instance.UseCustomGlobalHistoryServerIP)
                    {
                        SecretIPMenuGlobalHistory.StringValue = CustomServerIPHandler.Instance.GlobalHistoryServerIP;
                    }
                    if (CustomServerIPHandler.Instance.UseCustomGlobalCookieServerIP)
                    {
                        SecretIPMenuGlobalCookie.StringValue = CustomServerIPHandler.Instance.GlobalCookieServerIP;
                    }

                    SecretIPMenuEnabled.Value = true;
                }
            }
            else
            {
                // A slow tap resets the counter to zero, so it does not count towards the next
                // run.
                _secretIPMenuClicks = 0;
            }
        }

        public void SecretIPApply()
        {
            // Main and history addresses are stored as typed, with blank input turned into null;
            // the other four must be well-formed absolute URIs or become null, and blank or null
            // input also fails that check.
            CustomServerIPHandler.Instance.MainServerIP = string.IsNullOrWhiteSpace(SecretIPMenuMain.StringValue) ? null : SecretIPMenuMain.StringValue;
            CustomServerIPHandler.Instance.HistoryServerIP = string.IsNullOrWhiteSpace(SecretIPMenuHistory.StringValue) ? null : SecretIPMenuHistory.StringValue;
            CustomServerIPHandler.Instance.CloudServerIP = Uri.IsWellFormedUriString(SecretIPMenuCloud.StringValue, UriKind.Absolute) ? (string.IsNullOrWhiteSpace(SecretIPMenuCloud.StringValue) ? null : SecretIPMenuCloud.StringValue) : null;
            string res = SecretIPMenuGlobal.StringValue;
            if (!string.IsNullOrWhiteSpace(res) && !res.StartsWith("wss://"))
            {
                res = "wss://" + res;
            }
            CustomServerIPHandler.Instance.GlobalServerIP = Uri.IsWellFormedUriString(res, UriKind.Absolute) ? (string.IsNullOrWhiteSpace(res) ? null : res) : null;
            CustomServerIPHandler.Instance.GlobalHistoryServerIP = Uri.IsWellFormedUriString(SecretIPMenuGlobalHistory.StringValue, UriKind.Absolute) ? (string.IsNullOrWhiteSpace(SecretIPMenuGlobalHistory.StringValue) ? null : SecretIPMenuGlobalHistory.StringValue) : null;
            CustomServerIPHandler.Instance.GlobalCookieServerIP = Uri.IsWellFormedUriString(SecretIPMenuGlobalCookie.StringValue, UriKind.Absolute) ? (string.IsNullOrWhiteSpace(SecretIPMenuGlobalCookie.StringValue) ? null : SecretIPMenuGlobalCookie.StringValue) : null;
        }

        /// <summary>
        /// Invoked from inline script.
        /// </summary>
        public void AlertsOptions()
        {
            AlertsSettingsController.Show();
        }

        /// <summary>
        /// Dodawanie panelu tabelki ofert lub wymian.
        /// </summary>
        public void AddTable()
        {
            MainController.Current.CloseFullScreen();
            // Closes any full-screen view first, then puts the table content in the default big
            // panel and closes the menu.
            Singleton<PanelsManager>.Instance.SwitchOrAddContent(MainController.Current.DefaultBigPanel, Singleton<PanelsContentManager>.Instance.TableContent);
            Close();
        }

        /// <summary>
        /// Wylogowanie użytkownika
        /// </summary>
        public void OnLogout()
        {
            // Closes the menu without a hide animation, then marks the disconnect as intended
            // before the login popup and logout.
            InstantClose();
            Services.Get<NomServiceProvider>().OnIntendedDisconnected();
            Services.Get<NomServiceProvider>().ShowLoginPopupAndLogout();
        }

        /// <summary>
        /// Strona diagnostyki połączeń
        /// </summary>
        public void OnConnectionStatus()
        {
            InstantClose();
            ModalPopupController.Current.Show(@"[BRAND]/Views/ConnectionStatus");
        }

        /// <summary>
        /// Anulowanie wysyłania stanu aplikacji.
        /// </summary>
        public void CancelSendState()
        {
        }

        /// <summary>
        /// Wysyłanie stanu aplikacji
        /// </summary>
        public void SendState()
        {
            // Closes the menu first, then zips the app state into memory from the root, Panels and
            // History entries and mails it as state.zip.
            string from = MainController.ApplicationName;
            string subject = string.Format(@"{0}. Stan pulpitu {1}.", from, DateTime.Now.ToString(@"yyyy-MM-dd HH:mm"));
            Close();

            byte[] fileContents = null;
            using (MemoryStream stateStream = new MemoryStream())
            {
                MainController.Current.GetStateZip(stateStream, new string[] { @"", @"Panels", @"History" });
                 fileContents = stateStream.ToArray();
            }

            // Shown before the SMTP work starts; because sending is synchronous, the send option
            // stays hidden until it ends.
            MessageBox.Message((AppDictionary.Instance)[@":SendingAppState"], @"");

            var message = new MimeMessage();
            message.From.Add(new MailboxAddress(null, from));
            message.To.Add(new MailboxAddress(@"crashlog@reports.example", @"crashlog@reports.example"));
            
            message.Subject = subject;

            var attachment = new MemoryStream(fileContents);

            var builder = new BodyBuilder();
            builder.Attachments.Add(@"state.zip", attachment, new ContentType(@"application", @"zip"));

            message.Body = builder.ToMessageBody();

            // SendVisible is false only for the time of the send; the catch does not rethrow, so
            // it is set back to true on failure too.
            SendVisible.Value = false;
            try
            {
                using (var client = new SmtpClient())
                {
                    client.Timeout = 12000000;
                    client.MessageSent += (s, e) => MessageBox.Message((AppDictionary.Instance)[@":AppStateSent"], @"");

                    client.ServerCertificateValidationCallback = SmtpCertificateValidation;
                    client.Connect(SmtpHost, SmtpPort, SecureSocketOptions.SslOnConnect);

                    client.Authenticate("crashlog@reports.example", "<SMTP_PASSWORD>");

                    client.Send(message);
                    client.Disconnect(true);
                }
            }
            catch (Exception e)
            {
                MessageBox.Message((AppDictionary.Instance)[@":AppStateSentFailed"] + e.Message, @"");
            }
            SendVisible.Value = true;
        }

        public void AddSessionStatistics()
        {
            // Like AddTable and AlertsManager, this closes full screen, shows the single-panel
            // content and then closes the menu; CreateNewAlert leaves the menu open.
            MainController.Current.CloseFullScreen();
            SinglePanelContent<SessionStatisticsController, SessionStatisticsContent>.Show();
            Close();
        }

        public void CreateNewAlert()
        {
            MainController.Current.CloseFullScreen();
            AlertEditController.Show(Side.Left, null, null);
        }

        public void AlertsManager()
        {
            MainController.Current.CloseFullScreen();
            SinglePanelContent<AlertsManagerController, AlertsManagerContent>.Show();
            Close();
        }

        protected void LoadBackground()
        {
            string theme = Services.Get<AppBehavior>().Theme;
            // The theme name is appended to the texture path, so each theme needs its own menu
            // background asset.
            MenuBackground.Value = ContentLoader.Current.Load<Texture2D>($@"[BRAND]/Ui/Background.Menu{theme}");
        }

        /// <summary>
        /// Confirmed by the reset prompt: resets CommonSettings, removes stored biometric data and
        /// saves the biometric flag as off; a failure at any step shows one generic error and the
        /// later steps are skipped.
        /// </summary>
        protected virtual void ResetSettingsToDefaults()
        {
            try
            {
                SingletonSettings<CommonSettings>.Instance.Reset();
                IBiometricPasswordManager manager = Services.Get<IBiometricPasswordManager>();
                AuthorizationSettings settings = Services.Get<AuthorizationSettings>();
                manager.Remove();
                settings.BiometricAuthorizationEnabled = false;
                settings.Serialize();
            }
            catch (Exception)
            {
                MessageBox.Message((AppDictionary.Instance)[":BiometricErrorUndefined"], (AppDictionary.Instance)[":DefaultSettings"]);
            }
        }

        /// <summary>
        /// Demo accounts skip the password prompt when enabling biometrics; subclasses may
        /// override.
        /// </summary>
        protected virtual bool SecurityOptionsNeedValidation()
        {
            return !Services.Get<AuthorizationSettings>().Demo;
        }

        protected void InstantClose()
        {
            Close();
            //Nie mozna sobie pozwolic na animacje (...)Speed przy wyłączaniu aplikacji
            base.Navigation.TopPage.HideSpeed = 100000.0f;
        }

        /// <summary>
        /// Invalid stored biometric data is removed first so that IsCryptDataCorrect below checks
        /// what remains, and the box is checked only when the setting is on and that data is
        /// correct.
        /// </summary>
        private void InitSecurityPage(AuthorizationSettings Settings, IBiometricAuthenticationHelper AuthenticationHelper, IBiometricPasswordManager PasswordManager)
        {
            AuthenticationHelper.CheckAndRemoveIncorrectData(PasswordManager, Settings);

            SecurityBiometricName.StringValue = AuthenticationHelper.Dictionary(@":BiometricName");

            // The security section is shown when hardware is detected, but the biometric option is
            // enabled only when the helper reports it available.
            SecurityOptionsVisible.Value = AuthenticationHelper.IsHardwareDetected;
            SecurityBiometricEnabled.Value = AuthenticationHelper.IsAvailable;

            SecurityBiometricChecked.Value = Settings.BiometricAuthorizationEnabled && PasswordManager.IsCryptDataCorrect();
        }
    }
}

/*
 * Runs a login page that signs the user in either by password or by the device's fingerprint or
 * face sensor, through the IBiometricAuthenticationHelper service. The constructor loads the
 * icons, reads the platform and the sensor type, and picks the start state.
 * InitBiometricAuthentication then sets the visibility flags and can start a scan. A scan is
 * queued 0.2 s later and runs BiometricAutenthicationAsync, which hands a success to the
 * subclass's BiometricLogin and sends a failure through ProcessErrorReturnValues, which shows a
 * message and falls back to the password page. A lockout starts a static one-second countdown
 * timer whose ticks rewrite the open message box while CanShowBiometricNewMessage is set.
 */
using System;
using System.Timers;
using System.Threading.Tasks;
using Microsoft.Xna.Framework.Graphics;
using ElteVex;
using ElteVex.Enums;
using ElteVex.Provider;
using Sitana.Framework.Cs;
using Sitana.Framework;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using RSQLClient;
using Sitana.Framework.Content;
using Welralin.CommonUi.BiometricAuthentication;

namespace Welralin.CommonUi
{
    public abstract class BiometricAuthenticationLoginControllerBase : ModalPageController
    {
        /// <summary>
        /// The alias members share values with the three real ones: PASSWORD_LOGIN equals
        /// PasswordLogin, SCANFINGERPRINT and AuthenticationLogin equal TouchId, and FACEID_DETECT
        /// and RegisterAccount equal FaceId. Comparisons therefore treat an alias and its target as
        /// the same state, and one switch cannot have case labels for both.
        /// </summary>
        public enum LoginControllerState
        {
            PasswordLogin,
            TouchId,
            FaceId,
            // Names the brand login controllers use
            PASSWORD_LOGIN = PasswordLogin,
            SCANFINGERPRINT = TouchId,
            AuthenticationLogin = TouchId,
            FACEID_DETECT = FaceId,
            RegisterAccount = FaceId
        }

        /// <summary>
        /// Static, so one countdown is shared by every controller of this type. It is null while no
        /// lockout countdown runs: StartBiometricTimer creates it only when it is null, and
        /// StopBiometricTimer sets it back to null.
        /// </summary>
        private static Timer _biometricTimer;
        private readonly object _timeOutLock = new object();
        /// <summary>
        /// Seconds left in the current lockout. It is set once when the timer is created and then
        /// drops by one on each tick.
        /// </summary>
        private static int _BiometricLockTimeOut;
        /// <summary>
        /// Set by each StartBiometricTimer call and cleared by the OK button of any box shown
        /// through ShowMessageBox. While it is set, timer ticks re-show the lockout text and
        /// StopBiometricTimer closes the open box.
        /// </summary>
        private static bool _canShowBiometricNewMessage;

        public readonly SharedValue<bool> QuestionMarkVisible = new SharedValue<bool>(true);
        public readonly SharedValue<bool> TouchIDImgVisible = new SharedValue<bool>();
        public readonly SharedValue<bool> FaceIDImgVisible = new SharedValue<bool>();
        public readonly SharedValue<bool> BiometricAuthenticationEnabled = new SharedValue<bool>();
        public readonly SharedValue<bool> BiometricAuthenticationVisible = new SharedValue<bool>(false);
        public readonly SharedValue<bool> PasswordAuthenticationVisible = new SharedValue<bool>(true);
        public readonly SharedValue<bool> TouchFaceIDGridVisible = new SharedValue<bool>(true);

        public readonly SharedString BiometricScannAuth = new SharedString();

        public Texture2D AuthenticationTouchIDIcon { get; protected set; }
        public Texture2D AuthenticationFaceIDIcon { get; protected set; }

        /// <summary>
        /// The shown code sets TouchId as the general biometric state in
        /// SetPasswordOrBiometricStartPage and InitBiometricAuthentication, whatever the sensor is.
        /// Only EnterFaceIdAuthentication sets FaceId.
        /// </summary>
        public abstract LoginControllerState LoginState { get; set; }

        public BiometricAuthenticationType BiometricType { get; }

        private int BiometricLockTimeOut
        {
            get { lock (_timeOutLock) { return _BiometricLockTimeOut; } }
            set { lock (_timeOutLock) { _BiometricLockTimeOut = value; } }
        }

        private bool CanShowBiometricNewMessage
        {
            get { lock (_timeOutLock) { return _canShowBiometricNewMessage; } }
            set { lock (_timeOutLock) { _canShowBiometricNewMessage = value; } }
        }

        public TargetPlatform TargetPlatform { get; }

        /// <summary>
        /// SetPasswordOrBiometricStartPage is virtual and is called here, so an override runs
        /// before the derived constructor's body. The provider cast throws InvalidCastException if
        /// the registered RSQLProvider entry is of another type.
        /// </summary>
        protected BiometricAuthenticationLoginControllerBase()
        {
            AuthenticationTouchIDIcon = ContentLoader.Current.Load<Texture2D>("Ui/Login/Finger");
            AuthenticationFaceIDIcon = ContentLoader.Current.Load<Texture2D>("Ui/Login/FaceID");

            RSQLProvider rsqlProvider = (RSQLProvider)ProvidersManager.Instance.Get(AvailableProviders.ProviderCode.RSQLProvider);
            TargetPlatform = rsqlProvider.TargetPlatform;

            BiometricType = Services.Get<IBiometricAuthenticationHelper>().Type;

            SetPasswordOrBiometricStartPage();
        }
        /// <summary>
        /// For a sensor type other than FingerPrint or FaceId, this does nothing and LoginState is
        /// left as it is.
        /// </summary>
        public void EnterAuthentication()
        {
            if (BiometricType == BiometricAuthenticationType.FingerPrint)
            {
                EnterTouchIdAuthentication();
            }
            else if (BiometricType == BiometricAuthenticationType.FaceId)
            {
                EnterFaceIdAuthentication();
            }
        }

        public void EnterTouchIdAuthentication()
        {
            LoginState = LoginControllerState.TouchId;

            // The scan does not start inside this call. DelayedActionInvoker runs it 0.2 s later,
            // so the caller returns before any sensor prompt appears and does not observe the
            // scan's outcome.
            Singleton<DelayedActionInvoker>.Instance.AddAction(0.2f, async delegate { await BiometricAutenthicationAsync(); });
        }

        public void EnterFaceIdAuthentication()
        {
            LoginState = LoginControllerState.FaceId;

            Singleton<DelayedActionInvoker>.Instance.AddAction(0.2f, async delegate { await BiometricAutenthicationAsync(); });
        }
        protected abstract void Working(bool Show);
        protected abstract void ShowPasswordPage(bool FocusPasswordOrLogin);
        protected abstract void ShowPasswordPageAndGoodTypeOfLogin();
        protected abstract Task BiometricLogin();

        /// <summary>
        /// If a scan is running, it is only cancelled with reason User, and the page does not
        /// change here. If that cancellation comes back as ErrorCanceled with reason User,
        /// ProcessCancelReasone shows the password page.
        /// </summary>
        public void FingerprintCancelEnterPassword()
        {
            IBiometricAuthenticationHelper fingerHelper = Services.Get<IBiometricAuthenticationHelper>();

            if (fingerHelper.InProgress)
            {
                fingerHelper.CancelAuthentication(BiometricCancelReasone.User);
            }
            else
            {
                ShowPasswordPageAndGoodTypeOfLogin();
            }
        }

        public async Task BiometricAutenthicationAsync()
        {
            try
            {
                // On Android targets, a message box that is already open must close before the
                // sensor prompt is requested.
                if (TargetPlatform == TargetPlatform.Android || TargetPlatform == TargetPlatform.AndroidFinTech)
                {
                    if (MessageBox.IsVisible)
                        await MessageBox.WaitForCloseCurrentDialog();
                }

                IBiometricAuthenticationHelper fingerHelper = Services.Get<IBiometricAuthenticationHelper>();

                // A true result goes to the subclass login. Otherwise the helper's ReturnState and
                // CancelReasone decide which message, if any, is shown.
                if (await fingerHelper.AuthenticationAsync())
                {
                    await BiometricLogin();
                }
                else
                {
                    ProcessErrorReturnValues(fingerHelper.ReturnState, fingerHelper.CancelReasone);
                }
            }
            catch (System.Exception exception)
            {
                // Any exception, from the scan or from BiometricLogin, stops the working indicator
                // and returns to the password page before the message is shown.
                Working(false);
                ShowPasswordPage(false);

                IBiometricAuthenticationHelper fingerHelper = Services.Get<IBiometricAuthenticationHelper>();

                // A BiometricException shows its own message text. Any other exception gets the
                // generic ":BiometricErrorAutenthicationData" text.
                if (exception is BiometricException biometricException)
                {
                    ShowMessageBox(biometricException.Message, fingerHelper.Dictionary(":BiometricAuthneticationTitle"));
                }
                else
                {
                    ShowMessageBox(fingerHelper.Dictionary(":BiometricErrorAutenthicationData"), fingerHelper.Dictionary(":BiometricAuthneticationTitle"));
                }
            }
        }

        protected virtual void SetPasswordOrBiometricStartPage()
        {
            IBiometricAuthenticationHelper fingerHelper = Services.Get<IBiometricAuthenticationHelper>();
            IBiometricPasswordManager dataProtectionManager = Services.Get<IBiometricPasswordManager>();
            AuthorizationSettings authSettings = Services.Get<AuthorizationSettings>();

            // All three checks must pass for biometrics to become the start state. Otherwise
            // LoginState keeps whatever value the subclass gave it.
            if (fingerHelper.IsAvailable && authSettings.BiometricAuthorizationEnabled && dataProtectionManager.IsCryptDataCorrect())
            {
                LoginState = LoginControllerState.TouchId;
            }
        }

        protected void UpdateAuthenticationData(LoginDataBase Data)
        {
            // Runs on the thread pool and is not awaited, so the caller continues at once.
            // SetSecurityData returns a disposable scope, and UpdateAsync runs inside it before it
            // is disposed.
            Task.Run(async () =>
            {
                try
                {
                    if (Services.Get<IBiometricAuthenticationHelper>().IsAvailable)
                    {
                        ILoginDataManager loginDataManager = Services.Get<ILoginDataManager>();
                        IBiometricPasswordManager bioDataManager = Services.Get<IBiometricPasswordManager>();

                        using (loginDataManager.SetSecurityData(Data))
                        {
                            await bioDataManager.UpdateAsync();
                        }
                    }
                }
                catch (BiometricException)
                {
                    IBiometricAuthenticationHelper fingerHelper = Services.Get<IBiometricAuthenticationHelper>();
                    ShowMessageBox(fingerHelper.Dictionary(":BiometricErrorUpdateFingerData"), fingerHelper.Dictionary(":BiometricAuthneticationTitle"));
                }
            }).ConfigureAwait(false);
        }

        protected void InitBiometricAuthentication(bool ActivateAuthenticationAfterInit)
        {
            IBiometricAuthenticationHelper fingerHelper = Services.Get<IBiometricAuthenticationHelper>();
            IBiometricPasswordManager dataProtectionManager = Services.Get<IBiometricPasswordManager>();
            AuthorizationSettings authSettings = Services.Get<AuthorizationSettings>();

            // When the sensor is available and enabled, the icon pair follows the sensor type. A
            // type that is neither FaceId nor FingerPrint leaves both icon flags unchanged.
            if (fingerHelper.IsAvailable && authSettings.BiometricAuthorizationEnabled)
            {
                if (BiometricType == BiometricAuthenticationType.FaceId)
                {
                    TouchIDImgVisible.Value = false;
                    FaceIDImgVisible.Value = true;
                }
                else if (BiometricType == BiometricAuthenticationType.FingerPrint)
                {
                    TouchIDImgVisible.Value = true;
                    FaceIDImgVisible.Value = false;
                }

                // When the stored encrypted data fails this check, BiometricAuthenticationEnabled
                // is not changed in this branch.
                if (dataProtectionManager.IsCryptDataCorrect())
                {
                    BiometricAuthenticationEnabled.Value = true;
                    if (ActivateAuthenticationAfterInit)
                    {
                        // TouchId is set first, then EnterAuthentication overwrites it with FaceId
                        // for a face sensor. For example, on a FaceId device the final state is
                        // FaceId.
                        LoginState = LoginControllerState.TouchId;
                        EnterAuthentication();
                    }
                }
            }
            else
            {
                BiometricAuthenticationEnabled.Value = false;

                // With the sensor unavailable or biometrics disabled in settings, the helper is
                // asked to check and remove the stored biometric data.
                fingerHelper.CheckAndRemoveIncorrectData(dataProtectionManager, authSettings);
            }

            // The scan label text is set on both branches.
            BiometricScannAuth.StringValue = fingerHelper.Dictionary(":BiometricScann");
        }

        protected void ShowMessageBox(string Message, string Caption, bool OnlyUpdateCurrentWindow = false)
        {
            // By default, any visible box is closed first. With OnlyUpdateCurrentWindow, the new
            // Message call is made without closing, which the timer ticks use.
            if (OnlyUpdateCurrentWindow == false)
            {
                if (MessageBox.IsVisible)
                {
                    MessageBox.Close();
                }
            }

            // Pressing OK on any box shown here clears CanShowBiometricNewMessage, which stops
            // further countdown updates.
            MessageBox.Message(Message, Caption, AppDictionary.Instance[":MessageBoxOK"], delegate { CanShowBiometricNewMessage = false; });
        }

        protected void ResumeAuthenticationAfterWakeUp()
        {
            // Nothing happens while the page is in password mode.
            if (LoginState != LoginControllerState.PasswordLogin)
            {
                IBiometricAuthenticationHelper fingerHelper = Services.Get<IBiometricAuthenticationHelper>();

                if (fingerHelper.IsAvailable)
                {
                    // A scan is restarted only when the last result was not AcquiredGood and no
                    // scan is running. It starts at once on the thread pool, without the 0.2 s
                    // delay the Enter methods use.
                    if (fingerHelper.ReturnState != BiometricAuthenticationStatus.AcquiredGood)
                    {
                        if (fingerHelper.InProgress == false)
                        {
                            Task.Run(async () =>
                            {
                                await BiometricAutenthicationAsync();
                            });
                        }
                    }
                }
                else
                {
                    // A sensor that disappeared while the app slept leads to stored data cleanup,
                    // biometrics off, and the password page.
                    IBiometricPasswordManager dataProtectionManager = Services.Get<IBiometricPasswordManager>();
                    AuthorizationSettings authSettings = Services.Get<AuthorizationSettings>();

                    fingerHelper.CheckAndRemoveIncorrectData(dataProtectionManager, authSettings);

                    BiometricAuthenticationEnabled.Value = false;

                    ShowPasswordPageAndGoodTypeOfLogin();
                }
            }
        }

        private void ProcessErrorReturnValues(BiometricAuthenticationStatus ReturnState, BiometricCancelReasone CancelReasone)
        {
            IBiometricAuthenticationHelper fingerHelper = Services.Get<IBiometricAuthenticationHelper>();

            // ErrorCanceled goes to cancel handling, and AcquiredGood produces no message. Every
            // other status shows a message and returns to the password page.
            if (ReturnState == BiometricAuthenticationStatus.ErrorCanceled)
            {
                ProcessCancelReasone(CancelReasone);
            }
            else if (ReturnState != BiometricAuthenticationStatus.AcquiredGood)
            {
                string Message = string.Empty;

                switch (ReturnState)
                {
                    case BiometricAuthenticationStatus.ErrorLockoutPermanent:
                        Message = fingerHelper.Dictionary(":BiometricCallbackErrorLockoutPermanent");
                        break;

                    case BiometricAuthenticationStatus.ErrorLockout:
                        // The timer starts before the text is formatted, and BiometricLockTimeOut
                        // is only reset when no timer exists. For example, with LockTimeOut 30 the
                        // first lockout shows 30, and a second lockout 10 ticks later shows 20.
                        StartBiometricTimer(fingerHelper.LockTimeOut);
                        Message = string.Format(fingerHelper.Dictionary(":BiometricCallbackErrorLockoutTime"), BiometricLockTimeOut);
                        break;

                    case BiometricAuthenticationStatus.ErrorTimeout:
                        Message = fingerHelper.Dictionary(":BiometricCallbackErrorTimeout");
                        break;

                    case BiometricAuthenticationStatus.ErrorNotRecognized:
                        Message = fingerHelper.Dictionary(":BiometricCallbackErrorNotRecognized");
                        break;

                    case BiometricAuthenticationStatus.ErrorNotEnrolled:
                        Message = fingerHelper.Dictionary(":BiometricErrorNotEnrolled");
                        break;

                    case BiometricAuthenticationStatus.ErrorDeviceNotAvailable:
                        Message = fingerHelper.Dictionary(":BiometricErrorDeviceNotAvailable");
                        break;

                    default:
                        Message = fingerHelper.Dictionary(":BiometricCallbackErrorUndefined");
                        break;
                }

                // The password page is shown before the box, and ShowMessageBox closes any box
                // already open.
                ShowPasswordPage(false);
                ShowMessageBox(Message, fingerHelper.Dictionary(":BiometricAuthneticationTitle"));
            }
        }

        private void ProcessCancelReasone(BiometricCancelReasone CancelReasone)
        {
            // Only a cancel by the user acts; other reasons leave the page and any open box as
            // they are.
            if (CancelReasone == BiometricCancelReasone.User)
            {
                if (MessageBox.IsVisible)
                {
                    MessageBox.Close();
                }

                ShowPasswordPageAndGoodTypeOfLogin();
            }
        }

        private void StartBiometricTimer(int LockTimeOut)
        {
            if (_biometricTimer == null)
            {
                BiometricLockTimeOut = LockTimeOut;

                _biometricTimer = new Timer();

                // System.Timers.Timer raises Elapsed on a thread-pool thread, so these ticks and
                // their ShowMessageBox calls run off the UI thread.
                _biometricTimer.Elapsed += new ElapsedEventHandler((x, y) =>
                {
                    BiometricLockTimeOut--;

                    // For example, starting at 3, the ticks at 1 s and 2 s show 2 and 1, and the
                    // tick at 3 s reaches 0 and stops the timer without a further message.
                    if (BiometricLockTimeOut == 0)
                    {
                        StopBiometricTimer();
                    }
                    else
                    {
                        if (CanShowBiometricNewMessage == true)
                        {
                            IBiometricAuthenticationHelper fingerHelper = Services.Get<IBiometricAuthenticationHelper>();
                            string Message = string.Format(fingerHelper.Dictionary(":BiometricCallbackErrorLockoutTime"), BiometricLockTimeOut);
                            ShowMessageBox(Message, fingerHelper.Dictionary(":BiometricAuthneticationTitle"), OnlyUpdateCurrentWindow: true);
                        }
                    }
                });

                _biometricTimer.Interval = 1000;
                _biometricTimer.Enabled = true;
            }
            // This runs even when a timer already exists, so a repeated lockout turns the
            // countdown message back on.
            CanShowBiometricNewMessage = true;
        }

        private void StopBiometricTimer()
        {
            _biometricTimer?.Stop();
            _biometricTimer?.Close();
            _biometricTimer = null;

            // The open box is closed only if the user has not dismissed it with OK, because OK
            // clears the flag.
            if (MessageBox.IsVisible && CanShowBiometricNewMessage)
            {
                MessageBox.Close();
            }
        }
    }
}

/*
 * Offers the user a single chance to turn on biometric sign-in. Activate loads
 * AuthorizationSettings from Services, records that the user has been asked and saves that choice
 * before anything else. It prompts only when the helper detects hardware and biometric
 * authorization is not yet enabled. The prompt runs on a background task: answering yes opens the
 * main menu in its authorization state if the helper reports biometrics available. Otherwise a
 * message box tells the user to enroll, and its OK button opens the device security options.
 */
using System;
using System.Threading.Tasks;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Primitives;

namespace Welralin.CommonUi.BiometricAuthentication
{
    public class BiometricAuthenticationActivator
    {
        private static BiometricAuthenticationActivator _Instance;

        /// <summary>
        /// Lazily created on first access and shared by the background callbacks.
        /// </summary>
        public static BiometricAuthenticationActivator Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new BiometricAuthenticationActivator();
                }
                return _Instance;
            }
        }
        
        public static void Activate(IBiometricAuthenticationHelper AuthHelper, IBiometricPasswordManager PassManager)
        {
            AuthorizationSettings settings = Services.Get<AuthorizationSettings>();

            if (!settings.BiometricAuthorizationUserWasAsked)
            {
                // Set and saved before the hardware check, so a device without hardware is also
                // marked as asked and is never prompted again.
                settings.BiometricAuthorizationUserWasAsked = true;
                settings.Serialize();

                if (AuthHelper.IsHardwareDetected && !settings.BiometricAuthorizationEnabled)
                {
                    // Runs the prompt on the thread pool; any exception thrown while showing it is
                    // caught and discarded.
                    Task.Run
                        (
                            () =>
                            {
                                try
                                {
                                    Instance.InternalActivate(AuthHelper);
                                }
                                catch (Exception)
                                {
                                }
                            }
                        );
                }
            }
        }

        private void InternalActivate(IBiometricAuthenticationHelper AuthHelper)
        {
            MessageBox.YesNo
            (
                string.Format(AuthHelper.Dictionary(":BiometricActivatorQuestion"), AuthHelper.Dictionary(":BiometricName"))
                , AuthHelper.Dictionary(":BiometricAuthneticationTitle")
                , () => OnYes(AuthHelper)
            );
        }

        private void OnYes(IBiometricAuthenticationHelper AuthHelper)
        {
            // Hardware can be detected yet unavailable, so the else branch sends the user to
            // enroll instead.
            if (AuthHelper.IsAvailable)
            {
                MainController.Current.ShowMainMenu(MainMenuInitState.Authorization);
            }
            else
            {
                MessageBox.Message
                (
                    string.Format(AuthHelper.Dictionary(":BiometricActivatorNeedEnrolled"), AuthHelper.Dictionary(":BiometricName"))
                    , AuthHelper.Dictionary(":BiometricAuthneticationTitle")
                    , AppDictionary.Instance[":MessageBoxOK"]                    
                    , () => OnOk(AuthHelper)
                );
            }
        }

        private void OnOk(IBiometricAuthenticationHelper AuthHelper)
        {
            AuthHelper.OpenSecurityOptions();
        }        
    }
}

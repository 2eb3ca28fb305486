/*
 * Android fingerprint back-end built on FingerprintManagerCompat; Register creates the instance
 * and adds it to Services. AuthenticationAsync builds a crypto object and starts the platform scan
 * with a fresh CancellationSignal and a fresh FingerprintHelperCallback. It then awaits the
 * callback's terminal status and turns it into the inherited ReturnState and CancelReasone. While
 * the scan runs, failed reads and help hints come back through ShowInfoBox as message boxes.
 * CancelAuthentication may be called from another thread and shares the signal with the running
 * scan through _cancellSignalLock.
 */
using Android.Content;
using Android.Content.PM;
using Android.Hardware.Fingerprints;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Hardware.Fingerprint;
using Android.Support.V4.OS;
using Microsoft.Xna.Framework;
using Welralin.CommonUi.BiometricAuthentication;
using ElteVex.Enums;
using Sitana.Framework;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welralin.CommonUi.BiometricAuthentication
{
    public class FingerprintHelper : BiometricAuthenticationHelper
    {
        /// <summary>
        /// Guards _cancellationSignal, which the running authentication creates and
        /// CancelAuthentication cancels and clears.
        /// </summary>
        object _cancellSignalLock = new object();

        /// <summary>
        /// Maps generic biometric dictionary keys to their fingerprint wording; keys not listed
        /// here are looked up unchanged by Dictionary.
        /// </summary>
        private static readonly Dictionary<string, string> _dictionaryAliases = new Dictionary<string, string>()
        {
            { ":BiometricName", ":FingerprintName" },
            { ":BiometricErrorNotEnrolled", ":FingerprintErrorNotEnrolled" },
            { ":BiometricActivatorQuestion", ":FingerprintActivatorQuestion" },
            { ":BiometricActivatorNeedEnrolled", ":FingerprintActivatorNeedEnrolled" },
            { ":BiometricWasDisabled", ":FingerprintWasDisabled" },
            { ":BiometricWasEnabled", ":FingerprintWasEnabled" },
            { ":BiometricAuthorizationMessage", ":FingerprintAuthorizationMessage" },
            { ":BiometricScann", ":FingerprintScann" },
            { ":BiometricEnableScann", ":FingerprintEnableScann" },
            { ":BiometricSecurityAuthenticationMessage", ":FingerprintSecurityAuthenticationMessage" },
        };

        private Context _registerContext;
        private CancellationSignal _cancellationSignal;
        /// <summary>
        /// Replaced on each run, so the attempt counter that ShowInfoBox formats starts again at
        /// the callback's initial count.
        /// </summary>
        private FingerprintHelperCallback _callbackHandler;
        private FingerprintManagerCompat _manager;

        public override BiometricAuthenticationType Type
        {
            get
            {
                return BiometricAuthenticationType.Fingerprint;
            }
        }

        public override int LockTimeOut
        {
            get { return 30; }
        }

        public bool IsApiAvailable
        {
            get
            {
                // Requires API level 23 (M). The availability checks below test this first and
                // rely on short-circuit evaluation, so CheckSelfPermission is only called on those
                // versions.
                return Build.VERSION.SdkInt >= BuildVersionCodes.M;
            }
        }

        public override bool IsAvailable
        {
            get
            {
                // True only when the API level, the permission, the sensor and at least one
                // enrolled fingerprint are all present; IsHardwareDetected is the same check
                // without enrollment.
                if (IsApiAvailable && _registerContext.CheckSelfPermission(Android.Manifest.Permission.UseFingerprint) == Permission.Granted &&
                    _manager.IsHardwareDetected && _manager.HasEnrolledFingerprints)
                {
                    return true;
                }
                return false;
            }
        }

        public override bool IsHardwareDetected
        {
            get
            {
                if (IsApiAvailable && _registerContext.CheckSelfPermission(Android.Manifest.Permission.UseFingerprint) == Permission.Granted &&
                    _manager.IsHardwareDetected)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Private, so instances come only through Register, which passes the context used for
        /// permission checks and for the compat manager.
        /// </summary>
        private FingerprintHelper(Context AppContext)
        {
            _registerContext = AppContext;
            _manager = FingerprintManagerCompat.From(AppContext);
        }

        public static void Register(Context AppContext)
        {
            Services.Register(new FingerprintHelper(AppContext), true);
        }

        /// <summary>
        /// Returns false at once when fingerprints are unusable or a run is already going. Any
        /// exception inside the run is swallowed and also ends in false.
        /// </summary>
        public override async Task<bool> AuthenticationAsync()
        {
            if (IsAvailable && !InProgress)
            {
                try
                {
                    InProgress = true;
                    // Results of a previous run are cleared first, so the properties read
                    // afterwards describe only this run.
                    CancelReasone = BiometricCancelReasone.Undefined;
                    ReturnState = BiometricAuthenticationStatus.Undefined;

                    CryptObjectHelper cryptoObjectHelper = new CryptObjectHelper();

                    _callbackHandler = new FingerprintHelperCallback(ShowInfoBox);

                    // Created under the lock so a concurrent CancelAuthentication sees either no
                    // signal or the new one.
                    lock (_cancellSignalLock)
                    {
                        _cancellationSignal = new CancellationSignal();
                    }

                    // The crypto object is awaited before the scan starts; flags 0 and a null
                    // handler are passed to the platform call.
                    _manager.Authenticate(await cryptoObjectHelper.BuildCryptoObjectAsync(), 0, _cancellationSignal, _callbackHandler, null);

                    // Waits until the callback reports success or a terminal error; failed reads
                    // and help hints don't end the wait.
                    var returnStatus = await _callbackHandler.GetSucceededAsync();

                    return CheckResultAndSetReturnProperty(returnStatus);
                }
                catch (System.Exception)
                {
                }
                finally
                {
                    InProgress = false;
                    // Cancels a scan that is still running and drops the signal. Passing the
                    // current reason leaves CancelReasone as the result mapping set it.
                    CancelAuthentication(CancelReasone);
                }
            }
            return false;
        }

        /// <summary>
        /// Acts only on a live signal, so a second call, or a call with no run, does nothing. The
        /// reason is stored before Cancel so that, when the platform answers with ErrorCanceled,
        /// CheckResultAndSetReturnProperty keeps a User reason instead of writing System.
        /// </summary>
        public override void CancelAuthentication(BiometricCancelReasone Reasone)
        {
            lock (_cancellSignalLock)
            {
                if (_cancellationSignal != null && !_cancellationSignal.IsCanceled)
                {
                    CancelReasone = Reasone;
                    _cancellationSignal.Cancel();
                    _cancellationSignal = null;
                }
            }
        }

        public override void OpenSecurityOptions()
        {
            Intent intent;
            // API level 28 and later opens fingerprint enrollment directly; older versions get the
            // general security settings screen.
            if ((int)Build.VERSION.SdkInt >= 28)
            {
                intent = new Intent(Android.Provider.Settings.ActionFingerprintEnroll);
            }
            else
            {
                intent = new Intent(Android.Provider.Settings.ActionSecuritySettings);
            }

            Game.Activity.StartActivity(intent);
        }

        /// <summary>
        /// For example, ":BiometricName" is read from the dictionary as ":FingerprintName", while
        /// an unlisted key such as ":BiometricErrorRemove" is read as is.
        /// </summary>
        public override string Dictionary(string KeyAppDictionary)
        {
            string value;
            if (_dictionaryAliases.TryGetValue(KeyAppDictionary, out value))
            {
                return AppDictionary.Instance[value];
            }
            return AppDictionary.Instance[KeyAppDictionary];
        }

        /// <summary>
        /// Only AcquiredGood counts as success. ErrorUserCanceled is reported as ErrorCanceled with
        /// reason User, and a plain ErrorCanceled gets reason System unless CancelAuthentication
        /// already recorded User. Any other status is stored unchanged and returns false.
        /// </summary>
        private bool CheckResultAndSetReturnProperty(BiometricAuthenticationStatus ReturnStatus)
        {
            ReturnState = ReturnStatus;
            if (ReturnStatus == BiometricAuthenticationStatus.AcquiredGood)
            {
                return true;
            }
            else
            {
                if (ReturnStatus == BiometricAuthenticationStatus.ErrorUserCanceled)
                {
                    ReturnState = BiometricAuthenticationStatus.ErrorCanceled;
                    CancelReasone = BiometricCancelReasone.User;
                }
                else if (ReturnStatus == BiometricAuthenticationStatus.ErrorCanceled)
                {
                    if (CancelReasone != BiometricCancelReasone.User)
                    {
                        CancelReasone = BiometricCancelReasone.System;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Called by the callback for each non-terminal event. A status without a case, such as
        /// ErrorUndefined from an unknown help code, leaves the caption empty and shows nothing.
        /// </summary>
        private void ShowInfoBox(BiometricAuthenticationStatus Status)
        {
            var captionText = string.Empty;
            switch (Status)
            {
                case BiometricAuthenticationStatus.ErrorNotRecognized:
                    // The dictionary text is a format string whose first placeholder receives the
                    // remaining attempts, e.g. 4 after the first failed read.
                    captionText = string.Format(Dictionary(":BiometricCallbackMsgUnauthorized"), _callbackHandler.AuthorizationAttemptsLeft);
                    break;
                case BiometricAuthenticationStatus.AcquiredImageDirty:
                case BiometricAuthenticationStatus.AcquiredInsufficient:
                    captionText = Dictionary(":BiometricCallbackHelpDirtySensor");
                    break;
                case BiometricAuthenticationStatus.AcquiredPartial:
                    captionText = Dictionary(":FingerprintCallbackHelpPartial");
                    break;
                case BiometricAuthenticationStatus.AcquiredTooFast:
                    captionText = Dictionary(":FingerprintCallbackHelpTooFast");
                    break;
                case BiometricAuthenticationStatus.AcquiredTooSlow:
                    captionText = Dictionary(":FingerprintCallbackHelpTooSlow");
                    break;
            }
            if (!string.IsNullOrEmpty(captionText))
            {
                MessageBox.Message(captionText, Dictionary(":BiometricAuthneticationTitle"));
            }
        }
    }
}

/*
 * Adapts the platform's fingerprint callbacks to a single awaitable result. Success and error
 * callbacks are terminal: they record a BiometricAuthenticationStatus and set a
 * ManualResetEventSlim, which GetSucceededAsync waits on from a thread-pool thread. Failed reads
 * and help hints are not terminal and only reach the optional action given to the constructor. The
 * event is never reset, so an instance serves one authentication, and FingerprintHelper creates a
 * new one per run.
 */
using Android.Hardware.Fingerprints;
using Android.Support.V4.Hardware.Fingerprint;
using Java.Lang;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welralin.CommonUi.BiometricAuthentication
{
    public class FingerprintHelperCallback : FingerprintManagerCompat.AuthenticationCallback
    {
        /// <summary>
        /// Starting value of AuthorizationAttemptsLeft, which only goes down, by one per failed
        /// read.
        /// </summary>
        private const int AUTHORIZATION_COUNT = 5;

        /// <summary>
        /// Locked because failed-read callbacks write it while the UI formats it into a message.
        /// </summary>
        public int AuthorizationAttemptsLeft
        {
            get
            {
                lock (_fingerprintHelperLock)
                {
                    return _authorizationAttemptsLeft;
                }
            }
            private set
            {
                lock (_fingerprintHelperLock)
                {
                    _authorizationAttemptsLeft = value;
                }
            }
        }

        private Action<BiometricAuthenticationStatus> _showUserInfoMsgBox;
        private ManualResetEventSlim _endEvent = new ManualResetEventSlim(false);
        /// <summary>
        /// Read only after the event is set, and EndNotification writes it before Set, so
        /// GetSucceededAsync sees the terminal value.
        /// </summary>
        private BiometricAuthenticationStatus _lastFingerprintState = BiometricAuthenticationStatus.AcquiredGood;
        private object _fingerprintHelperLock = new object();
        private int _authorizationAttemptsLeft = AUTHORIZATION_COUNT;

        /// <summary>
        /// The action may be null; non-terminal events are then dropped.
        /// </summary>
        public FingerprintHelperCallback(Action<BiometricAuthenticationStatus> ShowUserInfoMsgBox = null)
        {
            _showUserInfoMsgBox = ShowUserInfoMsgBox;
        }

        public override void OnAuthenticationSucceeded(FingerprintManagerCompat.AuthenticationResult result)
        {
            EndNotification(BiometricAuthenticationStatus.AcquiredGood);
        }

        /// <summary>
        /// Platform error codes are cast to FingerprintState and folded into the app's statuses.
        /// Both hardware-unavailable and hardware-missing become ErrorDeviceNotAvailable, no
        /// enrolled prints becomes ErrorNotEnrolled, and unknown codes become ErrorUndefined.
        /// </summary>
        public override void OnAuthenticationError(int errMsgId, ICharSequence errString)
        {
            BiometricAuthenticationStatus returnStatus;
            switch ((FingerprintState)errMsgId)
            {
                case FingerprintState.ErrorLockoutPermanent:
                    returnStatus = BiometricAuthenticationStatus.ErrorLockoutPermanent;
                    break;
                case FingerprintState.ErrorLockout:
                    returnStatus = BiometricAuthenticationStatus.ErrorLockout;
                    break;
                case FingerprintState.ErrorUserCanceled:
                    returnStatus = BiometricAuthenticationStatus.ErrorUserCanceled;
                    break;
                case FingerprintState.ErrorCanceled:
                    returnStatus = BiometricAuthenticationStatus.ErrorCanceled;
                    break;
                case FingerprintState.ErrorTimeout:
                    returnStatus = BiometricAuthenticationStatus.ErrorTimeout;
                    break;
                case FingerprintState.ErrorNoFingerprints:
                    returnStatus = BiometricAuthenticationStatus.ErrorNotEnrolled;
                    break;
                case FingerprintState.ErrorHwUnavailable:
                case FingerprintState.ErrorHwNotPresent:
                    returnStatus = BiometricAuthenticationStatus.ErrorDeviceNotAvailable;
                    break;
                default:
                    returnStatus = BiometricAuthenticationStatus.ErrorUndefined;
                    break;
            }
            EndNotification(returnStatus);
        }

        /// <summary>
        /// A rejected finger is not terminal and the scan goes on, so only the counter and the info
        /// message change.
        /// </summary>
        public override void OnAuthenticationFailed()
        {
            AuthorizationAttemptsLeft--;
            _showUserInfoMsgBox?.Invoke(BiometricAuthenticationStatus.ErrorNotRecognized);
        }

        /// <summary>
        /// Unknown help codes map to ErrorUndefined; the status goes only to the action and never
        /// ends the wait.
        /// </summary>
        public override void OnAuthenticationHelp(int helpMsgId, ICharSequence helpString)
        {
            BiometricAuthenticationStatus returnStatus;
            switch ((FingerprintState)helpMsgId)
            {
                case FingerprintState.AcquiredImagerDirty:
                    returnStatus = BiometricAuthenticationStatus.AcquiredImageDirty;
                    break;
                case FingerprintState.AcquiredInsufficient:
                    returnStatus = BiometricAuthenticationStatus.AcquiredInsufficient;
                    break;
                case FingerprintState.AcquiredPartial:
                    returnStatus = BiometricAuthenticationStatus.AcquiredPartial;
                    break;
                case FingerprintState.AcquiredTooFast:
                    returnStatus = BiometricAuthenticationStatus.AcquiredTooFast;
                    break;
                case FingerprintState.AcquiredTooSlow:
                    returnStatus = BiometricAuthenticationStatus.AcquiredTooSlow;
                    break;
                default:
                    returnStatus = BiometricAuthenticationStatus.ErrorUndefined;
                    break;
            }
            _showUserInfoMsgBox?.Invoke(returnStatus);
        }

        /// <summary>
        /// Waits on a thread-pool thread so the caller's thread isn't blocked. If the event is
        /// already set, it returns right away with the stored status.
        /// </summary>
        public async Task<BiometricAuthenticationStatus> GetSucceededAsync()
        {
            await Task.Run(() => _endEvent.Wait());
            return _lastFingerprintState;
        }

        /// <summary>
        /// The status is written before Set so a released waiter reads it.
        /// </summary>
        private void EndNotification(BiometricAuthenticationStatus State)
        {
            _lastFingerprintState = State;
            _endEvent.Set();
        }
    }
}

/*
 * Abstract base for a biometric authentication back-end. Subclasses supply the platform checks,
 * the prompt and the cancel logic, while this class keeps the in-progress flag, the last result
 * status and the cancel reason. All three share one lock, so the UI can poll them from another
 * thread while a subclass updates them through the protected setters during a run. The class also
 * decides when stored biometric credentials must be dropped.
 */
using ElteVex.Enums;
using System;
using System.Threading.Tasks;

namespace Welralin.CommonUi.BiometricAuthentication
{
    public abstract class BiometricAuthenticationHelper : IBiometricAuthenticationHelper
    {
        /// <summary>
        /// Shared by the three status properties, so each single read or write is atomic; a check
        /// followed by a set is still two separate locked steps.
        /// </summary>
        private object _statusLock = new object();
        private BiometricAuthenticationStatus _lastState;
        private BiometricCancelReasone _CancelReasone;
        private bool _inProgress;

        public bool InProgress
        {
            get
            {
                lock (_statusLock)
                {
                    return _inProgress;
                }
            }
            protected set
            {
                lock (_statusLock)
                {
                    _inProgress = value;
                }
            }
        }

        public BiometricAuthenticationStatus ReturnState
        {
            get
            {
                lock (_statusLock)
                {
                    return _lastState;
                }
            }
            protected set
            {
                lock (_statusLock)
                {
                    _lastState = value;
                }
            }
        }

        public BiometricCancelReasone CancelReasone
        {
            get
            {
                lock (_statusLock)
                {
                    return _CancelReasone;
                }
            }
            protected set
            {
                lock (_statusLock)
                {
                    _CancelReasone = value;
                }
            }
        }

        public abstract BiometricAuthenticationType Type { get; }

        public abstract int LockTimeOut { get; }

        public abstract bool IsAvailable { get; }

        public abstract bool IsHardwareDetected { get; }

        protected BiometricAuthenticationHelper()
        {
        }

        public abstract Task<bool> AuthenticationAsync();

        public abstract void CancelAuthentication(BiometricCancelReasone Reasone);

        /// <summary>
        /// Does nothing if either argument is null. Stored data is removed and biometric login
        /// switched off only when the sensor is present but not usable and the stored signature
        /// still verifies. In the fingerprint subclass, that means hardware and permission are
        /// there but no finger is enrolled.
        /// </summary>
        public void CheckAndRemoveIncorrectData(IBiometricPasswordManager Manager, AuthorizationSettings Settings)
        {
            if (Manager != null && Settings != null)
            {
                if (!IsAvailable && IsHardwareDetected)
                {
                    if (Manager.IsCryptDataCorrect())
                    {
                        Manager.Remove();
                        Settings.BiometricAuthorizationEnabled = false;
                    }
                }
            }
        }

        public abstract string Dictionary(string KeyAppDictionary);

        public abstract void OpenSecurityOptions();
    }
}

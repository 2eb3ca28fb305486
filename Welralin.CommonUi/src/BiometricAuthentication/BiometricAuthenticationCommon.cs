/*
 * Declares the shared contracts for biometric sign-in: the cancel reasons and result statuses, a
 * helper interface that runs or cancels a prompt and reports its state, a manager for stored
 * biometric credentials, and a login-data manager. The helper's CheckAndRemoveIncorrectData takes
 * a password manager and authorization settings, which ties the helper to the stored data. The
 * manager's IsCryptDataCorrect and its Remove methods let a caller check stored data and discard
 * it.
 */
using System;
using System.Threading.Tasks;
using ElteVex;
using ElteVex.Enums;
using Sitana.Framework.Cs;

namespace Welralin.CommonUi.BiometricAuthentication
{
    public enum BiometricCancelReasone
    {
        Undefined,
        User,
        System,
        // Names the brand login controllers use: the app leaves the screen
        AppDeactivated = System,
        LeaveCalled = System
    }

    public enum BiometricAuthenticationStatus
    {
        Undefined,
        AcquiredGood,
        AcquiredImageDirty,
        AcquiredInsufficient,
        AcquiredPartial,
        AcquiredTooFast,
        AcquiredTooSlow,
        ErrorUndefined,
        ErrorNotRecognized,
        ErrorUserCanceled,
        ErrorCanceled,
        ErrorTimeout,
        ErrorLockout,
        ErrorLockoutPermanent,
        ErrorNotEnrolled,
        ErrorDeviceNotAvailable,
        // Names the brand login controllers use for a recognised finger
        Succeed = AcquiredGood,
        Success = AcquiredGood,
    }
 
    public interface IBiometricAuthenticationHelper
    {
        BiometricAuthenticationStatus ReturnState
        {
            get;
        }
       
        BiometricAuthenticationType Type
        {
            get;
        }

        BiometricCancelReasone CancelReasone
        {
            get;
        }
        
        int LockTimeOut
        {
            get;
        }

        bool IsAvailable
        {
            get;
        }

        bool InProgress
        {
            get;
        }

        bool IsHardwareDetected
        {
            get;
        }

        Task<bool> AuthenticationAsync();
        void CancelAuthentication(BiometricCancelReasone Reasone);
        void OpenSecurityOptions();
        void CheckAndRemoveIncorrectData(IBiometricPasswordManager Manager, AuthorizationSettings Settings);
        string Dictionary(string KeyAppDictionary);
    }

    public interface IBiometricPasswordManager
    {
        Task<object> LoadAsync();
        Task UpdateAsync();
        Task RemoveAsync();
        
        void Remove();

        bool IsCryptDataCorrect();
    }

    public interface ILoginDataManager
    {
        string GetAuthorizationData();

        bool AuthorizationDataIsValid();

        bool NeedUpdate(object Data);

        IDisposable SetSecurityData(LoginDataBase Data);
    }
}

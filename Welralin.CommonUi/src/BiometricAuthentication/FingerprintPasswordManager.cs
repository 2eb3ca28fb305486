/*
 * Stores the user's authorization data encrypted in AuthorizationSettings and tells whether that
 * stored state is still usable. SaveAsync encrypts the UTF-8 data and signs a fixed byte array,
 * keeping both as Base64 in CryptData and CryptSign. IsCryptDataCorrect later verifies that
 * signature, and LoadAsync decrypts CryptData back to a string. UpdateAsync ties them together,
 * rewriting the data only when it is missing or ILoginDataManager reports it stale. Errors surface
 * as BiometricException, with a message taken from the registered biometric helper's Dictionary.
 */
using Android.Content;
using Android.Hardware.Fingerprints;
using System;
using System.Text;
using System.Threading.Tasks;

namespace Welralin.CommonUi.BiometricAuthentication
{
    public class FingerprintPasswordManager : IBiometricPasswordManager
    {
        /// <summary>
        /// Fixed input that is signed on save and verified on check; the signature, not this array,
        /// is what gets stored.
        /// </summary>
        private static readonly byte[] _secretBytes = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00,
        };

        private FingerprintPasswordManager()
        {
        }

        /// <summary>
        /// Registers the manager and then the fingerprint helper, so both services exist after one
        /// call.
        /// </summary>
        public static void Register(Context AppContext)
        {
            Services.Register(new FingerprintPasswordManager(), true);
            FingerprintHelper.Register(AppContext);
        }

        /// <summary>
        /// Returns false when there is no signature or when decoding or verification throws, so
        /// callers treat both cases as no valid data.
        /// </summary>
        public bool IsCryptDataCorrect()
        {
            try
            {
                var signData = Services.Get<AuthorizationSettings>().CryptSign;
                if (!string.IsNullOrEmpty(signData))
                {
                    var helper = new CryptObjectHelper();
                    var signBytes = Convert.FromBase64String(signData);
                    return helper.Verify(_secretBytes, signBytes);
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Returns null when nothing is stored; a decode or decrypt failure is rethrown as
        /// BiometricException.
        /// </summary>
        public async Task<object> LoadAsync()
        {
            try
            {
                var authorizationSettings = Services.Get<AuthorizationSettings>();
                var helper = new CryptObjectHelper();

                var cryptData = authorizationSettings.CryptData;
                if (!string.IsNullOrEmpty(cryptData))
                {
                    var cryptDataBytes = Convert.FromBase64String(cryptData);
                    var decoder = Encoding.UTF8;
                    var decrypted = await helper.DecryptAsync(cryptDataBytes);
                    return decoder.GetString(decrypted);
                }
            }
            catch (System.Exception ex)
            {
                throw new BiometricException(Services.Get<IBiometricAuthenticationHelper>().Dictionary(":BiometricErrorUndefined"), ex);
            }
            return null;
        }

        /// <summary>
        /// Any failure other than a BiometricException clears the stored data before it is wrapped.
        /// BiometricExceptions from LoadAsync or SaveAsync pass through and leave the stored data
        /// in place.
        /// </summary>
        public async Task UpdateAsync()
        {
            try
            {
                var authorizationSettings = Services.Get<AuthorizationSettings>();
                var dataManager = Services.Get<ILoginDataManager>();

                var loadedData = await LoadAsync();

                // Data is rewritten when nothing is stored or the login data manager says it
                // differs; otherwise the call does nothing.
                if (loadedData == null || dataManager.NeedUpdate(loadedData))
                {
                    if (dataManager.AuthorizationDataIsValid())
                    {
                        await SaveAsync(dataManager.GetAuthorizationData());
                        // SaveAsync only sets the properties, so this call is what persists them.
                        authorizationSettings.Serialize();
                    }
                    else
                    {
                        throw new System.Exception("Login lub Password sa puste");
                    }
                }
            }
            catch (System.Exception ex) when (!(ex is BiometricException))
            {
                await RemoveAsync();
                throw new BiometricException(Services.Get<IBiometricAuthenticationHelper>().Dictionary(":BiometricErrorUpdateFingerData"), ex);
            }
        }

        public async Task RemoveAsync()
        {
            try
            {
                await Task.Run(() => Remove());
            }
            catch (System.Exception ex)
            {
                throw new BiometricException(Services.Get<IBiometricAuthenticationHelper>().Dictionary(":BiometricErrorRemove"), ex);
            }
        }

        /// <summary>
        /// Clears both values together and persists at once, so IsCryptDataCorrect returns false
        /// afterwards.
        /// </summary>
        public void Remove()
        {
            var authorizationSettings = Services.Get<AuthorizationSettings>();
            authorizationSettings.CryptData = string.Empty;
            authorizationSettings.CryptSign = string.Empty;
            authorizationSettings.Serialize();
        }

        private async Task SaveAsync(string Data)
        {
            try
            {
                var authorizationSettings = Services.Get<AuthorizationSettings>();
                // Empty data throws here and is caught just below, so it also leaves as a
                // BiometricException. CryptData and CryptSign are set only after both encrypt and
                // sign succeed.
                if (!string.IsNullOrEmpty(Data))
                {
                    var helper = new CryptObjectHelper();
                    var decrypted = Encoding.UTF8.GetBytes(Data);
                    var cryptBytes = await helper.EncryptAsync(decrypted);

                    var signBytes = await helper.SignAsync(_secretBytes);

                    authorizationSettings.CryptData = Convert.ToBase64String(cryptBytes);
                    authorizationSettings.CryptSign = Convert.ToBase64String(signBytes);
                }
                else
                {
                    throw new System.Exception("Login lub Password sa puste");
                }
            }
            catch (System.Exception ex)
            {
                throw new BiometricException(Services.Get<IBiometricAuthenticationHelper>().Dictionary(":BiometricErrorUndefined"), ex);
            }
        }

    }
}

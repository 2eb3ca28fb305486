// Stand-in for the Android key store's keys: .NET RSA/ECDSA keys. A private key keeps the
// generation spec, whose purposes, paddings and digests limit its use, as on Android.
using System.Security.Cryptography;
using Android.Security.Keystore;

namespace Java.Security
{
    internal sealed class AndroidPublicKey : Java.Lang.Object, IPublicKey
    {
        public AndroidPublicKey(AsymmetricAlgorithm key) { Key = key; }

        public AsymmetricAlgorithm Key { get; }
    }

    internal sealed class AndroidPrivateKey : Java.Lang.Object, IPrivateKey
    {
        public AndroidPrivateKey(AsymmetricAlgorithm key, KeyGenParameterSpec spec)
        {
            Key = key;
            Spec = spec;
        }

        public AsymmetricAlgorithm Key { get; }

        public KeyGenParameterSpec Spec { get; }

        /// <summary>Throws unless the key was made for this purpose and, if given, this padding or digest.</summary>
        public void Authorize(KeyStorePurpose purpose, string[] allowed = null, string needed = null)
        {
            if ((Spec.Purposes & purpose) == 0 || (needed != null && System.Array.IndexOf(allowed ?? new string[0], needed) < 0))
                throw new GeneralSecurityException("InvalidKeyException: key not authorized for " + purpose + " " + needed);
        }
    }
}

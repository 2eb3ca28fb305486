// Stand-in for the Java API: javax.crypto.Cipher, "RSA/ECB/PKCS1Padding" over the key store's RSA keys.
using System.Security.Cryptography;
using Android.Security.Keystore;
using Java.Security;

namespace Javax.Crypto
{
    public class Cipher : Java.Lang.Object
    {
        private RSA _key;
        private CipherMode _mode;

        private Cipher() { }

        public static Cipher GetInstance(string transformation)
        {
            // Java also has OAEP and other RSA transformations; this accepts one.
            return transformation == "RSA/ECB/PKCS1Padding" ? new Cipher() : throw new GeneralSecurityException("NoSuchAlgorithmException: " + transformation);
        }

        public void Init(CipherMode opmode, IKey key)
        {
            if (opmode == CipherMode.DecryptMode && key is AndroidPrivateKey privateKey)
                privateKey.Authorize(KeyStorePurpose.Decrypt, privateKey.Spec.EncryptionPaddings, KeyProperties.EncryptionPaddingRsaPkcs1);
            _key = ((key as AndroidPrivateKey)?.Key ?? (key as AndroidPublicKey)?.Key) as RSA;
            if (_key == null || (opmode == CipherMode.DecryptMode) != key is IPrivateKey)
                throw new GeneralSecurityException("InvalidKeyException: wrong key for " + opmode);
            _mode = opmode;
        }

        public byte[] DoFinal(byte[] input)
        {
            if (_key == null)
                throw new GeneralSecurityException("IllegalStateException: Cipher not initialized");
            try
            {
                return _mode == CipherMode.EncryptMode ? _key.Encrypt(input, RSAEncryptionPadding.Pkcs1) : _key.Decrypt(input, RSAEncryptionPadding.Pkcs1);
            }
            catch (CryptographicException e)
            {
                // All failures, too-long input included, become BadPaddingException; Java reports
                // too-long input as IllegalBlockSizeException.
                throw new GeneralSecurityException("BadPaddingException: " + e.Message);
            }
        }
    }
}

// Stand-in for the Java API: java.security.KeyPairGenerator of the "AndroidKeyStore" provider. It
// makes an RSA-2048 or EC key pair and stores it under the spec's alias.
using System.Security.Cryptography;
using Android.Security.Keystore;
using Java.Security.Spec;

namespace Java.Security
{
    public class KeyPairGenerator : Java.Lang.Object
    {
        private readonly string _algorithm;
        private KeyGenParameterSpec _spec;

        private KeyPairGenerator(string algorithm) { _algorithm = algorithm; }

        public static KeyPairGenerator GetInstance(string algorithm, string provider)
        {
            // Every failure is a GeneralSecurityException whose message starts with the Java
            // exception's name, not that Java subclass itself.
            if (provider != "AndroidKeyStore" || (algorithm != KeyProperties.KeyAlgorithmRsa && algorithm != KeyProperties.KeyAlgorithmEc))
                throw new GeneralSecurityException("NoSuchAlgorithmException: " + algorithm + " / " + provider);
            return new KeyPairGenerator(algorithm);
        }

        public void Initialize(IAlgorithmParameterSpec spec)
        {
            _spec = spec as KeyGenParameterSpec ?? throw new GeneralSecurityException("InvalidAlgorithmParameterException: a KeyGenParameterSpec is needed");
        }

        public KeyPair GenerateKeyPair()
        {
            if (_spec == null)
                throw new GeneralSecurityException("IllegalStateException: not initialized");
            AsymmetricAlgorithm key, publicKey;
            if (_algorithm == KeyProperties.KeyAlgorithmRsa)
            {
                RSA rsa = RSA.Create(2048);
                key = rsa;
                publicKey = RSA.Create(rsa.ExportParameters(false));
            }
            else
            {
                string curve = (_spec.AlgorithmParameterSpec as ECGenParameterSpec)?.Name ?? "secp256r1";
                // Only P-256 and P-384 are accepted; Android's key store also makes P-224 and
                // P-521 keys.
                ECDsa ec = ECDsa.Create(curve == "secp256r1" || curve == "prime256v1" ? ECCurve.NamedCurves.nistP256
                    : curve == "secp384r1" ? ECCurve.NamedCurves.nistP384 : throw new GeneralSecurityException("InvalidAlgorithmParameterException: " + curve));
                key = ec;
                publicKey = ECDsa.Create(ec.ExportParameters(false));
            }
            KeyPair pair = new KeyPair(new AndroidPublicKey(publicKey), new AndroidPrivateKey(key, _spec));
            KeyStore.Put(_spec.KeystoreAlias, pair);
            return pair;
        }
    }
}

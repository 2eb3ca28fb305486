// Stand-in for the Android API: android.security.keystore.KeyProperties names.
namespace Android.Security.Keystore
{
    /// <summary>
    /// Some of Android's constants, with Android's values.
    /// </summary>
    public static class KeyProperties
    {
        public const string KeyAlgorithmRsa = "RSA";
        public const string KeyAlgorithmEc = "EC";
        public const string DigestSha256 = "SHA-256";
        public const string DigestSha512 = "SHA-512";
        public const string EncryptionPaddingRsaPkcs1 = "PKCS1Padding";
        public const string SignaturePaddingRsaPkcs1 = "PKCS1";
    }
}

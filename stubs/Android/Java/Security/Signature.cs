// Stand-in for the Java API: java.security.Signature, "SHA256withECDSA" (DER-encoded, as Java gives it).
using System.IO;
using System.Security.Cryptography;
using Android.Security.Keystore;

namespace Java.Security
{
    public class Signature : Java.Lang.Object
    {
        private readonly MemoryStream _data = new MemoryStream();
        private ECDsa _key;
        private bool _signing;

        private Signature() { }

        public static Signature GetInstance(string algorithm)
        {
            // Java also has other signature algorithms, SHA256withRSA among them; only this one
            // exists here.
            return algorithm == "SHA256withECDSA" ? new Signature() : throw new GeneralSecurityException("NoSuchAlgorithmException: " + algorithm);
        }

        public void InitSign(IPrivateKey privateKey)
        {
            AndroidPrivateKey key = privateKey as AndroidPrivateKey;
            key?.Authorize(KeyStorePurpose.Sign, key.Spec.Digests, KeyProperties.DigestSha256);
            Init(key?.Key, true);
        }

        public void InitVerify(IPublicKey publicKey) => Init((publicKey as AndroidPublicKey)?.Key, false);

        /// <summary>
        /// Java throws SignatureException for Update before any Init; here the bytes are kept until
        /// the next Init clears them.
        /// </summary>
        public void Update(byte[] data) => _data.Write(data, 0, data.Length);

        public byte[] Sign()
        {
            if (_key == null || !_signing)
                throw new GeneralSecurityException("SignatureException: not initialized for signing");
            return _key.SignData(Take(), HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
        }

        public bool Verify(byte[] signature)
        {
            if (_key == null || _signing)
                throw new GeneralSecurityException("SignatureException: not initialized for verification");
            try
            {
                return _key.VerifyData(Take(), signature, HashAlgorithmName.SHA256, DSASignatureFormat.Rfc3279DerSequence);
            }
            catch (CryptographicException e)
            {
                throw new GeneralSecurityException("SignatureException: " + e.Message);
            }
        }

        private void Init(AsymmetricAlgorithm key, bool signing)
        {
            _key = key as ECDsa ?? throw new GeneralSecurityException("InvalidKeyException: an EC key is needed");
            _signing = signing;
            _data.SetLength(0);
        }

        private byte[] Take()
        {
            byte[] data = _data.ToArray();
            _data.SetLength(0);
            return data;
        }
    }
}

// Stand-in for the Android key store's storage on the phone: a key store entry kept in a file (its
// private key as PKCS#8 and the generation spec that limits its use), so it outlives the process.
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using Android.Security.Keystore;
using Java.Security.Spec;

namespace Java.Security
{
    internal sealed class StoredKey
    {
        public string Alias { get; set; }
        public bool Rsa { get; set; }
        public byte[] Pkcs8 { get; set; }
        public int Purposes { get; set; }
        public string[] BlockModes { get; set; }
        public string[] Digests { get; set; }
        public string[] EncryptionPaddings { get; set; }
        public string[] SignaturePaddings { get; set; }
        public bool UserAuthenticationRequired { get; set; }
        /// <summary>
        /// Only an ECGenParameterSpec's curve name is saved, so a key brought back by Read carries
        /// no other AlgorithmParameterSpec.
        /// </summary>
        public string Curve { get; set; }

        public static void Write(string path, AndroidPrivateKey key)
        {
            KeyGenParameterSpec spec = key.Spec;
            File.WriteAllText(path, JsonSerializer.Serialize(new StoredKey
            {
                Alias = spec.KeystoreAlias, Rsa = key.Key is RSA, Pkcs8 = key.Key.ExportPkcs8PrivateKey(), Purposes = (int)spec.Purposes,
                BlockModes = spec.BlockModes, Digests = spec.Digests, EncryptionPaddings = spec.EncryptionPaddings, SignaturePaddings = spec.SignaturePaddings,
                UserAuthenticationRequired = spec.IsUserAuthenticationRequired, Curve = (spec.AlgorithmParameterSpec as ECGenParameterSpec)?.Name,
            }));
        }

        public static KeyPair Read(string path, out string alias)
        {
            StoredKey stored = JsonSerializer.Deserialize<StoredKey>(File.ReadAllText(path));
            var builder = new KeyGenParameterSpec.Builder(alias = stored.Alias, (KeyStorePurpose)stored.Purposes)
                .SetBlockModes(stored.BlockModes).SetDigests(stored.Digests).SetEncryptionPaddings(stored.EncryptionPaddings)
                .SetSignaturePaddings(stored.SignaturePaddings).SetUserAuthenticationRequired(stored.UserAuthenticationRequired);
            if (stored.Curve != null)
                builder.SetAlgorithmParameterSpec(new ECGenParameterSpec(stored.Curve));
            AsymmetricAlgorithm key = stored.Rsa ? RSA.Create() : ECDsa.Create();
            key.ImportPkcs8PrivateKey(stored.Pkcs8, out _);
            AsymmetricAlgorithm publicKey = key is RSA rsa ? RSA.Create(rsa.ExportParameters(false)) : ECDsa.Create(((ECDsa)key).ExportParameters(false));
            return new KeyPair(new AndroidPublicKey(publicKey), new AndroidPrivateKey(key, builder.Build()));
        }
    }
}

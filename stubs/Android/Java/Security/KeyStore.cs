// Stand-in for the Java API: java.security.KeyStore of type "AndroidKeyStore". The entries are the
// device's, shared by the process and kept in memory; only KeyPairGenerator puts keys in.
using System.Collections.Generic;
using Java.Security.Cert;

namespace Java.Security
{
    public class KeyStore : Java.Lang.Object
    {
        private static readonly Dictionary<string, PrivateKeyEntry> _entries = new Dictionary<string, PrivateKeyEntry>();
        private bool _loaded;

        private KeyStore() { }

        public static KeyStore GetInstance(string type)
        {
            return type == "AndroidKeyStore" ? new KeyStore() : throw new GeneralSecurityException("KeyStoreException: " + type + " not found");
        }

        public void Load(ILoadStoreParameter param) => _loaded = true;

        public bool IsKeyEntry(string alias)
        {
            lock (Entries())
                return _entries.ContainsKey(alias);
        }

        public IEntry GetEntry(string alias, IProtectionParameter protParam)
        {
            lock (Entries())
                return _entries.TryGetValue(alias, out PrivateKeyEntry entry) ? entry : null;
        }

        public void DeleteEntry(string alias)
        {
            lock (Entries())
                _entries.Remove(alias);
        }

        internal static void Put(string alias, KeyPair pair)
        {
            lock (_entries)
                _entries[alias] = new PrivateKeyEntry(pair.Private, new Certificate(pair.Public));
        }

        private Dictionary<string, PrivateKeyEntry> Entries() => _loaded ? _entries : throw new GeneralSecurityException("KeyStoreException: Uninitialized keystore");

        public interface IEntry
        {
        }

        public interface IProtectionParameter
        {
        }

        public interface ILoadStoreParameter
        {
        }

        public sealed class PrivateKeyEntry : Java.Lang.Object, IEntry
        {
            internal PrivateKeyEntry(IPrivateKey privateKey, Certificate certificate)
            {
                PrivateKey = privateKey;
                Certificate = certificate;
            }

            public IPrivateKey PrivateKey { get; }

            public Certificate Certificate { get; }
        }
    }
}

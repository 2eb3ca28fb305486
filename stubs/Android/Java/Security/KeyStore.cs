// Stand-in for the Java API: java.security.KeyStore of type "AndroidKeyStore". The entries are the
// device's, shared by the process, and kept in the folder the host names (one file an entry), so that
// they outlive a restart as on the phone; only KeyPairGenerator puts keys in.
using System.Collections.Generic;
using System.IO;
using Java.Security.Cert;

namespace Java.Security
{
    public class KeyStore : Java.Lang.Object
    {
        private static readonly Dictionary<string, PrivateKeyEntry> _entries = new Dictionary<string, PrivateKeyEntry>();
        private static bool _read;
        private bool _loaded;

        /// <summary>The folder of the entries (a setting of the host); null keeps them in memory only.</summary>
        public static string Folder { get; set; }

        private KeyStore() { }

        public static KeyStore GetInstance(string type)
        {
            // Java's KeyStore on Android also opens other types, such as PKCS12; here only
            // AndroidKeyStore exists, and any other type throws.
            return type == "AndroidKeyStore" ? new KeyStore() : throw new GeneralSecurityException("KeyStoreException: " + type + " not found");
        }

        public void Load(ILoadStoreParameter param)
        {
            lock (_entries)
            {
                if (!_read && Folder != null && Directory.Exists(Folder))
                    foreach (string file in Directory.GetFiles(Folder, "*.key"))
                    {
                        KeyPair pair = StoredKey.Read(file, out string alias);
                        _entries[alias] = new PrivateKeyEntry(pair.Private, new Certificate(pair.Public));
                    }
                _read = true;
            }
            _loaded = true;
        }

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
            {
                _entries.Remove(alias);
                if (Folder != null)
                    File.Delete(PathOf(alias));
            }
        }

        internal static void Put(string alias, KeyPair pair)
        {
            lock (_entries)
            {
                _entries[alias] = new PrivateKeyEntry(pair.Private, new Certificate(pair.Public));
                if (Folder != null)
                {
                    Directory.CreateDirectory(Folder);
                    StoredKey.Write(PathOf(alias), (AndroidPrivateKey)pair.Private);
                }
            }
        }

        private static string PathOf(string alias) => Path.Combine(Folder, alias + ".key");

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

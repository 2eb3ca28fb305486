/*
 * Keeps login and profile settings in one string dictionary and moves it to and from isolated
 * storage in a simple binary layout. Every typed property goes through Set and AsString or
 * AsBoolean, which all route to the indexer. So every value shares one store and one rule: a null
 * or empty value means the key is absent. Subclasses call Deserialize to load, after which Loaded
 * tells whether a stored file was read, and Serialize to write. When a subclass points
 * DeserializeSettingsPath elsewhere, Deserialize moves the data to the type's own path and deletes
 * the file it read.
 */
#region Usings

using System.Collections.Generic;
using System.IO;
using ElteVex;
using Sitana.Framework.IO;
using Sitana.Framework.Settings;

#endregion Usings

namespace Welralin.CommonUi
{
    public abstract class AuthorizationSettings
    {
        #region Public properties and fields

        /// <summary>
        /// Booleans are stored as this marker, and AsBoolean compares only against it.
        /// </summary>
        public const string True = "T";
        /// <summary>
        /// False is null, so Set(id, false) goes through the indexer setter and removes the key
        /// instead of storing a value; a missing key then reads as string.Empty, which AsBoolean
        /// treats as false.
        /// </summary>
        public const string False = null;

        public abstract bool CanRunDemo { get; set; }

        public BrandingVersion DefaultBrandingVersion;

        /// <summary>
        /// Virtual so a subclass can choose the branding itself; the base just returns the public
        /// field.
        /// </summary>
        public virtual BrandingVersion BrandingVersion
        {
            get
            {
                return DefaultBrandingVersion;
            }
        }

        public virtual bool IsPasswordNecessary { get { return true; } }

        public string Server
        {
            get { return AsString("Server"); }
            set { Set("Server", value); }
        }

        public string Uuid
        {
            get { return AsString("Uuid"); }
            set { Set("Uuid", value); }
        }

        public bool Demo
        {
            get { return AsBoolean("Demo"); }
            set { Set("Demo", value); }
        }

        public bool Remember
        {
            get { return AsBoolean("Remember"); }
            set { Set("Remember", value); }
        }

        public string UserName
        {
            get { return AsString("UserName"); }
            set { Set("UserName", value); }
        }

        public string Password
        {
            get { return AsString("Password"); }
            set { Set("Password", value); }
        }

        public string CryptData
        {
            get { return AsString("CryptData"); }
            set { Set("CryptData", value); }
        }

        public string CryptSign
        {
            get { return AsString("CryptSign"); }
            set { Set("CryptSign", value); }
        }

        public bool BiometricAuthorizationEnabled
        {
            get { return AsBoolean("BiometricAuthorizationEnabled"); }
            set { Set("BiometricAuthorizationEnabled", value); }
        }

        public bool BiometricAuthorizationUserWasAsked
        {
            get { return AsBoolean("BiometricAuthorizationUserWasAsked"); }
            set { Set("BiometricAuthorizationUserWasAsked", value); }
        }

        public string FirstName
        {
            get { return AsString("FirstName"); }
            set { Set("FirstName", value); }
        }

        public string LastName
        {
            get { return AsString("LastName"); }
            set { Set("LastName", value); }
        }

        public string Email
        {
            get { return AsString("Email"); }
            set { Set("Email", value); }
        }

        public string MobileCountry
        {
            get { return AsString("MobileCountry"); }
            set { Set("MobileCountry", value); }
        }

        public string Mobile
        {
            get { return AsString("Mobile"); }
            set { Set("Mobile", value); }
        }

        /// <summary>
        /// A user name or password made only of whitespace counts as unset.
        /// </summary>
        public bool IsSetLoginAndPassword
        {
            get
            {
                return !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Password);
            }
        }

        /// <summary>
        /// Becomes true only when Deserialize reads every stored entry without an exception; the
        /// private setter keeps subclasses from changing it.
        /// </summary>
        protected bool Loaded { get; private set; }

        #endregion Public properties and fields

        #region Private fields

        private Dictionary<string, string> _values = new Dictionary<string, string>();

        #endregion Private fields

        #region Properties

        /// <summary>
        /// Reading an unknown id returns string.Empty instead of throwing.
        /// </summary>
        public string this[string id]
        {
            get
            {
                string val;

                if(!_values.TryGetValue(id, out val))
                {
                    return string.Empty;
                }

                return val;
            }
            set
            {
                // Removing first turns assignment into an overwrite; assigning null or empty
                // leaves the key removed, so such values are never written by Serialize.
                _values.Remove(id);

                if(!string.IsNullOrEmpty(value))
                {
                    _values.Add(id, value);
                }
            }
        }

        /// <summary>
        /// Path that Deserialize reads; by default it equals the path Serialize writes, so no move
        /// happens unless a subclass overrides it.
        /// </summary>
        protected virtual string DeserializeSettingsPath
        {
            get { return Serializator.PathFromType(GetType()); }
        }

        #endregion Properties

        #region Public methods

        protected void Set(string id, bool val)
        {
            this[id] = val ? True : False;
        }

        protected void Set(string id, string val)
        {
            this[id] = val;
        }

        protected bool AsBoolean(string id)
        {
            // Any stored value other than exactly "T" reads as false.
            return this[id] == True;
        }

        protected virtual string AsString(string id)
        {
            return this[id];
        }

        /// <summary>
        /// Layout: an Int32 entry count followed by each key and value as BinaryWriter
        /// length-prefixed strings; Deserialize reads the same order, so the two must change
        /// together.
        /// </summary>
        public virtual void Serialize()
        {
            string path = Serializator.PathFromType(GetType());
            using (IsolatedStorageManager manager = new IsolatedStorageManager())
            {
                using (Stream stream = manager.OpenFile(path, OpenFileMode.Write))
                {
                    BinaryWriter writer = new BinaryWriter(stream);

                    writer.Write(_values.Count);

                    foreach(var entry in _values)
                    {
                        writer.Write(entry.Key);
                        writer.Write(entry.Value);
                    }
                }
            }
        }

        protected void Deserialize()
        {
            string path = DeserializeSettingsPath;

            // Any failure, such as a missing file or a truncated stream, lands in the catch, which
            // drops entries already read so the store is empty rather than half loaded.
            try
            {
                using (IsolatedStorageManager manager = new IsolatedStorageManager())
                {
                    using (Stream stream = manager.OpenFile(path, OpenFileMode.Read))
                    {
                        BinaryReader reader = new BinaryReader(stream);

                        int count = reader.ReadInt32();

                        for(int i = 0; i < count; ++i)
                        {
                            string key = reader.ReadString();
                            string val = reader.ReadString();

                            // Goes through the indexer, so a later duplicate key replaces the
                            // earlier one and an empty value is not kept.
                            this[key] = val;
                        }

                        Loaded = true;
                    }
                }
            }
            catch
            {
                _values.Clear();
                Loaded = false;
            }

            // When reading from an overridden path, the current values (empty if the read failed)
            // are written to the type's own path and the source file is deleted, so the next load
            // uses the new location.
            if(path != Serializator.PathFromType(GetType()))
            {
                Serialize();

                using (var manager = new IsolatedStorageManager())
                {
                    manager.DeleteFile(path);
                }
            }
        }

        #endregion Public methods
    }
}

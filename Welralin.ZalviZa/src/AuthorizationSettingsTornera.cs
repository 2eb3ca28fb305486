/*
 * Extends the shared authorization settings for Tornera. It chooses which stored file to load,
 * maps the Group value to a branding version and to a password requirement, and keeps a
 * non-remembered password out of saved data. Init builds one instance, loads stored values, stamps
 * the device id into Uuid and registers the instance with Services, so it must run before any
 * Services.Get for this type. NeedsPassword is static so the controllers can check a group string
 * before it is saved.
 */
using Welralin.CommonUi;
using ElteVex;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.IO;
using System;
using System.Xml.Serialization;

namespace Welralin.ZalviZa
{
    public class AuthorizationSettingsTornera : AuthorizationSettings
    {
        /// <summary>
        /// The fixed file name is used only when isolated storage already holds that file;
        /// otherwise the base path is used.
        /// </summary>
        protected override string DeserializeSettingsPath
        {
            get
            {
                string path = "AuthorizationSettingsTornera__(Nom2).xml";
                if (new IsolatedStorageManager().FileExists(path))
                {
                    return path;
                }
                else
                {
                    return base.DeserializeSettingsPath;
                }
            }
        }

        /// <summary>
        /// The ShowDemoLabel key is answered from the Demo entry; every other key goes through the
        /// indexer unchanged.
        /// </summary>
        protected override string AsString(string id)
        {
            if (id == "ShowDemoLabel")
            {
                return this["Demo"];
            }
            else
            {
                return this[id];
            }
        }
        //---------------------------------------------------
        #region override_seters_and_getters

        public string Group
        {
            get { return AsString("Group"); }
            set
            {
                Set("Group", value);
            }
        }

        /// <summary>
        /// Always reports true, and assignments are discarded.
        /// </summary>
        public override bool CanRunDemo
        {
            get { return true; }
            set { }
        }

        public override BrandingVersion BrandingVersion
        {
            get
            {
                // Matching ignores case, so "san" and "Dbank" both give GALRATOR; any unlisted
                // group falls back to DefaultBrandingVersion.
                switch (this["Group"].ToUpperInvariant())
                {
                    case "DBANK":
                    case "SAN":
                    case "GALRATOR":
                        return BrandingVersion.GALRATOR;

                    case "EVRAREX":
                        return BrandingVersion.EVRAREX;

                    case "MULTI":
                        return BrandingVersion.MULTI;

                    case "BELVANEX":
                    case "MDM":
                        return BrandingVersion.BELVANEX;

                    default:
                        return DefaultBrandingVersion;
                }
            }
        }

        public override bool IsPasswordNecessary => NeedsPassword(AsString("Group"));

        /// <summary>
        /// Returns false only for EVRAREX and MULTI in any letter case, e.g. "multi" gives false
        /// and "SAN" gives true. A null group throws at ToUpperInvariant.
        /// </summary>
        public static bool NeedsPassword(string group)
        {
            var toUpper = group.ToUpperInvariant();
            if (toUpper == "EVRAREX" || toUpper == "MULTI")
            {
                // new groups that do not require the user to log in with the password
                return false;
            }

            // default behavior
            return true;
        }

        #endregion override_seters_and_getters

        //---------------------------------------------------
        /// <summary>
        /// It store singleton into services.
        /// </summary>
        public static void Init()
        {
            var temp = new AuthorizationSettingsTornera();
            temp.Initialize();
            Services.Register(temp);
        }

        private void Initialize()
        {
            // Deserialize runs first, so the device id written next replaces any stored Uuid.
            Deserialize();
            var uuid = Platform.UniqueDeviceId;
            this["Uuid"] = uuid;
        }

        public void HardClearDemoData()
        {
        }

        public override void Serialize()
        {
            // A password without Remember is blanked only while the base class writes, then
            // restored so the current session keeps it.
            string pass = this["Password"];
            if (!AsBoolean("Remember"))
            {
                this["Password"] = null;
            }

            base.Serialize();

            this["Password"] = pass;
        }
    }
}

/*
 * Loads and saves the authorization settings through the base AuthorizationSettings class, and
 * reads a named file in isolated storage instead of the base path when that file exists. Init
 * builds one instance, deserializes it, stamps the device id, fills a default server when nothing
 * was loaded, and clears the demo flags when the demo contact details are incomplete. It then
 * registers the instance as a service. Serialize blanks the credentials that must not be stored,
 * writes through the base class, and then puts the in-memory values back.
 */
using Sitana.Framework;
using Sitana.Framework.Ui.Core;
using ElteVex;
using Welralin.CommonUi;
using Welralin.FenveTec.Network;
using Sitana.Framework.Settings;
using Sitana.Framework.Cs;
using Sitana.Framework.IO;
using Sitana.Framework.Xml;
using Sitana.Framework.Serialization;
using Welralin.CommonUi.DataObjects;

namespace Welralin.FenveTec
{
	public class AuthorizationSettingsNorsavan : AuthorizationSettings
	{
        protected override string DeserializeSettingsPath
		{
			get
			{
                string path = "AuthorizationSettingsBos__(Nom2).xml";
                var isolatedStorageManager = new IsolatedStorageManager();

                // The named file wins only if it is already present; otherwise loading falls back
                // to whatever path the base class supplies.
                if (isolatedStorageManager.FileExists(path))
                {
                    return path;
                }
                return base.DeserializeSettingsPath;
			}
		}

		public override bool CanRunDemo
		{
			get
			{
				return AsBoolean("CanRunDemo");
			}
			set
			{
				Set("CanRunDemo", value);
			}
		}

        public bool AutomaticFaceIDStartOnAppStartup 
        {
            get
            {
                return AsBoolean("AutomaticFaceIDStartOnAppStartup");
            }
            set
            {
                Set("AutomaticFaceIDStartOnAppStartup", value);
            }
        }

        public bool CboeInfoWasShowed
        {
            get
            {
                return AsBoolean("CboeInfoWasShowed");
            }
            set
            {
                Set("CboeInfoWasShowed", value);
            }
        }


		#region IAuthorizationSettings

        public override BrandingVersion BrandingVersion
        {
            get
            {
                return BrandingVersion.Client;
            }
        }

		#endregion

		#region static methods

        public static void Init()
        {
            AuthorizationSettingsNorsavan instance = new AuthorizationSettingsNorsavan();
            instance.Initialize();

            Services.Register(instance, false);
        }
		#endregion

        /// <summary>
        /// Serialize settings to storage.
        /// </summary>
        public override void Serialize()
        {
            // Both credentials are captured first so they can be restored after writing; the live
            // session keeps them even when they are not persisted.
            string	sUserName	= this["UserName"];
            string	sPassword	= this["Password"];

            // Unless the "dev" symbol is defined, the password is never written.
            if (!DefinedSymbols.HasSymbol("dev"))
            {
                this["Password"] = null;
            }

			// With Remember off, neither the user name nor the password is written.
			if(!AsBoolean("Remember"))
			{
				this["UserName"] = null;
				this["Password"] = null;
			}

            base.Serialize();

            // Restoring after base.Serialize is what keeps the blanking limited to the stored
            // copy.
            this["UserName"] = sUserName;
            this["Password"] = sPassword;
        }

		/// <summary>
		/// Get actual string for a given value.
		/// </summary>
		/// <param name="id">id of setting</param>
		/// <returns>value as string</returns>
		protected override string AsString(string id)
		{
			// ShowDemoLabel has no value of its own and reads the Demo entry.
			if (id == "ShowDemoLabel")
			{
				return this["Demo"];
			}
			else
			{
				return this[id];
			}
		}

		/// <summary>
		/// Initialize settings.
		/// </summary>
		private void Initialize()
		{
			Deserialize();

			// The device id replaces any stored Uuid on every start.
			this["Uuid"] = Platform.UniqueDeviceId;

			// Loaded false means no stored settings were read, so a default server address is
			// filled in.
			if (!Loaded)
			{
                this["Server"] = "api.broker.example";
			}

            if(CanRunDemo)
            {
                // Demo stays allowed only with first name, last name, email and at least one of
                // Mobile or Phone; for example, an empty Mobile with a set Phone still passes.
                if(AsString("FirstName").IsNullOrEmpty()
                    || AsString("LastName").IsNullOrEmpty()
                    || AsString("Email").IsNullOrEmpty()
                    || (AsString("Mobile").IsNullOrEmpty() && AsString("Phone").IsNullOrEmpty()))
                {
                    Demo = false;
                    CanRunDemo = false;
                }
            }
		}
	}
}

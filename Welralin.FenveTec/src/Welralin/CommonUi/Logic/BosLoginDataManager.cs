/*
 * Connects the stored authorization settings to a JSON snapshot of login data. SetSecurityData
 * builds a Logon from a login and password, keeps its HashData, and returns a disposable that
 * clears that hash. GetAuthorizationData serializes the current settings together with that hash.
 * NeedUpdate compares a stored snapshot against the current user name and hash to decide whether
 * it must be refreshed.
 */
using System;
using Sitana.Framework;
using Welralin.CommonUi.BiometricAuthentication;
using Welralin.FenveTec;
using EvroMex.MessagesSend;
using Newtonsoft.Json;

namespace Welralin.CommonUi.Logic
{
	public class BosLoginDataManager : LoginDataBase, ILoginDataManager
	{
		public string	FirstName { get; set; }
		public string	LastName { get; set; }
		public string	Email { get; set; }
		public string	Mobile { get; set; }
		public string	MobileCode { get; set; }
		public string	HashData { get; set; }

		#region ILoginDataManager

		public bool AuthorizationDataIsValid()
		{
			AuthorizationSettingsNorsavan	pAuthorizationSettings = Services.Get<AuthorizationSettingsNorsavan>();

			// Because && binds tighter than ||, demo data is valid either when all five demo
			// fields are filled or when a user name alone is set.
			if (pAuthorizationSettings.Demo)
			{
				return !string.IsNullOrEmpty(pAuthorizationSettings.FirstName)
					&& !string.IsNullOrEmpty(pAuthorizationSettings.LastName)
					&& !string.IsNullOrEmpty(pAuthorizationSettings.Mobile)
					&& !string.IsNullOrEmpty(pAuthorizationSettings.MobileCountry)
					&& !string.IsNullOrEmpty(pAuthorizationSettings.Email)
					|| !string.IsNullOrEmpty(pAuthorizationSettings.UserName);
			}
			else
			{
				return !string.IsNullOrEmpty(pAuthorizationSettings.UserName);
			}
		}

		public string GetAuthorizationData()
		{
			try
			{
				AuthorizationSettingsNorsavan	pAuthorizationSettings = Services.Get<AuthorizationSettingsNorsavan>();

				BosLoginDataManager pLoginDataManager = new BosLoginDataManager()
				{
					FirstName = pAuthorizationSettings.FirstName,
					LastName = pAuthorizationSettings.LastName,
					Email = pAuthorizationSettings.Email,
					MobileCode = pAuthorizationSettings.MobileCountry,
					Mobile = pAuthorizationSettings.Mobile,
					Login = pAuthorizationSettings.UserName,
					DemoUser = pAuthorizationSettings.Demo,
					HashData = this.HashData,
				};

				// Any exception while building or serializing the snapshot makes the method return
				// null.
				return JsonConvert.SerializeObject(pLoginDataManager);
			}
			catch(Exception e)
			{

			}

			return null;
		}

		public BosLoginDataManager GetData(Object Data)
		{
			try
			{
				// A null argument, or text that is not valid JSON, ends in the catch and returns
				// null.
				return JsonConvert.DeserializeObject<BosLoginDataManager>(Data.ToString());
			}
			catch(Exception e)
			{

			}

			return null;
		}

		public bool NeedUpdate(Object Data)
		{
			try
			{
				AuthorizationSettingsNorsavan pAuthorizationSettings = Services.Get<AuthorizationSettingsNorsavan>();
				BosLoginDataManager pLoginData = JsonConvert.DeserializeObject<BosLoginDataManager>(Data.ToString());

				// Only a non-demo snapshot whose login matches the user name ignoring case, and
				// whose hash matches exactly, counts as current. Any other case, including a
				// failed parse, reports that an update is needed.
				if (!pLoginData.DemoUser && string.Equals(pAuthorizationSettings.UserName,pLoginData.Login, StringComparison.InvariantCultureIgnoreCase) && string.Equals(this.HashData, pLoginData.HashData, StringComparison.InvariantCulture))
				{
					return false;
				}
			}
			catch(Exception e)
			{

			}

			return true;
		}

		#endregion

		#region Nested

		public class BosLoginPassProtect : LoginDataBase.LoginPassProtect
		{
			public BosLoginPassProtect(BosLoginDataManager Context) : base(Context)
			{
			}

			protected override void Dispose(bool disposing)
			{
				BosLoginDataManager pLoginDataManager = _context as BosLoginDataManager;

				// The hash is cleared and the base dispose runs only on explicit disposal of a
				// BosLoginDataManager context.
				if(disposing && pLoginDataManager != null)
				{
					pLoginDataManager.HashData = null;
					base.Dispose(true);
				}
			}
		}

		#endregion

		public IDisposable SetSecurityData(LoginDataBase Data)
		{
			Logon pLogon = new Logon(Data.Login, Data.Password);

			this.HashData = pLogon.HashData;

			// HashData stays set until the returned object is disposed.
			return new BosLoginPassProtect(this);
		}
	}
}

/*
 * Saves and compares the Tornera login data used for biometric sign-in as JSON. The current
 * settings are packed into a TorneraLoginDataManager, which serves as the data record and adds
 * Group to the base login fields. Stored JSON is read back and compared with the settings. Parse
 * and serialization errors are swallowed and reported as null, or as true by NeedUpdate.
 */
using Welralin.CommonUi;
using Welralin.CommonUi.BiometricAuthentication;
using Newtonsoft.Json;
using Sitana.Framework.IO;
using System;

namespace Welralin.ZalviZa.Logic
{
    public class TorneraLoginDataManager : LoginDataBase, ILoginDataManager
    {
        #region -> ILoginDataManager

        public string Group { get; set; }

        /// <summary>
        /// Demo settings are always valid. Otherwise both login and password make the settings
        /// valid, and so do a login with a group when the password is empty. For example, UserName
        /// "abc", empty Password and Group "MULTI" give true, while an empty UserName gives false.
        /// </summary>
        public bool AuthorizationDataIsValid()
        {
            var authorization = Services.Get<AuthorizationSettingsTornera>();
            if(authorization.Demo == false)
            {
                if(string.IsNullOrEmpty(authorization.UserName) || string.IsNullOrEmpty(authorization.Password))
                {
                    return !string.IsNullOrEmpty(authorization.UserName) && !string.IsNullOrEmpty(authorization.Group);
                }
            }
            return true;
        }

        public string GetAuthorizationData()
        {
            try
            {
                var authorization = Services.Get<AuthorizationSettingsTornera>();
                TorneraLoginDataManager loginData = new TorneraLoginDataManager()
                {
                    Group = authorization.Group,
                    DemoUser = authorization.Demo,
                    Login = authorization.UserName,
                    Password = authorization.Password
                };
                return JsonConvert.SerializeObject(loginData);
            }
            catch (System.Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns null when parsing fails; a null Data throws at ToString, which is caught the
        /// same way.
        /// </summary>
        public TorneraLoginDataManager GetData(object Data)
        {
            try
            {
                TorneraLoginDataManager deserialized = JsonConvert.DeserializeObject<TorneraLoginDataManager>(Data.ToString());
                return deserialized;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// No update is needed only for a non-demo record whose login, password and group all match
        /// the settings, ignoring case. Demo records, any mismatch and parse errors all give true.
        /// </summary>
        public bool NeedUpdate(object Data)
        {

            try
            {
                var authorization = Services.Get<AuthorizationSettingsTornera>();
                TorneraLoginDataManager loginData = JsonConvert.DeserializeObject<TorneraLoginDataManager>(Data.ToString());
                if (
                    !loginData.DemoUser &&
                    String.Equals(authorization.UserName, loginData.Login, StringComparison.OrdinalIgnoreCase) &&
                    String.Equals(authorization.Password, loginData.Password, StringComparison.OrdinalIgnoreCase) &&
                    String.Equals(authorization.Group, loginData.Group, StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }
            catch (System.Exception)
            {
            }
            return true;
        }

        /// <summary>
        /// Copies only the password and returns LoginPassProtect wrapped around this instance.
        /// </summary>
        public IDisposable SetSecurityData(LoginDataBase Data)
        {
            this.Password = Data.Password;
            return new LoginDataBase.LoginPassProtect(this);
        }

        #endregion
    }
}

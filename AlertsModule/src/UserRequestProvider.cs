/*
 * Sends the user-account requests to the alerts cloud. Each method takes a prepared query from the
 * base class's RequestFactory, writes a CloudUserDataToConfirmModif body when the endpoint needs
 * one, and awaits the response. Every property of that body type ignores nulls, so each request
 * carries only the fields its method sets, such as new_email alone for an email change. The bool
 * methods have no false path, so failures reach the caller as exceptions, which
 * HandleExceptionHelper can turn into a default false.
 */
using AlertsModule.DataObjects;
using AlertsModule.Factories;
using ElteVex.RequestHandler;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;

namespace AlertsModule
{
    public class UserRequestProvider : RequestProviderBase
    {
        /// <summary>
        /// Outgoing body for the user endpoints; opt-in serialization keeps any member without
        /// JsonProperty out of the JSON.
        /// </summary>
        [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
        private class CloudUserDataToConfirmModif
        {
            [JsonProperty(PropertyName = "active_notifications", NullValueHandling = NullValueHandling.Ignore)]
            public NotificationFlag? ActiveNotifications { get; set; }
            [JsonProperty(PropertyName = "default_notifications", NullValueHandling = NullValueHandling.Ignore)]
            public NotificationFlag? DefaultNotifications { get; set; }
            [JsonProperty(PropertyName = "name", NullValueHandling = NullValueHandling.Ignore)]
            public string Name { get; set; }
            [JsonProperty(PropertyName = "settings", NullValueHandling = NullValueHandling.Ignore)]
            public Dictionary<string, object> Settings { get; set; }
            #region Confirm
            /// <summary>
            /// Each of these is set alone by its own change or confirm method, and none is set for
            /// the general user update.
            /// </summary>
            [JsonProperty("new_phoneno", NullValueHandling = NullValueHandling.Ignore)]
            public string NewPhoneno { get; set; }
            [JsonProperty("new_email", NullValueHandling = NullValueHandling.Ignore)]
            public string NewEmail { get; set; }

            [JsonProperty("new_phoneno_token", NullValueHandling = NullValueHandling.Ignore)]
            public string NewPhonenoToken { get; set; }
            #endregion
            public CloudUserDataToConfirmModif() { }

            /// <summary>
            /// Copies the profile fields for the general update. Settings refers to the same
            /// dictionary object as obj's, and the confirm fields stay null so they are not sent.
            /// </summary>
            public CloudUserDataToConfirmModif(CloudUserData obj)
            {
                Name = obj.Name;
                Settings = obj.Settings;
                ActiveNotifications = obj.ActiveNotifications;
                DefaultNotifications = obj.DefaultNotifications;
            }

            /// <summary>
            /// Shallow copy, so the Settings dictionary is shared with the original.
            /// </summary>
            public CloudUserDataToConfirmModif Clone()
            {
                return this.MemberwiseClone() as CloudUserDataToConfirmModif;
            }
        }

        public UserRequestProvider(IAlertsConnection Connection) : base(Connection)
        { }

        /// <summary>
        /// PUT to the user path with name, settings and both notification flags. Any of these that
        /// is null in ModifUser is left out of the body.
        /// </summary>
        public async Task<bool> ModifyUserAsync(CloudUserData ModifUser)
        {
            RequestHandlerQuery query = RequestFactory.ModifyUser();
            CloudUserDataToConfirmModif modifUser = new CloudUserDataToConfirmModif(ModifUser);
            WriteItemToRequest(query, modifUser, AlertsRequestFactory.LabelUser);

            // The response is only awaited and disposed; its body is not read.
            using (HttpWebResponse response = await query.GetResponseAsync())
            {
                return true;
            }
        }

        /// <summary>
        /// Sends only new_email, to user/new_email.
        /// </summary>
        public async Task<bool> ModifyUserEmail(string Email)
        {
            RequestHandlerQuery query = RequestFactory.ModifyUserEmail();
            CloudUserDataToConfirmModif modifUser = new CloudUserDataToConfirmModif() { NewEmail = Email };
            WriteItemToRequest(query, modifUser, AlertsRequestFactory.LabelUser);

            using (HttpWebResponse response = await query.GetResponseAsync())
            {
                return true;
            }
        }

        /// <summary>
        /// Sends only new_phoneno, exactly as given, to user/new_phoneno.
        /// </summary>
        public async Task<bool> ModifyUserPhoneno(string Phoneno)
        {
            RequestHandlerQuery query = RequestFactory.ModifyUserPhoneno();
            CloudUserDataToConfirmModif modifUser = new CloudUserDataToConfirmModif() { NewPhoneno = Phoneno };
            WriteItemToRequest(query, modifUser, AlertsRequestFactory.LabelUser);

            using (HttpWebResponse response = await query.GetResponseAsync())
            {
                return true;
            }
        }

        /// <summary>
        /// Sends the given code alone as new_phoneno_token, to user/new_phoneno_token.
        /// </summary>
        public async Task<bool> ConfirmUserPhoneno(string CodeFromSms)
        {
            RequestHandlerQuery query = RequestFactory.ConfirmUserPhone();
            CloudUserDataToConfirmModif modifUser = new CloudUserDataToConfirmModif() { NewPhonenoToken = CodeFromSms };
            WriteItemToRequest(query, modifUser, AlertsRequestFactory.LabelUser);

            using (HttpWebResponse response = await query.GetResponseAsync())
            {
                return true;
            }
        }

        /// <summary>
        /// No body is written; the PUT to the resend path is the whole request.
        /// </summary>
        public async Task<bool> ResendUserEmailConfirm()
        {
            RequestHandlerQuery query = RequestFactory.ResendConfirmUserEmail();

            using (HttpWebResponse response = await query.GetResponseAsync())
            {
                return true;
            }
        }

        public async Task<bool> ResendUserPhoneConfirm()
        {
            RequestHandlerQuery query = RequestFactory.ResendConfirmUserPhone();

            using (HttpWebResponse response = await query.GetResponseAsync())
            {
                return true;
            }
        }

        /// <summary>
        /// The base class's ItemFromRequestAsync sends the query and parses the CloudUserData
        /// result.
        /// </summary>
        public async Task<CloudUserData> GetUserAsync()
        {
            RequestHandlerQuery query = RequestFactory.GetUser();
            return await ItemFromRequestAsync<CloudUserData>(query);
        }
    }
}

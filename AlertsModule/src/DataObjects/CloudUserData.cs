/*
 * Holds the cloud user's profile as read from JSON, including the notification flags and both the
 * current and the pending (new_) email and phone number. CopyFrom overwrites an existing instance
 * in place, so every holder of that reference sees the new values.
 */
using AlertsModule.Helpers;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace AlertsModule.DataObjects
{
    /// <summary>
    /// The cloud user's profile (GET user). Opt-in: only members with JsonProperty are read.
    /// </summary>
    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public class CloudUserData
    {
        [JsonProperty("id")]
        public int Id { get; set; }
        [JsonProperty("login")]
        public string Login { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("settings")]
        public Dictionary<string, object> Settings { get; set; }
        [JsonProperty("active_notifications")]
        public NotificationFlag ActiveNotifications { get; set; }
        [JsonProperty("default_notifications")]
        public NotificationFlag DefaultNotifications { get; set; }
        [JsonProperty("available_notifications")]
        public NotificationFlag AvailableNotifications { get; set; }
        [JsonProperty("email")]
        public string Email { get; set; }
        [JsonProperty("new_email")]
        public string NewEmail { get; set; }
        /// <summary>
        /// Both phone fields go through JsonPhoneNoConverter, so its rules apply to PhoneNo and
        /// NewPhoneNo alike.
        /// </summary>
        [JsonProperty("phoneno"), JsonConverter(typeof(JsonPhoneNoConverter))]
        public string PhoneNo { get; set; }
        [JsonProperty("new_phoneno"), JsonConverter(typeof(JsonPhoneNoConverter))]
        public string NewPhoneNo { get; set; }

        /// <summary>
        /// Copies every mapped property with one plain assignment each. Settings is a dictionary,
        /// so afterwards both objects share one instance, and a change made through either shows in
        /// the other. A null DataFrom throws NullReferenceException on the first read. A property
        /// added to the class has to be added here too, or it keeps its old value.
        /// </summary>
        public void CopyFrom(CloudUserData DataFrom)
        {
            Id = DataFrom.Id;
            Login = DataFrom.Login;
            Name = DataFrom.Name;
            Settings = DataFrom.Settings;
            ActiveNotifications = DataFrom.ActiveNotifications;
            DefaultNotifications = DataFrom.DefaultNotifications;
            AvailableNotifications = DataFrom.AvailableNotifications;
            Email = DataFrom.Email;
            NewEmail = DataFrom.NewEmail;
            PhoneNo = DataFrom.PhoneNo;
            NewPhoneNo = DataFrom.NewPhoneNo;
        }
    }
}

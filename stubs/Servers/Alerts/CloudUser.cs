// Stand-in servers: the profile that the alerts cloud stand-in keeps for a user of UserStore
// (the reply of GET user and what the user/* requests change).
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Servers.Alerts
{
    public class CloudUser
    {
        // Channels as the client's NotificationFlag numbers them.
        public const int Push = 1, Sound = 2, Window = 4, Email = 8, Sms = 16, SpecificMessage = 32;

        public int Id { get; set; }
        public string Login { get; set; }
        public string Name { get; set; }
        public JObject Settings { get; set; } = new JObject();
        public int ActiveNotifications { get; set; } = Push | Sound | Window | SpecificMessage;
        public int DefaultNotifications { get; set; } = Push | Sound | Window | SpecificMessage;
        public string EmailAddress { get; set; }
        public string NewEmail { get; set; }
        // The code in the link mailed to NewEmail.
        public string EmailCode { get; set; }
        public string PhoneNo { get; set; }
        public string NewPhoneNo { get; set; }
        // The code "sent by SMS" for NewPhoneNo; user/new_phoneno_token must give it back.
        public string PhoneCode { get; set; }
        // Registered devices by device token.
        public Dictionary<string, JObject> Mobiles { get; } = new Dictionary<string, JObject>();

        // E-mail and SMS can be chosen only once the address or number is confirmed.
        public int AvailableNotifications => Push | Sound | Window | SpecificMessage
            | (EmailAddress != null ? Email : 0) | (PhoneNo != null ? Sms : 0);

        public JObject ToJson()
        {
            return new JObject
            {
                ["id"] = Id,
                ["login"] = Login,
                ["name"] = Name,
                ["settings"] = Settings,
                ["active_notifications"] = ActiveNotifications,
                ["default_notifications"] = DefaultNotifications,
                ["available_notifications"] = AvailableNotifications,
                ["email"] = EmailAddress,
                ["new_email"] = NewEmail,
                ["phoneno"] = PhoneNo,
                ["new_phoneno"] = NewPhoneNo
            };
        }
    }
}

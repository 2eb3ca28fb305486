using System;
using System.Collections.Generic;

namespace AlertsModule.DataObjects.Extension
{
    /// <summary>
    /// Class to easy manipulate with CloudUserData object  
    /// </summary>
    public class CloudUserModel : CloudUserData
    {
        private const string NewAlertDefaultOnceLabel = "NewAlertDefaultOnce";

        /// <summary>
        /// Gets/Sets default type once for new alert 
        /// </summary>
        public bool IsDefaultOnce
        {
            // The setting may be stored as an int or a bool. A missing setting, a null dictionary
            // or an unparsable value all fall back to true.
            get 
            {
                if (Settings != null && Settings.TryGetValue(NewAlertDefaultOnceLabel, out var value))
                {
                    if (int.TryParse(value.ToString(), out int intResult))
                        return intResult == 1;
                    else if (bool.TryParse(value.ToString(), out bool boolResult))
                        return boolResult;
                }

                return true;
            }
            set
            {
                if (Settings == null)
                    Settings = new Dictionary<string, dynamic>();

                // Always written as 1 or 0, which matches the int parse path in the getter.
                Settings[NewAlertDefaultOnceLabel] = value ? 1 : 0;
            }
        }

        /// <summary>
        /// Gets/Sets push property
        /// </summary>
        public bool IsPush
        {
            get => DefaultNotifications.HasFlag(NotificationFlag.Push);
            set => DefaultNotifications = value ? DefaultNotifications | NotificationFlag.Push : DefaultNotifications & ~NotificationFlag.Push;
        }

        /// <summary>
        /// Gets/Sets sound property
        /// </summary>
        public bool IsSound
        {
            get => DefaultNotifications.HasFlag(NotificationFlag.Sound);
            set => DefaultNotifications = value ? DefaultNotifications | NotificationFlag.Sound : DefaultNotifications & ~NotificationFlag.Sound;
        }

        /// <summary>
        /// Gets/Sets window property
        /// </summary>
        public bool IsWindow
        {
            get => DefaultNotifications.HasFlag(NotificationFlag.Window);
            set => DefaultNotifications = value ? DefaultNotifications | NotificationFlag.Window : DefaultNotifications & ~NotificationFlag.Window;
        }

        /// <summary>
        /// Gets/Sets email property
        /// </summary>
        public bool IsEmail
        {
            get => DefaultNotifications.HasFlag(NotificationFlag.Email);
            set => DefaultNotifications = value ? DefaultNotifications | NotificationFlag.Email : DefaultNotifications & ~NotificationFlag.Email;
        }

        /// <summary>
        /// Gets/Sets sms property
        /// </summary>
        public bool IsSms
        {
            get => DefaultNotifications.HasFlag(NotificationFlag.Sms);
            set => DefaultNotifications = value ? DefaultNotifications | NotificationFlag.Sms : DefaultNotifications & ~NotificationFlag.Sms;
        }

        /// <summary>
        /// Gets available sms option
        /// </summary>
        public bool IsEnableSms => AvailableNotifications.HasFlag(NotificationFlag.Sms);

        /// <summary>
        /// Gets possibility to show phone number
        /// </summary>
        public bool IsTokenVisible => !string.IsNullOrEmpty(NewPhoneNo);

        /// <summary>
        /// Method to check whether given notification object equals this notification object
        /// </summary>
        /// <param name="data">given notification object</param>
        /// <returns></returns>
        public bool IsEqualNotifications(CloudUserModel data) 
        {
            // Only notification flags and the once default are compared; contact details are
            // ignored.
            return data != null &&
                   DefaultNotifications == data.DefaultNotifications &&
                   AvailableNotifications == data.AvailableNotifications &&
                   IsDefaultOnce == data.IsDefaultOnce;
        }

        /// <summary>
        /// Method to check whether phone number is an entered number or not 
        /// </summary>
        /// <param name="NewPhoneNo">entered phone number</param>
        /// <returns></returns>
        public bool IsNewPhoneNotification(string NewPhoneNo) => IsNewPhoneEmailNotification(PhoneNo, base.NewPhoneNo, NewPhoneNo);

        /// <summary>
        /// Method to check whether email address number is an entered number or not 
        /// </summary>
        /// <param name="NewEmail">entered email address</param>
        /// <returns></returns>
        public bool IsNewEmailNotification(string NewEmail) => IsNewPhoneEmailNotification(Email, base.NewEmail, NewEmail);

        /// <summary>
        /// Decides whether an entered value counts as a new contact to report, given the confirmed
        /// value (OldPhoneEmail) and the pending value (OldNewPhoneEmail). Comparisons are
        /// case-insensitive. When a pending value already exists and equals the input, the result
        /// is false.
        /// </summary>
        private bool IsNewPhoneEmailNotification(string OldPhoneEmail, string OldNewPhoneEmail, string NewValue) 
        {
            // When no pending value exists, or the input differs from the pending value, the
            // outcome depends on the confirmed value.
            if (string.IsNullOrEmpty(OldNewPhoneEmail) || !string.Equals(OldNewPhoneEmail, NewValue, StringComparison.InvariantCultureIgnoreCase))
            {
                // When the confirmed value is non-empty and differs from the input, the branch
                // falls through and returns true.
                if(string.Equals(OldPhoneEmail, NewValue, StringComparison.InvariantCultureIgnoreCase) ||
                   string.IsNullOrEmpty(OldPhoneEmail))
                {
                    if(string.Equals(OldPhoneEmail, NewValue, StringComparison.InvariantCultureIgnoreCase) || 
                       string.IsNullOrEmpty(NewValue))
                    {
                        if(!string.Equals(OldPhoneEmail, NewValue, StringComparison.InvariantCultureIgnoreCase) && 
                           !string.IsNullOrEmpty(OldNewPhoneEmail) && !string.IsNullOrEmpty(NewValue))
                        {
                            return true;
                        }
                        else
                        {
                            // For example, with confirmed "a", pending "b" and input empty, the
                            // result is true. With confirmed "a", no pending value and input "a",
                            // the result is false.
                            return !string.Equals(OldNewPhoneEmail, NewValue, StringComparison.InvariantCultureIgnoreCase) && 
                                   string.IsNullOrEmpty(NewValue);
                        }
                    }
                }

                return true;
            }

            return false;
        }
    }
}

using Sitana.Framework.Ui.Core;

namespace AlertsModule.DataObjects.Extension
{
    /// <summary>
    /// Validation data of cloud user
    /// </summary>
    public static class CloudUserValidation
    {
        /// <summary>
        /// Method to check whether given data is filled for email data or not
        /// </summary>
        /// <param name="Data">user data for validation</param>
        /// <param name="Message">if validation is incorrect - the parameter returns error message</param>
        /// <returns></returns>
        public static bool EmailChannel(CloudUserData Data, out string Message)
        {
            // Data must not be null. A channel passes when either the confirmed or the pending
            // address is present.
            Message = null;

            if (string.IsNullOrEmpty(Data.Email) && string.IsNullOrEmpty(Data.NewEmail))
            {
                Message = AppDictionary.Instance[":AlertEditLackNotification"];
                return false;
            }

            return true;
        }

        /// <summary>
        /// Method to check whether given data is filled for phone number data or not
        /// </summary>
        /// <param name="Data">user data for validation</param>
        /// <param name="Message">if validation is incorrect - the parameter returns error message</param>
        /// <returns></returns>
        public static bool PhoneChannel(CloudUserData Data, out string Message)
        {
            // A phone channel passes when either the confirmed or the pending number is present.
            Message = null;

            if (string.IsNullOrEmpty(Data.PhoneNo) && string.IsNullOrEmpty(Data.NewPhoneNo))
            {
                Message = AppDictionary.Instance[":AlertEditLackNotification"];
                return false;
            }
            return true;
        }

    }
}

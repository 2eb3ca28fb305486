/*
 * Creates NorsavanApp messages along two paths. The first takes a request type plus a biometric
 * kind and fills the name and content from fixed texts through GetAppName and GetContent. The
 * second copies type, name and content from a received NorsavanAppAnswer and adds the account
 * number. Each path appends at most one field, chosen by the type.
 */
using ElteVex.Enums;
using EvroMex.Enums;
using EvroMex.MessagesReceived;

namespace EvroMex.MessagesSend
{
    /// <summary>
    /// Builds NorsavanApp messages either for biometric login switching or as a reply to an answer
    /// received from the server.
    /// </summary>
    public static class NorsavanAppFactory
    {
        private const string ACTIVATION_APPNAME = "Aktywacja logowania za pomocą danych biometrycznych";

        private const string ACTIVATION_CONTENT = "Aktywując logowanie za pośrednictwem danych biometrycznych, oświadczam, że zapoznałem się z Instrukcją Serwera Zleceń Stocks Online oraz akceptuję Warunki Korzystania z aplikacji bossaMobile.";

        private const string DEACTIVATION_APPNAME = "Wyłączenie logowania za pomocą danych biometrycznych";

        private const string DEACTIVATION_CONTENT = "Wyłączono logowanie za pośrednictwem danych biometrycznych.";

        /// <summary>
        /// BiometricType is used only for ActivationBiometric, where it becomes one AuthType field.
        /// ResignBiometric gives a message with no fields.
        /// </summary>
        public static NorsavanApp Create(NorsavanAppRequestType Type, BiometricAuthenticationType BiometricType)
        {
            var result = new NorsavanApp();
            result.AppType = Type;
            result.AppName = GetAppName(Type);
            result.Content = GetContent(Type);
            if (Type == NorsavanAppRequestType.ActivationBiometric)
                result.Fields.Add(NorsavanAppField.Create(BiometricType));

            return result;
        }

        /// <summary>
        /// The answer's values are copied as received, so whether the reply passes IsValid depends
        /// on the answer having a non-empty AppName and Content.
        /// </summary>
        public static NorsavanApp Create(NorsavanAppAnswer message, string accountNumber)
        {
            var result = new NorsavanApp();
            result.AccountNumber = accountNumber;
            result.AppType = message.AppType;
            result.AppName = message.AppName;
            result.Content = message.Content;
            // For this type the reply adds the affirmative answer field, the same values as
            // NorsavanAppField.Fields.KidEtf and FieldsValue.TrueShort.
            if (message.AppType == NorsavanAppRequestType.ActivationKIDETF)
                result.Fields.Add(new NorsavanAppField() { AppFldName = "FldEtfkidAnswer", AppFldValue = "T" });

            return result;
        }

        private static string GetAppName(NorsavanAppRequestType Type)
        {
            switch (Type)
            {
                case NorsavanAppRequestType.ActivationBiometric:
                    return ACTIVATION_APPNAME;
                case NorsavanAppRequestType.ResignBiometric:
                    return DEACTIVATION_APPNAME;
                // Any type other than the two biometric ones gets an empty name here. GetContent
                // also returns empty content for it, so such a message fails NorsavanApp.IsValid.
                default:
                    return "";
            }
        }

        private static string GetContent(NorsavanAppRequestType Type)
        {
            switch (Type)
            {
                case NorsavanAppRequestType.ActivationBiometric:
                    return ACTIVATION_CONTENT;
                case NorsavanAppRequestType.ResignBiometric:
                    return DEACTIVATION_CONTENT;
                default:
                    return "";
            }
        }
    }
}

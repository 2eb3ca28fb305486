/*
 * Holds one name/value pair, together with nested constants for known field names and values. It
 * also has a factory that turns a biometric kind into an AuthType pair.
 */
using ElteVex.Enums;

namespace EvroMex.MessagesSend
{
    /// <summary>
    /// A single name/value pair sent in the repeating group of a NorsavanApp message.
    /// </summary>
    public class NorsavanAppField
    {
        public static class Fields
        {
            public const string AuthType = "AuthType";
            public const string KidEtf = "FldEtfkidAnswer";
        }

        public static class FieldsValue
        {
            public const string TrueShort = "T";
        }
        public string AppFldName { get; set; }

        public string AppFldValue { get; set; }

        /// <summary>
        /// Valid when either the name or the value is non-empty, so a pair that has only one of the
        /// two still counts as valid.
        /// </summary>
        public bool IsValid { get { return !string.IsNullOrEmpty(AppFldName) || !string.IsNullOrEmpty(AppFldValue); } }

        public static NorsavanAppField Create(BiometricAuthenticationType BiometricType)
        {
            return new NorsavanAppField() { AppFldName = Fields.AuthType, AppFldValue = BiometricType.ToMessage().ToString() };
        }
    }
}

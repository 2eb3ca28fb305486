/*
 * Reads configuration answers of type "U32" as key/value pairs: a key code remembers the key name,
 * and the next value code sets the matching flag in PermissionData. Three known keys map to the
 * foreign-order flag and the two quotation flags; other keys are ignored. Process passes the
 * result to MessageProcessor.OnNorsavanConfig when a processor is set.
 */
using static EvroMex.TallelioDataParser;
using System;

namespace EvroMex.MessagesReceived
{
    public class NorsavanConfig : Answer
    {
        public class UsersPermissionData
        {
            public bool ForeignOrderAllowed { get; set; }
            public bool CboeQuotesAllowed { get; set; }
            public bool CboeQuotesEnabled { get; set; }
        }
    
        static readonly string ForeignOrder = "BMTOrderForeign";
        static readonly string QuotationsForeignAllowed = "BMTQuotationsForeignAllowed";
        static readonly string QuotationsForeign = "BMTQuotationsForeign";

        /// <summary>
        /// Key from the latest 10712 field. It stays set, so a later 10714 that arrives without a
        /// new key updates the same flag again.
        /// </summary>
        string _lastKeyValue;

        public UsersPermissionData PermissionData { get; } = new UsersPermissionData();

        public RequestId UserRequestId { get; private set; }

        public string NorsavanConfigRequestType { get; private set; }

        public NorsavanConfig() : base("U32")
        {
        }

        protected override bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case 923:
                    UserRequestId = new RequestId(value);
                    return true;

                case 10706:
                    NorsavanConfigRequestType = value;
                    return true;

                case 10712:
                    _lastKeyValue = value;
                    return true;

                case 10714:
                    if (!String.IsNullOrEmpty(_lastKeyValue))
                    {
                        // The comparison is ordinal and case-sensitive: "true" gives true, while
                        // "True" or "1" give false.
                        bool valueBool = String.Equals(value, "true");
                        if (_lastKeyValue.Equals(QuotationsForeignAllowed))
                        {
                            PermissionData.CboeQuotesAllowed = valueBool;
                            return true;
                        }

                        if (_lastKeyValue.Equals(QuotationsForeign))
                        {
                            PermissionData.CboeQuotesEnabled = valueBool;
                            return true;
                        }

                        if (_lastKeyValue.Equals(ForeignOrder))
                        {
                            PermissionData.ForeignOrderAllowed = valueBool;
                            return true;
                        }
                    }
                    // Reached when no key has been seen yet or the key is unknown; the value is
                    // dropped.
                    break;
            }

            return false;
        }

        internal override void Process()
        {
            MessageProcessor?.OnNorsavanConfig(this);
        }
    }
}

/*
 * Maps the numbered fields of a "U13" message onto typed properties, one field per
 * ParseSpecificField call, then hands the finished object to MessageProcessor.OnFinancialHistory
 * through Process. The paging fields (911, 912, 10572) are internal, while the operation data is
 * public. A field that never arrives keeps its default: null for the nullable members and 0 for
 * NorsavanDocId.
 */
using Welralin.CommonUi.DataObjects;
using System;

namespace EvroMex.MessagesReceived
{
    /// <summary>
    /// Parsed form of the "U13" message, one operation per message; pages are tracked by the paging
    /// fields.
    /// </summary>
    public class FinancialHistoryResponse : Answer
    {
        public RequestId UserRequestId { get; private set; }

        public string AccountNumber { get; private set; }

        public OperationType OperationType { get; private set; }

        public DateTime? OperationDate { get; private set; }

        public string NorsavanOperationDescription { get; private set; }

        public string NorsavanOperationDetails { get; private set; }

        public double? OperationValue { get; private set; }

        public int NorsavanDocId { get; private set; }

        /// <summary>
        /// Stays false unless field 10572 is parsed.
        /// </summary>
        internal bool ReceiveAllPages { get; private set; }

        /// <summary>
        /// Null when field 911 is absent, which is distinct from a count of zero.
        /// </summary>
        internal int? TotalNumberReports { get; private set; }

        internal bool? LastRptRequested { get; private set; }

        public Currency QuoteCurrency { get; private set; }

        /// <summary>
        /// The base type receives the message type "U13".
        /// </summary>
        public FinancialHistoryResponse() : base("U13")
        {
        }

        /// <summary>
        /// Compares the displayed content only: date, type, value, description and details.
        /// Account, document id and currency are ignored, so two operations differing only there
        /// count as the same. It throws when obj is null.
        /// </summary>
        public bool IsSameData(FinancialHistoryResponse obj)
        {
            // Lifted == on the nullable date and value is true when both are null and false when
            // only one is; static Equals also treats two null operation types as equal.
            return obj.OperationDate == OperationDate && Equals(obj.OperationType, OperationType) &&
                   obj.OperationValue == OperationValue && obj.NorsavanOperationDescription == NorsavanOperationDescription
                    && obj.NorsavanOperationDetails == NorsavanOperationDetails;
        }

        /// <summary>
        /// Returns true when the code is one this message stores and false for any other code. A
        /// repeated code overwrites the earlier value.
        /// </summary>
        protected override bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case 1:
                    AccountNumber = value;
                    break;

                case 911:
                    // int.Parse throws on empty or non-numeric text.
                    TotalNumberReports = int.Parse(value);
                    break;

                case 912:
                    LastRptRequested = FixValueParser.ParseBool(value);
                    break;

                case 923:
                    UserRequestId = new RequestId(value);
                    break;

                case 10542:
                    OperationType = OperationType.FromString(value);
                    break;

                case 10543:
                    OperationDate = FixValueParser.ParseDate(value);
                    break;

                case 10545:
                    NorsavanOperationDescription = value;
                    break;

                case 10546:
                    OperationValue = FixValueParser.ParseDouble(value);
                    break;

                // int.Parse throws on a missing or non-numeric document id.
                case 10547:
                    NorsavanDocId = int.Parse(value);
                    break;

                case 10572:
                    ReceiveAllPages = FixValueParser.ParseBool(value);
                    break;

                case 10597:
                    NorsavanOperationDetails = value;
                    break;

                // The case's position in the switch has no effect on matching.
                case 15:
                    QuoteCurrency = Currency.FromCurrencyString(value);
                    break;

                default:
                    return false;
            }

            return true;
        }

        internal override void Process()
        {
            // Passes the whole parsed object, so the handler sees every field set so far.
            MessageProcessor.OnFinancialHistory(this);
        }
    }
}

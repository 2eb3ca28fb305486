/*
 * Reads transfer data for one account: free funds, owner, overdue count and total, quote currency,
 * and a list of bank accounts. ParseSpecificField stores account-level fields itself and passes
 * each per-account field to the most recently added BankAccount. Fields for an account must
 * therefore arrive after that account's 10523. Process forwards the result to
 * MessageProcessor.OnTransferDataResponse.
 */
using Welralin.CommonUi.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvroMex.MessagesReceived
{
    public class TransferDataResponse : Answer
    {
        public string AccountNumber { get; private set; }

        public double? NorsavanTrnansferFreeFunds { get; private set; }

        public string NorsavanTransferAccountOwner { get; private set; }

        public double? NorsavanTransferOverdueTotalAmount { get; private set; }

        public int NorsavanTransferOverdueCount { get; private set; }

        public double NorsavanTransferOverdueAmount { get; private set; }

        public DateTime NorsavanTransferOverdueDate { get; private set; }

        public string NorsavanTransferOverdueDesc { get; private set; }

        public RequestId UserRequestId { get; private set; }

        public Currency QuoteCurrency { get; private set; }

        public List<BankAccount> BankAccounts { get; private set; }

        public TransferDataResponse()
            : base("U2")
        {
        }

        protected override bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case 1:
                    AccountNumber = value;
                    break;

                // User request id
                case 923:
                    UserRequestId = new RequestId(value);
                    break;

                case 10520:
                    NorsavanTrnansferFreeFunds = FixValueParser.ParseDouble(value);
                    break;

                // Uses the announced count only as the list's capacity; it does not limit how many
                // accounts are added. This field must precede any 10523, since BankAccounts is
                // null until then.
                case 10522:
                    BankAccounts = new List<BankAccount>(int.Parse(value));
                    break;

                // Each 10523 opens a new account, which the following per-account fields fill.
                case 10523:
                    BankAccounts.Add(new BankAccount(value));
                    break;

                // Per-account field, forwarded with its code to the last account. Before any
                // 10523, Last() throws on the empty list; the same holds for 10527, 10529, 10591
                // and 10593.
                case 10525:
                    BankAccounts.Last().ParseSpecificField(code, value);
                    break;

                case 10527:
                    BankAccounts.Last().ParseSpecificField(code, value);
                    break;

                case 10529:
                    BankAccounts.Last().ParseSpecificField(code, value);
                    break;

                // int.Parse throws on a non-numeric count.
                case 10530:
                    NorsavanTransferOverdueCount = int.Parse(value);
                    break;

                case 10561:
                    NorsavanTransferOverdueTotalAmount = FixValueParser.ParseDouble(value);
                    break;

                case 10589:
                    NorsavanTransferAccountOwner = value;
                    break;

                case 10591:
                    BankAccounts.Last().ParseSpecificField(code, value);
                    break;

                case 10593:
                    BankAccounts.Last().ParseSpecificField(code, value);
                    break;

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
            MessageProcessor.OnTransferDataResponse(this);
        }
    }
}

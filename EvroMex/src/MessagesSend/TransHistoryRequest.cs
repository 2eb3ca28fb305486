/*
 * Requests one page of transaction history for an account as message type "U33" and collects the
 * transaction reports that come back. Filters such as dates, order id, side, Isin, market and
 * currencies are written only when set, while the page number is always written. OnExecutionReport
 * gathers transaction reports and hands the batch to TransHistoryHandler when a report is marked
 * as the last one requested. StopProcess, set on rejects or when all pages have arrived, then
 * controls removal after processing. Failures clear the collected list.
 */
using System;
using System.Collections.Generic;
using ElteVex.Utils;
using EvroMex.MessagesReceived;
using Welralin.CommonUi.DataObjects;
using ElteVex;
using ElteVex.Enums;

namespace EvroMex.MessagesSend
{
    public class TransHistoryRequest : Request
    {
        internal override bool NeedConfirmation
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Follows StopProcess, which is set only by a reject or when the final report says all
        /// pages have arrived.
        /// </summary>
        internal override bool CanRemoveAfterProcess
        {
            get
            {
                return StopProcess;
            }
        }

        internal override bool CanProcessAfterReconnect
        {
            get
            {
                return true;
            }
        }
        protected override bool RequireRequestId
        {
            get
            {
                return true;
            }
        }
        protected override NormetorOrderId NormetorId
        {
            get { return OrderId; }
        }

        private RequestId UserRequestId { get; set; }
        public string AccountNumber { get; private set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
        public NormetorOrderId OrderId { get; set; }
        public OrderSide OrderSide { get; set; }
        public string Isin { get; set; }
        public Market Market { get; set; }
        public Currency QuoteCurrency { get; set; }
        public Currency SettlementCurrency { get; set; }
        public int NorsavanPageNumber { get; private set; }
        public int? NorsavanPageRowNumber { get; set; }
        public bool StopProcess { get; set; }

        public event EventHandler<TransHistoryEventArgs> TransHistoryHandler;

        public override RequestId RequestId
        {
            get
            {
                return UserRequestId;
            }
            protected set
            {
                UserRequestId = value;
            }
        }

        private List<OrderExecutionReport> _transactions = new List<OrderExecutionReport>();

        /// <summary>
        /// The account and page number are fixed at construction and have private setters, so each
        /// page needs its own request.
        /// </summary>
        public TransHistoryRequest(string accountNumber, int norsavanPageNumber) : base("U33")
        {
            this.AccountNumber = accountNumber;
            this.NorsavanPageNumber = norsavanPageNumber;
        }

        /// <summary>
        /// Clears reports gathered before an unsent request is sent again, so a resend starts from
        /// an empty list.
        /// </summary>
        public override void OnBeforSendUnsentRequest()
        {
            if(_transactions.Count > 0)
            {
                _transactions.Clear();
            }
        }

        protected override void CreateFixMessageBody()
        {
            AddFixValue(923, UserRequestId);
            AddFixValue(1, AccountNumber);
            if (StartDate.HasValue)
                AddFixValue(10604, PrepareFixDate(StartDate.Value));
            if (EndDate.HasValue)
                AddFixValue(10605, PrepareFixDate(EndDate.Value));
            if (OrderId != null)
                AddFixValue(37, OrderId);
            if (OrderSide != null)
                AddFixValue(54, OrderSide.ValueToString());
            if (!String.IsNullOrWhiteSpace(Isin))
            {
                AddFixValue(48, Isin);
                // Tag 22 is written together with tag 48 only when an Isin is given.
                AddFixValue(22, "4");
            }
            // Market and currencies are written only when non-null and IsValid. A null value falls
            // to false through the ?? operator.
            if(Market?.IsValid ?? false)
                AddFixValue(10717, Market);
            if (QuoteCurrency?.IsValid ?? false)
                AddFixValue(15, QuoteCurrency);
            if (SettlementCurrency?.IsValid ?? false)
                AddFixValue(120, SettlementCurrency);
            AddFixValue(10541, NorsavanPageNumber);
            // A row count of zero or less is treated as absent and is not sent.
            if (NorsavanPageRowNumber.HasValue)
            {
                if (NorsavanPageRowNumber.Value > 0)
                    AddFixValue(10533, NorsavanPageRowNumber.Value);
            }            
        }

        internal override void OnDisconnect()
        {
            // Partial results are dropped before the handler learns of the failure. The same
            // happens for connection errors and missing responses.
            _transactions.Clear();
            OnDisconnect(TransHistoryHandler);
        }

        internal override void OnConnectionError()
        {
            _transactions.Clear();
            OnConnectionError(TransHistoryHandler);
        }
        protected override void OnLackResponse()
        {
            _transactions.Clear();
            OnLackResponse(TransHistoryHandler);
        }

        internal override void OnRejectMessage(MessageReject messageReject)
        {
            TransHistoryHandler?.Invoke(this, new TransHistoryEventArgs { MessageReject = messageReject });
            StopProcess = true;
        }

        internal override void OnBusinessMessageReject(BusinessMessageReject businessMessageReject)
        {
            TransHistoryHandler?.Invoke(this, new TransHistoryEventArgs { BusinessMessageReject = businessMessageReject });
            StopProcess = true;
        }

        internal override void OnExecutionReport(TallelioClient tallelioClient, OrderExecutionReport executionReport)
        {
            // Once a reject or a complete history has set StopProcess, later reports are ignored.
            if (StopProcess) // wymagane
                return;

            // This check runs before the transaction filter, so even a non-transaction report
            // without the flag throws.
            if (executionReport.LastRptRequested == null)  //powinno być zawsze zdefiniowane - wymagane
                throw new ArgumentException("Nieporawna wartosć LastRptRequested");

            if (!executionReport.IsTransactionReport())
                return;

            _transactions.Add(executionReport);

            // For example, reports A and B arrive with LastRptRequested false and C arrives with
            // true, so all three reach the handler in one list. If C also has ReceiveAllPages,
            // StopProcess is set; otherwise it stays false.
            if (executionReport.LastRptRequested.Value)
            {
                if (executionReport.ReceiveAllPages)
                {
                    TransHistoryHandler?.Invoke(this, new TransHistoryEventArgs { Transactions = _transactions, ReceiveAllOrders = true });
                    StopProcess = true;
                }
                else
                {
                    TransHistoryHandler?.Invoke(this, new TransHistoryEventArgs { Transactions = _transactions, ReceiveAllOrders = false });
                }
                // A new list is assigned rather than the old one cleared, so the list already
                // handed to the handler keeps its contents.
                _transactions = new List<OrderExecutionReport>();
            }
        }
    }
}

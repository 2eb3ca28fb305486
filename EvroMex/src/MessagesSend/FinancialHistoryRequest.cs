/*
 * Requests a paged U11 history of financial operations for an account and reassembles the streamed
 * replies into batches. Each FinancialHistoryResponse is appended to _financialHistory until one
 * arrives with LastRptRequested true. That batch is then raised on FinancialHistoryHandler with
 * its ReceiveAllPages flag, and a fresh list starts. StopProcess works as a latch: once a reject,
 * disconnect or connection error sets it, later responses are ignored and CanRemoveAfterProcess
 * reports true.
 */
using System;
using System.Collections.Generic;
using EvroMex.MessagesReceived;
using Welralin.CommonUi.DataObjects;

namespace EvroMex.MessagesSend
{
    /// <summary>
    /// U11 – 3.21.
    /// </summary>
    public class FinancialHistoryRequest : Request
    {
        private RequestId UserRequestId;
        
        /// <summary>
        /// Wymagane: Numer Klienta w postaci string
        /// </summary>
        public String AccountNumber;

        /// <summary>
        /// Wymagane: Datę początkowe z jakiego zbierane będą dane
        /// </summary>
        public DateTime StartDate;
        
        /// <summary>
        /// Wymagane: Data końcowe dla listingu. Przyjmowane wartości powinny być mniejsze niż bieżąca data dnia dla którego ma być wykonywany listing.
        /// </summary>
        public DateTime EndDate;
        
        /// <summary>
        /// Opcjonalne: Numeryczny typ sortowania. Sortowanie po dacie w dobie; 1 – malejąco; 2 – rosnąco. default = 1
        /// </summary>
        public NorsavanSortOrder NorsavanSortOrder;
        
        /// <summary>
        /// Opcjonalne: Numeryczny typ operacji: 0 – wszystkie 1 – kupno 2 – sprzedaż 7 – doliczenie odsetek 9 – opłata transakcyjna 10 – prowizja maklerska 11 – opłata pobierana przez Warszawską Giełdę Towarową (WGT)  12 – opłata transakcyjna NORSAVAN 14 – opłaty płacone za dostęp do zewnętrznych systemów handlowych 15 – opłaty za dostęp do zewnętrznych powiadomień 16 – opłaty wynikające z działań podatkowych 17 – podatek od transakcji na zagranicznych rynkach 18 – inne operacje.
        /// </summary>
        public OperationType OperationType;
        
        /// <summary>
        /// Wymagane: Waluta w jakiej przesyłane będą wszystkie operacje. Wszystkie wyniki przyjmują wartość z NORSAVAN_val_deposit_ccy.
        /// </summary>
        public Currency QuoteCurrency;
        
        /// <summary>
        /// Przesyłana jest w wyniku numer strony zestawu transakcji.
        /// </summary>
        public int NorsavanPageNumber;
        
        /// <summary>
        /// Liczba rekordów w paczce. Demon wyznacza stałą liczbę wierszy dla jednej strony #define LIST_FINANCIAL_PAGE_ROWS 20.
        /// </summary>
        public int NorsavanPageRowNumber;
        
        /// <summary>
        /// Przerwij zwracanie wyników dla dostarczonych zleceń
        /// </summary>
        public bool StopProcess;

        public event EventHandler<FinancialHistoryEventArgs> FinancialHistoryHandler;

        protected override bool RequireRequestId
        {
            get { return true; }
        }

        public override RequestId RequestId
        {
            get { return UserRequestId; }
            protected set { UserRequestId = value; }
        }

        internal override bool NeedConfirmation
        {
            get { return true; }
        }

        /// <summary>
        /// Mirrors StopProcess, so the request counts as removable only once it has been stopped.
        /// </summary>
        internal override bool CanRemoveAfterProcess
        {
            get
            {
                return StopProcess;
            }
        }

        /// <summary>
        /// Buffer for the batch currently being received.
        /// </summary>
        private List<FinancialHistoryResponse> _financialHistory = new List<FinancialHistoryResponse>();

        public FinancialHistoryRequest()
            : base("U11")
        {
            // Default sort is by date; OperationType and QuoteCurrency stay unset unless the
            // caller assigns them.
            NorsavanSortOrder = NorsavanSortOrder.NorsavanSortOrderValue.Date;
        }

        protected override void CreateFixMessageBody()
        {
            AddFixValue(923, UserRequestId);
            AddFixValue(Fix.Account, AccountNumber);            
            AddFixValue(10604, PrepareFixDate(StartDate));
            AddFixValue(10605, PrepareFixDate(EndDate));            
            // Sort order and operation type are always written; the currency is written only when
            // set.
            AddFixValue(10539, NorsavanSortOrder.ValueToString());            
            AddFixValue(10542, OperationType.ValueToString());

            if (QuoteCurrency != null)
                AddFixValue(Fix.Currency, QuoteCurrency.ValueDesc);

            // The page number is always sent, including 0; tag 10533 is added only for a positive
            // row count, so 0 or a negative value omits it.
            AddFixValue(10541, NorsavanPageNumber);
            if (NorsavanPageRowNumber > 0)
                AddFixValue(10533, NorsavanPageRowNumber);
        }

        internal override void OnDisconnect()
        {
            // Drops any partly received batch, reports the disconnect, then latches StopProcess so
            // that late responses are ignored.
            _financialHistory.Clear();
            OnDisconnect(FinancialHistoryHandler);
            StopProcess = true;
        }

        internal override void OnConnectionError()
        {
            // Same sequence as a disconnect: clear the batch, notify, then latch.
            _financialHistory.Clear();
            OnConnectionError(FinancialHistoryHandler);
            StopProcess = true;
        }

        protected override void OnLackResponse()
        {
            // Only notifies; unlike a disconnect or connection error, it neither clears the batch
            // nor sets StopProcess.
            OnLackResponse(FinancialHistoryHandler);
        }

        internal override void OnRejectMessage(MessagesReceived.MessageReject messageReject)
        {
            if (FinancialHistoryHandler != null)
                FinancialHistoryHandler(this, new FinancialHistoryEventArgs() { MessageReject = messageReject });

            // The latch is set after the event; responses that arrive afterwards are ignored.
            StopProcess = true;
        }

        internal override void OnBusinessMessageReject(MessagesReceived.BusinessMessageReject businessMessageReject)
        {
            if (FinancialHistoryHandler != null)
                FinancialHistoryHandler(this, new FinancialHistoryEventArgs() { BusinessMessageReject = businessMessageReject });

            StopProcess = true;
        }

        internal override void OnFinancialHistory(TallelioClient tallelioClient, FinancialHistoryResponse financialHistoryResponse)
        {
            // Everything that arrives after the request has been stopped is ignored.
            if (StopProcess)
                return;

            // A response without LastRptRequested throws instead of being buffered.
            if (!financialHistoryResponse.LastRptRequested.HasValue)
                throw new ArgumentException("Nieporawna wartosć LastRptRequested");

            _financialHistory.Add(financialHistoryResponse);

            // End of a batch. For example, three responses flagged false, false, true produce one
            // event carrying all three. ReceiveAllPages is passed on as ReceiveAllOrders.
            if (financialHistoryResponse.LastRptRequested.Value)
            {
                if (FinancialHistoryHandler != null)
                    FinancialHistoryHandler(this, new FinancialHistoryEventArgs() { FinancialHistory = _financialHistory, ReceiveAllOrders = financialHistoryResponse.ReceiveAllPages});

                // A new list instead of Clear, because the old list object now belongs to the
                // event args already handed to subscribers.
                _financialHistory = new List<FinancialHistoryResponse>();
            }
        }
    }
}

/*
 * Requests a paged U9 order-history listing and turns the execution reports that come back into
 * Order objects, delivered in batches. The dates, market, sort order, date type and page number
 * are always sent; every other filter is written only when set. Reports accumulate in
 * _historicalOrders until one has LastRptRequested true. That batch is then raised on
 * OrderHistoryHandler and a fresh list starts; if the same report also says ReceiveAllPages, the
 * request latches StopProcess. Rejects set the same latch, after which further reports are ignored
 * and CanRemoveAfterProcess returns true.
 */
using System;
using System.Collections.Generic;
using EvroMex.MessagesReceived;
using ElteVex.Enums;
using ElteVex.EnumTools;
using Welralin.CommonUi.DataObjects;

namespace EvroMex.MessagesSend
{
    public class OrderHistory : Request
    {
        private RequestId UserRequestId;
        
        /// <summary>
        /// Wymagane: Numer Klienta w postaci string
        /// </summary>
        public String AccountNumber;

        /// <summary>
        /// Opcjonalne: Status: ENUM: null | 0-Pending | 1-Partially filled | 2-Filled | 4-Canceled | 5-Replaced | 6-Pending Cancel | 8-Rejected | 10-Pending new |
        /// <para>12-Expired | 13-Cannot process  | 14-Not confirm | 15-Cannot execute | 20-Settled | 30-Cleared | 31-Cleared Partial | 32-Cleared Partially Settled |
        /// </para>
        /// <para>34-Suspended Settlement | 35-Partially Settled | 49-Recall</para>
        /// </summary>
        public OrderStatus OrderStatus;
        
        
        /// <summary>
        /// Opcjonalne: NorsavanOrdStatus: ENUM: null | 0-NorsavanOrdStatusPending | 1-NorsavanOrdStatus_Canceled | 2-NorsavanOrdStatusExpired | 3-NorsavanOrdStatusExecutedPartially | 4-NorsavanOrdStatusExecuted 
        /// | 5-NorsavanOrdStatus_Recalled | 6-NorsavanOrdStatus_Settling_Partially | 7-NorsavanOrdStatusCleared_Partially | 8-NorsavanOrdStatusCleared | 9-NorsavanOrdStatusSettled | 
        /// 13-NorsavanOrdStatus_Cannot_Process | 15-NorsavanOrdStatusArchive
        /// </summary>
        public NorsavanOrdStatus NorsavanOrdStatus;
        
        /// <summary>
        /// Opcjonalne: Strona OrderSide: ENUM: null | 1-Buy | 2-Sell
        /// </summary>
        public ElteVex.Enums.OrderSide OrderSide;
        
        /// <summary>
        /// Datę początkowe z jakiego mają być wylistowane zlecenia.
        /// </summary>
        public DateTime StartDate;
        
        /// <summary>
        /// Datę końcowe dla listingu. Przyjmowane wartości powinny być mniejsze niż bieżąca wartość datę dnia dla którego będzie przeprowadzony listing.
        /// </summary>
        public DateTime EndDate;
        
        /// <summary>
        /// Opcjonalna lista wybranych list. Aby „wszystkie” listy ustaw tutaj zero ✩.
        /// </summary>
        public MarketId MarketId;
        
        
        /// <summary>
        /// Opcjonalnie  12 znaków litero-cyfrowy
        /// </summary>
        public String Isin;
        
        /// <summary>
        /// Opcjonalne : Numer strony wynikowej wymaganej.
        /// </summary>
        public Int32 NorsavanPageNumber;
        
        /// <summary>
        /// Opcjonalne: Maksymalna liczba rekordów w przesyłanej paczce wyników. Demon wyznacza stałą liczbę wierszy dla jednej strony #define LIST_ORDERS_PAGE_ROWS 20 .
        /// </summary>
        public Int32 NorsavanPageRowNumber;
        
        /// <summary>
        /// ✲Wymagane: Kod rynku notowań, ustawiaj null aby pobrać wszystko
        /// </summary>
        public String NorsavanExchangeShortName;

        public Currency QuoteCurrency;
        
        public Currency SettlementCurrency;

        /// <summary>
        /// Wymagane: Posortowanie listy: 1-Symbol 2-Data malejąco 3-Data rosnąco 4-Symbol i data malejąco 5-Symbol i data rosnąco. default-Date
        /// </summary>
        private NorsavanSortOrder NorsavanSortOrder;
        /// <summary>
        /// Opcjonalne : Pole wg którego filtrowane będą zlecenia. Zlecenia mają ustawialny status lista, data ostatniej modyfikacji statusu, czyli na początku filtrujemy wg statusu w
        /// NorsavanOrd_Status. Następnie przy dodatkowych założeniach dla daty statusu zlecenia lub daty ważności zlecenia wykonujemy parametryzacje ew. filtra. Default-value
        /// </summary>
        private NorsavanDateType NorsavanDateType;
        

        /// <summary>
        /// Przerwij zwracanie wyników dla dostarczonych zleceń
        /// </summary>
        public bool StopProcess;

        public event EventHandler<OrderHistoryEventArgs> OrderHistoryHandler;

        /// <summary>
        /// True for this read-only listing, as for the other query requests.
        /// </summary>
        internal override bool CanProcessAfterReconnect
        {
            get { return true; }
        }

        protected override bool RequireRequestId
        {
            get { return true; }
        }

        internal override bool NeedConfirmation
        {
            get { return true; }
        }

        public override RequestId RequestId
        {
            get { return UserRequestId; }
            protected set { UserRequestId = value; }
        }

        /// <summary>
        /// Becomes true once StopProcess has been latched, either by completion or by a reject.
        /// </summary>
        internal override bool CanRemoveAfterProcess
        {
            get
            {
                return StopProcess;
            }
        }

        /// <summary>
        /// Factory for the archive view: archive order status with the session date type. All other
        /// fields keep the constructor defaults, and the account and dates are left for the caller
        /// to fill.
        /// </summary>
        public static OrderHistory GetArchiveOrderHistoryRequest()
        {
            return new OrderHistory() { NorsavanOrdStatus = NorsavanOrdStatus.NorsavanOrdStatusValue.Archive, NorsavanDateType = NorsavanDateType.NorsavanDateTypeValue.Session };
        }

        /// <summary>
        /// The batch of orders currently being built from reports; it is handed to subscribers
        /// whole and then replaced.
        /// </summary>
        private List<Order> _historicalOrders = new List<Order>();

        public OrderHistory()
            : base("U9")
        {
            // Defaults: sort by date, date type Disposition, all markets. NorsavanSortOrder and
            // NorsavanDateType are private, so only this constructor and
            // GetArchiveOrderHistoryRequest set them.
            NorsavanSortOrder = NorsavanSortOrder.NorsavanSortOrderValue.Date;
            NorsavanDateType = NorsavanDateType.NorsavanDateTypeValue.Disposition;
            MarketId = MarketId.MarketIdValue.All;
        }

        protected override void CreateFixMessageBody()
        {
            AddFixValue(923, UserRequestId);
            AddFixValue(Fix.Account, AccountNumber);

            // The order status, Norsavan status and side filters are each written only when
            // assigned.
            if (OrderStatus != null)
                AddFixValue(Fix.OrdStatus, OrderStatus.ValueToString());

            if (NorsavanOrdStatus != null)
                AddFixValue(10715, NorsavanOrdStatus.ValueToString());

            if (OrderSide != null)
                AddFixValue(Fix.Side, OrderSide.ValueToString());

            AddFixValue(10604, PrepareFixDate(StartDate));
            AddFixValue(10605, PrepareFixDate(EndDate));

            // Always sent; the constructor's All default applies when the caller leaves it alone.
            AddFixValue(30, MarketId.ValueToString());

            // The exchange code is sent when not null or empty; unlike the Isin check below, a
            // whitespace-only value still counts here.
            if (!String.IsNullOrEmpty(NorsavanExchangeShortName))
                AddFixValue(10717, NorsavanExchangeShortName);

            // An Isin adds both the security id and the source "4".
            if(!String.IsNullOrWhiteSpace(Isin))
            {
                AddFixValue(Fix.SecurityID, Isin);
                AddFixValue(Fix.SecurityIDSource, "4");
            }

            if (QuoteCurrency != null)
                AddFixValue(Fix.Currency, QuoteCurrency.ValueDesc);

            if (SettlementCurrency != null)
                AddFixValue(Fix.SettlCurrency, SettlementCurrency.ValueDesc);

            AddFixValue(10539, NorsavanSortOrder.ValueToString());

            AddFixValue(10540, NorsavanDateType.ValueToString());

            // The page number always goes out, even 0; the row count only when positive.
            AddFixValue(10541, NorsavanPageNumber);
            if (NorsavanPageRowNumber > 0)
                AddFixValue(10533, NorsavanPageRowNumber);
        }

        internal override void OnDisconnect()
        {
            // Discards the partial batch before notifying, so a later batch does not begin with
            // reports received before the disconnect.
            ClearData();

            OnDisconnect(OrderHistoryHandler);
        }

        internal override void OnConnectionError()
        {
            ClearData();

            OnConnectionError(OrderHistoryHandler);
        }

        protected override void OnLackResponse()
        {
            // Also cleared when no response comes; none of these three paths sets StopProcess, so
            // reports that still arrive start a new batch.
            ClearData();

            OnLackResponse(OrderHistoryHandler);
        }

        internal override void OnRejectMessage(MessagesReceived.MessageReject messageReject)
        {
            if (OrderHistoryHandler != null)
                OrderHistoryHandler(this, new OrderHistoryEventArgs() { MessageReject = messageReject });

            // The latch is set after notifying; later reports return early.
            StopProcess = true;
        }

        internal override void OnBusinessMessageReject(MessagesReceived.BusinessMessageReject businessMessageReject)
        {
            if (OrderHistoryHandler != null)
                OrderHistoryHandler(this, new OrderHistoryEventArgs() { BusinessMessageReject = businessMessageReject });

            StopProcess = true;
        }

        internal override void OnExecutionReport(TallelioClient tallelioClient, MessagesReceived.OrderExecutionReport executionReport)
        {
            // Nothing is collected once the request has been stopped.
            if (StopProcess)
                return;

            // A report without LastRptRequested throws before any order is built.
            if (!executionReport.LastRptRequested.HasValue)
                throw new ArgumentException("Nieporawna wartosć LastRptRequested");

            // Each report becomes a new Order filled by Update; the report itself is not kept.
            Order order = new Order();
            order.Update(executionReport);

            _historicalOrders.Add(order);

            if (executionReport.LastRptRequested.Value)
            {
                // The last page is delivered with ReceiveAllOrders true and stops the request; any
                // other batch end goes out with false and the request keeps accepting reports. For
                // example, a batch of 20 orders and then a batch of 5 whose last report carries
                // ReceiveAllPages give two events, flagged false and then true.
                if (executionReport.ReceiveAllPages)
                {
                    if(OrderHistoryHandler!=null)
                        OrderHistoryHandler(this, new OrderHistoryEventArgs() { HistoryOrders = _historicalOrders,ReceiveAllOrders = true });

                    StopProcess = true;
                }
                else
                {
                    if (OrderHistoryHandler != null)
                        OrderHistoryHandler(this, new OrderHistoryEventArgs() { HistoryOrders = _historicalOrders,ReceiveAllOrders = false});
                }

                // A new list instead of Clear, because the previous one now sits in the delivered
                // event args.
                _historicalOrders = new List<Order>();
            }
        }

        /// <summary>
        /// Empties the buffer in place; it is called only from the disconnect, connection-error and
        /// missing-response paths.
        /// </summary>
        private void ClearData()
        {
            _historicalOrders.Clear();
        }
    }
}

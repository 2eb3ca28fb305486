/*
 * Wraps one order as bindable shared values and strings that the UI reads, and refreshes them from
 * the order and its symbol. An owner implementing IOrderActivityChangedProcessor constructs the
 * item and calls Added and Removed as views attach it. It calls UpdateSymbol to resolve the symbol
 * and UpdateSymbolProperties when precision arrives. UpdateValues rebuilds the price, quantity,
 * status, date and currency fields, and runs again on each order status event. Expanding the item
 * sends one transaction history request; the reply and later execution reports fill a list of at
 * most six reports, of which up to five are shown, newest first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvroMex;
using EvroMex.Accounts;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using Welralin.FenveTec.Controllers;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using static Welralin.CommonUi.Views.UiDispositionAndContent;
using ElteVex;
using ElteVex.Enums;
using ElteVex.Provider;
using static ElteVex.Provider.AvailableProviders;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Bindings;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Side = Welralin.CommonUi.Views.UiDispositionAndContent.Side;

namespace Welralin.FenveTec.DataObjects
   {
   public class OrderItem
      {
      #region IOrderActivityChangedProcessor
      /// <summary>
      /// Callbacks to the owner: an activity change detected after a status update, subscribe when
      /// a symbol is resolved, unsubscribe when the last Removed runs, and a request for more
      /// transactions.
      /// </summary>
      public interface IOrderActivityChangedProcessor
         {
         void OrderActivityChanged(OrderItem item);

         void OrderSymbolSubscribe(OrderItem item);
         void OrderSymbolUnsubscribe(OrderItem item);

         void OrderMoreTransaction(OrderItem item);
         }
      #endregion

      #region  OrderTransaction

      /// <summary>
      /// One displayed transaction row, holding the formatted execution time, price and quantity
      /// built in UpdateTransactions.
      /// </summary>
      public class OrderTransaction
         {
         public SharedString DateTime;
         public SharedString Price;
         public SharedString Qty;
         }

      #endregion

      #region   members constant

      /// <summary>
      /// Caps the shown transaction rows at five. Stored lists keep MaxTransCount + 1 = 6 reports,
      /// and a count above five marks that more exist.
      /// </summary>
      private const int                     MaxTransCount = 5;
      #endregion

      #region   members

      /// <summary>
      /// True when the order side is BUY; fixed at construction.
      /// </summary>
      public readonly bool                         OrderBuy;
      private readonly IOrderActivityChangedProcessor _processor;
      /// <summary>
      /// Set by RegisterContentSlider; page turns go through it, and its index is copied into
      /// SelectedPanel.
      /// </summary>
      private UiContentSlider                      _contentSlider;

      public readonly ItemsList<OrderTransaction>  TransactionsList = new ItemsList<OrderTransaction>();

      private readonly Order                       _orderObject;
      private Symbol                               _symbol;
      private SymbolProperties                     _properties;
      /// <summary>
      /// Number of Added calls not yet matched by Removed. The status handler is attached when it
      /// goes from 0 to 1 and detached when it returns to 0.
      /// </summary>
      private int                                  _orderCounter;
      /// <summary>
      /// Last currency choice passed to UpdateCurrencyValue. Later refreshes reuse it: status
      /// events, property updates and the cancel popup callback.
      /// </summary>
      private bool                                 _calcQuoteCurrency;
      /// <summary>
      /// Long-name preference, applied only when the market is IsFromGpw.
      /// </summary>
      private bool                                 _isSymbolLongName;

      /// <summary>
      /// Null until a valid history reply arrives; UpdateTransactions treats null as everything
      /// received.
      /// </summary>
      private bool?                                _transactionsAllReceived;

      public readonly SharedValue<bool>            Expanded              = new SharedValue<bool>();
      public readonly SharedValue<bool>            ShowTransWait         = new SharedValue<bool>();
      public readonly SharedValue<bool>            ShowNoTransaction     = new SharedValue<bool>();
      public readonly SharedValue<bool>            MoreTransactionsEnabled = new SharedValue<bool>();
      public readonly SharedValue<bool>            IsActive              = new SharedValue<bool>();
      public readonly SharedValue<bool>            DdmActive             = new SharedValue<bool>();
      public readonly SharedValue<bool>            Ddm                   = new SharedValue<bool>();
      public readonly SharedValue<bool>            IsSymbolOnStock       = new SharedValue<bool>();
      /// <summary>
      /// Starts true, so before any symbol update the long-name preference applies to the order's
      /// names.
      /// </summary>
      public readonly SharedValue<bool>            IsFromGpwMarket       = new SharedValue<bool>(true);
      public readonly SharedValue<bool>            IsTimeTo              = new SharedValue<bool>();
      public readonly SharedValue<bool>            CumQtyVisible         = new SharedValue<bool>();
      public readonly SharedValue<bool>            LimitActPegVisible    = new SharedValue<bool>();

      public readonly SharedString                 AssetName             = new SharedString();
      public readonly SharedString                 AssetLongName         = new SharedString();
      public readonly SharedString                 AssetMarket           = new SharedString();
      
      public readonly SharedString                 Status                = new SharedString();
      public readonly SharedString                 OrderQty              = new SharedString();
      public readonly SharedString                 OrderCumQty           = new SharedString();
      public readonly SharedString                 Limit                 = new SharedString();
      public readonly SharedString                 LimitActPeg           = new SharedString();
      public readonly SharedString                 ValueLabel            = new SharedString();
      public readonly SharedString                 ProvisionLabel        = new SharedString();
      public readonly SharedString                 Isin                  = new SharedString();
      public readonly SharedString                 SettlementCurrency    = new SharedString();
      public readonly SharedString                 ExchangeRate          = new SharedString();
      public readonly SharedString                 Value                 = new SharedString();
      public readonly SharedString                 Provision             = new SharedString();
      public readonly SharedString                 ShortValidity         = new SharedString();
      public readonly SharedString                 DateFrom              = new SharedString();
      public readonly SharedString                 DateTimeTo            = new SharedString();
      public readonly SharedString                 OrderDate             = new SharedString();
      public readonly SharedString                 OrderTime             = new SharedString();
      public readonly SharedString                 OrderId               = new SharedString();
      public readonly SharedString                 DdmType               = new SharedString();
      public readonly SharedString                 DdmOrderId            = new SharedString();

      public Order Order                                                                             { get { return _orderObject; }}
      public Symbol Symbol                                                                           { get { return _symbol; }}
      /// <summary>
      /// Index of the content slider's visible panel, refreshed after registration and after each
      /// page turn.
      /// </summary>
      public int    SelectedPanel                                                                    { get; set; }
      #endregion

      #region init

      /// <summary>
      /// Parameterless constructor for subclasses. It leaves the order and processor null, and
      /// several updates return early when _orderObject is null.
      /// </summary>
      protected OrderItem()
         {
         }

      /// <summary>
      /// Subscribes to Expanded so the first expansion fetches transaction history. The order's
      /// status events are not observed until Added.
      /// </summary>
      public OrderItem(Order order, IOrderActivityChangedProcessor processor)
         {
         Expanded.ValueChanged += OnExpandedVisibleChanged;

         _processor              = processor;
         _orderObject            = order;
         OrderBuy                = order.Side.Value == OrderSide.SideValue.BUY;
         }



      #endregion


      /// <summary>
      /// Resolves the symbol only once; later calls keep the first symbol found. A failed lookup
      /// leaves _symbol null, so the next call tries again.
      /// </summary>
      public void  UpdateSymbolIfNotInitialized(bool showSymbolLongName, ProviderBase provider)
      {
         if (_symbol == null)
            UpdateSymbol(showSymbolLongName, provider);
      }

      /// <summary>
      /// Looks up the symbol by ISIN and market, through the given provider or through the
      /// NomServiceProvider service when provider is null. A found symbol supplies the market and
      /// names and is subscribed through the processor; otherwise the names come from the order
      /// itself.
      /// </summary>
      public void UpdateSymbol(bool showSymbolLongName, ProviderBase provider)
          {
          if (_orderObject == null) return;

          _isSymbolLongName = showSymbolLongName;

          if (provider == null)
             _symbol = Services.Get<NomServiceProvider>().FindSymbolByMarketIsin(_orderObject.Market, _orderObject.Isin);
          else
             _symbol = provider.FindSymbolByIsinMarket(_orderObject.Isin, _orderObject.Market);

          if (_symbol != null)
             {
             UpdateSymbolInternal(true, false, _symbol.Market, _symbol.LongName, _symbol.ShortName);

             _processor?.OrderSymbolSubscribe(this);
             }
          else
             {
             // Both order names must be present. Otherwise the ISIN serves as both long and short
             // name, and disableMarket empties AssetMarket.
             if (string.IsNullOrEmpty(_orderObject.AssetLongName) || string.IsNullOrEmpty(_orderObject.AssetShortName))
                UpdateSymbolInternal(false, true, _orderObject.Market, _orderObject.Isin, _orderObject.Isin);
             else
                UpdateSymbolInternal(false, false, _orderObject.Market, _orderObject.AssetLongName, _orderObject.AssetShortName);
             }
          }

      /// <summary>
      /// Picks AssetName again without a new lookup, from the symbol's names when resolved. Without
      /// a symbol it uses the order's names, and only when both are non-empty. AssetLongName and
      /// AssetMarket are not touched.
      /// </summary>
      public void UpdateShowSymbolLongName(bool showSymbolLongName)
         {
         _isSymbolLongName = showSymbolLongName;

         if (_symbol != null)
            {
            AssetName.StringValue = IsFromGpwMarket.Value && showSymbolLongName ? _symbol.LongName : _symbol.ShortName;
            }
         else if (_orderObject != null)
            {
            if (!string.IsNullOrEmpty(_orderObject.AssetLongName) && !string.IsNullOrEmpty(_orderObject.AssetShortName))
               AssetName.StringValue = IsFromGpwMarket.Value && showSymbolLongName ? _orderObject.AssetLongName : _orderObject.AssetShortName;
            }
         }

      /// <summary>
      /// Labels and amounts follow either the quote or the settlement currency. Gross amount and
      /// commission (null counts as 0) are divided by ExchangeRate only when the quote currency is
      /// chosen and CanCalculateExchangeRate allows it. For example, gross 400 at rate 4 gives
      /// 100.00. A missing rate counts as 1, and a rate of 0 shows both amounts as 0.
      /// </summary>
      public void UpdateCurrencyValue(bool calcQuoteCurrency)
         {
         if (_orderObject == null) return;

         _calcQuoteCurrency = calcQuoteCurrency;

         Currency currency = _calcQuoteCurrency ? _orderObject.QuoteCurrency : _orderObject.SettlementCurrency;

         if (currency != null)
            {
            // With a currency, each label gets its description appended after a space; without
            // one, the label is the bare dictionary text, or empty if the entry is null.
            ValueLabel.StringValue                 = AppDictionary.Instance[":OrdersListValue"] + " "     + currency.ValueDesc; 
            ProvisionLabel.StringValue             = AppDictionary.Instance[":OrdersListCommision"] + " " + currency.ValueDesc;
            }
         else
            {
            ValueLabel.StringValue                 = AppDictionary.Instance[":OrdersListValue"] ?? "";
            ProvisionLabel.StringValue             = AppDictionary.Instance[":OrdersListCommision"] ?? "";
            }

         double transactionGrossValue              = _orderObject.GrossTradeAmt ?? 0;
         double transactionCommission              = _orderObject.Commission    ?? 0;

         if (_calcQuoteCurrency && CanCalculateExchangeRate())
            {
            double exchRate = _orderObject.ExchangeRate ?? 1;

            if (exchRate != 0)
               {
               transactionGrossValue              /= exchRate;
               transactionCommission              /= exchRate;
               }
            else
               {
               transactionGrossValue              = 0;
               transactionCommission              = 0;
               }
            }

         Value.StringValue                         = transactionGrossValue.FormatNumberWithSpaces(2);
         Provision.StringValue                     = transactionCommission.FormatNumberWithSpaces(2);
         }

      /// <summary>
      /// Stores the precision info, then reformats the values and, if any reports are loaded, the
      /// transaction rows that use the same precision.
      /// </summary>
      public void UpdateSymbolProperties(SymbolProperties properties)
         {
         _properties = properties;

         UpdateValues(_calcQuoteCurrency); 
         if (_transactions != null && _transactions.Count > 0)
            {
            UpdateTransactions();
            }
         }

      /// <summary>
      /// Reference counted: only the first Added attaches the status handler and refreshes the
      /// values, so repeated attachments don't subscribe twice.
      /// </summary>
      public void Added()
         {
         if (_orderCounter == 0)
            {
            _orderObject.OrderStatusHandler        += Order_OrderStatusHandler;
            UpdateValues(_calcQuoteCurrency);
            }

         _orderCounter++;
         }

      /// <summary>
      /// Must be balanced with Added. At zero the status handler is detached and a resolved symbol
      /// is unsubscribed through the processor.
      /// </summary>
      public void Removed()
         {
         _orderCounter--;

         if (_orderCounter == 0)
            {
            _orderObject.OrderStatusHandler        -= Order_OrderStatusHandler;

            if (_symbol != null)
               {
               _processor?.OrderSymbolUnsubscribe(this);
               }
            }
         }

      
      /// <summary>
      /// Opens the order form on the right side with this order and true; ResendOrder does the same
      /// with false.
      /// </summary>
      public void ModifyOrder()
         {
         MakeOrderController.Show(Side.Right, _orderObject, true);
         }

      /// <summary>
      /// Account text defaults to the raw account number. When a matching broker account exists, it
      /// becomes the number plus its description, with the settlement currency in parentheses for
      /// multicurrency accounts. The popup's first callback refreshes the values; the second does
      /// nothing.
      /// </summary>
      public void CancelOrder()
         {
         string account = _orderObject.AccountNumber;
         BrokerAccount specificBrokerAccount = Services.Get<NorsavanServiceProvider>().GetSpecificBrokerAccount((acc) => acc.Number == _orderObject.AccountNumber);
         if (specificBrokerAccount != null)
            {
            string accDesc = $"{specificBrokerAccount.Number} {specificBrokerAccount.NumberDescription(false)}";
            account = specificBrokerAccount.IsMulticurrencyAccount && _orderObject.SettlementCurrency != null ? $"{accDesc} ({_orderObject.SettlementCurrency.ValueDesc})" : accDesc;
            }
         SingleOrderSummary.ShowSingleOrderCancelPopup(AppDictionary.Instance[":orderCancel_Title"], account, _orderObject, _symbol, _properties, () => UpdateValues(_calcQuoteCurrency), () => { });
         }

      public void ResendOrder()
         {
         MakeOrderController.Show(Side.Right, _orderObject, false);
         }

      /// <summary>
      /// Forwards to the processor only when at least one report is held.
      /// </summary>
      public void OnMoreTransactions()
         {
         if (_transactions != null && _transactions.Count > 0)
            {
            _processor?.OrderMoreTransaction(this);
            }
         }

      /// <summary>
      /// The index is read immediately so SelectedPanel matches the slider from the start.
      /// </summary>
      public void RegisterContentSlider(UiContentSlider slider)
         {
         _contentSlider                            = slider;
         OnVisiblePanelChanged();
         }

      public void PreviousPage()
         {
         _contentSlider?.ShowPrev();
         OnVisiblePanelChanged();
         }

      public void NextPage()
         {
         _contentSlider?.ShowNext();
         OnVisiblePanelChanged();
         }

      #region  private
     
      /// <summary>
      /// Rebuilds the display fields from the order; price precision comes from the symbol
      /// properties, defaulting to 2 and max 0 when unknown. For FOR_ASSET orders, Limit shows the
      /// type label and LimitActPeg shows the price. Otherwise LimitActPeg shows the activation
      /// price (NorsavanActPrice, else ActivationLimit), and Limit shows the price only for LIMIT
      /// and STOP_LOSS, else the type label. The visibility flags follow whether formatting
      /// produced any text.
      /// </summary>
      public void UpdateValues(bool calcQuoteCurrency)
         {
        
         int precision                             = _properties?.Precision    ?? 2;
         int maxPrecision                          = _properties?.MaxPrecision ?? 0;

         OrderQty.StringValue                      = _orderObject.OrderQty.FormatNumberWithSpaces(0);

         OrderCumQty.StringValue                   = (_orderObject.CumQty       ?? 0).FormatNumberWithSpaces(0, 0, false);
         CumQtyVisible.Value                       = OrderCumQty.Length > 0;

         Limit.StringValue                         = (_orderObject.Price        ?? 0).FormatNumberWithSpaces(0, 0, false);

         LimitActPeg.Clear();

         if (_orderObject.Type.Value == OrderType.ValueType.FOR_ASSET)
            {
            Limit.StringValue                      = _orderObject.Type.Label();
            LimitActPeg.StringValue                = (_orderObject.Price ?? 0).FormatNumberWithSpaces(precision, maxPrecision, false);
            }
         else
            {
            if (_orderObject.NorsavanActPrice != null)
               {
               LimitActPeg.StringValue               = (_orderObject.NorsavanActPrice ?? 0).FormatNumberWithSpaces(precision, maxPrecision, false);
               }
            else
               {
               LimitActPeg.StringValue               = (_orderObject.ActivationLimit ?? 0).FormatNumberWithSpaces(precision, maxPrecision, false);
               }
 
            if (_orderObject.Type.Value == OrderType.ValueType.LIMIT || _orderObject.Type.Value == OrderType.ValueType.STOP_LOSS)
               {
               Limit.StringValue                      = (_orderObject.Price ?? 0).FormatNumberWithSpaces(precision, maxPrecision, false);
               }
            else
               {
               Limit.StringValue                      = _orderObject.Type.Label();
               }
            }

         LimitActPegVisible.Value                  = LimitActPeg.Length > 0;

         Status.StringValue                        = _orderObject.OrderStatus.Label();

         // Also reapplies the labels and amounts for the chosen currency and stores that choice.
         UpdateCurrencyValue(calcQuoteCurrency);

         Isin.StringValue                          = _orderObject.Isin;
         SettlementCurrency.StringValue            = _orderObject.SettlementCurrency?.ValueDesc ?? string.Empty;
         ExchangeRate.StringValue                  = _orderObject.ExchangeRate.FormatValue(NorsavanDataHelper.GetMinPrecExchangeRate, NorsavanDataHelper.GetMaxPrecExchangeRate);

         if (_orderObject.TransactTime.HasValue)
            {
            // The transaction time is converted to local time before being split into date and
            // time text; with no time, both are left empty.
            DateTime localTime                     = _orderObject.TransactTime.Value.ToLocalTime();
            OrderDate.StringValue                  = localTime.FormatShortDate(false);
            OrderTime.StringValue                  = localTime.TimeOfDay.FormatTimeWithSeconds();
            }
         else
            {
            OrderDate.StringValue                  = string.Empty;
            OrderTime.StringValue                  = string.Empty;
            }

         DateFrom.StringValue                      = _orderObject.TradeDate.FormatShortDate(false);
         // The label depends on the validity type and on whether an expire time exists.
         ShortValidity.StringValue                 = TimeInForceInternal.LabelFromValidity(_orderObject.ValidityOrderType.Value, _orderObject.ExpireTime != null);
         
         // For UNTIL_TIME, an expire time wins over an expire date and sets IsTimeTo. With
         // neither, DateTimeTo and IsTimeTo keep their previous values. Other validities show the
         // trade date as the end date.
         if (_orderObject.ValidityOrderType.Value == ValidityOrderType.ValidityOrderValue.UNTIL_TIME)
            {
            if (_orderObject.ExpireTime != null)
               {
               DateTimeTo.StringValue              = _orderObject.ExpireTime.Value.TimeOfDay.FormatTime();
               IsTimeTo.Value                      = true;
               }
            else if (_orderObject.ExpireDate != null)
               {
               DateTimeTo.StringValue              = ((DateTime)_orderObject.ExpireDate).FormatShortDate(false);
               IsTimeTo.Value                      = false;
               }
            }
         else
            {
            DateTimeTo.StringValue                 = DateFrom.StringValue;
            IsTimeTo.Value                         = false;
            }

         OrderId.StringValue                       = _orderObject.DisplayOrderId;

         // Computed for the order's own account; the status handler compares this value before and
         // after the refresh.
         IsActive.Value                            = _orderObject.IsActive(_orderObject.AccountNumber, false);

         Ddm.Value                                 = _orderObject.DdmType != null;
         // For orders with a DdmType, the type label is shown and the id is wrapped in
         // parentheses, so "A1" becomes "(A1)"; a blank id leaves it empty. Without a DdmType,
         // these two strings keep whatever they held.
         if (_orderObject.DdmType != null)
            {
            DdmType.StringValue                    = _orderObject.DdmType.Label();
            DdmOrderId.Clear();

            if (!string.IsNullOrWhiteSpace(_orderObject.DdmOrderId))
               {
               DdmOrderId.Format("({0})", _orderObject.DdmOrderId);
               }
            }

         // Only active orders with a DdmType get DdmActive.
         DdmActive.Value                           = Ddm.Value && IsActive.Value;
         }

      /// <summary>
      /// Sets the stock and market flags and picks AssetName, using the long name only for an
      /// IsFromGpw market with the long-name preference. For other markets it also fills
      /// AssetLongName and either clears AssetMarket or formats the market with the quote currency.
      /// </summary>
      private void UpdateSymbolInternal(bool symbolOnStock, bool disableMarket, Market market, string longName, string shortName)
         {
         bool fromGpwMarket                        = SymbolsTools.IsFromGpw(market);

         IsSymbolOnStock.Value                     = symbolOnStock;
         IsFromGpwMarket.Value                     = fromGpwMarket;

         AssetName.StringValue                     = fromGpwMarket && _isSymbolLongName ? longName : shortName;
         if (!fromGpwMarket)
            {
            AssetLongName.StringValue              = longName;

            if (disableMarket)
               {
               AssetMarket.StringValue             = string.Empty;
               }
            else
               {
               AssetMarket.StringValue             = market.FormatMarketCurrency(_orderObject.QuoteCurrency);
               }
            }
         }

      /// <summary>
      /// Appends a live execution report. Reports for other orders are ignored, as are all reports
      /// until a history request exists and its reply has arrived (ShowTransWait false). Ids are
      /// parsed as long, and a report not above the last stored id is dropped; with last 105, an
      /// incoming 104 or 105 is ignored.
      /// </summary>
      public void OnTransExecution(OrderExecutionReport transExecution)
         {
         if (Order.NormetorOrderId.Equals(transExecution.NormetorOrderId))
            {
            if (_transRequest != null && !ShowTransWait.Value)
               {
               if (_transactions != null)
                  {
                  if (_transactions.Count > 0)
                     {
                     
                     long transId = long.Parse(_transactions.Last().ExecutionId);
                     if (long.Parse(transExecution.ExecutionId) <= transId)
                        {
                        return;
                        }
                     }

                  // When more than five are stored, the oldest is removed before adding, so the
                  // list stays at MaxTransCount + 1 = 6.
                  if (_transactions.Count > MaxTransCount)
                     {
                     _transactions = _transactions.Skip(1).ToList();
                     }

                  _transactions.Add(transExecution);
                  }
               else
                  {
                  // With no list yet, as after an invalid history reply, the report starts a new
                  // one.
                  _transactions = new List<OrderExecutionReport> {transExecution};
                  }
               // A report is now present, so the wait and no-transaction flags are cleared on the
               // UI thread.
               UiTask.BeginInvoke(() =>
               {
               ShowTransWait.Value = false;
               ShowNoTransaction.Value = false;
               });
               UpdateTransactions();
               }
            }
         }

      private void OnVisiblePanelChanged()
         {
         SelectedPanel = _contentSlider.SelectedIndex;
         }

      /// <summary>
      /// Only the first expansion with an order sends the request, because _transRequest is kept;
      /// collapsing does nothing. The request asks for MaxTransCount + 1 = 6 rows of this order
      /// under the active account from settings, and raises the wait flag until the reply.
      /// </summary>
      private void OnExpandedVisibleChanged(bool newValue)
         {
         if (newValue)
            {
            if(_orderObject != null && _transRequest == null)
               {
               _transRequest = new TransHistoryRequest(SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber, 0)
                     {
                     OrderId = _orderObject.NormetorOrderId, 
                     NorsavanPageRowNumber = MaxTransCount + 1
                     };
               ShowTransWait.Value = true;
               ShowNoTransaction.Value = false;
               _transRequest.TransHistoryHandler += OnTransactionHistoryHandler;
               Services.Get<TallelioClient>().SendTransHistoryRequest(_transRequest);
               }
            }
         }

      private List<OrderExecutionReport> _transactions;
      private TransHistoryRequest _transRequest;

      /// <summary>
      /// Always ends the wait, and a null or invalid reply sets ShowNoTransaction. A valid reply
      /// keeps its last six reports and records ReceiveAllOrders.
      /// </summary>
      private void OnTransactionHistoryHandler(object sender, TransHistoryEventArgs args)
          {
          bool argsValid = ((args != null) ? args.IsValid : false);
          UiTask.BeginInvoke(() =>
          {
          ShowTransWait.Value = false;
          if (!argsValid)
              ShowNoTransaction.Value = true;
          });
          if (argsValid)
            {
            _transactions = TakeLastExecutionReport(args.Transactions, MaxTransCount+1);
            _transactionsAllReceived = args.ReceiveAllOrders;
            UpdateTransactions();
            }
         }

      /// <summary>
      /// Returns the final countItems entries in their original order. With 10 reports and a count
      /// of 6, indices 4 to 9 are kept; with 3 reports, all are kept.
      /// </summary>
      List<OrderExecutionReport> TakeLastExecutionReport(List<OrderExecutionReport> reports, int countItems)
          {
          List<OrderExecutionReport> orders = new List<OrderExecutionReport>();
          for (int i = ((reports.Count > countItems) ? (reports.Count - countItems) : 0); i < reports.Count; i++)
              {
              orders.Add(reports[i]);
              }
          return orders;
          }

      /// <summary>
      /// Runs the refresh on the UI thread and notifies the processor only when IsActive actually
      /// changes.
      /// </summary>
      private void Order_OrderStatusHandler(object sender, OrderEventArgs args)
         {
         UiTask.BeginInvoke(() =>
         {
         bool lastState = IsActive.Value;

         UpdateValues(_calcQuoteCurrency);

         if (lastState != IsActive.Value)
            {
            _processor?.OrderActivityChanged(this);
            }
         });
         }

      /// <summary>
      /// Builds the display rows newest first. More are marked as available when over five reports
      /// are held, or when the last reply had ReceiveAllOrders false; then only four rows are
      /// shown, otherwise up to five. For example, six held reports give the newest four with
      /// MoreTransactionsEnabled true. Rows are built on the calling thread and swapped into
      /// TransactionsList on the UI thread.
      /// </summary>
      private void UpdateTransactions()
         {
         // Without symbol properties, both precision bounds fall back to
         // NorsavanDataHelper.DefaultPrec.
         int             minPrec                   = _properties?.Precision    ?? NorsavanDataHelper.DefaultPrec;
         int             maxPrec                   = _properties?.MaxPrecision ?? NorsavanDataHelper.DefaultPrec;

         bool            canShowMoreTransactions   = _transactions.Count > MaxTransCount ? true : !(_transactionsAllReceived ?? true);

         List<OrderTransaction> transactionItems   = _transactions
                                                   .AsEnumerable()
                                                   .Reverse()
                                                   .Take(canShowMoreTransactions ? MaxTransCount - 1 : MaxTransCount)
                                                   .Select(trans => new OrderTransaction { DateTime = trans.TransactTime.FormatTransactionDateTime(), Price = trans.LastPx.FormatValue(minPrec, maxPrec), Qty = trans.LastQty.FormatValue() }).ToList();

         UiTask.BeginInvoke(() =>
         {
         MoreTransactionsEnabled.Value = canShowMoreTransactions;
         TransactionsList.Clear();
         TransactionsList.SetItems(transactionItems);
         });
         }


      /// <summary>
      /// Conversion is skipped for symbols from the TradeByEmail provider. Otherwise it needs both
      /// currencies present and different.
      /// </summary>
      private bool CanCalculateExchangeRate()
         {
         if (_symbol != null && _symbol.ProviderCode == AvailableProviders.ProviderCode.TradeByEmail)
            {
            return false;
            }

         return _orderObject.QuoteCurrency != null &&
                _orderObject.SettlementCurrency != null &&
                _orderObject.QuoteCurrency.Value != _orderObject.SettlementCurrency.Value;
         }
      #endregion
      }
   }

/*
 * Holds the state of a multi-step wizard that builds conditional orders of the kinds Stop, Stk,
 * Oto, Oco and Oro, with a main commission plus zero, one or two sub commissions. The caller moves
 * through the Screens values with NextStep and PrevStep, and MainScreen decides whether the
 * property accessors reach the main data or the first sub commission. A symbol subscription
 * through DataReceiver supplies offer prices and volumes, which seed the initial limit, order type
 * and quantity whenever the symbol, side or account changes. Activation limit hints for sub legs
 * are recomputed from the main data. GenerateOrder and the CreateOrderCalculate methods turn the
 * collected data into outgoing messages.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Welralin.FenveTec.Logic;
using ElteVex;
using ElteVex.Enums;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Welralin.CommonUi;
using Sitana.Framework.Ui.Core;
using ElteVex.Interfaces;
using EvroMex;
using EvroMex.Accounts;
using ElteVex.Provider;
using ElteVex.EnumTools;
using Enums = ElteVex.Enums;
using MessagesSend = EvroMex.MessagesSend;

namespace Welralin.FenveTec
{
    public class NewDDMPlusCommisionData
    {
        /// <summary>
        /// Signature of InitializedEvent, which InitCommission raises after it builds a new
        /// commission.
        /// </summary>
        public delegate void DataInitialized();

        /// <summary>
        /// The numeric order matters: ScreenStep moves by adding or subtracting 1, so the sequence
        /// typeSelecion, mainScreen, detailScreen, slaveScreen is the wizard's path.
        /// </summary>
        public enum Screens
        {
            noneSelection = 0,
            typeSelecion = 1,
            mainScreen = 2,
            detailScreen = 3,
            slaveScreen = 4,
        }

        /// <summary>
        /// Localized operation names, looked up once when the type is first initialized and indexed
        /// by DdmOrderTypeExtension.ValueToindex. An '&amp;' in an entry splits the short name from
        /// its description, which CreateOperationLabel and OperationDescription rely on.
        /// </summary>
        private static readonly string[] _operNames = new string[]
        {
            AppDictionary.Instance[":DDMCommisionStop"],
            AppDictionary.Instance[":DDMCommisionTrailingStop"],
            AppDictionary.Instance[":DDMCommisionOto"],
            AppDictionary.Instance[":DDMCommisionOco"],
            AppDictionary.Instance[":DDMCommisionOro"]
        };

        /// <summary>
        /// Screen suffixes for CurrentOperationLabel: entries 0 and 2 are appended for main or
        /// slave screens of Oto and Oco, and entry 1 is appended in parentheses on the detail
        /// screen.
        /// </summary>
        private static readonly string[] _operDependences = new string[]
        {
            AppDictionary.Instance[":DDMWizardMainWindow"],
            AppDictionary.Instance[":DDMWizardDetailWindow"],
            AppDictionary.Instance[":DDMWizardSlaveWindow"]
        };

        /// <summary>
        /// Oro suffixes: entry 0 is used on the main and detail screens, entry 1 on the others.
        /// </summary>
        private static readonly string[] _oroDetails = new string[]
        {
            AppDictionary.Instance[":DDMWizardOroDetails1"],
            AppDictionary.Instance[":DDMWizardOroDetails2"]
        };

        /// <summary>
        /// Receives the subscribed symbol's quotes and offer arrays, and raises OnAllDataReceived,
        /// which InitSymbol connects to SymbolDataReceivedFromProvider.
        /// </summary>
        public readonly NewCommisionDataReceiver DataReceiver = new NewCommisionDataReceiver();

        public event DataInitialized InitializedEvent;

        public event EmptyArgsVoidDelegate SymbolDataReceived;

        /// <summary>
        /// Upper bound on quantity, set back to int.MaxValue by each GetInitialCount call and
        /// lowered only on the main screen of Oto or Oco orders.
        /// </summary>
        public int MaxCount = int.MaxValue;

        /// <summary>
        /// Order-book depth index used to read initial prices, types and counts from the offer
        /// arrays; nothing in this class assigns it, so it stays 0.
        /// </summary>
        private readonly int _offerIndex;

        /// <summary>
        /// Quantity input for the share-market account balance and order value calculations, stored
        /// by UpdateOrderQuoty.
        /// </summary>
        private int _orderQuoty;

        /// <summary>
        /// Set when a symbol with an ISIN and an account are both known, telling the caller to
        /// fetch SecInfoResponse; the caller clears it with OnGetNorsavanSecInfo.
        /// </summary>
        public bool ShouldGetNorsavanSecInfo { get; private set; }

        public EvroMex.MessagesReceived.SecInfoResponse SecInfoResponse { get; set; }

        public string ActivationLimitSuffix { get; set; }

        public Symbol CurrentSymbol { get; set; }

        private ElteVex.Provider.Symbol _requestedSymbol;

        private Logic.DdmCommisionData _commisionData;

        public ElteVex.Provider.SymbolProperties RequestedProperties
        {
            get { return DataReceiver.RequestedProperties; }
        }

        public Logic.DdmCommisionData CurrentCommisionData
        {
            get { return _commisionData; }
            set
            {
                _commisionData = value;
            }
        }

        public Screens CurrentScreen { get; set; }
        public bool QuantityChanged { get; set; }

        /// <summary>
        /// Number of wizard pages before the order-specific screens; WizardStepCount and
        /// ActivePageIndex add it to their per-type counts.
        /// </summary>
        private readonly int _baseScreensCount = 2;

        private DdmOrderType _ddmOrderType = DdmOrderType.Stop;
        public DdmOrderType DdmOrderType
        {
            get { return _ddmOrderType; }
            set { _ddmOrderType = value; }
        }

        /// <summary>
        /// Indexed by OrderType label index; a null slot marks an order type as unavailable for the
        /// main commission, which GetInitialAvailableOrderType relies on.
        /// </summary>
        private Enums.OrderType[] _avaliableOrderTypes = new Enums.OrderType[Enums.OrderType.Labels.Length];
        public Enums.OrderType[] AvaliableOrderTypes
        {
            get { return _avaliableOrderTypes; }
            set { _avaliableOrderTypes = value; }
        }

        private Enums.OrderType[] _avaliableSubOrderTypes = new Enums.OrderType[Enums.OrderType.Labels.Length];
        public Enums.OrderType[] AvaliableSubOrderTypes
        {
            get { return _avaliableSubOrderTypes; }
            set { _avaliableSubOrderTypes = value; }
        }

        /// <summary>
        /// Sized to the TimeInForceInternal long labels, one slot per validity option.
        /// </summary>
        private string[] _avaliableValidityTimes = new string[TimeInForceInternal.LabelsLong.Length];
        public string[] AvaliableValidityTimes
        {
            get { return _avaliableValidityTimes; }
            set { _avaliableValidityTimes = value; }
        }

        /// <summary>
        /// Main screens offer the main commission's order types; slave screens offer the sub
        /// commission list.
        /// </summary>
        public Enums.OrderType[] CurrentAvailableOrderTypes => MainScreen ? AvaliableOrderTypes : AvaliableSubOrderTypes;

        /// <summary>
        /// Only the slave screen reads and writes the first sub commission's limit; every other
        /// screen, including noneSelection, uses the main limit.
        /// </summary>
        public double Limit
        {
            get
            {
                if (CurrentScreen == Screens.slaveScreen)
                    return _commisionData.SubCommissionsData[0].Limit;

                return _commisionData.Limit;
            }
            set
            {
                if (CurrentScreen == Screens.slaveScreen)
                    _commisionData.SubCommissionsData[0].Limit = value;
                else
                    _commisionData.Limit = value;

                // Every limit change recomputes the sub-leg activation hints, because the Oco, Oro
                // and Oto hints are derived from limits.
                UpdateActivationPrice();
            }
        }

        /// <summary>
        /// Unlike Limit, this switches on MainScreen, so noneSelection counts as a sub screen here
        /// and reads SubCommissionsData[0].
        /// </summary>
        public double Quantity
        {
            get
            {
                if (MainScreen)
                    return _commisionData.Quantity;

                return _commisionData.SubCommissionsData[0].Quantity;
            }
            set
            {
                if (MainScreen)
                {
                    _commisionData.Quantity = value;
                    // Sub commissions follow the main quantity; the null-conditional call leaves
                    // Stop and Stk orders, which have no sub list, unaffected.
                    _commisionData.SubCommissionsData?.ForEach(o => o.Quantity = value);
                }
                else
                {
                    // On sub screens only the first sub commission changes, so the second Oco leg
                    // keeps its previous quantity.
                    _commisionData.SubCommissionsData[0].Quantity = value;
                }
            }
        }

        public OrderSide CurrentOrderSide
        {
            get
            {
                // Stop and Stk have no sub commissions, so they always report the main side; the
                // other types report the first sub leg's side on sub screens.
                if (!MainScreen && DdmOrderType != DdmOrderType.Stop && DdmOrderType != DdmOrderType.Stk)
                    return _commisionData.SubCommissionsData[0].OrderSide;

                if (_commisionData != null)
                    return _commisionData.OrderSide;

                // A null result means no commission exists yet; callers such as ValidateActLimit
                // then fall through to their default branch.
                return null;
            }
        }

        public Enums.OrderType OrderType
        {
            get
            {
                if (MainScreen)
                    return _commisionData.OrderType;

                return _commisionData.SubCommissionsData[0].OrderType;
            }
            set
            {
                if (MainScreen)
                {
                    _commisionData.OrderType = value;
                }
                else if (DdmOrderType == DdmOrderType.Oco)
                {
                    _commisionData.SubCommissionsData.ForEach(x => x.OrderType = Enums.OrderType.Stop);
                }
                else
                {
                    _commisionData.SubCommissionsData[0].OrderType = value;
                }
            }
        }

        /// <summary>
        /// Reads come from the main commission; writes also go to every sub commission so that all
        /// legs share one expiry.
        /// </summary>
        public DateTime ExpireDate
        {
            get { return _commisionData.ExpireDate; }
            set
            {
                _commisionData.ExpireDate = value;
                _commisionData.SubCommissionsData?.ForEach(p => p.ExpireDate = value);
            }
        }

        /// <summary>
        /// True for typeSelecion, mainScreen and detailScreen; false for slaveScreen and
        /// noneSelection.
        /// </summary>
        public bool MainScreen
        {
            get
            {
                return CurrentScreen == Screens.mainScreen || CurrentScreen == Screens.detailScreen || CurrentScreen == Screens.typeSelecion;
            }
        }

        /// <summary>
        /// Before a symbol has been requested through InitSymbol, or after DeinitSymbol, this falls
        /// back to CurrentSymbol.
        /// </summary>
        public Symbol RequestedSymbol
        {
            get { return _requestedSymbol ?? CurrentSymbol; }
        }

        public static string OperationLabel(DdmOrderType operation, bool withDesc)
        {
            return CreateOperationLabel(DdmOrderTypeExtension.ValueToindex(operation), withDesc);
        }

        /// <summary>
        /// Takes the text after the first '&amp;' when '&amp;' is not the first character, strips
        /// surrounding parentheses and upper-cases it; for example "Name&amp;(desc)" gives "DESC".
        /// Without such an '&amp;', the whole name is upper-cased.
        /// </summary>
        public static string OperationDescription(DdmOrderType operation)
        {
            var desc = _operNames[DdmOrderTypeExtension.ValueToindex(operation)];

            int pos = desc.IndexOf('&');

            if (pos > 0)
            {
                desc = desc.Remove(0, pos + 1);
                desc = desc.Trim('(', ')');
            }

            return desc.ToUpper();
        }

        /// <summary>
        /// With withDesc, '&amp;' becomes a space, so "Name&amp;(desc)" gives "Name (desc)".
        /// Without it, everything from the '&amp;' onwards is dropped and a space is added, giving
        /// "Name ". An entry with no '&amp;', or one starting with '&amp;', is returned unchanged.
        /// </summary>
        public static string CreateOperationLabel(int index, bool withDesc)
        {
            var label = _operNames[index];

            if (withDesc)
                label = label.Replace('&', ' ');
            else
            {
                var descIndex = label.IndexOf('&');

                if (descIndex > 0)
                {
                    label = label.Remove(descIndex, label.Length - descIndex);
                    label += " ";
                }
            }

            return label;
        }

        /// <summary>
        /// Builds the wizard header from the short operation name, a per-type suffix chosen by
        /// screen, and a detail marker when the detail screen is shown.
        /// </summary>
        public string CurrentOperationLabel()
        {
            var operationLabel = OperationLabel(DdmOrderType, false);

            if (DdmOrderType == DdmOrderType.Oro)
            {
                if (DdmOrderType == DdmOrderType.Oro)
                {
                    operationLabel += " " + (CurrentScreen == Screens.mainScreen || CurrentScreen == Screens.detailScreen ? _oroDetails[0] : _oroDetails[1]);
                }
            }
            else if (DdmOrderType == DdmOrderType.Oto || DdmOrderType == DdmOrderType.Oco)
            {
                // No separator is added here, so any spacing comes from the dictionary entries
                // themselves.
                operationLabel += (CurrentScreen == Screens.mainScreen || CurrentScreen == Screens.detailScreen ? _operDependences[0] : _operDependences[2]);
            }
            if (CurrentScreen == Screens.detailScreen)
            {
                operationLabel += " (" + _operDependences[1] + ")";
            }
            return operationLabel;
        }

        /// <summary>
        /// Total page count including the base screens: 4 for Stop and Stk (main and detail), 5 for
        /// Oto, Oco and Oro (main, detail and slave), and 0 for any other type.
        /// </summary>
        public int WizardStepCount()
        {
            switch (DdmOrderType.Value)
            {
                case DdmOrderType.Stop:
                case DdmOrderType.Stk:
                    return _baseScreensCount + 2;
                case DdmOrderType.Oto:
                case DdmOrderType.Oco:
                case DdmOrderType.Oro:
                    return _baseScreensCount + 3;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Returns a zero-based page position. Type selection is 1. Oco shows 2 on main, 3 on
        /// detail and 4 on slave; Stop shows 2 on main and 3 on any other screen.
        /// </summary>
        public int ActivePageIndex()
        {
            if (CurrentScreen == Screens.typeSelecion)
                return 1;

            switch (DdmOrderType.Value)
            {
                case DdmOrderType.Stop:
                case DdmOrderType.Stk:
                    return (CurrentScreen == Screens.mainScreen ? 0 : 1) + _baseScreensCount;
                case DdmOrderType.Oto:
                case DdmOrderType.Oco:
                case DdmOrderType.Oro:
                    return (CurrentScreen == Screens.mainScreen ? 0 : (CurrentScreen == Screens.detailScreen ? 1 : 2)) + _baseScreensCount;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Stop and Stk end on the detail screen, while Oto, Oco and Oro end on the slave screen;
        /// any other type never reports a last window.
        /// </summary>
        public bool IsLastWindow()
        {
            var forDetail = CurrentScreen == Screens.detailScreen;

            if (DdmOrderType == DdmOrderType.Stop || DdmOrderType == DdmOrderType.Stk)
                return forDetail;

            else if (DdmOrderType == DdmOrderType.Oto || DdmOrderType == DdmOrderType.Oco || DdmOrderType == DdmOrderType.Oro)
            {
                if (CurrentScreen == Screens.slaveScreen)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Moves CurrentScreen one enum value forward or back by integer arithmetic and returns the
        /// new screen.
        /// </summary>
        private Screens ScreenStep(bool next)
        {
            int step = (int)CurrentScreen;

            if (next)
                step++;
            else
                step--;

            Screens scr = (Screens)step;
            CurrentScreen = (Screens)step;
            return scr;
        }

        /// <summary>
        /// Entering mainScreen creates the commission with an Invalid side, unless one already
        /// exists, because InitCommission does nothing when data is present.
        /// </summary>
        public bool NextStep()
        {
            ScreenStep(next: true);

            if (CurrentScreen == Screens.mainScreen)
            {
                InitCommission(null);
            }
            return IsLastWindow();
        }

        public bool PrevStep()
        {
            ScreenStep(next: false);
            return IsLastWindow();
        }

        /// <summary>
        /// For Oco sub commissions the type is always Stop. Otherwise a buy reads the sell offer
        /// and a sell reads the buy offer at the given depth, and the truncated price decides the
        /// type: -100 gives Stop, -20 gives Stk, and anything else gives Limit.
        /// </summary>
        public Enums.OrderType GetInitialOrderType(OrderSide side, int offer, bool ocosubCommission = false)
        {
            if (ocosubCommission)
            {
                return Enums.OrderType.Stop;
            }

            var offerValue = 0;
            if (side == OrderSide.Buy)
            {
                offerValue = (int)DataReceiver.CurrentSellValue[offer];
            }
            else
            {
                offerValue = (int)DataReceiver.CurrentBuyValue[offer];
            }

            switch (offerValue)
            {
                case -100:
                    return Enums.OrderType.Stop;
                case -20:
                    return Enums.OrderType.Stk;
            }
            return Enums.OrderType.Limit;
        }

        /// <summary>
        /// Keeps the current order type if the screen's availability table allows it, otherwise
        /// replaces it with an allowed one through the OrderType setter.
        /// </summary>
        public void UpdateOrderType()
        {
            if (MainScreen)
                OrderType = GetInitialAvailableOrderType(OrderType, AvaliableOrderTypes);
            else
                OrderType = GetInitialAvailableOrderType(OrderType, AvaliableSubOrderTypes);
        }

        /// <summary>
        /// Returns src when its slot in the table is filled, or otherwise the first filled slot; if
        /// every slot is null, the result is null.
        /// </summary>
        private Enums.OrderType GetInitialAvailableOrderType(Enums.OrderType src, Enums.OrderType[] availableOrderTypes)
        {
            if (availableOrderTypes[src.ValueToLabelIndex()] == null)
            {
                return availableOrderTypes.Where(o => o != null).FirstOrDefault();
            }
            else
            {
                return src;
            }
        }

        /// <summary>
        /// Picks the opposite side's offer at the given depth; a zero or negative price falls back
        /// to CurrentValue and then to CurrentReference, so 0 is returned only when all three are
        /// missing or non-positive.
        /// </summary>
        public double GetInitialLimit(OrderSide side, int offer)
        {
            double price = 0;
            if (side == OrderSide.Buy)
            {
                price = DataReceiver.CurrentSellValue[offer];
            }
            else
            {
                price = DataReceiver.CurrentBuyValue[offer];
            }

            if (price <= 0)
            {
                price = DataReceiver.CurrentValue.GetValueOrDefault();
                if (price <= 0)
                {
                    price = DataReceiver.CurrentReference.GetValueOrDefault();
                }
            }
            // Przepisuje poprawna wartość BTCM do ceny startowej.
            if (SecInfoResponse != null && DdmOrderType == DdmOrderType.Stk)
            {
                price = SecInfoResponse.NorsavanActConditionMin.GetValueOrDefault();
            }


            return price;
        }

        /// <summary>
        /// Any earlier subscription is dropped first so only one symbol and one OnAllDataReceived
        /// handler are active. The provider subscription is deferred through UiTask.BeginInvoke,
        /// while _requestedSymbol is set at once, so RequestedSymbol reports the new symbol before
        /// any data arrives.
        /// </summary>
        public void InitSymbol(Symbol symbol)
        {
            if (_requestedSymbol != null)
            {
                DeinitSymbol();
            }

            DataReceiver.ClearReceiverState();

            DataReceiver.OnAllDataReceived += SymbolDataReceivedFromProvider;

            UiTask.BeginInvoke(() =>
            {
                ProvidersManager.Instance.Get(symbol.ProviderCode).SubscribeSymbol(new SubscribeParams()
                {
                    Symbol = symbol,
                    DataReceiver = DataReceiver,
                    SubscribeDataTypeAndInterval = SubscribeType.Full
                });
            });

            _requestedSymbol = symbol;
        }

        /// <summary>
        /// Undoes InitSymbol: unsubscribes from the symbol's provider, detaches the data handler
        /// and clears the received data, so stale quotes cannot seed a later commission.
        /// </summary>
        private void DeinitSymbol()
        {
            if (_requestedSymbol != null)
            {
                ProvidersManager.Instance.Get(_requestedSymbol.ProviderCode).StopSubscribeSymbol(new UnSubscribeParams()
                {
                    Symbol = _requestedSymbol,
                    DataReceiver = DataReceiver
                });
            }

            DataReceiver.OnAllDataReceived -= SymbolDataReceivedFromProvider;

            _requestedSymbol = null;

            DataReceiver.ClearReceiverData();
        }

        /// <summary>
        /// With a flag, true reads sub commission 0 and false reads sub commission 1, matching
        /// GenerateOrder, which marks leg 0 as take profit. Without a flag, the screen chooses main
        /// or first sub. An unset activation limit is returned as 0.
        /// </summary>
        public double GetActivationLimit(bool? SubTypeTakeProfit = null)
        {
            double? ActLimit;



            if (SubTypeTakeProfit != null)
            {
                /* 0 is true index && 1 is false index */

                int index = 0;

                if (!(bool)SubTypeTakeProfit)
                    index = 1;

                ActLimit = _commisionData.SubCommissionsData[index].ActivationLimit;
            }
            else
            {
                if (MainScreen)
                    ActLimit = _commisionData.ActivationLimit;
                else
                    ActLimit = _commisionData.SubCommissionsData[0].ActivationLimit;
            }

            if (ActLimit.HasValue)
                return ActLimit.Value;
            else return 0;
        }

        /// <summary>
        /// Like GetActivationLimit, but an unset activation limit falls back to the sub leg's
        /// ActivationLimitHint, or to the main Limit on main screens; 0 is returned only when the
        /// fallback is also null.
        /// </summary>
        public double GetActivationLimitOrLimit(bool? SubTypeTakeProfit = null)
        {
            double? ActLimit = null;

            if (SubTypeTakeProfit != null)
            {
                int index = 0;

                if (!(bool)SubTypeTakeProfit)
                    index = 1;

                ActLimit = _commisionData.SubCommissionsData[index].ActivationLimit.HasValue ? _commisionData.SubCommissionsData[index].ActivationLimit : _commisionData.SubCommissionsData[index].ActivationLimitHint;
            }
            else
            {
                if (MainScreen)
                    ActLimit = _commisionData.ActivationLimit.HasValue ? _commisionData.ActivationLimit : _commisionData.Limit;
                else
                    ActLimit = _commisionData.SubCommissionsData[0].ActivationLimit.HasValue ? _commisionData.SubCommissionsData[0].ActivationLimit : _commisionData.SubCommissionsData[0].ActivationLimitHint;
            }

            if (ActLimit.HasValue)
                return ActLimit.Value;
            else return 0;
        }

        /// <summary>
        /// Only a main-screen write refreshes the sub-leg hints; writes to sub commissions leave
        /// the hints as they were.
        /// </summary>
        public void SetActivationLimit(double? newPrice, bool? SubTypeTakeProfit = null)
        {
            if (SubTypeTakeProfit != null)
            {
                int index = 0;

                if (!(bool)SubTypeTakeProfit)
                    index = 1;

                _commisionData.SubCommissionsData[index].ActivationLimit = newPrice;
            }
            else
            {
                if (MainScreen)
                {
                    _commisionData.ActivationLimit = newPrice;
                    UpdateActivationPrice();
                }
                else
                {
                    _commisionData.SubCommissionsData[0].ActivationLimit = newPrice;
                }
            }


        }

        /// <summary>
        /// Recomputes ActivationLimitHint on sub commissions from the main data for Oco, Oro and
        /// Oto; Stop and Stk have no sub legs and are left untouched. ComputeStep returns 0 without
        /// SecInfoResponse, so Oco and Oro step-based hints are 0 until security info arrives.
        /// </summary>
        private void UpdateActivationPrice()
        {

            if (DdmOrderType == DdmOrderType.Oco)
            {

                double mainCommisionLimit = _commisionData.Limit,
                       stopLossHint = 0,
                       takeProfitHint = 0;


                // Base values: for a Stop main order both hints start from the activation limit,
                // or the limit when it is unset. For a Limit order the first leg uses the limit
                // and the second uses the activation limit when it is set. Other main types leave
                // both at 0.
                if (_commisionData.OrderType == Enums.OrderType.Stop)
                {
                    if (_commisionData.ActivationLimit != null)
                        stopLossHint = takeProfitHint = _commisionData.ActivationLimit.Value;
                    else
                        stopLossHint = takeProfitHint = mainCommisionLimit;
                }
                else if (_commisionData.OrderType == Enums.OrderType.Limit)
                {
                    if (_commisionData.ActivationLimit == null)
                        stopLossHint = takeProfitHint = mainCommisionLimit;
                    else
                    {
                        stopLossHint = mainCommisionLimit;
                        takeProfitHint = _commisionData.ActivationLimit.Value;
                    }
                }

                // When the main side is Buy, the sub legs sell, and leg 0 goes one step up while
                // leg 1 goes one step down. For a Sell main side the directions are swapped.
                if (_commisionData.OrderSide.opositeValueToValue() == OrderSide.Sell)
                {
                    var stopSellHint = ComputeStep(1, stopLossHint);
                    _commisionData.SubCommissionsData[0].ActivationLimitHint = stopSellHint;

                    var takeProfitHint2 = ComputeStep(-1, takeProfitHint);
                    _commisionData.SubCommissionsData[1].ActivationLimitHint = takeProfitHint2;
                }
                else
                {
                    var stopSellHint = ComputeStep(-1, stopLossHint);
                    _commisionData.SubCommissionsData[0].ActivationLimitHint = stopSellHint;

                    var takeProfitHint2 = ComputeStep(1, takeProfitHint);
                    _commisionData.SubCommissionsData[1].ActivationLimitHint = takeProfitHint2;
                }

            }
            else if (DdmOrderType == DdmOrderType.Oro)
            {
                // Runs only after a main activation limit is set. For example, with both sides
                // buying, an activation limit of 10 and a sub limit of 12, the hint becomes 12;
                // with a sub limit of 9, it becomes one step above 10.
                if (_commisionData.ActivationLimit != null)
                {
                    if (_commisionData.OrderSide == OrderSide.Buy && _commisionData.SubCommissionsData[0].OrderSide == OrderSide.Buy)
                    {
                        if (_commisionData.SubCommissionsData[0].Limit > _commisionData.ActivationLimit && _commisionData.ActivationLimit != null)
                        {
                            _commisionData.SubCommissionsData[0].ActivationLimitHint = _commisionData.SubCommissionsData[0].Limit;
                        }
                        else
                        {
                            _commisionData.SubCommissionsData[0].ActivationLimitHint = ComputeStep(1, (double)_commisionData.ActivationLimit);
                        }
                    }
                    else
                    {
                        // Any other side combination mirrors the buy case: a sub limit below the
                        // activation limit is used as is, otherwise the hint is one step below the
                        // activation limit.
                        if (_commisionData.SubCommissionsData[0].Limit < _commisionData.ActivationLimit && _commisionData.ActivationLimit != null)
                        {
                            _commisionData.SubCommissionsData[0].ActivationLimitHint = _commisionData.SubCommissionsData[0].Limit;
                        }
                        else
                        {
                            _commisionData.SubCommissionsData[0].ActivationLimitHint = ComputeStep(-1, (double)_commisionData.ActivationLimit);
                        }
                    }
                }
            }
            else if (DdmOrderType == DdmOrderType.Oto)
            {
                _commisionData.SubCommissionsData[0].ActivationLimitHint = _commisionData.SubCommissionsData[0].Limit;
            }
        }

        /// <summary>
        /// Does nothing when a commission already exists; DropCommision must clear it before a new
        /// one is built. Expiry and effective time are both set to 17:05 today.
        /// </summary>
        public void InitCommission(Enums.OrderSide orderSide)
        {
            if (_commisionData == null)
            {
                if (orderSide == null)
                    orderSide = Enums.OrderSide.Invalid;

                var now = DateTime.Today;

                _commisionData = new DdmCommisionData()
                {
                    OrderSide = orderSide,
                    NorsavanDdmOrderType = DdmOrderType,
                    TimeInForce = TimeInForceInternal.ValueType.Day,
                    AccountNumber = SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber,
                    ExpireDate = new DateTime(now.Year, now.Month, now.Day, 17, 05, 00),
                    Limit = GetInitialLimit(orderSide, _offerIndex),
                    OrderType = GetInitialOrderType(orderSide, _offerIndex),
                    EffectiveTime = new DateTime(now.Year, now.Month, now.Day, 17, 05, 00),
                    TradeDate = now,
                    Otp = DeferredPaymentType.OtpNone

                };

                // Oto and Oro carry one sub commission and Oco carries two; Stop and Stk keep
                // SubCommissionsData null, which the null-conditional updates elsewhere rely on.
                if (DdmOrderType == DdmOrderType.Oto || DdmOrderType == DdmOrderType.Oro)
                    CreateSubData(1);

                else if (DdmOrderType == DdmOrderType.Oco)
                    CreateSubData(2);

                // Called after _commisionData is assigned, because SetGetNorsavanSecInfo reads its
                // account number.
                SetGetNorsavanSecInfo();

                InitializedEvent?.Invoke();
            }
        }

        /// <summary>
        /// Each sub leg copies the main expiry, side, activation limit and limit, with its hint
        /// starting at the limit. Its order type is taken from the offers of the opposite side, or
        /// forced to Stop for Oco.
        /// </summary>
        private void CreateSubData(int count)
        {
            _commisionData.SubCommissionsData = new List<SubCommissionData>();

            for (int i = 0; i < count; i++)
            {


                _commisionData.SubCommissionsData.Add(new SubCommissionData()
                {
                    ExpireDate = _commisionData.ExpireDate,
                    OrderSide = _commisionData.OrderSide,
                    ActivationLimit = _commisionData.ActivationLimit,
                    Limit = _commisionData.Limit,
                    ActivationLimitHint = _commisionData.Limit,
                    OrderType = GetInitialOrderType(_commisionData.OrderSide.opositeValueToValue(), _offerIndex, DdmOrderType == DdmOrderType.Oco)
                });
            }
        }

        public MessagesSend.OrderMultileg GenerateOrder()
        {
            // Holds the data that is serialized: the live commission for most types, or a rebuilt
            // copy for Oro.
            DdmCommisionData commisionDataFake;

            /* We're forcing creation of a fake order in ORO mode because the back end doesn't support
                advanced ORO mode. */
            if (DdmOrderType == DdmOrderType.Oro)
            {
                // The copy takes the main fields but leaves Limit, ActivationLimit and ExpireDate
                // unset; those values travel in the extra leading leg built below instead.
                commisionDataFake = new DdmCommisionData
                {
                    OrderSide = _commisionData.OrderSide,
                    OrderType = _commisionData.OrderType,
                    Otp = _commisionData.Otp,
                    AccountNumber = _commisionData.AccountNumber,
                    TimeInForce = _commisionData.TimeInForce,
                    Quantity = _commisionData.Quantity,
                    TradeDate = _commisionData.TradeDate
                };

                if (_commisionData.EffectiveTimeSet)
                {
                    commisionDataFake.EffectiveTime = _commisionData.EffectiveTime;
                    commisionDataFake.EffectiveTimeSet = true;
                }

                var sub = new SubCommissionData
                {
                    NorsavanDdmOrderType = DdmOrderType.Oro,
                    OrderSide = _commisionData.OrderSide,
                    OrderType = _commisionData.OrderType,
                    Limit = _commisionData.Limit,
                    Quantity = _commisionData.Quantity,
                    TradeDate = _commisionData.TradeDate,
                    ExpireDate = _commisionData.ExpireDate,
                    TimeInForceDay = commisionDataFake.TimeInForce == TimeInForceInternal.ValueType.Day
                };

                if (_commisionData.ActivationLimit != null)
                {
                    sub.ActivationLimit = _commisionData.ActivationLimit;
                }

                // The sub list is copied into a new list before insertion, so the live commission
                // keeps its single Oro sub leg while the message gets two legs, the rebuilt main
                // leg first.
                commisionDataFake.SubCommissionsData = new List<SubCommissionData>(_commisionData.SubCommissionsData);
                commisionDataFake.SubCommissionsData.Insert(0, sub);


            }
            else
            {
                commisionDataFake = _commisionData;
            }


            var order = new MessagesSend.OrderMultileg
            {
                OrderSide = commisionDataFake.OrderSide,
                OrderType = commisionDataFake.OrderType,
                NorsavanDdmOrderType = DdmOrderType,
                Otp = commisionDataFake.Otp
            };


            // A top-level price is sent only for Limit orders of the Stop, Oto and Oco types; Stk
            // and Oro prices travel elsewhere or not at all.
            if (commisionDataFake.OrderType == Enums.OrderType.Limit)
            {
                if (DdmOrderType == DdmOrderType.Stop || DdmOrderType == DdmOrderType.Oto || DdmOrderType == DdmOrderType.Oco)
                {
                    order.Price = commisionDataFake.Limit;
                }
            }


            // Only a positive activation limit becomes StopPx, and only for Oto and Oco.
            if (commisionDataFake.ActivationLimit != null && commisionDataFake.ActivationLimit > default(double))
            {
                if (DdmOrderType == DdmOrderType.Oto || DdmOrderType == DdmOrderType.Oco)
                {
                    order.StopPx = commisionDataFake.ActivationLimit;
                }

            }
            order.AccountNumber = commisionDataFake.AccountNumber;

            if (DdmOrderType != DdmOrderType.Oro)
            {
                order.TradeDate = commisionDataFake.TradeDate;

                // TimeInForce value 0 gets an explicit expiry date. Oro skips trade date, expiry,
                // validity and quantity at the top level, because its legs carry them.
                if ((int)commisionDataFake.TimeInForce == 0)
                {
                    order.ExpireDate = commisionDataFake.ExpireDate;
                }
            }


            if (commisionDataFake.EffectiveTimeSet)
                order.EffectiveTime = commisionDataFake.EffectiveTime;

            if (commisionDataFake.TimeInForce == TimeInForceInternal.ValueType.ToTime)
            {
                order.ExpireTime = commisionDataFake.ExpireDate;
            }

            if (DdmOrderType != DdmOrderType.Oro)
                order.TimeInForce = (ValidityOrderType)TimeInForceInternal.FromIndex((int)commisionDataFake.TimeInForce);

            order.Isin = CurrentSymbol.Isin;

            if (DdmOrderType != DdmOrderType.Oro)
                order.OrderQty = commisionDataFake.Quantity;

            if (DdmOrderType == DdmOrderType.Oto || DdmOrderType == DdmOrderType.Oco || DdmOrderType == DdmOrderType.Oro)
            {
                // Oto sends one leg; Oco and Oro send two, the Oro count coming from the inserted
                // leading leg plus its single sub commission.
                order.LegsNumber = (DdmOrderType == DdmOrderType.Oto ? 1 : 2);

                order.SymbolMultileg = new List<MessagesSend.SymbolMultileg>();

                int idx = 0;

                foreach (SubCommissionData multileg in commisionDataFake.SubCommissionsData)
                {
                    MessagesSend.SymbolMultileg sym = new MessagesSend.SymbolMultileg();

                    if (DdmOrderType == DdmOrderType.Oco || DdmOrderType == DdmOrderType.Oro)
                    {
                        // Leg 0 is flagged as take profit, the same index convention
                        // GetActivationLimit uses for its true flag.
                        sym.SubTypeTakeProfit = idx == 0;
                    }
                    sym.LegOrdType = sym.LegOrdType.ConvertFrom(DdmOrderType);


                    sym.Isin = CurrentSymbol.Isin;
                    sym.Side = multileg.OrderSide;

                    if (DdmOrderType == DdmOrderType.Oto || DdmOrderType == DdmOrderType.Oro)
                    {
                        if (multileg.OrderType == Enums.OrderType.Limit)
                        {
                            sym.Price = multileg.Limit;
                        }
                        if (DdmOrderType == DdmOrderType.Oto)
                        {
                            sym.StopPx = multileg.ActivationLimit;
                        }

                    }


                    sym.Quotation = multileg.Quantity;

                    sym.TradeDate = commisionDataFake.TradeDate;
                    sym.TimeInForceDay = commisionDataFake.TimeInForce == TimeInForceInternal.ValueType.Day;

                    // Leg expiry follows the commission validity: value 0 sends a date, ToTime
                    // sends a time, and other validities send neither.
                    if ((int)commisionDataFake.TimeInForce == 0)
                    {
                        sym.ExpireDate = multileg.ExpireDate;
                    }
                    else if (commisionDataFake.TimeInForce == TimeInForceInternal.ValueType.ToTime)
                    {
                        sym.ExpireTime = multileg.ExpireDate;
                    }

                    if (DdmOrderType == DdmOrderType.Oco || DdmOrderType == DdmOrderType.Oro)
                    {
                        sym.ActivationPrice = multileg.ActivationLimit;
                    }

                    order.SymbolMultileg.Add(sym);
                    idx++;
                }
            }




            // Stop sends its activation limit as an activation price; Stk sends it as an
            // activation condition together with the percentage from SecInfoResponse.
            if (DdmOrderType == DdmOrderType.Stop)
            {
                order.NorsavanActPrice = commisionDataFake.ActivationLimit;
            }
            else if (DdmOrderType == DdmOrderType.Stk)
            {
                order.NorsavanActCondition = commisionDataFake.ActivationLimit;
                order.NorsavanActConditionPercent = SecInfoResponse.NorsavanActPercent;
            }

            return order;
        }

        /// <summary>
        /// Builds a calculation request from the main commission only; the quantity is truncated to
        /// int, for example 12.9 becomes 12.
        /// </summary>
        public MessagesSend.OrderCalculate CreateOrderCalculate()
        {
            var order = new MessagesSend.OrderCalculate
            {
                Account = _commisionData.AccountNumber,
                Isin = CurrentSymbol.Isin,
                Side = _commisionData.OrderSide,
                Type = _commisionData.OrderType,
                Price = _commisionData.Limit,
                ActivationLimit = _commisionData.ActivationLimit,
                OrderQty = (int)_commisionData.Quantity,
                StartDate = _commisionData.TradeDate,
                EndDate = ExpireDate,
                NorsavanDdmOrderType = _commisionData.NorsavanDdmOrderType

            };
            return order;
        }

        /// <summary>
        /// Same request as CreateOrderCalculate but without a quantity, carrying the supplied gross
        /// value instead.
        /// </summary>
        public MessagesSend.OrderCalculate CreateOrderCalculateBeforeSetOrder(double? grossValue)
        {
            var order = new MessagesSend.OrderCalculate
            {
                Account = _commisionData.AccountNumber,
                Isin = CurrentSymbol.Isin,
                Side = _commisionData.OrderSide,
                Type = _commisionData.OrderType,
                Price = _commisionData.Limit,
                ActivationLimit = _commisionData.ActivationLimit,
                StartDate = _commisionData.TradeDate,
                EndDate = ExpireDate,
                GrossValue = grossValue,
                NorsavanDdmOrderType = _commisionData.NorsavanDdmOrderType

            };
            return order;
        }

        /// <summary>
        /// Resets the wizard to type selection with the default Stop type. CurrentSymbol is cleared
        /// before SetGetNorsavanSecInfo, so its null-symbol check stops it before it reads the
        /// now-null commission data.
        /// </summary>
        public void DropCommision()
        {
            if (_commisionData != null)
            {
                _commisionData = null;
            }

            SecInfoResponse = null;

            DdmOrderType = DdmOrderType.Stop;

            CurrentSymbol = null;

            CurrentScreen = Screens.typeSelecion;

            QuantityChanged = false;

            ActivationLimitSuffix = string.Empty;

            SetGetNorsavanSecInfo();
        }

        public bool IsEditing()
        {
            return false;
        }

        public void OnGetNorsavanSecInfo()
        {
            ShouldGetNorsavanSecInfo = false;
        }


        /// <summary>
        /// Requests fresh security info only when a symbol with an ISIN and a non-blank account are
        /// both present; it then discards the old response. Otherwise the flag and response stay as
        /// they were.
        /// </summary>
        private void SetGetNorsavanSecInfo()
        {
            if (CurrentSymbol != null && !string.IsNullOrEmpty(CurrentSymbol.Isin) &&
                !string.IsNullOrWhiteSpace(_commisionData.AccountNumber))
            {
                ShouldGetNorsavanSecInfo = true;
                SecInfoResponse = null;
            }
        }

        public BrokerAccount GetCurrentAccount()
        {
            var accountNumber = _commisionData.AccountNumber;

            return GetAccount(accountNumber);
        }

        /// <summary>
        /// Looks up the broker account whose number matches exactly, or gets null from the service
        /// when none does.
        /// </summary>
        private BrokerAccount GetAccount(string accountId)
        {
            return Services.Get<NorsavanServiceProvider>()
                    .GetSpecificBrokerAccount(account => account.Number == accountId);
        }

        /// <summary>
        /// With ike false, the XOR returns the first segment account whose Ike is Zwykly; with ike
        /// true, it returns the first whose Ike is anything else. If nothing matches, the result is
        /// null.
        /// </summary>
        private BrokerAccount GetAccountForSegment(MarketSegment.ValueMarket type, bool ike)
        {
            foreach (var account in Services.Get<NorsavanServiceProvider>()
                                    .GetSpecificBrokerAccounts(account => account.IsFromMarketSemgent(type)))
            {
                if (ike ^ (account.Ike == Ike.Zwykly))
                    return account;
            }

            return null;
        }

        /// <summary>
        /// Sets the limit from the current offers for the current side; the Limit setter then
        /// refreshes the activation hints.
        /// </summary>
        public void UpdateLimitAndType()
        {
            var initialLimit = GetInitialLimit(CurrentOrderSide, _offerIndex);

            Limit = initialLimit;
        }

        /// <summary>
        /// Overwrites the quantity only while the user has not edited it, as tracked by
        /// QuantityChanged.
        /// </summary>
        internal void UpdateInitaialCount()
        {
            var count = GetInitialCount(_offerIndex);

            if (!QuantityChanged)
            {
                Quantity = count;
            }
        }

        public int GetInitialCount()
        {
            return GetInitialCount(_offerIndex);
        }

        /// <summary>
        /// Returns 0 without an account. Share symbols follow the share order value setting and
        /// every other segment follows the derivative setting. MaxCount is reset first so that only
        /// the branch taken can lower it, and a setting value outside the handled cases throws.
        /// </summary>
        public int GetInitialCount(int offer)
        {
            if (_commisionData.AccountNumber == null)
            {
                return 0;
            }

            MaxCount = int.MaxValue;

            if (RequestedProperties.MarketSegment.Value == MarketSegment.ValueMarket.Share)
            {
                switch (SingletonSettings<NorsavanSettings>.Instance.ShareOrderValueType)
                {
                    case ShareOrderValueType.AccountBalance:
                        return CalculateShareAccountBalance(_orderQuoty);

                    case ShareOrderValueType.OrderValue:
                        return CalculateShareOrderValue(_orderQuoty);

                    case ShareOrderValueType.OffersValue:
                        return CalculateDefaultCountForShareMarket(offer, cumulative: false);

                    case ShareOrderValueType.OffersValueCumulative:
                        return CalculateDefaultCountForShareMarket(offer, cumulative: true);
                }
            }
            else
            {
                switch (SingletonSettings<NorsavanSettings>.Instance.DerivateOrderValueType)
                {
                    case DerivateOrderValueType.AmountSymbolsOrOffers:
                        return CalculateDefaultCountForContractMarket(offer);

                    case DerivateOrderValueType.Amount:
                        return SingletonSettings<NorsavanSettings>.Instance.DerivateOrderValue;

                    case DerivateOrderValueType.AmountOffers:
                        return OrdersHelper.CalculateDerivateAmountOffers(_commisionData.OrderSide.Value,
                                DataReceiver.CurrentBuyVolume, DataReceiver.CurrentSellVolume);

                    case DerivateOrderValueType.AmountOffersCumulative:
                        return OrdersHelper.CalculateDerivateAmountOffersCumulative(_commisionData.OrderSide.Value,
                                DataReceiver.CurrentBuyVolume, DataReceiver.CurrentSellVolume, offer);
                }
            }

            throw new InvalidOperationException("Nie można wyliczyć ilości początkowej");
        }

        /// <summary>
        /// May lower MaxCount before asking OrdersHelper for the count based on side, _orderQuoty
        /// and SecInfoResponse.
        /// </summary>
        private int CalculateShareAccountBalance(int orderQty)
        {
            CalculateMaxCount();

            return OrdersHelper.CalculateShareAccountBalance(_commisionData.OrderSide.Value,
                                                             orderQty, SecInfoResponse);
        }

        private int CalculateShareOrderValue(int orderQty)
        {
            CalculateMaxCount();

            return OrdersHelper.CalculateShareOrderValue(_commisionData.OrderSide.Value,
                                                         orderQty, SecInfoResponse);
        }

        /// <summary>
        /// MaxCount is limited only while on the main screen of Oto or Oco orders; elsewhere it
        /// keeps the int.MaxValue set by GetInitialCount.
        /// </summary>
        private void CalculateMaxCount()
        {
            if (CurrentScreen == Screens.mainScreen && (DdmOrderType == DdmOrderType.Oto || DdmOrderType == DdmOrderType.Oco))
                MaxCount = OrdersHelper.CalculateMaxCount(_commisionData.OrderSide.Value, SecInfoResponse);
        }

        /// <summary>
        /// B110 from security info, or 0 when missing, acts as the default count. This applies to
        /// derivative symbols, Stop or Stk orders, Oto sub screens and Oro main screens; other
        /// cases return 0.
        /// </summary>
        private int CalculateDefaultCountForContractMarket(int offer)
        {
            if (_commisionData.AccountNumber == null)
            {
                return 0;
            }

            double defaultCount = 0;

            if (SecInfoResponse != null && SecInfoResponse.B110 != null)
            {
                defaultCount = (double)SecInfoResponse.B110;
            }

            if (RequestedProperties.MarketSegment.Value == MarketSegment.ValueMarket.Derivate
                   || DdmOrderType == DdmOrderType.Stop || DdmOrderType == DdmOrderType.Stk
                   || (DdmOrderType == DdmOrderType.Oto && !MainScreen || DdmOrderType == DdmOrderType.Oro && MainScreen)
               )
            {
                // Selling returns a positive B110, for example 50, or otherwise the buy volume at
                // the offer depth. Buying returns the sell volume when B110 is zero or more, and
                // the magnitude of a negative B110, for example 30 from -30.
                if (_commisionData.OrderSide == OrderSide.Sell)
                {
                    if (defaultCount > 0) return (int)defaultCount;

                    return (int)DataReceiver.CurrentBuyVolume[offer];
                }
                else
                {
                    if (defaultCount >= 0) return (int)DataReceiver.CurrentSellVolume[offer];

                    return -(int)defaultCount;

                }
            }
            return 0;
        }

        /// <summary>
        /// Applies only to share symbols and returns 0 otherwise. Buying takes the sell-side
        /// volume; selling is limited by B110.
        /// </summary>
        private int CalculateDefaultCountForShareMarket(int offer, bool cumulative)
        {
            if (_commisionData.AccountNumber == null)
            {
                return 0;
            }

            if (RequestedProperties.MarketSegment.Value == MarketSegment.ValueMarket.Share)
            {
                if (_commisionData.OrderSide == OrderSide.Buy)
                {
                    return GetOfferVolume(DataReceiver.CurrentSellVolume);
                }
                else
                {
                    double defaultCount = 0;

                    if (SecInfoResponse != null && SecInfoResponse.B110 != null)
                    {
                        defaultCount = (double)SecInfoResponse.B110;
                    }



                    // On the Oto or Oco main screen, the sell quantity ceiling becomes B110,
                    // truncated to int.
                    if (CurrentScreen == Screens.mainScreen)
                    {
                        if (DdmOrderType == DdmOrderType.Oto || DdmOrderType == DdmOrderType.Oco)
                            MaxCount = (int)defaultCount;
                    }

                    var count = GetOfferVolume(DataReceiver.CurrentBuyVolume);


                    // The result is the smaller of offer volume and B110: with B110 50, a volume
                    // of 80 gives 50 and a volume of 30 gives 30.
                    if (count >= defaultCount)
                        return (int)defaultCount;

                    return count;

                }
            }

            // Reads one depth level, or the cumulative value up to the offer index when cumulative
            // is set; both branches use the offer and cumulative values of the enclosing call.
            int GetOfferVolume(double[] offerArray)
            {
                if (!cumulative)
                {
                    return (int)offerArray[offer];
                }
                else
                {
                    return OrdersHelper.GetCumulativeOffersValue(offerArray, offer);
                }
            }

            return 0;
        }

        /// <summary>
        /// Requires CurrentSymbol and a commission to exist. A negative quantity forces a refresh
        /// like an ISIN change does. The account is kept if it belongs to the symbol's segment,
        /// otherwise the first matching Zwykly account and then any other matching account is
        /// chosen, and the account number may become null.
        /// </summary>
        public void UpdateSymbol(Symbol symbol)
        {

            bool isinChanged = CurrentSymbol.Isin != symbol.Isin || _commisionData.Quantity < 0;

            CurrentSymbol = symbol;

            var account = GetCurrentAccount();

            if (account == null || !account.IsFromMarketSemgent(RequestedProperties.MarketSegment.Value))
            {
                account = GetAccountForSegment(RequestedProperties.MarketSegment.Value, false);

                if (account == null)
                {
                    account = GetAccountForSegment(RequestedProperties.MarketSegment.Value, true);
                }
            }

            _commisionData.AccountNumber = account?.Number;

            if (isinChanged)
            {
                // Quantity is filled before QuantityChanged is cleared, and the order type is
                // checked after the limit update, so the new symbol starts with defaults valid for
                // its offers.
                Quantity = GetInitialCount(_offerIndex);
                UpdateLimitAndType();
                UpdateOrderType();
                QuantityChanged = false;

                SetGetNorsavanSecInfo();
            }
        }

        /// <summary>
        /// An unknown account changes nothing and still returns true. A known account is stored
        /// even when it belongs to another segment, but then false is returned and no security info
        /// request is flagged.
        /// </summary>
        public bool UpdateAccount(string accountId)
        {
            var account = GetAccount(accountId);



            if (account != null)
            {
                _commisionData.AccountNumber = accountId;

                if (!account.IsFromMarketSemgent(RequestedProperties.MarketSegment.Value))
                {
                    return false;
                }
            }

            SetGetNorsavanSecInfo();

            return true;
        }

        /// <summary>
        /// On the main screen, the sub legs take the opposite side: all legs for Oco, and the
        /// single leg for Oto or Oro unless the user set it by hand. On other screens only the
        /// first sub leg changes, and a non-automatic change is remembered as manual.
        /// </summary>
        public void UpdateSide(OrderSide side, bool automaticUpdate)
        {
            if (CurrentScreen == Screens.typeSelecion)
            {
                throw new ArgumentException("UpdateSide when in type selection ?");
            }

            if (CurrentScreen == Screens.mainScreen)
            {
                _commisionData.OrderSide = side;

                if (DdmOrderType == DdmOrderType.Oco)
                {
                    _commisionData.SubCommissionsData.ForEach(o => o.OrderSide = side.opositeValueToValue());
                }
                else if ((DdmOrderType == DdmOrderType.Oto || DdmOrderType == DdmOrderType.Oro)
                    && !_commisionData.SubCommissionsData[0].OrderSideChangedManually)
                {
                    _commisionData.SubCommissionsData[0].OrderSide = side.opositeValueToValue();
                }
            }
            else
            {
                _commisionData.SubCommissionsData[0].OrderSide = side;

                if (!automaticUpdate)
                {
                    _commisionData.SubCommissionsData[0].OrderSideChangedManually = true;
                }
            }
            // A zero or negative quantity counts as unedited, so the default count below is
            // applied even after a manual edit.
            if (Quantity <= 0)
            {
                QuantityChanged = false;
            }
            var count = GetInitialCount(_offerIndex);
            if (!QuantityChanged)
            {
                Quantity = count;
            }

            UpdateLimitAndType();

            if (DdmOrderType != DdmOrderType.Oro)
                UpdateActivationPrice();

            // The side decides the initial type from the offers, and UpdateOrderType then corrects
            // it against the availability table for the screen.
            OrderType = GetInitialOrderType(CurrentOrderSide, _offerIndex, (DdmOrderType == DdmOrderType.Oco && !MainScreen));

            UpdateOrderType();

        }

        public void UpdateOrderQuoty(int orderQuoty)
        {
            _orderQuoty = orderQuoty;
        }

        /// <summary>
        /// Returns 0 without security info. Stk uses the fixed activation condition step; other
        /// types ask the quote step table for the tick at value in the sign's direction. The step
        /// arithmetic itself is done by CalculatingHelper.ComputeStep.
        /// </summary>
        public double ComputeStep(int sign, double value)
        {
            if (SecInfoResponse == null)
                return 0;

            double step = (DdmOrderType == DdmOrderType.Stk) ? (double)SecInfoResponse.NorsavanActConditionStep : (double)SecInfoResponse.StepsQuotes.GetTick(value, sign);

            var resultLimit = Welralin.CommonUi.Logic.CalculatingHelper.ComputeStep(sign, value, step);

            return resultLimit;
        }

        public bool IsRequiredActLimit()
        {
            if (DdmOrderType == DdmOrderType.Stk || DdmOrderType == DdmOrderType.Oro || DdmOrderType == DdmOrderType.Stop)
                return true;

            return false;
        }

        /// <summary>
        /// Stop and Oro always pass. Stk passes only when the activation limit is at least
        /// NorsavanActConditionMin; with no SecInfoResponse, the lifted comparison with null is
        /// false.
        /// </summary>
        public bool ValidateActLimit(double? newVal = null)
        {
            if (DdmOrderType == DdmOrderType.Stop || DdmOrderType == DdmOrderType.Oro)
                return true;

            if (DdmOrderType == DdmOrderType.Stk)
            {
                var ActLimit = GetActivationLimit();

                if (ActLimit >= SecInfoResponse?.NorsavanActConditionMin)
                    return true;
                else
                    return false;
            }

            if (OrderType == Enums.OrderType.Pcro)
                return true;

            var CurrentLimit = Limit;

            var newActivationLimit = (double)(newVal != null ? newVal : GetActivationLimit());

            var currentValue = DataReceiver.CurrentValue.GetValueOrDefault();

            var currentReference = DataReceiver.CurrentReference.GetValueOrDefault();

            // For non-Limit types the limit is replaced by the activation limit itself, so only
            // the comparison with the market price matters.
            if (OrderType != Enums.OrderType.Limit)
                CurrentLimit = newActivationLimit;

            if (currentValue == 0.0)
                currentValue = currentReference;

            if (newActivationLimit == 0.0) //init for first run OnStop, empty prices
                return true;

            // With no current price, the reference price is used instead. For example, a buy with
            // limit 105 and price 100 accepts 102 but rejects 99 and 106. A sell needs the
            // activation limit at or above the limit and below the price; any other side passes.
            if (CurrentOrderSide == OrderSide.Buy)
            {
                return newActivationLimit <= CurrentLimit && newActivationLimit > currentValue;
            }
            else if (CurrentOrderSide == OrderSide.Sell)
            {
                return newActivationLimit >= CurrentLimit && newActivationLimit < currentValue;
            }
            return true;
        }

        /// <summary>
        /// Handler for DataReceiver.OnAllDataReceived. During type selection only the symbol is
        /// recorded, because no commission exists yet for UpdateSymbol to change; the
        /// SymbolDataReceived event fires in both cases.
        /// </summary>
        private void SymbolDataReceivedFromProvider()
        {
            if (CurrentScreen != Screens.typeSelecion)
            {
                UpdateSymbol(_requestedSymbol);
            }
            else
            {
                CurrentSymbol = _requestedSymbol;
            }

            SymbolDataReceived?.Invoke();
        }
    }
}

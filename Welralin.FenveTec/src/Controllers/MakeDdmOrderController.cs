/*
 * Runs a multi-step wizard that builds one DDM order. The user picks an asset, the symbol's quote
 * data loads, and an order-calculate request may adjust the starting quantity. A security-info
 * request, sent from the frame Update, then fills the allowed order types, validity options and
 * dates. The definition, detail and sub-order screens read and write one shared
 * NewDDMPlusCommisionData object and push their results into SharedString/SharedValue fields that
 * the views bind to. ProcessOrder sends an order calculation, checks the returned price collars
 * and opens the summary popup. Network callbacks move their UI work onto the UI thread through
 * UiTask.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Sitana.Framework.Cs;
using Welralin.CommonUi.DataObjects;
using Welralin.FenveTec.Logic;
using Welralin.FenveTec.OrderSummary;
using Welralin.CommonUi.Logic;
using ElteVex.Provider;
using ElteVex.Enums;
using Welralin.CommonUi.Controllers;
using EvroMex;
using Welralin.CommonUi;
using ElteVex;
using EvroMex.Accounts;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using ElteVex.EnumTools;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Interfaces;
using ElteVex.Alerts;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Core;
using Sitana.Framework;
using Microsoft.Xna.Framework;

namespace Welralin.FenveTec.Controllers
{
    /// <summary>
    /// Wizard controller for the order screens. As an IIndexedElement it reports the wizard step
    /// count as Count and the active page as SelectedIndex. Every public Shared* field is a binding
    /// target for the view, and UpdateUi and the per-screen update methods recompute them.
    /// </summary>
    class MakeDdmOrderController : DispositionNavigationController, IIndexedElement
    {
        /// <summary>
        /// Security-info request in flight. While it is non-null, Update does not build another
        /// one; OnSecInfoHandler sets it back to null when the answer arrives.
        /// </summary>
        SecInfoRequest _secInfoRequest;

        /// <summary>
        /// Bindings for the asset header and the quantity editor. CountInvalid is only ever true
        /// while CountEnabled is true.
        /// </summary>
        public readonly SharedString AssetName = new SharedString();
        public readonly SharedString OrderTypeName = new SharedString();
        public readonly SharedValue<bool> OrderTypeEnabled = new SharedValue<bool>();
        public readonly SharedString Count = new SharedString();
        public readonly SharedValue<bool> CountEnabled = new SharedValue<bool>();
        public readonly SharedValue<bool> CountInvalid = new SharedValue<bool>();

        /// <summary>
        /// Bindings for the limit price and the activation limit. A *Required flag means no value
        /// is set yet and a hint is shown instead; an *Invalid flag means a value is set but fails
        /// validation.
        /// </summary>
        public readonly SharedString Limit = new SharedString();
        public readonly SharedValue<bool> LimitInvalid = new SharedValue<bool>();
        public readonly SharedValue<bool> LimitActInvalid = new SharedValue<bool>();
        public readonly SharedValue<bool> LimitActRequired = new SharedValue<bool>();

        /// <summary>
        /// Last limit text that passed validation. LimitChanged returns it when new input is
        /// rejected, so the edit box falls back to it.
        /// </summary>
        private string _lastLimit;
        /// <summary>
        /// Set in UpdateDetailsPage from the current account's market segment. MaxDate, MinDate and
        /// MinTime read it, so they depend on the details page having been refreshed at least once.
        /// </summary>
        private bool _isContracted;

        /// <summary>
        /// Assigned in the constructor to the data receiver's own field values, so these follow
        /// live quote updates without extra copying code here.
        /// </summary>
        public readonly SharedFieldValue Value;
        public readonly SharedFieldValue ChangePrc;
        public readonly SharedFieldValue ChangePt;

        /// <summary>
        /// Set by RegisterChooseAssetList. OnAssetNameChanged, OnReturn and ChangeAsset dereference
        /// it, so the view must register the list before any of them runs.
        /// </summary>
        private ChooseAssetListController _assetListController;
        
        /// <summary>
        /// Buy and sell button captions. UpdateButtonsLabels and UpdateButtonUnits refresh them
        /// from the data receiver.
        /// </summary>
        public readonly BuySellButtonsLabels BuyLabels = new BuySellButtonsLabels();
        public readonly BuySellButtonsLabels SellLabels = new BuySellButtonsLabels();

        /// <summary>
        /// Next-button state for the slave (sub-order) screen. NextEnabled plays the same role for
        /// the other screens.
        /// </summary>
        public readonly SharedValue<bool> NextSubOrderEnabled = new SharedValue<bool>();
        /// <summary>
        /// Scratch flag that UpdateDefinitionUi builds step by step. Each change is forwarded
        /// through CurrNextEnabled to whichever Next flag belongs to the current screen.
        /// </summary>
        private readonly SharedValue<bool> _tempNext = new SharedValue<bool>();
        /// <summary>
        /// Hooks the forwarding handler on _tempNext. InitPage calls this once; a second call would
        /// forward every change twice.
        /// </summary>
        private void InitDefinitionPage() {
            _tempNext.ValueChanged += _tempNext_ValueChanged;
        }
        /// <summary>
        /// The argument is ignored. Any change to buy/sell value or volume re-reads all four
        /// values, so both captions stay consistent with each other.
        /// </summary>
        private void UpdateButtonsLabels(FieldValue val)
        {
            BuyLabels.Update(_data.DataReceiver.BuyValue, _data.DataReceiver.BuyVolume, null);
            SellLabels.Update(_data.DataReceiver.SellValue, _data.DataReceiver.SellVolume, null);
        }

        /// <summary>
        /// Pushes the receiver's unit string into both button captions whenever the unit changes.
        /// </summary>
        private void UpdateButtonUnits()
        {
            BuyLabels.UpdateUnitString(_data.DataReceiver.Unit.StringValue);
            SellLabels.UpdateUnitString(_data.DataReceiver.Unit.StringValue);
        }

        /// <summary>
        /// Called every frame. The request is built only when _data asks for security info and no
        /// request is pending. It carries the current account number, the symbol's ISIN and the
        /// chosen DDM order type. The code then shows the wait overlay and reports to _data that
        /// the request went out.
        /// </summary>
        protected override void Update(float time)
        {
            base.Update(time);

            if (_data.ShouldGetNorsavanSecInfo && _secInfoRequest == null)
            {
                _secInfoRequest = new SecInfoRequest()
                {
                    AccountNumber = _data.GetCurrentAccount().Number,
                    Isin = _data.CurrentSymbol.Isin,
                    NorsavanDdmOrderType = _data.DdmOrderType
                };
                _secInfoRequest.SecInfoHandler += OnSecInfoHandler;
                Services.Get<TallelioClient>().GetSecInfo(_secInfoRequest);
                ShowWaitForResponse();
                _data.OnGetNorsavanSecInfo();
            }
        }

        /// <summary>
        /// The client may raise this off the UI thread, so all work is posted to the UI thread. The
        /// handler is detached and the field cleared first, which lets Update send a later request.
        /// An invalid answer shows an error and closes the wizard. A valid one is stored on _data,
        /// the dates are applied, and the availability lists are rebuilt, in that order. The wait
        /// overlay is hidden on both paths.
        /// </summary>
        void OnSecInfoHandler(object sender, SecInfoEventArgs args)
        {
            UiTask.BeginInvoke(() =>
            {
                if (_secInfoRequest != null)
                {
                    _secInfoRequest.SecInfoHandler -= OnSecInfoHandler;
                    _secInfoRequest = null;
                }

                if (!args.IsValid)
                {
                    BosMessageBox.Show(string.Empty, ":orderError_Title", args);
                    Close();
                }
                else
                {
                    _data.SecInfoResponse = args.SecInfoResponse;
                    UpdateAfterNorsavanSecInfo();
                    UpdateWithNorsavanSecInfo();
                }
                HideWaitForResponse();
            });
        }

        /// <summary>
        /// Copies the server's scheduling defaults into the commission: the default time in force,
        /// a trade date that is only ever moved later, the expire time of day, and the effective
        /// time.
        /// </summary>
        void UpdateAfterNorsavanSecInfo()
        {
            bool allowHigherDate = _data.SecInfoResponse.ValidityType.HasFlag(SecInfoResponse.ValidityTypeEx.AllowHigherDate);

            if (_data.SecInfoResponse.NorsavanDefaultTimeInForce != null)
                _data.CurrentCommisionData.TimeInForce = TimeInForceInternal.FromValidity(_data.SecInfoResponse.NorsavanDefaultTimeInForce.Value, true);

            if (allowHigherDate)
            {
                if (_data.SecInfoResponse.NorsavanCloseTime.HasValue && _data.SecInfoResponse.NorsavanDefaultTimeInForce != null)
                    _data.CurrentCommisionData.TimeInForce = TimeInForceInternal.FromValidity(_data.SecInfoResponse.NorsavanDefaultTimeInForce.Value, true);
            }

            // The trade date only moves forward. When the local trade date is earlier than the
            // server's, both trade date and expire date jump to the server's date. A close time
            // then replaces the expire time of day and keeps its date; for example, an expire
            // value at 00:00 with a close time of 17:00 becomes the same day at 17:00.
            if (_data.SecInfoResponse.TradeDate.HasValue)
            {
                if (_data.CurrentCommisionData.TradeDate < _data.SecInfoResponse.TradeDate.Value)
                {
                    _data.CurrentCommisionData.TradeDate = _data.SecInfoResponse.TradeDate.Value;
                    _data.ExpireDate = _data.SecInfoResponse.TradeDate.Value;
                }
                if (_data.SecInfoResponse.NorsavanCloseTime.HasValue)
                    _data.ExpireDate = _data.ExpireDate.Date.Add(_data.SecInfoResponse.NorsavanCloseTime.Value.TimeOfDay);
            }

            // The effective time takes the whole open-time value from the response, date part
            // included.
            if (_data.SecInfoResponse.NorsavanOpenTime.HasValue)
                _data.CurrentCommisionData.EffectiveTime = _data.SecInfoResponse.NorsavanOpenTime.Value;
        }

        /// <summary>
        /// Rebuilds the availability arrays from the security-info response. The order-type arrays
        /// are indexed by OrderType label index and the validity array by TimeInForceInternal
        /// index. It then corrects the chosen time in force, sets the OSO activation suffix, resets
        /// the quantity and refreshes the screen.
        /// </summary>
        void UpdateWithNorsavanSecInfo()
        {
            // A slot holds the order type only when the response lists that type. While an
            // existing order is being edited, Peg is always removed. A type enters the sub-order
            // list only when the response marks it IsAvailableForSubOrder with an explicit true.
            for (int i = 0; i < OrderType.Labels.Length; i++)
            {
                OrderType type = new OrderType();
                type.FromLabelIndex(i);

                if (_data.IsEditing() && type.Value == OrderType.ValueType.Peg)
                {
                    _data.AvaliableOrderTypes[i] = null;
                    _data.AvaliableSubOrderTypes[i] = null;
                }
                else
                {
                    var availableType = _data.SecInfoResponse.AvalibleOrderTypes.Find(ot => ot.Type.Value == type.Value);
                    if (availableType != null)
                    {
                        _data.AvaliableOrderTypes[i] = (OrderType)i;
                        if (availableType.IsAvailableForSubOrder == true)
                            _data.AvaliableSubOrderTypes[i] = (OrderType)i;
                        else
                            _data.AvaliableSubOrderTypes[i] = null;
                    }
                    else
                    {
                        _data.AvaliableOrderTypes[i] = null;
                        _data.AvaliableSubOrderTypes[i] = null;
                    }
                }
            }
            // Runs after both order-type arrays are filled, so _data sees the new availability
            // when it settles the current order type.
            _data.UpdateOrderType();

            // Slot 0 also needs the AllowToday flag and slot 4 the AllowHigherDate flag. Every
            // slot, 0 and 4 included, must also appear in AvaliableValidityOrderType. An available
            // slot stores its long label and an unavailable slot stores null; ChangeValidity and
            // the check below rely on that null.
            for (int i = 0; i < TimeInForceInternal.Labels.Length; i++)
            {
                ValidityOrderType.ValidityOrderValue type = TimeInForceInternal.FromIndex(i);

                if (i == 0 && !_data.SecInfoResponse.ValidityType.HasFlag(SecInfoResponse.ValidityTypeEx.AllowToday))
                    _data.AvaliableValidityTimes[i] = null;
                else if (i == 4 && !_data.SecInfoResponse.ValidityType.HasFlag(SecInfoResponse.ValidityTypeEx.AllowHigherDate))
                    _data.AvaliableValidityTimes[i] = null;
                else if (_data.SecInfoResponse.AvaliableValidityOrderType.Find(vt => vt.Value == type) != null)
                    _data.AvaliableValidityTimes[i] = TimeInForceInternal.LabelsLong[i];
                else
                    _data.AvaliableValidityTimes[i] = null;
            }

            // When the chosen time in force has been removed, the first remaining slot is chosen
            // instead. Its index is found by matching the label back in LabelsLong; for example,
            // with slots 0 and 1 null and slot 2 available, TimeInForce becomes index 2.
            if (_data.AvaliableValidityTimes[(int)_data.CurrentCommisionData.TimeInForce] == null)
            {
                int index = TimeInForceInternal.LabelsLong.ToList().IndexOf(_data.AvaliableValidityTimes.Where(x => x != null).FirstOrDefault());
                _data.CurrentCommisionData.TimeInForce = (TimeInForceInternal.ValueType)index;
            }

            // Only for OSO orders: a percent activation condition shows "%", otherwise the
            // dictionary suffix. A missing NorsavanActPercent counts as false.
            if (_data.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.NewDetailsOSO)
                _data.ActivationLimitSuffix = _data.SecInfoResponse.NorsavanActPercent.GetValueOrDefault() ? "%" : AppDictionary.Instance[":DDMActivationLimitSuffix"];

            // The quantity is reset to _data's initial count each time security info arrives,
            // which discards any earlier entry.
            _data.Quantity = _data.GetInitialCount();
            UpdateUi();
        }

        /// <summary>
        /// Offers only the validity slots that are non-null. Each popup id is the slot index cast
        /// to TimeInForceInternal.ValueType, which OnValidityChosen casts back.
        /// </summary>
        public void ChangeValidity(UiView sender)
        {
            var items = new List<ChoosePopupController.Item>();

            for (int i = 0; i < _data.AvaliableValidityTimes.Length; i++)
            {
                if (_data.AvaliableValidityTimes[i] != null)
                    items.Add(new ChoosePopupController.DefaultItem((TimeInForceInternal.ValueType)i, TimeInForceInternal.LabelsLong[i]));
            }

            ChooseOption.ShowPopup(items, sender, OnValidityChosen);
        }

        void OnValidityChosen(object id)
        {
            _data.CurrentCommisionData.TimeInForce = (TimeInForceInternal.ValueType)id;
            UpdateUi();
        }

        /// <summary>
        /// Lists the non-null entries of CurrentAvailableOrderTypes. The popup id is the OrderType
        /// object itself, which OnTypeChosen casts back with "as".
        /// </summary>
        public void ChangeType(UiView sender)
        {
            var items = new List<ChoosePopupController.Item>();

            foreach (var type in _data.CurrentAvailableOrderTypes.Where(x => x != null))
            {
                items.Add(new ChoosePopupController.DefaultItem(type, type.Label()));
            }

            ChooseOption.ShowPopup(items, sender, OnTypeChosen, VerticalAlignment.Top);
        }

        /// <summary>
        /// Switching to Market while an activation limit is set needs confirmation. On yes the type
        /// changes, the activation limit is cleared and the additional data is prepared. On no
        /// nothing changes, because the early return skips the unconditional assignment below.
        /// Every other choice is applied immediately.
        /// </summary>
        void OnTypeChosen(object id)
        {
            OrderType type = id as OrderType;

            if (type.Value == OrderType.ValueType.Market)
            {
                if (_data.GetActivationLimit() > 0)
                {
                    MessageBox.YesNo(AppDictionary.Instance[":DDMOrderTypePCRLimitQuestion"], AppDictionary.Instance[":DDMOrderTypeTitle"], () =>
                    {
                        _data.OrderType = type;
                        _data.SetActivationLimit(null);
                        PrepareAdditionalData();
                    });
                    return;
                }
            }

            _data.OrderType = type;
            PrepareAdditionalData();
        }

        /// <summary>
        /// Copies the scratch flag into the current screen's Next flag. The CurrNextEnabled setter
        /// copies the bool value and does not replace the bound object.
        /// </summary>
        void _tempNext_ValueChanged(bool newValue)
        {
            CurrNextEnabled = _tempNext;
        }

        /// <summary>
        /// _contentSlider switches between the asset picker (index 0) and the order pages (index
        /// 1). _pageSlider steps through the wizard pages and is moved by Next and Less.
        /// </summary>
        private UiContentSlider _contentSlider;
        private UiContentSlider _pageSlider;

        /// <summary>
        /// Account that was active before the last account change. Close falls back to it when the
        /// current account can no longer be applied.
        /// </summary>
        string _lastActiveAccountNumber;

        /// <summary>
        /// Set once in the constructor from the broker accounts that have statement rights: one
        /// flag for a cash-segment account and one for a contracted-segment account.
        /// </summary>
        readonly bool _hasCash;
        readonly bool _hasContracted;

        readonly NorsavanServiceProvider _norsavanServiceProvider;
        readonly TallelioClient _tallelioClient;

        public readonly IIndexedElement IndexContext;

        /// <summary>
        /// Order and calculate request held from ProcessOrder until the summary is shown, an error
        /// is reported or Correct is called; each of those paths resets both to null.
        /// </summary>
        OrderMultileg _order;
        OrderCalculate _orderCalculate;

        /// <summary>
        /// Reports the wizard page from _data; assignments made through the setter are discarded.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return _data.ActivePageIndex();
            }
            set
            {
            }
        }

        /// <summary>
        /// Content-slider index saved by ChangeAsset before it switches to the asset picker. When
        /// it is above 0, Close returns to that index instead of closing.
        /// </summary>
        int _currentIndex;

        public readonly SharedString ActivityLabel = new SharedString();
        public readonly SharedString LimitLabel = new SharedString();

        /// <summary>
        /// Fields of the sub-order (take-profit and stop-loss) screen, filled by UpdateSubOrderUi.
        /// The TP fields use sub-commission selector true and the SL fields use false.
        /// </summary>
        public readonly SharedString TakeProfitCount = new SharedString();

        public readonly ColorWrapper ActivityColor = new ColorWrapper();

        public readonly SharedString LimitPriceSL = new SharedString();
        public readonly SharedString LimitPriceTP = new SharedString();
        public readonly SharedString LimitPriceSLHint = new SharedString();
        public readonly SharedString LimitPriceTPHint = new SharedString();
        public readonly SharedValue<bool> LimitPriceSLInvalid = new SharedValue<bool>();
        public readonly SharedValue<bool> LimitPriceSLRequired = new SharedValue<bool>();
        public readonly SharedValue<bool> LimitPriceTPInvalid = new SharedValue<bool>();
        public readonly SharedValue<bool> LimitPriceTPRequired = new SharedValue<bool>();

        
        /// <summary>
        /// Visibility flags for the detail screen's price caption. InitializeDetailsPage switches
        /// them according to the DDM order type.
        /// </summary>
        public readonly SharedValue<bool> PriceLabelVisible = new SharedValue<bool>();
        public readonly SharedValue<bool> ThresholdLabelVisible = new SharedValue<bool>();
        public readonly SharedValue<bool> LimitLabelVisible = new SharedValue<bool>();
        public readonly SharedValue<bool> FromTimeEnabled = new SharedValue<bool>();
        public readonly SharedValue<bool> OtpEnabled = new SharedValue<bool>();
        public readonly SharedValue<bool> FromEnabled = new SharedValue<bool>();
        public readonly SharedValue<bool> ToEnabled = new SharedValue<bool>();
        public readonly SharedString Validity = new SharedString();
        public readonly SharedString Otp = new SharedString();
        public readonly SharedString From = new SharedString();
        public readonly SharedString To = new SharedString();
        public readonly SharedString FromTime = new SharedString();
        public readonly SharedString Suffix = new SharedString();

        public readonly SharedString LimitAct = new SharedString();
        public readonly SharedString LimitActHint = new SharedString();
        public readonly SharedValue<bool> NextDetailEnabled = new SharedValue<bool>();
        /// <summary>
        /// Drives the wait overlay. ShowWaitForResponse sets it directly and HideWaitForResponse
        /// clears it on the UI thread.
        /// </summary>
        public SharedValue<bool> WaitForResponseVisible = new SharedValue<bool>();
        public SharedValue<bool> PegChosen = new SharedValue<bool>();
        public SharedValue<bool> SummaryVisible = new SharedValue<bool>();
        public readonly SharedString AccountNumber = new SharedString();
        public readonly SharedString AccountType = new SharedString();


        public readonly SharedValue<bool> PropertiesEnabled = new SharedValue<bool>();
        public readonly SharedValue<bool> CountDownEnabled = new SharedValue<bool>();
        public readonly SharedValue<bool> LimitEnabled = new SharedValue<bool>();
        /// <summary>
        /// Starts as true so the Next button is enabled before the first UpdateUi.
        /// </summary>
        public readonly SharedValue<bool> NextEnabled = new SharedValue<bool>(true);
        public readonly SharedValue<bool> Finish = new SharedValue<bool>();

        public readonly SharedValue<bool> LimitActEnabled = new SharedValue<bool>();

        /// <summary>
        /// Set to 1 when InitPage received a symbol. OnPageShown then loads that symbol's data
        /// instead of focusing the asset edit box.
        /// </summary>
        public int InitialPageIndex { get; private set; }

        /// <summary>
        /// Holds all wizard state: screen position, symbol, commission data, availability lists and
        /// the security-info response. Every method here reads or writes it.
        /// </summary>
        readonly NewDDMPlusCommisionData _data = new NewDDMPlusCommisionData();

        /// <summary>
        /// Buy/sell selector bound to the view. Its int value is the OrderSide.SideValue of the
        /// current side.
        /// </summary>
        public SharedValue<int> SelectedBuySellOption = new SharedValue<int>();

        /// <summary>
        /// Display format for prices. It starts as two decimals with grouping and UpdateValueFormat
        /// replaces it with the symbol's precision.
        /// </summary>
        string _valueFormat = "{0:n2}";

        /// <summary>
        /// Value the Next button actually binds to. UpdateUi copies it from the flag that belongs
        /// to the current screen.
        /// </summary>
        public readonly SharedValue<bool> NextScreenEnabled = new SharedValue<bool>();

        /// <summary>
        /// Resolves the services and exposes the receiver's quote fields. It wires caption
        /// refreshes to quote, volume and unit changes and then scans the broker accounts for the
        /// cash and contracted flags.
        /// </summary>
        public MakeDdmOrderController()
            : base(true)
        {
            Title = AppDictionary.Instance[":ChooseAssetHeader.Title"];
            Icon = "Ui/Icon.AddInstrument";
            IndexContext = this;

            _norsavanServiceProvider = Services.Get<NorsavanServiceProvider>();
            _tallelioClient = Services.Get<TallelioClient>();
            _data.InitializedEvent += _data_InitializedEvent;

            Value = _data.DataReceiver.Value;

            _data.DataReceiver.SellValue.Value.ValueChanged += UpdateButtonsLabels;
            _data.DataReceiver.BuyValue.Value.ValueChanged += UpdateButtonsLabels;
            _data.DataReceiver.SellVolume.Value.ValueChanged += UpdateButtonsLabels;
            _data.DataReceiver.BuyVolume.Value.ValueChanged += UpdateButtonsLabels;
            
            _data.DataReceiver.Unit.ValueChanged += UpdateButtonUnits;
            _data.DataReceiver.OnNonTransactionAsset += OnNonTransactionAsset;
            ChangePrc = _data.DataReceiver.ChangePrc;
            ChangePt = _data.DataReceiver.ChangePt;

            // Each account with statement rights sets at most one flag because of the else-if.
            // With no such accounts, both flags stay false.
            foreach (var account in _norsavanServiceProvider.GetSpecificBrokerAccounts(account => account.HasRightToStatment()))
            {

                if (account.IsFromMarketSemgent(MarketSegment.ValueMarket.Cash))
                    _hasCash = true;
                else if (account.IsFromMarketSemgent(MarketSegment.ValueMarket.Contracted))
                    _hasContracted = true;
            }
        }

        /// <summary>
        /// Runs when _data finishes initializing. The side is copied into the selector before the
        /// handler is attached, so that first assignment does not call UpdateSide. Later user
        /// changes call UpdateSide, passing _automaticUpdate (true only inside Next), and then
        /// prepare the additional data.
        /// </summary>
        void _data_InitializedEvent()
        {
            SelectedBuySellOption.Value = (int)_data.CurrentOrderSide.Value;
            SelectedBuySellOption.ValueChanged += (v) =>
            {
                _data.UpdateSide(OrderSide.Create((OrderSide.SideValue)v), _automaticUpdate);
                PrepareAdditionalData();
            };
            UpdateUi();
            InitializeDetailsPage();
        }

        /// <summary>
        /// Called by the view to hand over the slider that moves between wizard pages.
        /// </summary>
        public void RegisterPageSlider(UiContentSlider contentSlider)
        {
            _pageSlider = contentSlider;
        }

        /// <summary>
        /// Called by the view to hand over the slider that moves between the asset picker and the
        /// order pages.
        /// </summary>
        public void RegisterContentSlider(UiContentSlider contentSlider)
        {
            _contentSlider = contentSlider;
        }

        /// <summary>
        /// Takes the list's controller from the view, limits the list to ShowOnlyFromRsql symbols
        /// and routes a chosen symbol to OnSymbol.
        /// </summary>
        public void RegisterChooseAssetList(UiView view)
        {
            _assetListController = view.Controller as ChooseAssetListController;
            _assetListController.ShowOnlyFromRsql = true;
            _assetListController.OnSymbolChoosen += OnSymbol;
        }

        /// <summary>
        /// Shows the chosen symbol's long name, loads it into _data and then waits for its quote
        /// data.
        /// </summary>
        private void OnSymbol(Symbol symbol)
        {
            AssetName.StringValue = symbol.LongName;
            _data.InitSymbol(symbol);
            OnSymbolChanged();
        }

        /// <summary>
        /// Builds the price format from the symbol's precision and maximum precision.
        /// EditNumberCulture is a static en-US culture shared by every instance, and clearing its
        /// group separator makes edit boxes show 1234.5 rather than 1,234.5.
        /// </summary>
        private void UpdateValueFormat(SymbolProperties properties)
        {
            _valueFormat = NumberFormatter.GetPrecisionNumberFormat(properties.Precision, properties.MaxPrecision);
            EditNumberCulture.NumberFormat.NumberGroupSeparator = string.Empty;
        }

        /// <summary>
        /// The handler is attached before the check so that data arriving later still reaches it.
        /// When all data is already there, the handler is called at once. OnSymbolDataReceived
        /// detaches itself, so it runs once per symbol change.
        /// </summary>
        void OnSymbolChanged()
        {
            _data.SymbolDataReceived += OnSymbolDataReceived;
            if (!_data.DataReceiver.AllDataReceived)
            {
                ShowWaitForResponse();
            }
            else
            {
                OnSymbolDataReceived();
            }
        }

        /// <summary>
        /// Hides the overlay and moves the content slider to the order pages. It applies the
        /// symbol's number format and may then start a pre-order calculation through
        /// PrepareAdditionalData.
        /// </summary>
        public void OnSymbolDataReceived()
        {
            HideWaitForResponse();
            
            _data.SymbolDataReceived -= OnSymbolDataReceived;
            _contentSlider.SelectedIndex = 1;

            UpdateValueFormat(_data.RequestedProperties);

            PrepareAdditionalData();
        }

        /// <summary>
        /// Filters the asset list by the typed text. Generate may rewrite the text through ref, and
        /// the returned string becomes the edit box content.
        /// </summary>
        public string OnAssetNameChanged(string text)
        {
            _assetListController.Generate(ref text, DisableIfCannotMakeOrder);
            return text;
        }

        private bool DisableIfCannotMakeOrder(Symbol symbol)
        {
            return false;
        }

        /// <summary>
        /// Enter accepts the first listed symbol. With an empty list, focus goes back to the asset
        /// edit box.
        /// </summary>
        public void OnReturn()
        {
            if (_assetListController.FirstSymbol != null)
            {
                OnSymbol(_assetListController.FirstSymbol);
            }
            else
            {
                Find<UiEditBox>("AssetName").Focus();
            }
        }

        /// <summary>
        /// Returns to the asset picker. The current content page is saved first so Close can go
        /// back to it. The list and the search text are cleared, and focusing the edit box is
        /// delayed by 0.5 s through DelayedActionInvoker.
        /// </summary>
        public void ChangeAsset()
        {
            _currentIndex = _contentSlider.SelectedIndex;
            _contentSlider.SelectedIndex = 0;
            _assetListController.Clear();
            Find<UiEditBox>("AssetName").Text.StringValue = string.Empty;
            DelayedActionInvoker.Instance.AddAction(0.5f, (s) =>
            {
                Find<UiEditBox>("AssetName").Focus();
            }
            );

            UpdateUi();
        }

        /// <summary>
        /// Posted to the UI thread because the data receiver raises it. It shows the
        /// non-transaction message and closes the wizard.
        /// </summary>
        void OnNonTransactionAsset()
        {
            UiTask.BeginInvoke(
                () =>
                {
                    MessageBox.Message(":orderNonTransaction_Text", ":orderError_Title");

                    Close();
                }
                    );
        }

        /// <summary>
        /// Lists every broker account that has order rights. The account number is both the popup
        /// id and the label, with the description as extra text.
        /// </summary>
        public void ChangeAccount(UiView sender)
        {
            var items = new List<ChoosePopupController.Item>();

            foreach (var account in _norsavanServiceProvider.GetAllBrokerAccounts())
            {
                if (account.HasRightToOrder())
                    items.Add(new ChoosePopupController.DefaultItem(account.Number, account.Number, account.NumberDescription(false)));
            }

            ChooseOption.ShowPopup(items, sender, OnAccountChosen);
        }

        /// <summary>
        /// With a symbol passed to InitPage, its data is loaded right away; otherwise focus goes to
        /// the asset edit box.
        /// </summary>
        public void OnPageShown()
        {
            if (InitialPageIndex > 0)
            {
                OnSymbolChanged();
            }
            else
                Find<UiEditBox>("AssetName").Focus();
        }

        /// <summary>
        /// Choosing the active account again does nothing. When _data rejects the new account, the
        /// wizard goes back to the asset picker, and the previous number is already saved for Close
        /// to restore.
        /// </summary>
        private void OnAccountChosen(object id)
        {
            if ((string)id == _data.CurrentCommisionData.AccountNumber)
                return;

            _lastActiveAccountNumber = _data.CurrentCommisionData.AccountNumber;

            if (!_data.UpdateAccount((string)id))
            {
                ChangeAsset();
                return;
            }

            PrepareAdditionalData();
        }

        /// <summary>
        /// Optional "Symbol" parameter preloads the asset. InitTypePage must run here, before any
        /// UpdateUi, because it moves _data to its first step.
        /// </summary>
        public override void InitPage(InvokeParameters parameters)
        {
            var symbol = parameters.Get<Symbol>("Symbol");

            if (symbol != null)
            {
                AssetName.StringValue = symbol.LongName;
                _data.InitSymbol(symbol);
                InitialPageIndex = 1;
            }

            InitTypePage();
            InitDefinitionPage();
        }

        /// <summary>
        /// Central refresh. It sets the screen heading and runs the matching per-screen update,
        /// then copies that screen's Next flag to NextScreenEnabled. The slave screen of DetailsOCO
        /// uses the TP/SL layout and NextEnabled. Every other slave screen reuses the definition
        /// layout and NextSubOrderEnabled. The type-selection screen leaves Next enabled.
        /// </summary>
        void UpdateUi()
        {
            bool nextScreenEnabled = true;
            if (_data.CurrentScreen == NewDDMPlusCommisionData.Screens.typeSelecion)
            {
                ScreenAdName.StringValue = NewDDMPlusCommisionData.OperationLabel(_data.DdmOrderType, false);
            }
            else
            {
                ScreenAdName.StringValue = _data.CurrentOperationLabel();
                if (_data.CurrentScreen == NewDDMPlusCommisionData.Screens.mainScreen)
                {
                    UpdateDefinitionUi();
                    nextScreenEnabled = NextEnabled.Value;
                }
                else if (_data.CurrentScreen == NewDDMPlusCommisionData.Screens.detailScreen)
                {
                    UpdateDetailsPage();
                    nextScreenEnabled = NextDetailEnabled.Value;
                }
                else if (_data.CurrentScreen == NewDDMPlusCommisionData.Screens.slaveScreen)
                {
                    if (_data.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DetailsOCO)
                    {
                        UpdateSubOrderUi();
                        nextScreenEnabled = NextEnabled.Value;
                    }
                    else
                    {
                        UpdateDefinitionUi();
                        nextScreenEnabled = NextSubOrderEnabled.Value;
                    }
                }
            }
            NextScreenEnabled.Value = nextScreenEnabled;
        }

        // Section definition page
        private SharedValue<bool> CurrNextEnabled
        {
            // Chooses the Next flag of the current screen: NextSubOrderEnabled on the slave screen
            // and NextEnabled elsewhere. The setter copies only the bool, so the bound objects
            // keep their identity.
            get
            {
                if (_data.CurrentScreen == NewDDMPlusCommisionData.Screens.slaveScreen)
                    return NextSubOrderEnabled;
                return NextEnabled;
            }
            set
            {
                if (_data.CurrentScreen == NewDDMPlusCommisionData.Screens.slaveScreen)
                    NextSubOrderEnabled.Value = value.Value;
                else
                    NextEnabled.Value = value.Value;
            }
        }

        /// <summary>
        /// Recomputes the definition screen. Both Next flags start true. _tempNext then narrows
        /// step by step, and each change is forwarded to the current screen's flag. It needs an
        /// account, a chosen side, a quantity from 1 to MaxCount, and for Limit and StopLimit a
        /// positive limit. For example, quantity 0 forces _tempNext to false.
        /// </summary>
        void UpdateDefinitionUi()
        {
            NextSubOrderEnabled.Value = true;
            NextEnabled.Value = true;

            SelectedBuySellOption.Value = (int)_data.CurrentOrderSide.Value;

            _tempNext.Value = _data.GetCurrentAccount() != null;
            PropertiesEnabled.Value = _data.CurrentOrderSide.Value != OrderSide.SideValue.NonValue;
            LimitEnabled.Value = PropertiesEnabled.Value && _data.OrderType.Value != OrderType.ValueType.Market;
            LimitActEnabled.Value = LimitEnabled.Value;

            _tempNext.Value &= PropertiesEnabled.Value;
            CountInvalid.Value = false;

            if (_data.Quantity <= 0 || _data.Quantity > _data.MaxCount)
                _tempNext.Value = false;
            LimitActInvalid.Value = false;

            // An existing order's quantity is never editable. On the slave screen only StopLoss
            // allows editing the quantity.
            CountEnabled.Value = !_data.IsEditing() && (_data.CurrentScreen != NewDDMPlusCommisionData.Screens.slaveScreen || _data.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.StopLoss);
            Count.Format(EditNumberCulture, "{0}", _data.Quantity);

            // The down arrow needs a quantity above 1, so stepping cannot go below 1; with
            // quantity 1 it is disabled.
            if (CountEnabled.Value)
            {
                CountInvalid.Value = !(_data.Quantity > 0 && _data.Quantity <= _data.MaxCount);
                CountEnabled.Value = PropertiesEnabled.Value;
                CountDownEnabled.Value = PropertiesEnabled.Value && _data.Quantity > 1;
            }
            else
            {
                CountEnabled.Value = false;
                CountDownEnabled.Value = false;
            }
            // Without a side, the quantity field is emptied and locked, whatever was computed
            // above.
            if (!PropertiesEnabled.Value)
            {
                Count.Clear();
                CountEnabled.Value = false;
                CountInvalid.Value = false;
            }

            // Only Limit and StopLimit use the limit field. For every other type it is emptied and
            // marked valid.
            if (PropertiesEnabled.Value && (_data.OrderType.Value == OrderType.ValueType.Limit || _data.OrderType.Value == OrderType.ValueType.StopLimit))
            {
                if (_data.Limit <= 0)
                    _tempNext.Value = false;
                LimitEnabled.Value = true;
                Limit.Format(EditNumberCulture, _valueFormat, _data.Limit);
                LimitInvalid.Value = !(_data.Limit > 0);
            }
            else
            {
                Limit.Clear();
                LimitInvalid.Value = false;
                LimitEnabled.Value = false;
            }

            // Activation limit: with no value set, a hint from GetActivationLimitOrLimit is shown
            // and a required limit blocks the sub-order Next; a set value must pass
            // ValidateActivationLimit. Only NextSubOrderEnabled is narrowed here, not NextEnabled.
            if (!LimitActEnabled.Value)
            {
                LimitAct.Clear();
                LimitActInvalid.Value = false;
            }
            else if (_data.GetActivationLimit() <= 0)
            {
                LimitAct.Clear();
                LimitActHint.Format(EditNumberCulture, _valueFormat, _data.GetActivationLimitOrLimit());
                LimitActRequired.Value = _data.IsRequiredActLimit();
                NextSubOrderEnabled.Value &= !LimitActRequired.Value;
            }
            else
            {
                LimitActRequired.Value = false;
                LimitAct.Format(EditNumberCulture, _valueFormat, _data.GetActivationLimit());
                LimitActInvalid.Value = !ValidateActivationLimit(_data.GetActivationLimit());
                NextSubOrderEnabled.Value &= !LimitActInvalid.Value;
            }
            BrokerAccount account = _data.GetCurrentAccount();
            if (account != null)
            {
                AccountNumber.StringValue = account.Number;
                AccountType.StringValue = account.NumberDescription(true);
            }
            else
            {
                AccountNumber.Clear();
                AccountType.Clear();
            }
            // The order-type chooser is enabled only when more than one type is available.
            OrderTypeEnabled.Value = PropertiesEnabled.Value && _data.CurrentAvailableOrderTypes.Where(o => o != null).Count() > 1;
            OrderTypeName.StringValue = _data.OrderType.Label();
            // Saves the texts just displayed as the fall-back values for the Changed handlers.
            _lastLimit = Limit.StringValue;
            _lastLimitAct = LimitAct.StringValue;

        }

        /// <summary>
        /// Runs on each edit. FixAndValidate uses the symbol's precisions and a bound of 999999;
        /// rejected text is replaced by the last accepted text.
        /// </summary>
        public string LimitChanged(string text)
        {
            if(!NumberFormatter.FixAndValidate(ref text, _data.RequestedProperties.Precision, _data.RequestedProperties.MaxPrecision, 999999, false))
            {
                return _lastLimit;
            }

            _lastLimit = text;
            return text;
        }

        /// <summary>
        /// Parses with en-US rules that allow a decimal point but no sign or group separator. A
        /// failed parse leaves value at 0, which makes the limit 0 and marks it invalid. For
        /// example, "12.5" gives 12.5 and "abc" gives 0.
        /// </summary>
        public void LimitApply(string text)
        {
            double value = 0;
            double.TryParse(text, System.Globalization.NumberStyles.AllowDecimalPoint, EditNumberCulture, out value);
            _data.Limit = value;

            Limit.StringValue = text;
            UpdateUi();
        }

        /// <summary>
        /// Keeps the leading run of digits and drops everything from the first non-digit on. For
        /// example, "12a3" becomes "12", "a1" becomes an empty string, and an empty input is
        /// returned unchanged.
        /// </summary>
        public string CleanInvalidChars(string text)
        {
            string result = text;

            for (int i = 0; i < text.Length; i++)
            {
                if (!char.IsDigit(text[i]))
                {
                    result = text.Substring(0, i);
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Empty, whitespace-only or unparsable text gives 0. QuantityChanged is set only when the
        /// number really differs from the current quantity.
        /// </summary>
        public void CountApply(string text)
        {
            int value = 0;
            if (!text.IsNullOrWhiteSpace())
            {
                int.TryParse(text, out value);
            }
            if (value != _data.Quantity)
            {
                _data.Quantity = value;
                _data.QuantityChanged = true;
            }

            UpdateUi();
        }

        /// <summary>
        /// Works only while no edit box has focus, so typed text is not overwritten. It moves the
        /// quantity by one; any exception is caught and the tick is dropped.
        /// </summary>
        public void CountTick(bool up)
        {
            UiHelpers.DoActionWhenNoEditBoxFocused(
                () =>
                {
                    try
                    {
                        _data.Quantity += (up ? 1 : -1);
                        _data.QuantityChanged = true;
                        
                        UpdateUi();
                    }
                    catch
                    {

                    }
                }
                    );
        }

        /// <summary>
        /// Steps the limit by the price tick through ComputeStep. Without a step table ComputeStep
        /// returns 0, which then becomes the limit.
        /// </summary>
        public void LimitTick(bool up)
        {
            UiHelpers.DoActionWhenNoEditBoxFocused(
                    () =>
                    {
                        try
                        {
                            _data.Limit = ComputeStep(up, _data.Limit);
                            UpdateUi();
                        }
                        catch
                        {

                        }
                    }
                        );
        }

        string _lastLimitAct;

        /// <summary>
        /// Rejects values of 0 or less. Off the main screen of a NewDetailsRTS order, the reference
        /// is the main order's activation limit when positive, otherwise its limit. If the sides
        /// differ or both are Sell, the value must lie strictly below the reference; if both are
        /// Buy, strictly above. For example, main Buy with reference 100 and sub-order Sell: 99
        /// passes and 100 fails. Off the main screen, StopLoss defers to _data.ValidateActLimit.
        /// </summary>
        bool ValidateActivationLimit(double newVal)
        {
            if (newVal <= 0)
                return false;

            if (_data.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.NewDetailsRTS && !_data.MainScreen)
            {
                double val = (_data.CurrentCommisionData.ActivationLimit > 0 ? _data.CurrentCommisionData.ActivationLimit.Value : _data.CurrentCommisionData.Limit);
                if (_data.CurrentCommisionData.OrderSide.Value != _data.CurrentOrderSide.Value || (_data.CurrentCommisionData.OrderSide.Value == OrderSide.SideValue.Sell && _data.CurrentOrderSide.Value == OrderSide.SideValue.Sell))
                {
                    if (newVal >= val)
                        return false;
                }
                else
                {
                    if (newVal <= val)
                        return false;
                }
            }

            if (_data.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.StopLoss && !_data.MainScreen)
            {
                return _data.ValidateActLimit(newVal);
            }

            return true;
        }

        
        /// <summary>
        /// Contracted accounts are pinned to the trade date, or today when it is missing. Other
        /// accounts use the response's expire date, or the current year's 31 December at 23:59:59
        /// when none is given.
        /// </summary>
        DateTime MaxDate
        {
            get
            {
                if (_isContracted) return _data.SecInfoResponse.TradeDate ?? DateTime.Today;
                var maxExpire = new DateTime(DateTime.Now.Year, 12, 31, 23, 59, 59);
                return _data.SecInfoResponse.ExpireDate ?? maxExpire;
            }
        }

        /// <summary>
        /// Earliest selectable date: the response's trade date, or today when it is missing.
        /// </summary>
        DateTime MinDate
        {
            get
            {
                if (_isContracted) return _data.SecInfoResponse.TradeDate ?? DateTime.Today;
                return _data.SecInfoResponse.TradeDate ?? DateTime.Today;
            }
        }

        /// <summary>
        /// Latest selectable time: the close time of day, or 23:59:59 when no close time is given.
        /// </summary>
        TimeSpan MaxTime
        {
            get
            {
                if (_data.SecInfoResponse.NorsavanCloseTime != null) return _data.SecInfoResponse.NorsavanCloseTime.Value.TimeOfDay;
                return new TimeSpan(23, 59, 59);
            }
        }

        /// <summary>
        /// Contracted accounts use the trade date's time of day when one is present. A trade date
        /// after today starts at the open time, or midnight without one. Otherwise the later of the
        /// open time and the current time is used; for example, with open 09:00 the result is 10:30
        /// at 10:30 and 09:00 at 08:00.
        /// </summary>
        TimeSpan MinTime
        {
            get
            {
                if (_isContracted)
                {
                    if (_data.SecInfoResponse.TradeDate != null)
                        return _data.SecInfoResponse.TradeDate.Value.TimeOfDay;
                }
                if (_data.CurrentCommisionData.TradeDate > DateTime.Today)
                {
                    if (_data.SecInfoResponse.NorsavanOpenTime != null)
                        return _data.SecInfoResponse.NorsavanOpenTime.Value.TimeOfDay;
                    return TimeSpan.FromTicks(0);
                }
                if (_data.SecInfoResponse.NorsavanOpenTime != null)
                {
                    if (_data.SecInfoResponse.NorsavanOpenTime.Value.TimeOfDay > DateTime.Now.TimeOfDay)
                        return _data.SecInfoResponse.NorsavanOpenTime.Value.TimeOfDay;
                }
                return DateTime.Now.TimeOfDay;
            }
        }

        /// <summary>
        /// Chooses which price caption the detail screen shows: price for DetailsLine and
        /// NewDetailsRTS, threshold for NewDetailsOSO, limit for StopLoss and DetailsOCO. Any other
        /// type leaves the flags as they were.
        /// </summary>
        void InitializeDetailsPage()
        {
            if (_data.CurrentCommisionData.NorsavanDdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DetailsLine || _data.CurrentCommisionData.NorsavanDdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.NewDetailsRTS)
            {
                PriceLabelVisible.Value = true;
                ThresholdLabelVisible.Value = false;
                LimitLabelVisible.Value = false;
            }
            else if (_data.CurrentCommisionData.NorsavanDdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.NewDetailsOSO)
            {
                ThresholdLabelVisible.Value = true;
                PriceLabelVisible.Value = false;
                LimitLabelVisible.Value = false;
            }
            else if (_data.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.StopLoss || _data.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DetailsOCO)
            {
                LimitLabelVisible.Value = true;
                PriceLabelVisible.Value = false;
                ThresholdLabelVisible.Value = false;
            }
            UpdateUi();
        }

        /// <summary>
        /// Recomputes the detail screen from the commission data: validity, start and end,
        /// effective time, deferred payment and activation limit. NextDetailEnabled starts true and
        /// only narrows from there.
        /// </summary>
        void UpdateDetailsPage()
        {
            Suffix.StringValue = _data.ActivationLimitSuffix;

            NextDetailEnabled.Value = true;
            LimitActInvalid.Value = false;

            FromTimeEnabled.Value = true;
            Validity.StringValue = TimeInForceInternal.LongLabel(_data.CurrentCommisionData.TimeInForce);
            From.StringValue = DateTimeHelper.FormatShortDate(_data.CurrentCommisionData.TradeDate, false);
            // ToTime orders choose only a time of day, so the end field shows the time; every
            // other validity shows the date.
            if (_data.CurrentCommisionData.TimeInForce == TimeInForceInternal.ValueType.ToTime)
                To.StringValue = DateTimeHelper.FormatTime(_data.ExpireDate.TimeOfDay);
            else
                To.StringValue = DateTimeHelper.FormatShortDate(_data.ExpireDate, false);
            // When expire and trade dates fall on the same day, the start date is locked. Two
            // missing dates both default to the same value, so they also lock it.
            if (_data.SecInfoResponse.ExpireDate.GetValueOrDefault().Date == _data.SecInfoResponse.TradeDate.GetValueOrDefault().Date)
            {
                FromEnabled.Value = false;
            }
            else
            {
                FromEnabled.Value = true;
            }
            // Day validity fixes the end, so its field is locked.
            if (_data.CurrentCommisionData.TimeInForce == TimeInForceInternal.ValueType.Day)
            {
                ToEnabled.Value = false;
            }
            else
            {
                ToEnabled.Value = true;
            }
            if (_data.CurrentCommisionData.EffectiveTimeSet)
                FromTime.StringValue = DateTimeHelper.FormatTime(_data.CurrentCommisionData.EffectiveTime.TimeOfDay);
            else
                FromTime.Clear();
            // Deferred payment applies only to buys and only when the response allows it in some
            // form.
            OtpEnabled.Value = (_data.CurrentOrderSide.Value == OrderSide.SideValue.Buy && _data.SecInfoResponse != null && _data.SecInfoResponse.DeferredPaymentType.Value != DeferredPayment.DeferredPaymentValue.No);
            if (OtpEnabled.Value)
                Otp.StringValue = _data.CurrentCommisionData.Otp.AsLabel();
            else
                Otp.Clear();

            // Percent mode formats with two fixed decimals, otherwise the symbol's format is used.
            // An unset (0) activation limit shows a hint and may be required. A set one is
            // validated by _data, and a non-positive set value is shown through the fallback
            // value.
            LimitActEnabled.Value = _data.OrderType.Value != OrderType.ValueType.Market;
            if (!LimitActEnabled.Value)
            {
                LimitAct.Clear();
            }
            else if (_data.SecInfoResponse.NorsavanActPercent == true)
            {
                if (_data.GetActivationLimit() == 0)
                {
                    LimitAct.Clear();
                    LimitActHint.Format(EditNumberCulture, "{0:0.00}", _data.GetActivationLimitOrLimit());
                    LimitActRequired.Value = _data.IsRequiredActLimit();
                    NextDetailEnabled.Value &= !LimitActRequired.Value;
                }
                else
                {
                    LimitAct.Format(EditNumberCulture, "{0:0.00}", _data.GetActivationLimit() > 0 ? _data.GetActivationLimit() : _data.GetActivationLimitOrLimit());
                    LimitActInvalid.Value = !_data.ValidateActLimit();
                    NextDetailEnabled.Value = true;
                    LimitActRequired.Value = false;
                }
            }
            else
            {
                if (_data.GetActivationLimit() == 0)
                {
                    LimitAct.Clear();
                    LimitActHint.Format(EditNumberCulture, _valueFormat, _data.GetActivationLimitOrLimit());
                    LimitActRequired.Value = _data.IsRequiredActLimit();
                    NextDetailEnabled.Value &= !LimitActRequired.Value;
                }
                else
                {
                    LimitAct.Format(EditNumberCulture, _valueFormat, _data.GetActivationLimit() > 0 ? _data.GetActivationLimit() : _data.GetActivationLimitOrLimit());
                    LimitActInvalid.Value = !_data.ValidateActLimit();
                    NextDetailEnabled.Value = true;
                    LimitActRequired.Value = false;
                }
            }
            _lastLimit = Limit.StringValue;
            _lastLimitAct = LimitAct.StringValue;

            // An invalid activation limit blocks Next on the detail screen in every branch above.
            NextDetailEnabled.Value &= !LimitActInvalid.Value;

            // The account must exist here because its segment is read directly. Contracted
            // accounts lock the start date and also lock the end unless the validity is ToTime.
            _isContracted = _data.GetCurrentAccount().IsFromMarketSemgent(MarketSegment.ValueMarket.Contracted);
            if (_isContracted)
            {
                FromEnabled.Value = false;
                if (_data.CurrentCommisionData.TimeInForce != TimeInForceInternal.ValueType.ToTime)
                    ToEnabled.Value = false;
            }
        }

        /// <summary>
        /// Arrow step for the detail screen's activation limit. An unset OSO limit starts at the
        /// response's minimum condition instead of stepping. Percent mode steps through
        /// ComputePercentStep and price mode steps by the tick table.
        /// </summary>
        public void LimitActTickDetails(bool up)
        {
            UiHelpers.DoActionWhenNoEditBoxFocused(
                    () =>
                    {
                        if (_data.GetActivationLimit() == 0 && _data.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.NewDetailsOSO)
                            _data.SetActivationLimit(_data.SecInfoResponse.NorsavanActConditionMin.Value);
                        else if (_data.SecInfoResponse.NorsavanActPercent == true)
                            _data.SetActivationLimit(CalculatingHelper.ComputePercentStep(up, _data.GetActivationLimitOrLimit()));
                        else
                            _data.SetActivationLimit(ComputeStep(up, _data.GetActivationLimitOrLimit()));
                        UpdateUi();
                    }
                        );
        }

        /// <summary>
        /// In percent mode the text is first normalised to two decimals. A positive result sets the
        /// activation limit. Zero or a negative value clears it and empties the field, and
        /// unparsable text clears it too.
        /// </summary>
        public void LimitActApply(string text)
        {
            double value;
            if (_data.SecInfoResponse.NorsavanActPercent == true)
            {
                NumberFormatter.FixAndValidate(ref text, 2, 2, 999999, false);
                value = 0;
            }
            if (double.TryParse(text, System.Globalization.NumberStyles.AllowDecimalPoint, EditNumberCulture, out value))
            {
                if (value > 0)
                    _data.SetActivationLimit(value);
                else
                {
                    _data.SetActivationLimit(null);
                    LimitAct.StringValue = string.Empty;
                }
            }
            else
            {
                _data.SetActivationLimit(null);
            }
            UpdateUi();
        }

        /// <summary>
        /// Percent mode allows exactly two decimals; price mode uses the symbol's precisions.
        /// Rejected text falls back to the last accepted one.
        /// </summary>
        public string LimitActChanged(string text)
        {
            int precision = _data.SecInfoResponse.NorsavanActPercent == true ? 2 : _data.RequestedProperties.Precision;
            int maxPrecision = _data.SecInfoResponse.NorsavanActPercent == true ? 2 : _data.RequestedProperties.MaxPrecision;
            if (!NumberFormatter.FixAndValidate(ref text, precision, maxPrecision, 999999, false))
            {
                return _lastLimitAct;
            }

            _lastLimitAct = text;
            return text;
        }

        /// <summary>
        /// Start-date picker, bounded by MinDate and MaxDate.
        /// </summary>
        public void ChooseFrom(UiView sender)
        {
            ChooseDateTime.ShowPopup(sender, _data.CurrentCommisionData.TradeDate, MinDate, MaxDate, true, OnDateFrom);
        }

        /// <summary>
        /// Out-of-range dates show a message and are ignored. Otherwise an earlier expire date is
        /// pushed forward to the new start, a set effective time moves to the new day and keeps its
        /// clock time, and an expire time before the close time is raised to it. For example, with
        /// close 17:00, 12:00 becomes 17:00 and 18:00 stays.
        /// </summary>
        void OnDateFrom(DateTime date)
        {
            if (!CheckDataValidity(date))
                return;
            _data.CurrentCommisionData.TradeDate = date;
            if (_data.ExpireDate < _data.CurrentCommisionData.TradeDate)
            {
                _data.ExpireDate = _data.CurrentCommisionData.TradeDate;
            }
            if (_data.CurrentCommisionData.EffectiveTimeSet)
            {
                _data.CurrentCommisionData.EffectiveTime = _data.CurrentCommisionData.TradeDate.Date + _data.CurrentCommisionData.EffectiveTime.TimeOfDay;
            }
            if (_data.SecInfoResponse.NorsavanCloseTime != null)
            {
                if (_data.ExpireDate.TimeOfDay < _data.SecInfoResponse.NorsavanCloseTime.Value.TimeOfDay)
                    _data.ExpireDate = _data.ExpireDate.Date + _data.SecInfoResponse.NorsavanCloseTime.Value.TimeOfDay;
            }
            UpdateUi();
        }

        /// <summary>
        /// Wla and ToTime validities pick a time of day between MinTime and MaxTime; the others
        /// pick a date between MinDate and MaxDate.
        /// </summary>
        public void ChooseTo(UiView sender)
        {
            if (_data.CurrentCommisionData.TimeInForce == TimeInForceInternal.ValueType.Wla || _data.CurrentCommisionData.TimeInForce == TimeInForceInternal.ValueType.ToTime)
            {
                ChooseDateTime.ShowPopup(sender, _data.ExpireDate.TimeOfDay, MinTime, MaxTime, OnTimeTo);
            }
            else
            {
                ChooseDateTime.ShowPopup(sender, _data.ExpireDate, MinDate, MaxDate, true, OnDateTo);
            }
        }

        /// <summary>
        /// Accepts the end date after the same range check as the start date.
        /// </summary>
        void OnDateTo(DateTime date)
        {
            if (!CheckDataValidity(date))
                return;
            _data.ExpireDate = date;
            UpdateUi();
        }

        /// <summary>
        /// Time must lie between MinTime and MaxTime; otherwise a message is shown and the expire
        /// value is left unchanged.
        /// </summary>
        void OnTimeTo(TimeSpan time)
        {
            if (!CheckTimeValidity(time))
                return;
            // The chosen time is placed on the date chosen as the start.
            _data.ExpireDate =  _data.CurrentCommisionData.TradeDate.Date + time;
            UpdateUi();
        }

        /// <summary>
        /// Effective-time picker, starting from the current effective time of day.
        /// </summary>
        public void OnFromTime(UiView sender)
        {
            ChooseDateTime.ShowPopup(sender, _data.CurrentCommisionData.EffectiveTime.TimeOfDay, MinTime, MaxTime, OnFromTimeChosen);
        }

        /// <summary>
        /// Combines the trade date with the chosen hours, minutes and seconds, so fractions of a
        /// second are dropped, and marks the effective time as set.
        /// </summary>
        void OnFromTimeChosen(TimeSpan time)
        {
            if (!CheckTimeValidity(time))
                return;
            DateTime date = _data.CurrentCommisionData.TradeDate.Date;
            _data.CurrentCommisionData.EffectiveTime = new DateTime(date.Year, date.Month, date.Day, time.Hours, time.Minutes, time.Seconds);
            _data.CurrentCommisionData.EffectiveTimeSet = true;
            UpdateUi();
        }

        /// <summary>
        /// Both bounds are inclusive and compare full DateTime values, time of day included. On
        /// failure the message shows the allowed range.
        /// </summary>
        bool CheckDataValidity(DateTime date)
        {
            if (date > MaxDate || date < MinDate)
            {
                MessageBox.Message(string.Format(AppDictionary.Instance[":DateValidityMessageFormat"], DateTimeHelper.FormatShortDate(MinDate, false), DateTimeHelper.FormatShortDate(MaxDate, false)), "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Inclusive check in minutes, fractions included. For example, with range 09:00–17:00,
        /// 17:00 passes and 17:00:30 fails.
        /// </summary>
        bool CheckTimeValidity(TimeSpan time)
        {
            if (time.TotalMinutes - MinTime.TotalMinutes < 0 || MaxTime.TotalMinutes - time.TotalMinutes < 0)
            {
                MessageBox.Message(string.Format(AppDictionary.Instance[":TimeValidityMessageFormat"], DateTimeHelper.FormatTime(MinTime), DateTimeHelper.FormatTime(MaxTime)), "");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Possible and Cash deferred payment offer NoSplit and Split; Cash adds a Cash option. Any
        /// other type opens an empty list.
        /// </summary>
        public void ChangeOtp(UiView sender)
        {
            var items = new List<ChoosePopupController.Item>();

            if (_data.SecInfoResponse.DeferredPaymentType.Value == DeferredPayment.DeferredPaymentValue.Possible || _data.SecInfoResponse.DeferredPaymentType.Value == DeferredPayment.DeferredPaymentValue.Cash)
            {
                items.Add(new ChoosePopupController.DefaultItem(DeferredPaymentType.DeferredPaymentValue.NoSplit, DeferredPaymentType.AsLabel(DeferredPaymentType.DeferredPaymentValue.NoSplit)));
                items.Add(new ChoosePopupController.DefaultItem(DeferredPaymentType.DeferredPaymentValue.Split, DeferredPaymentType.AsLabel(DeferredPaymentType.DeferredPaymentValue.Split)));

                if (_data.SecInfoResponse.DeferredPaymentType.Value == DeferredPayment.DeferredPaymentValue.Cash)
                {
                    items.Add(new ChoosePopupController.DefaultItem(DeferredPaymentType.DeferredPaymentValue.Cash, DeferredPaymentType.AsLabel(DeferredPaymentType.DeferredPaymentValue.Cash)));
                }
            }

            ChooseOption.ShowPopup(items, sender, OnOtpChosen, VerticalAlignment.Top);
        }

        /// <summary>
        /// Stores the chosen deferred-payment value on the commission and refreshes.
        /// </summary>
        void OnOtpChosen(object id)
        {
            _data.CurrentCommisionData.Otp = EnumerationType<DeferredPaymentType, DeferredPaymentType.DeferredPaymentValue>.Create((DeferredPaymentType.DeferredPaymentValue)id);
            UpdateUi();
        }
        // Section definition page

        void UpdateSubOrderUi()
        {
            // Fills the TP/SL screen with the side label, order-type label, quantity and a
            // side-dependent color. Each missing price shows a hint, is marked required and
            // disables Next. The TP branch sets NextEnabled and the SL branch only narrows it, so
            // Next needs both prices set and valid. Precision falls back to 2 and 0 when no symbol
            // properties are loaded.
            ActivityLabel.StringValue = _data.CurrentOrderSide.Label();
            LimitLabel.StringValue = _data.OrderType.Label();
            TakeProfitCount.StringValue = _data.Quantity.ToString();
            ActivityColor.Value = _data.CurrentOrderSide.Value == OrderSide.SideValue.Sell ? ColorsManager.Instance[":DdmOrderSellText"].Value : ColorsManager.Instance[":DdmOrderBuyText"].Value;

            NextEnabled.Value = false;
            LimitPriceTPRequired.Value = false;
            LimitPriceSLRequired.Value = false;
            LimitPriceTPInvalid.Value = false;
            LimitPriceSLInvalid.Value = false;

            if (_data.GetActivationLimit(true) == 0)
            {
                LimitPriceTP.Clear();
                LimitPriceTPHint.StringValue = NumberFormatter.FormatNumberWithoutSpaces(_data.GetActivationLimitOrLimit(true), (_data.RequestedProperties?.Precision ?? 2), (_data.RequestedProperties?.MaxPrecision ?? 0), false);
                LimitPriceTPRequired.Value = true;
                NextEnabled.Value = false;
            }
            else
            {
                LimitPriceTP.StringValue = NumberFormatter.FormatNumberWithoutSpaces(_data.GetActivationLimit(true), (_data.RequestedProperties?.Precision ?? 2), (_data.RequestedProperties?.MaxPrecision ?? 0), false);
                LimitPriceTPInvalid.Value = !ValidatePrice(_data.GetActivationLimit(true), true);
                NextEnabled.Value = !LimitPriceTPInvalid.Value;
            }

            if (_data.GetActivationLimit(false) == 0)
            {
                LimitPriceSL.Clear();
                LimitPriceSLHint.StringValue = NumberFormatter.FormatNumberWithoutSpaces(_data.GetActivationLimitOrLimit(false), (_data.RequestedProperties?.Precision ?? 2), (_data.RequestedProperties?.MaxPrecision ?? 0), false);
                LimitPriceSLRequired.Value = true;
                NextEnabled.Value = false;
            }
            else
            {
                LimitPriceSL.StringValue = NumberFormatter.FormatNumberWithoutSpaces(_data.GetActivationLimit(false), (_data.RequestedProperties?.Precision ?? 2), (_data.RequestedProperties?.MaxPrecision ?? 0), false);
                LimitPriceSLInvalid.Value = !ValidatePrice(_data.GetActivationLimit(false), false);
                NextEnabled.Value &= !LimitPriceSLInvalid.Value;
            }
        }

        /// <summary>
        /// Last accepted TP and SL texts, used as fall-backs by the Changed handlers below.
        /// </summary>
        string _lastLimitTPAct;
        string _lastLimitSLAct;

        /// <summary>
        /// Take-profit counterpart of LimitChanged, with the same precision and bound.
        /// </summary>
        public string LimitActTPChanged(string text)
        {
            if (!NumberFormatter.FixAndValidate(ref text, _data.RequestedProperties.Precision, _data.RequestedProperties.MaxPrecision, 999999, false))
            {
                return _lastLimitTPAct;
            }

            _lastLimitTPAct = text;
            return text;
        }

        /// <summary>
        /// Positive input sets the take-profit activation limit. Zero, a negative value or
        /// unparsable text clears it.
        /// </summary>
        public void LimitActTPApply(string text)
        {
            double value = 0;
            if (double.TryParse(text, System.Globalization.NumberStyles.AllowDecimalPoint, EditNumberCulture, out value))
            {
                if (value > 0)
                    _data.SetActivationLimit(value, true);
                else
                {
                    _data.SetActivationLimit(null, true);
                    LimitAct.StringValue = string.Empty;
                }
            }
            else
            {
                _data.SetActivationLimit(null, true);
            }
            UpdateUi();
        }

        /// <summary>
        /// Stop-loss counterpart of LimitChanged.
        /// </summary>
        public string LimitActSLChanged(string text)
        {
            if (!NumberFormatter.FixAndValidate(ref text, _data.RequestedProperties.Precision, _data.RequestedProperties.MaxPrecision, 999999, false))
            {
                return _lastLimitSLAct;
            }

            _lastLimitSLAct = text;
            return text;
        }

        /// <summary>
        /// Positive input sets the stop-loss activation limit. Zero, a negative value or unparsable
        /// text clears it.
        /// </summary>
        public void LimitActSLApply(string text)
        {
            double value = 0;
            if (double.TryParse(text, System.Globalization.NumberStyles.AllowDecimalPoint, EditNumberCulture, out value))
            {
                if (value > 0)
                    _data.SetActivationLimit(value, false);
                else
                {
                    _data.SetActivationLimit(null, false);
                    LimitAct.StringValue = string.Empty;
                }
            }
            else
            {
                _data.SetActivationLimit(null, false);
            }
            UpdateUi();
        }

        /// <summary>
        /// Arrow step for the take-profit price, active only while no edit box has focus.
        /// </summary>
        public void LimitActTPTick(bool up)
        {
            UiHelpers.DoActionWhenNoEditBoxFocused(
                    () =>
                    {
                        SetPrice(true, up);
                        UpdateUi();
                    }
                    );
        }

        /// <summary>
        /// Steps from the current value, or from the fallback that GetActivationLimitOrLimit
        /// returns for that selector, and stores the result on the same selector.
        /// </summary>
        void SetPrice(bool takeProfit, bool up)
        {
            _data.SetActivationLimit(ComputeStep(up, _data.GetActivationLimitOrLimit(takeProfit)), takeProfit);
        }

        /// <summary>
        /// Arrow step for the stop-loss price, active only while no edit box has focus.
        /// </summary>
        public void LimitActSLTick(bool up)
        {
            UiHelpers.DoActionWhenNoEditBoxFocused(
                    () =>
                    {
                        SetPrice(false, up);
                        UpdateUi();
                    }
                    );
        }

        /// <summary>
        /// Collects the main order's references. Market orders have none. Pkc orders keep only the
        /// activation limit and drop the limit. Missing references are skipped by the side-specific
        /// checks.
        /// </summary>
        bool ValidatePrice(double newVal, bool takeProfit)
        {
            if (newVal <= 0)
                return false;

            double? limit = null;
            double? activationLimit = null;
            if (_data.CurrentCommisionData.OrderType.Value != OrderType.ValueType.Market)
            {
                limit = (_data.CurrentCommisionData.OrderType.Value != OrderType.ValueType.Pkc ? _data.CurrentCommisionData.Limit : (double?)null);
                activationLimit = _data.CurrentCommisionData.ActivationLimit;
            }
            if (takeProfit)
            {
                return ValidateTPPrice(newVal, limit, activationLimit);
            }
            else
            {
                return ValidateSLPrice(newVal, limit, activationLimit);
            }
        }

        /// <summary>
        /// Sell: take-profit must be at or above each reference and strictly above sub-commission
        /// 1's activation limit. Buy: the mirror image. For example, Sell with limit 100 and that
        /// value at 105: 104 fails the limit check, 105 fails the strict check and 106 passes.
        /// </summary>
        bool ValidateTPPrice(double newVal, double? limit, double? activationLimit)
        {
            if (_data.CurrentOrderSide.Value == OrderSide.SideValue.Sell)
            {
                if (limit != null && !(newVal >= limit.Value))
                    return false;
                if (activationLimit != null && !(newVal >= activationLimit.Value))
                    return false;

                if (_data.CurrentCommisionData.SubCommissionsData[1].ActivationLimit != null && _data.CurrentCommisionData.SubCommissionsData[1].ActivationLimit >= newVal)
                    return false;
            }
            else
            {
                if (limit != null && !(newVal <= limit.Value))
                    return false;
                if (activationLimit != null && !(newVal <= activationLimit.Value))
                    return false;

                if (_data.CurrentCommisionData.SubCommissionsData[1].ActivationLimit != null && _data.CurrentCommisionData.SubCommissionsData[1].ActivationLimit <= newVal)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Sell: stop-loss must be at or below each reference and strictly below sub-commission 0's
        /// activation limit. Buy: at or above and strictly above. This mirrors the take-profit
        /// check, so the two prices can never be equal.
        /// </summary>
        bool ValidateSLPrice(double newVal, double? limit, double? activationLimit)
        {
            if (_data.CurrentOrderSide.Value == OrderSide.SideValue.Sell)
            {
                if (limit != null && !(newVal <= limit.Value))
                    return false;
                if (activationLimit != null && !(newVal <= activationLimit.Value))
                    return false;

                if (_data.CurrentCommisionData.SubCommissionsData[0].ActivationLimit != null && newVal >= _data.CurrentCommisionData.SubCommissionsData[0].ActivationLimit)
                    return false;
            }
            else
            {
                if (limit != null && !(newVal >= limit.Value))
                    return false;
                if (activationLimit != null && !(newVal >= activationLimit.Value))
                    return false;

                if (_data.CurrentCommisionData.SubCommissionsData[0].ActivationLimit != null && newVal <= _data.CurrentCommisionData.SubCommissionsData[0].ActivationLimit)
                    return false;
            }
            return true;
        }

        // Section type page

        public readonly SharedValue<int> CurrentTypeIndex = new SharedValue<int>(0);

        /// <summary>
        /// Moves _data to its first step and reacts to later type-index changes.
        /// </summary>
        void InitTypePage()
        {
            _data.NextStep();
            CurrentTypeIndex.ValueChanged += new SharedValue<int>.ValueChangedDelegate(CurrentTypeIndex_ValueChanged);
        }

        /// <summary>
        /// One entry per DdmOrderTypeValue except NonValue, in enum order. The entry matching the
        /// current type starts checked, and its label comes from its position in this filtered
        /// list.
        /// </summary>
        public void OnViewAdded()
        {
            List<DdmOrderType.DdmOrderTypeValue> allValues = new List<DdmOrderType.DdmOrderTypeValue>() { DdmOrderType.DdmOrderTypeValue.NonValue };
            var items = Enum.GetValues(typeof(DdmOrderType.DdmOrderTypeValue)).CastTo<DdmOrderType.DdmOrderTypeValue>().Except(allValues).ToList();
            for (int i = 0; i < items.Count(); i++)
            {
                Items.Add(new CommisionTypeDescription(Checked, _data.DdmOrderType.Value == items.ElementAt(i)) { Name = NewDDMPlusCommisionData.CreateOperationLabel(i, true), OrderType = (DdmOrderType)items.ElementAt(i) });
            }
        }

        /// <summary>
        /// Order-type entries shown on the type page. Rebuilt by OnViewAdded and emptied by
        /// OnViewRemoved, so adding the view again does not duplicate them.
        /// </summary>
        public readonly ItemsList<CommisionTypeDescription> Items = new ItemsList<CommisionTypeDescription>();

        /// <summary>
        /// Radio-group behaviour: an uncheck is reverted at once. A check is applied only when
        /// CanChange accepts it, and then every other entry is unchecked.
        /// </summary>
        void Checked(CommisionTypeDescription item, bool isChecked)
        {
            if (!isChecked)
            {
                item.SetChecked();
                return;
            }
            if (!CanChange(item))
                return;
            for (int i = 0; i < Items.Count; i++)
            {
                var it = Items[i];
                if (isChecked && it != item)
                    it.UnChecked();
            }
            UpdateUi();
        }

        /// <summary>
        /// Empties the list so the next OnViewAdded starts fresh.
        /// </summary>
        public void OnViewRemoved()
        {
            Items.Clear();
        }

        /// <summary>
        /// Runs only on the type-selection screen. It creates the commission for the side and syncs
        /// the selector before hooking the side handler, which calls UpdateSide with true.
        /// </summary>
        void InitOrderPage(OrderSide orderSide)
        {
            if (_data.CurrentScreen == NewDDMPlusCommisionData.Screens.typeSelecion)
            {
                _data.InitCommission(orderSide);
                SelectedBuySellOption.Value = (int)_data.CurrentOrderSide.Value;
                SelectedBuySellOption.ValueChanged += (v) =>
                {
                    _data.UpdateSide(OrderSide.Create((OrderSide.SideValue)v), true);
                    UpdateUi();
                };
                UpdateUi();
            }
        }

        /// <summary>
        /// With an existing commission of another type, the entry is unchecked and confirmation is
        /// requested. retVal is read when the method returns, so on this path it is true only if
        /// YesNo already ran its callback. On yes the commission is dropped with the symbol kept,
        /// the new type is set and the entry is checked again. With no commission, or the same
        /// type, the type is set directly.
        /// </summary>
        bool CanChange(CommisionTypeDescription item)
        {
            bool retVal = false;
            if (_data.CurrentCommisionData != null && _data.DdmOrderType.Value != item.OrderType.Value)
            {
                item.UnChecked();
                MessageBox.YesNo(":changeTypeWarning", ":changeTypeWarningTitle", () =>
                {
                    var symbol = _data.CurrentSymbol;
                    _data.DropCommision();
                    _data.CurrentSymbol = symbol;
                    retVal = true;
                    _data.DdmOrderType = item.OrderType;
                    item.Checked.Value = true;
                });
            }
            else
            {
                retVal = true;
                _data.DdmOrderType = item.OrderType;
            }
            return retVal;
        }

        /// <summary>
        /// A type-index change with a commission in progress needs confirmation; on yes the
        /// commission is dropped and the symbol reloaded from MakeDdmOrder.Symbol.
        /// </summary>
        void CurrentTypeIndex_ValueChanged(int newValue)
        {
            if(_data.CurrentCommisionData != null)
            {
                MessageBox.YesNo(":changeTypeWarning", ":changeTypeWarningTitle", () =>
                {
                    _data.DropCommision();

                    _data.CurrentSymbol = MakeDdmOrder.Symbol;
                    

                    UpdateUi();
                });
            }
            else
                UpdateUi();
                
           
        }

        /// <summary>
        /// Set directly because its callers already run on the UI thread.
        /// </summary>
        void ShowWaitForResponse()
        {
            WaitForResponseVisible.Value = true;
        }

        /// <summary>
        /// Posted to the UI thread because network callbacks call it.
        /// </summary>
        void HideWaitForResponse()
        {
            UiTask.BeginInvoke(() =>
            {
                WaitForResponseVisible.Value = false;
            });
        }

        /// <summary>
        /// True only while Next runs. The buy/sell handler hooked by _data_InitializedEvent passes
        /// it to UpdateSide.
        /// </summary>
        bool _automaticUpdate = false;

        /// <summary>
        /// Moves the page slider unless the last step was already reached, then advances _data and
        /// records whether this is the final step. On the DetailsOCO slave screen the slider moves
        /// one more page, since that screen has its own page.
        /// </summary>
        public void Next()
        {
            _automaticUpdate = true;
            if (!Finish.Value)
            {
                _pageSlider.SelectedIndex ++;
            }
            Finish.Value = _data.NextStep();
            NextEnabled.Value = true;
            if (_data.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DetailsOCO && _data.CurrentScreen == NewDDMPlusCommisionData.Screens.slaveScreen)
            {
                _pageSlider.SelectedIndex++;
            }
            UpdateUi();
            _automaticUpdate = false;
        }

        /// <summary>
        /// Steps back one page, plus one more when DetailsOCO lands on the detail screen, to undo
        /// Next's double move. From the first page it returns to the asset picker.
        /// </summary>
        public void Less()
        {
            if (_pageSlider.SelectedIndex > 0)
            {
                _pageSlider.SelectedIndex --;
                Finish.Value = _data.PrevStep();
                if (_data.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DetailsOCO && _data.CurrentScreen == NewDDMPlusCommisionData.Screens.detailScreen)
                {
                    _pageSlider.SelectedIndex--;
                }
                UpdateUi();
            }
            else
                ChangeAsset();
        }

        /// <summary>
        /// On the asset picker with a symbol, a commission and a saved page, closing returns to the
        /// order pages and re-applies the account, falling back to the one used before. Otherwise
        /// the wizard really closes and the commission is dropped.
        /// </summary>
        public override void Close()
        {
            if (_contentSlider.SelectedIndex == 0 && _data.CurrentSymbol != null && _data.CurrentCommisionData != null && _currentIndex > 0)
            {
                _contentSlider.SelectedIndex = _currentIndex;
                if (!_data.UpdateAccount(_data.CurrentCommisionData.AccountNumber))
                {
                    _data.UpdateAccount(_lastActiveAccountNumber);
                }
            }
            else
            {
                base.Close();
                _data.DropCommision();
            }
        }

        // Helpers

        static readonly System.Globalization.CultureInfo EditNumberCulture = new System.Globalization.CultureInfo("en-US");

        /// <summary>
        /// Returns 0 when no security info or step table is present. Otherwise the tick for the
        /// value and direction comes from StepsQuotes, and CalculatingHelper applies one step.
        /// </summary>
        double ComputeStep(bool up, double value)
        {
            if (_data.SecInfoResponse == null || _data.SecInfoResponse.StepsQuotes == null)
                return 0;
            return (double)CalculatingHelper.ComputeStep(up ? 1 : -1, value, _data.SecInfoResponse.StepsQuotes.GetTick(value, up ? 1 : -1));
        }

        /// <summary>
        /// Number of wizard steps as _data reports it.
        /// </summary>
        int IIndexedElement.Count { get { return _data.WizardStepCount(); } }

        /// <summary>
        /// Every step indicator gets an empty caption.
        /// </summary>
        public void GetText(SharedString text, int index)
        {
            text.StringValue = "";
        }
        #region Ddm2

        /// <summary>
        /// Heading shown above the wizard, set by UpdateUi.
        /// </summary>
        public readonly SharedString ScreenAdName = new SharedString();


        /// <summary>
        /// For NewDetailsRTS and DetailsOCO on the main screen, changing the activation limit after
        /// a sub-order price is set needs confirmation. On yes it steps from the set value only,
        /// not the fallback. Every other case steps from GetActivationLimitOrLimit at once.
        /// </summary>
        public void LimitActTick(bool up)
        {
            UiHelpers.DoActionWhenNoEditBoxFocused(
                    () =>
                    {
                        if (_data.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.NewDetailsRTS || _data.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DetailsOCO)
                        {
                            if (_data.MainScreen && (_data.CurrentCommisionData.SubCommissionsData[0].ActivationLimit != null || (_data.CurrentCommisionData.SubCommissionsData.Count > 1 && _data.CurrentCommisionData.SubCommissionsData[1].ActivationLimit != null)))
                            {
                                MessageBox.YesNo(AppDictionary.Instance[":DDMLimitChangeMessage"], AppDictionary.Instance[":DDMOrderTypeTitle"], () =>
                                {
                                    _data.SetActivationLimit(ComputeStep(up, _data.GetActivationLimit()));
                                    UpdateUi();
                                }
                                );
                                return;
                            }
                        }
                        double val = ComputeStep(up, _data.GetActivationLimitOrLimit());
                        _data.SetActivationLimit(val);
                        UpdateUi();
                    }
                        );
        }

        

        /// <summary>
        /// Without a Tallelio login nothing is sent. Otherwise the order and its calculate request
        /// are built, the handler is attached and the request goes out behind the wait overlay.
        /// </summary>
        public void ProcessOrder()
        {
            if (_norsavanServiceProvider.AlreadyTallelioLoggedIn)
            {
                _order = _data.GenerateOrder();
                _orderCalculate = _data.CreateOrderCalculate();
                _orderCalculate.OrderCalculateHandler += OnOrderCalculated;
                ShowWaitForResponse();
                _tallelioClient.OrderCalculate(_orderCalculate);
            }
        }

        /// <summary>
        /// Detaches first so the request fires this handler only once. After a disconnect it
        /// returns quietly and keeps _order. Other errors are shown on the UI thread and clear the
        /// pending order. A valid answer moves on to the collar check.
        /// </summary>
        void OnOrderCalculated(object sender, OrderCalculateEventArgs args)
        {
            _orderCalculate.OrderCalculateHandler -= OnOrderCalculated;
            HideWaitForResponse();
            if (!args.IsValid)
            {
                if (args.Disconnect == true)
                    return;
                UiTask.BeginInvoke(() =>
                {
                    BosMessageBox.Show("", ":orderError_Title", args);
                    _order = null;
                    _orderCalculate = null;
                });
                return;
            }
            OnOrderCalculatedCollarCheck(args.OrderCalculateResponse);
        }

        /// <summary>
        /// A high collar takes precedence over a low one. The message shows the collar value in the
        /// price format with the unit. The first button writes the collar onto the order and shows
        /// the summary; the second calls Correct. Without a collar the summary opens directly.
        /// </summary>
        private void OnOrderCalculatedCollarCheck(EvroMex.MessagesReceived.OrderCalculateResponse response)
        {
            if (response.NorsavanCollarHigh.HasValue)
            {
                string message = string.Format(_order.OrderSide.Value == OrderSide.SideValue.Buy ? AppDictionary.Instance[":OrderSummaryNorsavanCollarHighBuy"] : AppDictionary.Instance[":OrderSummaryNorsavanCollarHighSell"], string.Format(EditNumberCulture, _valueFormat, response.NorsavanCollarHigh), _data.DataReceiver.Unit);
                UiTask.BeginInvoke(() =>
                {
                    MessageBox.CustomTwoButtons(message, ":orderCollarModify_Title", () =>
                    {
                        _order.NorsavanCollarHigh = response.NorsavanCollarHigh;
                        ShowSummary(response);
                        _order = null;
                        _orderCalculate = null;
                    },
                    () =>
                    {
                        Correct();
                    }, ":OrderConfirmationCollarOK", ":OrderConfirmationCollarEnchance", false);
                });
                return;
            }
            else if (response.NorsavanCollarLow.HasValue)
            {
                string message = string.Format(_order.OrderSide.Value == OrderSide.SideValue.Buy ? AppDictionary.Instance[":OrderSummaryNorsavanCollarLowBuy"] : AppDictionary.Instance[":OrderSummaryNorsavanCollarLowSell"], string.Format(EditNumberCulture, _valueFormat, response.NorsavanCollarLow), _data.DataReceiver.Unit);

                UiTask.BeginInvoke(() =>
                {
                    MessageBox.CustomTwoButtons(message, ":orderCollarModify_Title", () =>
                    {
                        _order.NorsavanCollarLow = response.NorsavanCollarLow;
                        ShowSummary(response);
                        _order = null;
                        _orderCalculate = null;
                    },
                    () =>
                    {
                        Correct();
                    }, ":OrderConfirmationCollarOK", ":OrderConfirmationCollarEnchance", false);
                });
                return;
            }
            else
            {
                UiTask.BeginInvoke(() =>
                {
                    ShowSummary(response);
                    _order = null;
                    _orderCalculate = null;
                });
            }
        }

        /// <summary>
        /// Opens the summary popup for the calculated order. When sending completes, the controller
        /// navigates away and drops the commission.
        /// </summary>
        private void ShowSummary(OrderCalculateResponse response)
        {
            SummaryVisible.Value = true;
            var s = new SingleDdmOrderSummary(_order, response, _data, _data.SecInfoResponse);
            s.Operation = NewDDMPlusCommisionData.OperationDescription(_data.DdmOrderType);
            s.SendCompleted += new EmptyArgsVoidDelegate(() =>
            {
                NavigateTo((string)null);
                _data.DropCommision();
            });
            s.ShowPopup();
        }

        /// <summary>
        /// Hides the summary and clears the pending order, so the user can edit again.
        /// </summary>
        public void Correct()
        {
            SummaryVisible.Value = false;
            _order = null;
            _orderCalculate = null;
        }

        /// <summary>
        /// Pre-order calculation that sizes the starting quantity. A null gross value is used for
        /// the account-balance mode and the configured share-order value otherwise.
        /// </summary>
        void PrepareCalculateBeforeSetOrder(double? grossValue)
        {
            _orderCalculate = _data.CreateOrderCalculateBeforeSetOrder(grossValue);
            ShowWaitForResponse();
            _orderCalculate.OrderCalculateHandler += OnOrderCalculatedBeforeSet;
            _tallelioClient.OrderCalculate(_orderCalculate);
        }

        /// <summary>
        /// A valid answer sets the order quantity and initial count and refreshes, all on the UI
        /// thread. A non-disconnect error is shown. After a disconnect only the handler is detached
        /// and the overlay hidden.
        /// </summary>
        void OnOrderCalculatedBeforeSet(object sender, OrderCalculateEventArgs args)
        {
            _orderCalculate.OrderCalculateHandler -= OnOrderCalculatedBeforeSet;
            HideWaitForResponse();
            if (args.IsValid)
            {
                UiTask.BeginInvoke(() =>
                {
                    _orderCalculate = null;
                    _data.UpdateOrderQuoty(args.OrderCalculateResponse.OrderQty);
                    _data.UpdateInitaialCount();
                    UpdateUi();
                });
            }
            else if (args.Disconnect != true)
            {
                UiTask.BeginInvoke(() =>
                {
                    BosMessageBox.Show("", ":orderError_Title", args);
                    _orderCalculate = null;
                });
            }
        }

        /// <summary>
        /// Only cash-segment symbols with a side may start a pre-order calculation. AccountBalance
        /// mode does so for buys, OrderValue mode for any chosen side. Those paths return without
        /// refreshing, and OnOrderCalculatedBeforeSet refreshes when the answer arrives. All other
        /// cases refresh at once.
        /// </summary>
        void PrepareAdditionalData()
        {
            if (_data.RequestedProperties.MarketSegment.Value == MarketSegment.ValueMarket.Cash)
            {
                OrderSide _side = _data.CurrentOrderSide;
                if (_side != null)
                {
                    switch (SingletonSettings<NorsavanSettings>.Instance.ShareOrderValueType)
                    {
                        case ShareOrderValueType.AccountBalance:
                            if (_side.Value == OrderSide.SideValue.Buy)
                            {
                                PrepareCalculateBeforeSetOrder(null);
                                return;
                            }
                            break;
                        case ShareOrderValueType.OrderValue:
                            if (_side.Value != OrderSide.SideValue.NonValue)
                            {
                                PrepareCalculateBeforeSetOrder((double)SingletonSettings<NorsavanSettings>.Instance.ShareOrderValue);
                                return;
                            }
                            break;
                    }
                }
            }
            UpdateUi();
        }
        
        #endregion Ddm
    }
}

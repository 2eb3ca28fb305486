/*
 * Runs the order-entry screen. It gathers a symbol, side, order type, count, prices, validity,
 * account and currency into a shared NewCommisionData, mirrors them into SharedString and
 * SharedValue fields bound by the view, and sends calculation and order requests through
 * TallelioClient. The static Show overloads open the screen, and InitPage reads their parameters.
 * A chosen symbol passes through OnInitStymbol, then waits for symbol data. Update polls until a
 * security-info request can be sent, and its reply sets which order types and validities are
 * offered. ProcessOrder and ProcessModify then run a calculation, a collar check and a summary
 * popup. UpdateUi is the common refresh, and network callbacks reach the UI through
 * UiTask.BeginInvoke.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using Welralin.CommonUi;
using Welralin.CommonUi.DataObjects;
using ElteVex;
using ElteVex.Enums;
using EvroMex.MessagesSend;
using Welralin.CommonUi.Controllers;
using EvroMex.MessagesReceived;
using EvroMex;
using Welralin.FenveTec.Logic;
using Sitana.Framework;
using Welralin.CommonUi.Logic;
using ElteVex.Provider;
using static Welralin.CommonUi.Views.UiDispositionAndContent;
using Sitana.Framework.Ui.DefinitionFiles;
using ElteVex.EnumTools;
using Sitana.Framework.Ui;
using Welralin.FenveTec.Context;

using System.Globalization;
using Sitana.Framework.Settings;

namespace Welralin.FenveTec.Controllers
{
	/// <summary>
	/// Needs RegisterContentSlider, RegisterPageSlider and RegisterChooseAssetList to be called by
	/// the view before any navigation, because several handlers dereference those fields without a
	/// null check.
	/// </summary>
	public class MakeOrderController:DispositionNavigationController
	{
		/// <summary>
		/// ShowWaitForResponse sets this directly, but HideWaitForResponse clears it through
		/// UiTask.BeginInvoke, so hiding takes effect on a later UI dispatch.
		/// </summary>
		public SharedValue<bool> WaitForResponseVisible = new SharedValue<bool>();
		public SharedValue<bool> PegChosen = new SharedValue<bool>();
		/// <summary>
		/// True while an order or modify summary popup is open; Correct and a failed send clear it.
		/// </summary>
		public SharedValue<bool> SummaryVisible = new SharedValue<bool>();
		public SharedValue<bool> ValidityEnabled = new SharedValue<bool>();
		public SharedValue<bool> VisibleCboeInfo = new SharedValue<bool>();

		/// <summary>
		/// View-bound display strings. UpdateUi rewrites most of them from _data.Data on every
		/// refresh, so a value written to them elsewhere lasts only until the next refresh.
		/// </summary>
		public readonly SharedString AssetName = new SharedString();
		public readonly SharedString MarketName = new SharedString();
		public readonly SharedString OrderTypeName = new SharedString();
		public readonly SharedString Count = new SharedString();
		public readonly SharedString LimitLabel = new SharedString();
		public readonly SharedString Limit = new SharedString();
		public readonly SharedString Wuj = new SharedString();
		public readonly SharedString Wmin = new SharedString();
		public readonly SharedString LimitAct = new SharedString();
		public readonly SharedString LimitActHint = new SharedString();
		public readonly SharedString AccountName = new SharedString();
		public readonly SharedString AccountCurrency = new SharedString();
		public readonly SharedString Validity = new SharedString();
		public readonly SharedString Otp = new SharedString();
		public readonly SharedString From = new SharedString();
		public readonly SharedString To = new SharedString();
		public readonly SharedString LongAssetName = new SharedString();
		public readonly SharedString ExchangeString = new SharedString();

		/// <summary>
		/// SetAssetName sets this per provider code, telling the view whether LongAssetName is
		/// shown as a subtitle.
		/// </summary>
		public readonly SharedValue<bool> MarketSubtitle = new SharedValue<bool>();
		/// <summary>
		/// EnableControls recomputes every *Enabled flag on each UpdateUi. PropertiesEnabled (true
		/// once a side is chosen) is ANDed into most of the others.
		/// </summary>
		public readonly SharedValue<bool> PropertiesEnabled = new SharedValue<bool>();
		public readonly SharedValue<bool> LimitEnabled = new SharedValue<bool>();
		public readonly SharedValue<bool> MakeOrderEnabled = new SharedValue<bool>();
		public readonly SharedValue<bool> ChangeTypeEnabled = new SharedValue<bool>();
		public readonly SharedValue<bool> LimitActEnabled = new SharedValue<bool>();
		public readonly SharedValue<bool> WujWminEnabled = new SharedValue<bool>();
		public readonly SharedValue<bool> OtpEnabled = new SharedValue<bool>();
		public readonly SharedValue<bool> FromEnabled = new SharedValue<bool>();
		public readonly SharedValue<bool> ToEnabled = new SharedValue<bool>();
		public readonly SharedValue<bool> CountEnabled = new SharedValue<bool>();
		public readonly SharedValue<bool> CountDownEnabled = new SharedValue<bool>();
		public readonly SharedValue<bool> AccountsEnabled = new SharedValue<bool>();
		public readonly SharedValue<bool> CurrencyEnabled = new SharedValue<bool>();
		/// <summary>
		/// Copied from the ModifyOrder parameter in InitPage. It disables count editing and skips
		/// the pre-calculation in PrepareAdditionalData.
		/// </summary>
		public readonly SharedValue<bool> Modify = new SharedValue<bool>();
		/// <summary>
		/// Validate sets these flags. CountInvalid is raised only once _canValidate is true, but an
		/// invalid count still disables MakeOrderEnabled either way.
		/// </summary>
		public readonly SharedValue<bool> LimitInvalid = new SharedValue<bool>();
		public readonly SharedValue<bool> CountInvalid = new SharedValue<bool>();
		public readonly SharedValue<bool> LimitActInvalid = new SharedValue<bool>();
		public readonly SharedValue<bool> WujInvalid = new SharedValue<bool>();
		public readonly SharedValue<bool> WminInvalid = new SharedValue<bool>();

		/// <summary>
		/// Holds the integer value of OrderSide.SideValue; the handler attached in InitPage turns a
		/// change back into an OrderSide.
		/// </summary>
		public SharedValue<int> SelectedBuySellOption = new SharedValue<int>();
		
		/// <summary>
		/// 0 starts on the asset search and 1 on the order form; OnPageShown branches on it.
		/// </summary>
		public int InitialPageIndex { get; private set; } 

		/// <summary>
		/// Holds both the order being built (Data) and the received market data (DataReceiver,
		/// SecInfoResponse, RequestedProperties); almost every handler here reads or writes it.
		/// </summary>
		private readonly NewCommisionData _data = new NewCommisionData();
		/// <summary>
		/// Indexed by OrderType label position; UpdateWithBosSecInfo fills a label where the type
		/// is offered and null where it is not.
		/// </summary>
		private readonly string[] _avaliableOrderTypes = new string[ElteVex.Enums.OrderType.Labels.Length];
		/// <summary>
		/// Indexed by TimeInForceInternal position, with null for validities not offered.
		/// ChangeValidity casts each index back to TimeInForceInternal.ValueType, so positions must
		/// match enum values.
		/// </summary>
		private readonly string[] _avaliableValidityTimes = new string[TimeInForceInternal.LabelsLong.Length];

		public readonly BuySellButtonsLabels BuyLabels = new BuySellButtonsLabels();
		public readonly BuySellButtonsLabels SellLabels = new BuySellButtonsLabels();

		/// <summary>
		/// These alias the receiver's shared fields, so the view binds straight to live quote data.
		/// </summary>
		public readonly SharedFieldValue Value;
		public readonly SharedFieldValue ChangePrc;
		public readonly SharedFieldValue ChangePt;

		private ChooseAssetListController _assetListController;
		/// <summary>
		/// Non-null only while a security-info request is outstanding; Update checks it so a second
		/// request is not sent meanwhile.
		/// </summary>
		private SecInfoRequest _secInfoRequest;

		/// <summary>
		/// For _contentSlider, index 0 is the asset search and 1 is the order form. _pageSlider is
		/// switched between 0 and 1 by Less and More.
		/// </summary>
		private UiContentSlider _contentSlider;
		private UiContentSlider _pageSlider;

		/// <summary>
		/// UpdateValueFormat replaces this with a format for the symbol's precision once symbol
		/// data arrives.
		/// </summary>
		string _valueFormat = "{0:n2}";
		/// <summary>
		/// en-US makes "." the decimal separator for parsing and formatting edit values, whatever
		/// the device culture. The field is static, so the change UpdateValueFormat makes to it is
		/// seen by every instance.
		/// </summary>
		private static readonly CultureInfo EditNumberCulture = new CultureInfo("en-US");

		/// <summary>
		/// The account active before the last OnAccountChosen switch; Close falls back to it when
		/// restoring the current account fails.
		/// </summary>
		string _lastActiveAccountNumber;

		/// <summary>
		/// The last limit texts accepted by LimitChanged and LimitActChanged, returned to undo a
		/// rejected keystroke; UpdateUi resyncs them with the displayed values.
		/// </summary>
		string _lastLimit = string.Empty;
		string _lastLimitAct = string.Empty;
		/// <summary>
		/// True when an existing order is reopened as a new one; it stops UpdateWithBosSecInfo from
		/// overwriting the copied count.
		/// </summary>
		bool _resend;

		/// <summary>
		/// Built by ProcessOrder, ProcessModify or PrepareCalculateBeforeSetOrder and kept across
		/// the async calculation; Correct, errors and a shown summary reset them to null.
		/// </summary>
		private Order _order;
		private OrderCalculate _orderCalculate;
		private OrderCalculateResponse _orderCalculateResponse;
		/// <summary>
		/// The identifiers of the order being modified, kept only for ShowModifySummary.
		/// </summary>
		private NormetorOrderId _modifiedOrderId;
		private string _modifiedOrderDisplayId;

		/// <summary>
		/// Controls whether a bad count is flagged. It starts true only when modifying, and becomes
		/// true after a pre-calculation or, for Sell, after security info arrives.
		/// </summary>
		private bool _canValidate;

		private readonly NorsavanServiceProvider _bosServiceProvider;
		private readonly TallelioClient _tallelioClient;

		/// <summary>
		/// Upper bound for date pickers: the security's expiry date, else 31 December 23:59:59 of
		/// the current year. SecInfoResponse must be non-null.
		/// </summary>
		private System.DateTime MaxDate => _data.SecInfoResponse.ExpireDate ?? new System.DateTime(System.DateTime.Now.Year, 12, 31, 23, 59, 59);

		/// <summary>
		/// Lower bound for date pickers: the trade date, else today.
		/// </summary>
		private System.DateTime MinDate => _data.SecInfoResponse.TradeDate ?? System.DateTime.Today;

		/// <summary>
		/// Latest time for the ToTime picker: the session close time of day, else 23:59:59.
		/// </summary>
		private System.TimeSpan MaxTime => _data.SecInfoResponse.NorsavanCloseTime.HasValue
			? _data.SecInfoResponse.NorsavanCloseTime.Value.TimeOfDay
			: new System.TimeSpan(23, 59, 59);

		/// <summary>
		/// Earliest time for the ToTime picker. When DateFrom is after today, it is the open time
		/// (or midnight); otherwise it is the later of open time and now. With open 09:00 and
		/// DateFrom today, now 10:15 gives 10:15 and now 08:30 gives 09:00.
		/// </summary>
		private System.TimeSpan MinTime
		{
			get
			{
				if (_data.Data.DateFrom.Date > System.DateTime.Today)
				{
					return _data.SecInfoResponse.NorsavanOpenTime.HasValue
					 ? _data.SecInfoResponse.NorsavanOpenTime.Value.TimeOfDay
					 : TimeSpan.FromTicks(0);
				}
				else
				{
					if (_data.SecInfoResponse.NorsavanOpenTime.HasValue)
					{
						if(_data.SecInfoResponse.NorsavanOpenTime.Value.TimeOfDay> System.DateTime.Now.TimeOfDay)
						{
							return _data.SecInfoResponse.NorsavanOpenTime.Value.TimeOfDay;
						}
					}
					return System.DateTime.Now.TimeOfDay;
				}
			}
		}

		/// <summary>
		/// Fetches both services from the Services registry, so they must be registered before this
		/// screen is built.
		/// </summary>
		public MakeOrderController()
			:base(true)
		{
			Title = AppDictionary.Instance[":ChooseAssetHeader.Title"];
			Icon = "Ui/Icon.AddInstrument";

			Value = _data.DataReceiver.Value;
			ChangePrc = _data.DataReceiver.ChangePrc;
			ChangePt = _data.DataReceiver.ChangePt;

			LimitLabel.StringValue = AppDictionary.Instance[":OrderLimit"];

			_bosServiceProvider = Services.Get<NorsavanServiceProvider>();
			_tallelioClient = Services.Get<TallelioClient>();
		}

		/// <summary>
		/// Opens the screen with a symbol, side and offer index; InitPage reads each InvokeParam
		/// back by the same name.
		/// </summary>
		public static void Show(Side side, Symbol symbol, OrderSide orderSide, int offer)
		{
			Disposition.ShowScreen("[BRAND]/[VERSION]/Views/MakeOrder", true, side,
				new InvokeParam("Symbol", symbol),
				new InvokeParam("Offer", offer),
				new InvokeParam("OrderSide", orderSide));
		}

		/// <summary>
		/// Same as above, but preselects a settlement currency instead of an offer index.
		/// </summary>
		public static void Show(Side side, Symbol symbol, OrderSide orderSide, Currency currency)
		{
			Disposition.ShowScreen("[BRAND]/[VERSION]/Views/MakeOrder", true, side,
				new InvokeParam("Symbol", symbol),
				new InvokeParam("Currency", currency),
				new InvokeParam("OrderSide", orderSide));
		}

		/// <summary>
		/// With no parameters, InitPage leaves InitialPageIndex at 0, so the screen starts on the
		/// asset search.
		/// </summary>
		public static void Show(Side side)
		{
			Disposition.ShowScreen("[BRAND]/[VERSION]/Views/MakeOrder", true, side);
		}

		/// <summary>
		/// Reopens an existing order. With modify false, InitPage marks it as a resend and it is
		/// submitted as a new order.
		/// </summary>
		public static void Show(Side side, Order order, bool modify)
		{
			Disposition.ShowScreen("[BRAND]/[VERSION]/Views/MakeOrder", true, side,
				new InvokeParam("Order", order),
				new InvokeParam("ModifyOrder", modify)
				);
		}

		/// <summary>
		/// Chooses between the existing-order path and the new-order path by whether an Order
		/// parameter was passed, then wires quote events and the side selector and refreshes.
		/// </summary>
		public override void InitPage(InvokeParameters parameters)
		{
			var order = parameters.Get<Order>("Order");
			var orderSide = parameters.Get<OrderSide>("OrderSide");
			var symbol = parameters.Get<Symbol>("Symbol");
			var currency = parameters.Get<Currency>("Currency");
			var modifyOrder = parameters.Get<bool>("ModifyOrder");
			var offer = parameters.Get<int>("Offer");

			// For a new order, count errors stay hidden until a pre-calculation or security info
			// enables validation.
			_canValidate = modifyOrder;
			InitialPageIndex = 0;
			if (order != null)
			{
				// A reopened order that is not modified is a resend, so its copied count is kept
				// later.
				_resend = !modifyOrder;
				_data.Init(order, currency, modifyOrder);

				Modify.Value = modifyOrder;
				InitialPageIndex = 1;

				if (modifyOrder)
				{
					_modifiedOrderDisplayId = order.DisplayOrderId;
					_modifiedOrderId = order.NormetorOrderId;
				}

				SetAssetName(_data.Data.Symbol);
			}
			else
			{
				_data.Init(orderSide, currency, offer);

				// OnInitStymbol may first ask for a disposition. On success the symbol is loaded;
				// on failure the search page is shown. InitialPageIndex is set to 1 before either
				// outcome, and OnPageShown then calls OnSymbolChanged.
				if (symbol != null)
				{
					OnInitStymbol(symbol, 
						() =>
						{
							SetAssetName(symbol);
							_data.InitSymbol(symbol);
						},
						() =>
						{
							HideWaitForResponse();
							_contentSlider.SelectedIndex = 0;
						});

					InitialPageIndex = 1;
				}
			}

			// Any change in buy or sell price or volume refreshes both button labels.
			_data.DataReceiver.SellValue.Value.ValueChanged += UpdateButtonsLabels;
			_data.DataReceiver.BuyValue.Value.ValueChanged += UpdateButtonsLabels;
			_data.DataReceiver.SellVolume.Value.ValueChanged += UpdateButtonsLabels;
			_data.DataReceiver.BuyVolume.Value.ValueChanged += UpdateButtonsLabels;
			_data.DataReceiver.Unit.ValueChanged += UpdateButtonUnits;
			_data.DataReceiver.OnNonTransactionAsset += OnNonTransactionAsset;

			// Set before the handler is attached, so this first assignment does not reset the
			// offer index or trigger a calculation.
			SelectedBuySellOption.Value = (int)_data.Data.OrderSide.Value;
			// The offer index is reset on a side change. Exchange rates are recomputed because
			// they differ per side, and PrepareAdditionalData may request a new pre-calculation.
			SelectedBuySellOption.ValueChanged += v =>
			{
				_data.ResetOfferIndex();
				_data.UpdateSide(EnumerationType<OrderSide, OrderSide.SideValue>.Create((OrderSide.SideValue)v));
				SetExchangeValue();
				PrepareAdditionalData();
			};

			UpdateUi();
		}

		public void RegisterContentSlider(UiContentSlider contentSlider)
		{
			_contentSlider = contentSlider;
		}

		public void RegisterPageSlider(UiContentSlider contentSlider)
		{
			_pageSlider = contentSlider;
		}

		public void RegisterChooseAssetList(UiView view)
		{
			// The view's controller must be a ChooseAssetListController; otherwise the as-cast
			// yields null and the subscription throws.
			_assetListController = view.Controller as ChooseAssetListController;
			_assetListController.OnSymbolChoosen += OnSymbol;
		}

		/// <summary>
		/// Acts as a one-shot handler: it unsubscribes itself, so later symbol data does not switch
		/// pages again. An unavailable account closes the screen; otherwise the form is shown,
		/// formatted and pre-calculated.
		/// </summary>
		public void OnSymbolDataReceived()
		{
			HideWaitForResponse();
			_data.SymbolDataReceived -= OnSymbolDataReceived;

			if (_data.AccountForSymbolUnavailable)
			{
				OnUnavailableAccount();
			}
			else
			{
				_contentSlider.SelectedIndex = 1;
				UpdateValueFormat(_data.RequestedProperties);
				PrepareAdditionalData();
			}
		}

		/// <summary>
		/// When the screen opened with a symbol, symbol loading starts here. Otherwise focus goes
		/// to the search box.
		/// </summary>
		public void OnPageShown()
		{
			if (InitialPageIndex > 0)
			{
				OnSymbolChanged();
			}
			else
			{
				Find<UiEditBox>("AssetName").Focus();
			}
		}

		/// <summary>
		/// Input filter for the limit edit box. Text that FixAndValidate rejects under the symbol's
		/// precision is replaced by the last accepted text, which undoes the keystroke.
		/// RequestedProperties must be non-null.
		/// </summary>
		public string LimitChanged(string text)
		{
			if (!NumberFormatter.FixAndValidate(ref text, 
				_data.RequestedProperties.Precision, 
				_data.RequestedProperties.MaxPrecision, 
				999999))
			{
				return _lastLimit;
			}

			_lastLimit = text;
			return text;
		}

		/// <summary>
		/// Same filter as LimitChanged, for the activation limit and its own last accepted text.
		/// </summary>
		public string LimitActChanged(string text)
		{
			if (!NumberFormatter.FixAndValidate(ref text, 
				_data.RequestedProperties.Precision, 
				_data.RequestedProperties.MaxPrecision, 
				999999))
			{
				return _lastLimitAct;
			}

			_lastLimitAct = text;
			return text;
		}

		/// <summary>
		/// Keeps only the leading digits: "12a3" gives "12", "-5" gives "" and "" stays "".
		/// </summary>
		public string CleanInvalidChars(string text)
		{
			string ret = text;
			for (int i = 0;i < text.Length;i++)
			{
				if (!char.IsDigit(text[i]))
				{
					ret = text.Substring(0, i);
					break;
				}
			}
			return ret;
		}

		/// <summary>
		/// Empty or unparsable text gives 0, because TryParse writes 0 on failure; Validate then
		/// rejects the count. CountChanged is raised only for a real change.
		/// </summary>
		public void CountApply(string text)
		{
			int value = 0;
			if (!text.IsNullOrWhiteSpace())
			{
				int.TryParse(text, out value);
			}

			if (value != _data.Data.Count)
			{
				_data.Data.Count = value;
				_data.Data.CountChanged = true;
			}
			UpdateUi();
		}

		/// <summary>
		/// Parses like CountApply, but stores the value without a change flag; 0 means no value.
		/// </summary>
		public void WujApply(string text)
		{
			int value = 0;
			if (!text.IsNullOrWhiteSpace())
			{
				int.TryParse(text, out value);
			}

			_data.Data.Wuj = value;
			UpdateUi();
		}

		public void WminApply(string text)
		{
			int value = 0;
			if (!text.IsNullOrWhiteSpace())
			{
				int.TryParse(text, out value);
			}

			_data.Data.Wmin = value;
			UpdateUi();
		}

		/// <summary>
		/// Only a decimal point is allowed, so "1,234.5" or "-1" fails and stores 0, which Validate
		/// rejects for Limit types.
		/// </summary>
		public void LimitApply(string text)
		{
			double value = 0;
			double.TryParse(text, NumberStyles.AllowDecimalPoint, EditNumberCulture, out value);
			_data.Data.Limit = value;
			UpdateUi();
		}

		public void LimitActApply(string text)
		{
			double value = 0;
			double.TryParse(text, NumberStyles.AllowDecimalPoint, EditNumberCulture, out value);
			_data.Data.ActivationLimit = value;
			UpdateUi();
		}

		/// <summary>
		/// The step runs through UiHelpers.DoActionWhenNoEditBoxFocused. Stepping down is refused
		/// below 2, so the count never goes under 1 this way (0 also stays 0). Exceptions are
		/// swallowed.
		/// </summary>
		public void CountTick(bool up)
		{
			UiHelpers.DoActionWhenNoEditBoxFocused(() =>
			{
				try
				{
					if (_data.Data.Count < 2 && !up)
					{
						return;
					}

					_data.Data.Count += up ? 1 : -1;
					_data.Data.CountChanged = true;
					UpdateUi();
				}
				catch
				{

				}
			});
		}

		/// <summary>
		/// ComputeStep returns 0 while step data is missing, so stepping before security info
		/// arrives sets the limit to 0.
		/// </summary>
		public void LimitTick(bool up)
		{
			UiHelpers.DoActionWhenNoEditBoxFocused(() =>
			{
				try
				{
					_data.Data.Limit = ComputeStep(up, _data.Data.Limit);
					UpdateUi();
				}
				catch
				{
				}
			});
		}

		/// <summary>
		/// When no activation limit is set, stepping starts from the current limit, so the first
		/// tick moves one price step away from it instead of from 0.
		/// </summary>
		public void LimitActTick(bool up)
		{
			UiHelpers.DoActionWhenNoEditBoxFocused(() =>
			{
				try
				{
					if (_data.Data.ActivationLimit==0)
					{
						_data.Data.ActivationLimit = _data.Data.Limit;
					}
					_data.Data.ActivationLimit = ComputeStep(up, _data.Data.ActivationLimit);
					UpdateUi();
				}
				catch
				{
				}
			});
		}

		/// <summary>
		/// Stepping up from 0 jumps straight to 10, the smallest value ValidateWuj accepts. Other
		/// steps are ±1 with a floor of 0, so 10 stepped down gives 9, which is flagged invalid.
		/// </summary>
		public void WujTick(bool up)
		{
			UiHelpers.DoActionWhenNoEditBoxFocused(() =>
			{
				try
				{
					if (_data.Data.Wuj == 0 & up)
					{
						_data.Data.Wuj = 10;
					}
					else
					{
						_data.Data.Wuj += up ? 1 : -1;
						_data.Data.Wuj = Math.Max(0, _data.Data.Wuj);
					}
					UpdateUi();
				}
				catch
				{
				}
			});
		}

		/// <summary>
		/// Steps by ±1 with a floor of 0; ValidateWmin caps it at Count.
		/// </summary>
		public void WminTick(bool up)
		{
			UiHelpers.DoActionWhenNoEditBoxFocused(() =>
			{
				try
				{
					_data.Data.Wmin += up ? 1 : -1;
					_data.Data.Wmin = Math.Max(0, _data.Data.Wmin);
					UpdateUi();
				}
				catch
				{
				}
			});
		}

		/// <summary>
		/// Returns to the search page with an empty list and text. Focus is requested after a 0.5
		/// delay through DelayedActionInvoker.
		/// </summary>
		public void ChangeAsset()
		{
			_contentSlider.SelectedIndex = 0;
			_assetListController.Clear();
			Find<UiEditBox>("AssetName").Text.StringValue = string.Empty;
			Singleton<DelayedActionInvoker>.Instance.AddAction(0.5f, s =>
			{
				Find<UiEditBox>("AssetName").Focus();
			});
			UpdateUi();
		}

		/// <summary>
		/// Offers PKC, Limit and PCR, plus PEG when not modifying, then drops types missing from
		/// AvalibleOrderTypes. If SecInfoResponse or its list is null, the null-conditional gives
		/// null and every item is removed.
		/// </summary>
		public void ChangeType(UiView sender)
		{
			List<ChoosePopupController.Item> list = new List<ChoosePopupController.Item>
			{
				new ChoosePopupController.DefaultItem(EnumerationType<OrderType, OrderType.ValueType>.Create(OrderType.ValueType.PKC), AppDictionary.Instance[":PKC"]),
				new ChoosePopupController.DefaultItem(EnumerationType<OrderType, OrderType.ValueType>.Create(OrderType.ValueType.Limit), AppDictionary.Instance[":Limit"]),
				new ChoosePopupController.DefaultItem(EnumerationType<OrderType, OrderType.ValueType>.Create(OrderType.ValueType.PCR), AppDictionary.Instance[":PCR"])
			};

			if (!_data.IsModifying)
			{
				list.Add(new ChoosePopupController.DefaultItem(EnumerationType<OrderType, OrderType.ValueType>.Create(OrderType.ValueType.PEG), AppDictionary.Instance[":PEG"]));
			}

			int i = 0;
			// The index advances only when an item is kept, because RemoveAt shifts the next item
			// into the current slot.
			while (i < list.Count)
			{
				var type = list[i].Id as OrderType;
				if(_data.SecInfoResponse?.AvalibleOrderTypes?.Find(ot=> ot.Type.Value == type.Value) != null)
				{
					i++;
				}
				else
				{
					list.RemoveAt(i);
				}
			}
			ChooseOption.ShowPopup(list, sender, OnTypeChosen);
		}

		/// <summary>
		/// Lists only the non-null validity slots. The slot index itself is the popup id, which
		/// OnValidityChosen casts back.
		/// </summary>
		public void ChangeValidity(UiView sender)
		{
			List<ChoosePopupController.Item> list = new List<ChoosePopupController.Item>();
			for (int i = 0; i < _avaliableValidityTimes.Length; i++)
			{
				if (_avaliableValidityTimes[i] != null)
				{
					list.Add(new ChoosePopupController.DefaultItem(
						(TimeInForceInternal.ValueType)i, 
						_avaliableValidityTimes[i]));
				}
			}
			ChooseOption.ShowPopup(list, sender, OnValidityChosen, VerticalAlignment.Bottom);
		}

		/// <summary>
		/// Builds items only when the security's deferred type is VV or PV: CV and VV, plus PV when
		/// PV is set. Any other type gives an empty popup. SecInfoResponse must be non-null.
		/// </summary>
		public void ChangeOtp(UiView sender)
		{
			List<ChoosePopupController.Item> list = new List<ChoosePopupController.Item>();
			if (_data.SecInfoResponse.DeferredPaymentType.Value == DeferredPayment.DeferredPaymentValue.VV ||
				_data.SecInfoResponse.DeferredPaymentType.Value == DeferredPayment.DeferredPaymentValue.PV)
			{
				list.Add(new ChoosePopupController.DefaultItem(DeferredPaymentType.DeferredPaymentValue.CV, DeferredPaymentType.AsLabel(DeferredPaymentType.DeferredPaymentValue.CV)));
				list.Add(new ChoosePopupController.DefaultItem(DeferredPaymentType.DeferredPaymentValue.VV, DeferredPaymentType.AsLabel(DeferredPaymentType.DeferredPaymentValue.VV)));
				if (_data.SecInfoResponse.DeferredPaymentType.Value == DeferredPayment.DeferredPaymentValue.PV)
				{
					list.Add(new ChoosePopupController.DefaultItem(DeferredPaymentType.DeferredPaymentValue.PV, DeferredPaymentType.AsLabel(DeferredPaymentType.DeferredPaymentValue.PV)));
				}
			}
			ChooseOption.ShowPopup(list, sender, OnOtpChosen);
		}

		/// <summary>
		/// Lists only accounts with HasRightToOrder, with the account number as the id. Above 7
		/// entries the popup is anchored to AccountsPopupTargetWhenAlot instead of the sender.
		/// </summary>
		public void ChangeAccount(UiView sender)
		{
			List<ChoosePopupController.Item> list = new List<ChoosePopupController.Item>();
			foreach (var account in _bosServiceProvider.GetAllBrokerAccounts())
			{
				if (account.HasRightToOrder())
				{
					list.Add(new ChoosePopupController.DefaultItem(account.Number, account.Number, account.NumberDescription()));
				}
			}
			var target = sender;
			if(list.Count > 7)
			{
				target = Find("AccountsPopupTargetWhenAlot");
			}
			ChooseOption.ShowPopup(list, target, OnAccountChosen, VerticalAlignment.Bottom);
		}

		/// <summary>
		/// Lists the current account's currencies, using the same anchor rule above 7 entries;
		/// GetCurrentAccount must return an account.
		/// </summary>
		public void ChangeCurrency(UiView sender)
		{
			List<ChoosePopupController.Item> list = new List<ChoosePopupController.Item>();
			foreach(var currency in _data.GetCurrentAccount().Currencies)
			{
				list.Add(new ChoosePopupController.DefaultItem(currency.Value, currency.ValueDesc));
			}
			var target = sender;
			if (list.Count > 7)
			{
				target = Find("AccountsPopupTargetWhenAlot");
			}
			ChooseOption.ShowPopup(list, target, OnCurrencyChosen, VerticalAlignment.Bottom);
		}

		/// <summary>
		/// The picker is bounded by MinDate and MaxDate; OnDateFrom checks the result.
		/// </summary>
		public void ChooseFrom(UiView sender)
		{
			ChooseDateTime.ShowPopup(sender, _data.Data.DateFrom, MinDate, MaxDate, true, OnDateFrom, VerticalAlignment.Bottom);
		}

		/// <summary>
		/// ToTime validity picks a time of day between MinTime and MaxTime; every other validity
		/// picks an end date.
		/// </summary>
		public void ChooseTo(UiView sender)
		{
			if(_data.Data.TimeInForce == TimeInForceInternal.ValueType.ToTime)
			{
				ChooseDateTime.ShowPopup(sender, _data.Data.TimeTo, MinTime, MaxTime, OnTimeTo, VerticalAlignment.Bottom);
			}
			else
			{
				ChooseDateTime.ShowPopup(sender, _data.Data.DateTo, MinDate, MaxDate, true, OnDateTo, VerticalAlignment.Bottom);
			}
		}

		/// <summary>
		/// Lets the asset list regenerate from the typed text; Generate may rewrite the text
		/// through ref, and the returned text becomes the box content.
		/// </summary>
		public string OnAssetNameChanged(string text)
		{
			_assetListController.Generate(ref text, symbol => false);
			return text;
		}

		/// <summary>
		/// Return chooses the first listed symbol; with no match, focus goes back to the search
		/// box.
		/// </summary>
		public void OnReturn()
		{
			if(_assetListController.FirstSymbol != null)
			{
				OnSymbol(_assetListController.FirstSymbol);
			}
			else
			{
				Find<UiEditBox>("AssetName").Focus();
			}
		}

		/// <summary>
		/// Leaves the summary and drops the pending order and calculation, so the next ProcessOrder
		/// builds a fresh order from the edited data.
		/// </summary>
		public void Correct()
		{
			SummaryVisible.Value = false;
			_order = null;
			_orderCalculate = null;
			_orderCalculateResponse = null;
		}

		public void More()
		{
			_pageSlider.SelectedIndex = 1;
		}

		public void Less()
		{
			_pageSlider.SelectedIndex = 0;
		}

		/// <summary>
		/// On the search page with a symbol already loaded, Close acts as Back: it shows the form
		/// again and restores the account, trying the current AccountId first and then
		/// _lastActiveAccountNumber. Otherwise it closes and uninitializes the data.
		/// </summary>
		public override void Close()
		{
			if (_contentSlider.SelectedIndex == 0 && _data.Data.Symbol != null)
			{
				_contentSlider.SelectedIndex = 1;
				if(!_data.UpdateAccount(_data.Data.AccountId))
				{
					_data.UpdateAccount(_lastActiveAccountNumber);
				}
			}
			else
			{
				base.Close();
				_data.Uninit();
			}
		}

		/// <summary>
		/// Uses the _order set by a calculation. OnOrderSent is attached before NewOrder so a
		/// status reply reaches it.
		/// </summary>
		public void Send()
		{
			ShowWaitForResponse();
			_order.OrderStatusHandler += OnOrderSent;
			_tallelioClient.NewOrder(_order);
		}

		/// <summary>
		/// Runs only while logged in. After a 1-second delay the login is checked again; if it has
		/// dropped, the spinner is hidden and nothing is sent.
		/// </summary>
		public void ProcessOrder()
		{
			if(_bosServiceProvider.AlreadyTallelioLoggedIn)
			{
				ShowWaitForResponse();
				Singleton<DelayedActionInvoker>.Instance.AddAction(1, f =>
				{
					if(_bosServiceProvider.AlreadyTallelioLoggedIn)
					{
						_order = _data.Data.GenerateOrder();
						_data.SetForeignDataInOrder(_order);
						_orderCalculate = _order.CreateOrderCalculate();
						_orderCalculate.OrderCalculateHandler += OnOrderCalculated;
						_tallelioClient.OrderCalculate(_orderCalculate);
					}
					else
					{
						HideWaitForResponse();
					}
				});
			}
		}

		/// <summary>
		/// Same as ProcessOrder, without the delay, routing the reply to OnModifyCalculated.
		/// </summary>
		public void ProcessModify()
		{
			if (_bosServiceProvider.AlreadyTallelioLoggedIn)
			{
				ShowWaitForResponse();
				_order = _data.Data.GenerateOrder();
				_data.SetForeignDataInOrder(_order);
				_orderCalculate = _order.CreateOrderCalculate();
				_orderCalculate.OrderCalculateHandler += OnModifyCalculated;
				_tallelioClient.OrderCalculate(_orderCalculate);
			}
		}

		/// <summary>
		/// Sends the security-info request from the frame loop once the data asks for it and
		/// properties have arrived. The null check on _secInfoRequest blocks duplicates while one
		/// is outstanding.
		/// </summary>
		protected override void Update(float time)
		{
			base.Update(time);

			if(_data.ShouldGetNorsavanSecInfo && _data.PropertiesReceived && _secInfoRequest == null)
			{
				SendSecInfoRequest();
				ShowWaitForResponse();
				_data.OnGetNorsavanSecInfo();
			}
		}
		
		/// <summary>
		/// Does nothing until a symbol is set. EnableControls runs first because the formatting
		/// below reads the enable flags it sets.
		/// </summary>
		private void UpdateUi()
		{
			if (_data.Data.Symbol == null)
			{
				return;
			}

			EnableControls();
			if (PropertiesEnabled.Value)
			{
				Count.Format(EditNumberCulture, "{0}", _data.Data.Count);
				OrderTypeName.StringValue = _data.Data.OrderType.Label();
			}
			else
			{
				Count.Clear();
				OrderTypeName.Clear();
			}

			
			if (LimitEnabled.Value)
			{
				Limit.Format(EditNumberCulture, _valueFormat, _data.Data.Limit);
			}
			else
			{
				Limit.Clear();
			}

			var account = _data.GetCurrentAccount();
			if (account != null)
			{
				AccountName.StringValue = account.Number + " " + account.NumberDescription();
			}
			else
			{
				AccountName.Clear();
			}

			AccountCurrency.StringValue = _data.Data.AccountCurrency.ValueDesc;

			// Falls back to precision 2 and max precision 0 while symbol properties have not
			// arrived.
			var pkcLimit = NumberFormatter.FormatNumberWithoutSpaces(
				_data.Data.Limit,
				_data.RequestedProperties?.Precision ?? 2,
				_data.RequestedProperties?.MaxPrecision ?? 0);
			LimitActHint.StringValue = pkcLimit;
			// A zero activation limit shows an empty field rather than a formatted 0; Wuj and Wmin
			// below follow the same rule.
			if (LimitActEnabled.Value && _data.Data.ActivationLimit > 0)
			{
				LimitAct.Format(EditNumberCulture, _valueFormat, _data.Data.ActivationLimit);
			}
			else
			{
				LimitAct.Clear();
			}

			if (WujWminEnabled.Value && _data.Data.Wuj > 0)
			{
				Wuj.Format("{0}", _data.Data.Wuj);
			}
			else
			{
				Wuj.Clear();
			}

			if (WujWminEnabled.Value && _data.Data.Wmin > 0)
			{
				Wmin.Format("{0}", _data.Data.Wmin);
			}
			else
			{
				Wmin.Clear();
			}
			
			From.StringValue = DateTimeHelper.FormatShortDate(_data.Data.DateFrom, false);

			if(_data.Data.TimeInForce == TimeInForceInternal.ValueType.ToTime)
			{
				To.StringValue = DateTimeHelper.FormatTime(_data.Data.TimeTo);
			}
			else
			{
				To.StringValue = DateTimeHelper.FormatShortDate(_data.Data.DateTo, false);
			}

			Validity.StringValue = TimeInForceInternal.LongLabel(_data.Data.TimeInForce);
			Otp.StringValue = _data.Data.DeferredPayment.AsLabel();

			// Resyncs the undo texts with what is now displayed, so a rejected keystroke reverts
			// to the current value.
			_lastLimit = Limit.StringValue;
			_lastLimitAct = LimitAct.StringValue;

		}

		/// <summary>
		/// Derives all enable flags from _data. LimitActEnabled is computed before WujWminEnabled,
		/// which reads it. The method also clamps DateTo to DateFrom.
		/// </summary>
		private void EnableControls()
		{
			var hasRequestedSymbol = _data.RequestedSymbol != null;
			var hasRequestedProperties= _data.RequestedProperties != null;
			var hasSecInfo = _data.SecInfoResponse != null;

			PropertiesEnabled.Value = _data.Data.OrderSide.Value != OrderSide.SideValue.NoSide;

			ChangeTypeEnabled.Value = PropertiesEnabled.Value && (_data.Data.OrderType.Value != OrderType.ValueType.PEG || !_data.IsModifying);
			CountEnabled.Value = PropertiesEnabled.Value && !Modify.Value;
			CountDownEnabled.Value = CountEnabled.Value && _data.Data.Count > 1;
			
			AccountsEnabled.Value = PropertiesEnabled.Value && !_data.IsModifying;
			// & binds tighter than &&, so the side-and-multicurrency test is combined with
			// hasRequestedSymbol first; a false result stops before RequestedSymbol.Market is
			// read.
			CurrencyEnabled.Value = (PropertiesEnabled.Value && _data.GetCurrentAccount().IsMulticurrencyAccount) & hasRequestedSymbol && !ElteVex.Provider.SymbolsTools.IsFromGpw(_data.RequestedSymbol.Market) && !_data.IsModifying;

			LimitEnabled.Value = PropertiesEnabled.Value && _data.Data.OrderType.Value == OrderType.ValueType.Limit;
			MakeOrderEnabled.Value = Validate();

			MakeOrderEnabled.Value &= PropertiesEnabled.Value;

			PegChosen.Value = _data.Data.OrderType.Value == OrderType.ValueType.PEG;

			// Activation limits are offered for every type except PCR, and only on markets
			// SymbolsTools.EnableLimitAct accepts.
			LimitActEnabled.Value = PropertiesEnabled.Value && _data.Data.OrderType.Value != OrderType.ValueType.PCR && hasRequestedSymbol && ElteVex.Provider.SymbolsTools.EnableLimitAct(_data.RequestedSymbol.Market);
			// Wuj and Wmin are offered only on IsFromGpw markets, and only while no activation
			// limit is in effect.
			WujWminEnabled.Value = PropertiesEnabled.Value && ((_data.Data.ActivationLimit == 0 || !LimitActEnabled.Value)) && hasRequestedSymbol && ElteVex.Provider.SymbolsTools.IsFromGpw(_data.RequestedSymbol.Market);


			ValidityEnabled.Value = PropertiesEnabled.Value && _avaliableValidityTimes.Length > 1;
			// Offered only for Buy orders with security info whose deferred type is not CV, and
			// never while modifying.
			OtpEnabled.Value = _data.Data.OrderSide.Value == OrderSide.SideValue.Buy && hasSecInfo && _data.SecInfoResponse.DeferredPaymentType.Value != DeferredPayment.DeferredPaymentValue.CV && !_data.IsModifying;
			bool toEnabled = (_data.Data.TimeInForce == TimeInForceInternal.ValueType.ToTime || _data.Data.TimeInForce == TimeInForceInternal.ValueType.ToDay);
			// In the Swi segment, and until the properties arrive, DateFrom is locked and only the
			// ToTime validity shows a "to" field.
			var dateFromEnabled = hasRequestedProperties && !_data.RequestedProperties.MarketSegment.Value.Equals(MarketSegment.ValueMarket.Swi);

			// Until properties arrive, or in the Swi segment, ToDay validity no longer shows a
			// "to" field.
			if(!dateFromEnabled)
			{
				toEnabled = (_data.Data.TimeInForce == TimeInForceInternal.ValueType.ToTime);
			}

			// Keeps the range ordered: an end date before the start date is moved to the start
			// date.
			if (_data.Data.DateTo.Date < _data.Data.DateFrom.Date)
			{
				_data.Data.DateTo = _data.Data.DateFrom;
			}
			FromEnabled.Value = dateFromEnabled && !_data.IsModifying;
			ToEnabled.Value = toEnabled;
		}

		/// <summary>
		/// Checks every rule even after one fails, so all invalid fields are marked together. The
		/// result feeds MakeOrderEnabled.
		/// </summary>
		private bool Validate()
		{
			bool value = true;

			LimitInvalid.Value = false;
			// Limit and LimitSL orders need a positive limit; 0 is also what failed parses store.
			if (_data.Data.OrderType.Value == OrderType.ValueType.Limit || _data.Data.OrderType.Value == OrderType.ValueType.LimitSL)
			{
				if (_data.Data.Limit <= 0)
				{
					LimitInvalid.Value = true;
					value = false;
				}
			}

			CountInvalid.Value = false;
			// Count must be in 1..MaxCount for new orders; when modifying, count is not checked.
			if (!_data.IsModifying)
			{
				if (_data.Data.Count > _data.MaxCount || _data.Data.Count <= 0)
				{
					if(_canValidate)
					{
						CountInvalid.Value = true;
					}
					value = false;
				}
			}

			LimitActInvalid.Value = !ValidateActLimit();
			WujInvalid.Value = !ValidateWuj();
			WminInvalid.Value = !ValidateWmin();

			value &= !LimitActInvalid.Value && !WujInvalid.Value && !WminInvalid.Value;
			return value;
		}

		/// <summary>
		/// Checks an activation limit against the side. Buy needs act ≤ limit and act &gt; last;
		/// with limit 50 and last 45, 48 passes and 44 fails. Sell mirrors this. PEG, a zero
		/// activation limit and NoSide always pass.
		/// </summary>
		private bool ValidateActLimit()
		{
			if (_data.Data.OrderType.Value == OrderType.ValueType.PEG)
			{
				return true;
			}

			var prclimit = _data.Data.Limit;
			var actLimit = _data.Data.ActivationLimit;
			var lastprice = _data.DataReceiver.Value.Value.Value.Value;
			var closePrice = _data.DataReceiver.CurrentReference ?? 0;

			// For types other than Limit, prclimit becomes actLimit, so only the last-price
			// condition can fail.
			if(_data.Data.OrderType.Value != OrderType.ValueType.Limit)
			{
				prclimit = actLimit;
			}

			// With no last price, the reference price is used; if that is also missing, 0 is
			// compared.
			if(lastprice == 0)
			{
				lastprice = closePrice;
			}

			if(actLimit == 0)
				return true;

			if (_data.Data.OrderSide.Value == OrderSide.SideValue.Buy)
				return (actLimit <= prclimit && actLimit > lastprice);
			else if (_data.Data.OrderSide.Value == OrderSide.SideValue.Sell)
				return (actLimit >= prclimit && actLimit < lastprice);
			else
				return true;
		}

		/// <summary>
		/// 0 means unset. Otherwise the value must be 10..Count: with Count 100, 5 and 150 fail and
		/// 50 passes.
		/// </summary>
		private bool ValidateWuj()
		{
			if (_data.Data.Wuj == 0)
				return true;

			if (_data.Data.Wuj < 10)
				return false;
			
			if (_data.Data.Wuj > _data.Data.Count)
				return false;

			return true;
		}

		/// <summary>
		/// 0 means unset; any other value must not exceed Count.
		/// </summary>
		private bool ValidateWmin()
		{
			if (_data.Data.Wmin == 0)
				return true;
			
			if (_data.Data.Wmin > _data.Data.Count)
				return false;

			return true;
		}

		/// <summary>
		/// One provider code shows the long name alone; the other shows the short name with the
		/// long name as subtitle. Other codes leave the title fields unchanged.
		/// </summary>
		private void SetAssetName(Symbol symbol)
		{
			switch (symbol.ProviderCode)
			{
				case AvailableProviders.ProviderCode.BossaFeed:
				{
					AssetName.StringValue = symbol.LongName;
					LongAssetName.Clear();
					MarketSubtitle.Value = false;
					break;
				}
				case AvailableProviders.ProviderCode.CboeFeed:
				{
					AssetName.StringValue = symbol.ShortName;
					LongAssetName.StringValue = symbol.LongName;
					MarketSubtitle.Value = true;
					break;
				}
			}
			// The title texts changed width, so the title stack is laid out again.
			Find<UiStackPanel>("TitleStackPanel")?.RecalcLayout();
		}

		/// <summary>
		/// Picks the exchange rate for the side. Day validity or a single-day range uses the
		/// session rate; otherwise the date rate is used. NoSide, missing rates or a missing value
		/// clear the text.
		/// </summary>
		private void SetExchangeValue()
		{
			bool IsSession()
			{
				if (_data.Data.TimeInForce == TimeInForceInternal.ValueType.Day)
					return true;
				else if (_data.Data.DateFrom.Date == _data.Data.DateTo.Date)
					return true;
				else
					return false;
			}

			if (_data.SecInfoResponse != null && _data.SecInfoResponse.ExchangeRates != null)
			{
				double? val = null;
				switch (_data.Data.OrderSide.Value)
				{
					case OrderSide.SideValue.Buy:
						val = IsSession() ? _data.SecInfoResponse.ExchangeRates.BuySession : _data.SecInfoResponse.ExchangeRates.BuyDate;
						break;
					case OrderSide.SideValue.Sell:
						val = IsSession() ? _data.SecInfoResponse.ExchangeRates.SellSession : _data.SecInfoResponse.ExchangeRates.SellDate;
						break;
				}

				if (val.HasValue)
				{
					ExchangeString.StringValue = string.Format(AppDictionary.Instance[":OrderExchangeRateFormat"], val.Value);
					return;
				}
			}
			ExchangeString.Clear();
		}

		/// <summary>
		/// Called when a symbol is picked from the list; unlike InitPage's path, a failed
		/// disposition only hides the spinner.
		/// </summary>
		private void OnSymbol(Symbol symbol)
		{
			OnInitStymbol(symbol,
				() =>
				{
					SetAssetName(symbol);
					_data.InitSymbol(symbol);
					OnSymbolChanged();
				},
				() =>
				{
					HideWaitForResponse();
				}
			);
		}

		/// <summary>
		/// Symbols from a provider other than BossaFeed, without ForeignOrderAllowed, need a
		/// disposition request that runs one of the callbacks. A missing client, config or
		/// permission counts as not allowed.
		/// </summary>
		private void OnInitStymbol(Symbol symbol, System.Action onSymbolIsCorrect, System.Action onDispositionFailed)
		{
			var foreignOrderAllowed = _tallelioClient?.ConfigData?.PermissionData?.ForeignOrderAllowed ?? false;

			if (symbol.ProviderCode != AvailableProviders.ProviderCode.BossaFeed && !foreignOrderAllowed)
			{
				HideWaitForResponse();
				Services.Get<NorsavanServiceProvider>().SendDispositionRequest(
					EvroMex.Enums.NorsavanAppRequestType.BosOrderForeigns,
					onSymbolIsCorrect,
					onDispositionFailed
				);
			}
			else
			{
				onSymbolIsCorrect?.Invoke();
			}
		}

		/// <summary>
		/// Subscribes before checking AllDataReceived. If data is already there,
		/// OnSymbolDataReceived is called directly and removes the subscription itself.
		/// </summary>
		private void OnSymbolChanged()
		{
			UpdateCboeVisibible(_data.RequestedSymbol);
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
		/// Choosing the same account does nothing. The previous account is saved for Close; if
		/// UpdateAccount fails, the screen goes back to the asset search.
		/// </summary>
		private void OnAccountChosen(object id)
		{
			if((string)id == _data.Data.AccountId)
			{
				return;
			}
			_lastActiveAccountNumber = _data.Data.AccountId;
			if (_data.UpdateAccount((string)id))
			{
				PrepareAdditionalData();
			}
			else
			{
				ChangeAsset();
			}
		}

		/// <summary>
		/// The id is the Currency.ValueType passed by ChangeCurrency.
		/// </summary>
		private void OnCurrencyChosen(object id)
		{
			var currency = new Currency((Currency.ValueType)id);
			_data.UpdateCurrency(currency);
			PrepareAdditionalData();
		}

		/// <summary>
		/// Runs on the UI thread. Close here may act as Back if the search page is showing.
		/// </summary>
		private void OnNonTransactionAsset()
		{
			UiTask.BeginInvoke(() =>
			{
				MessageBox.Message(":orderNonTransaction_Text", ":orderError_Title");
				Close();
			});
		}

		/// <summary>
		/// Calls base.Close directly to skip the overridden Back behaviour, then uninitializes the
		/// data.
		/// </summary>
		private void OnUnavailableAccount()
		{
			UiTask.BeginInvoke(() =>
			{
				MessageBox.Message(":cannotMakeOffers_Text", ":orderError_Title");
				base.Close();
				_data.Uninit();
			});
		}

		/// <summary>
		/// The date is accepted only when the picker reports it valid; otherwise the MinDate to
		/// MaxDate range is shown. The exchange rate is recomputed because the session-or-date
		/// choice depends on the range.
		/// </summary>
		private void OnDateFrom(DateTime date)
		{
			if (ChooseDateTimePopupController.Current.IsValid)
			{
				_data.Data.DateFrom = date;
				SetExchangeValue();
				UpdateUi();
			}
			else
			{
				MessageBox.Message(string.Format(AppDictionary.Instance[":dateRangeMessageFormat"], DateTimeHelper.FormatShortDate(MinDate, false), DateTimeHelper.FormatShortDate(MaxDate, false)), "");
			}
		}

		private void OnDateTo(DateTime date)
		{
			if (ChooseDateTimePopupController.Current.IsValid)
			{
				_data.Data.DateTo = date;
				SetExchangeValue();
				UpdateUi();
			}
			else
			{
				MessageBox.Message(string.Format(AppDictionary.Instance[":dateRangeMessageFormat"], DateTimeHelper.FormatShortDate(MinDate, false), DateTimeHelper.FormatShortDate(MaxDate, false)), "");
			}
		}

		/// <summary>
		/// Same pattern as OnDateFrom, for a time within MinTime and MaxTime; times do not affect
		/// the exchange rate.
		/// </summary>
		private void OnTimeTo(TimeSpan time)
		{
			if (ChooseDateTimePopupController.Current.IsValid)
			{
				_data.Data.TimeTo = time;
				UpdateUi();
			}
			else
			{
				MessageBox.Message(string.Format(AppDictionary.Instance[":timeRangeMessageFormat"], DateTimeHelper.FormatTime(MinTime), DateTimeHelper.FormatTime(MaxTime)), "");
			}
		}

		private void OnOtpChosen(object id)
		{
			_data.Data.DeferredPayment = EnumerationType<DeferredPaymentType, DeferredPaymentType.DeferredPaymentValue>.Create((DeferredPaymentType.DeferredPaymentValue)id);
			UpdateUi();
		}

		/// <summary>
		/// Day validity switches to session rates, so the exchange text is recomputed.
		/// </summary>
		private void OnValidityChosen(object id)
		{
			_data.Data.TimeInForce = (TimeInForceInternal.ValueType)id;
			SetExchangeValue();
			UpdateUi();
		}

		/// <summary>
		/// Switching to PCR while an activation limit is set asks first. Yes clears the limit,
		/// since PCR cannot carry one; No keeps the old type.
		/// </summary>
		private void OnTypeChosen(object id)
		{
			var type = (OrderType)id;
			if(type.Value == OrderType.ValueType.PCR && _data.Data.ActivationLimit > 0)
			{
				MessageBox.YesNo(":pcrWhileActivationLimit", ":orderType", () =>
				{
					_data.Data.ActivationLimit = 0;
					_data.Data.OrderType = type;
					PrepareAdditionalData();
				});
			}
			else
			{
				_data.Data.OrderType = type;
				PrepareAdditionalData();
			}
		}

		/// <summary>
		/// Detaches first, so each calculation is handled once. On a disconnect it returns silently
		/// and keeps _order. On a collar, Yes copies the high collar, or the low one only when
		/// there is no high, then shows the modify summary; No calls Correct.
		/// </summary>
		private void OnModifyCalculated(object sender, OrderCalculateEventArgs args)
		{
			_orderCalculate.OrderCalculateHandler -= OnModifyCalculated;
			HideWaitForResponse();
			if (!args.IsValid)
			{
				if (args.Disconnect)
				{
					return;
				}
				UiTask.BeginInvoke(() =>
				{
					BosMessageBox.Show(string.Empty, ":orderError_Title", args);
					_order = null;
					_orderCalculate = null;
				});
				return;
			}

			_orderCalculateResponse = args.OrderCalculateResponse;

			OnCollarCheck(
				onYes: () =>
				{
					_order.NorsavanCollarHigh = _orderCalculateResponse.NorsavanCollarHigh;
					if (!_order.NorsavanCollarHigh.HasValue)
					{
						_order.NorsavanCollarLow = _orderCalculateResponse.NorsavanCollarLow;
					}
					ShowModifySummary();
				},
				onNo: () =>
				{
					Correct();
				},
				onSkip: () =>
				{
					ShowModifySummary();
				});
		}

		/// <summary>
		/// Handles a calculation the same way as OnModifyCalculated, but also merges returned
		/// exchange rates. _order and _orderCalculate are cleared after the summary is shown.
		/// </summary>
		private void OnOrderCalculated(object sender, OrderCalculateEventArgs args)
		{
			_orderCalculate.OrderCalculateHandler -= OnOrderCalculated;
			HideWaitForResponse();
			if (!args.IsValid)
			{
				if(args.Disconnect)
				{
					return;
				}
				UiTask.BeginInvoke(() =>
				{
					BosMessageBox.Show(string.Empty, ":orderError_Title", args);
					_order = null;
					_orderCalculate = null;
				});
				return;
			}

			_orderCalculateResponse = args.OrderCalculateResponse;
			// Rates are merged only when both the reply and the stored security info carry them.
			if (_orderCalculateResponse.ExchangeRates != null && _data.SecInfoResponse.ExchangeRates != null)
			{
				_data.SecInfoResponse.ExchangeRates.Update(_orderCalculateResponse.ExchangeRates);
				UiTask.BeginInvoke(SetExchangeValue);
			}

			OnCollarCheck(
				onYes: () =>
				{
					_order.NorsavanCollarHigh = _orderCalculateResponse.NorsavanCollarHigh;
					if(!_order.NorsavanCollarHigh.HasValue)
					{
						_order.NorsavanCollarLow = _orderCalculateResponse.NorsavanCollarLow;
					}
					ShowSummary(_orderCalculateResponse);
					_order = null;
					_orderCalculate = null;
				},
				onNo: () =>
				{
					Correct();
				},
				onSkip: () =>
				{
					ShowSummary(_orderCalculateResponse);
					_order = null;
					_orderCalculate = null;
				});
		}

		/// <summary>
		/// A high collar is checked before a low one, and only one message is shown. The collar
		/// value is formatted with _valueFormat plus the unit. Every callback runs on the UI
		/// thread.
		/// </summary>
		private void OnCollarCheck(EmptyArgsVoidDelegate onYes, EmptyArgsVoidDelegate onNo, EmptyArgsVoidDelegate onSkip)
		{
			if (_orderCalculateResponse.NorsavanCollarHigh.HasValue)
			{
				string message = string.Format(
					_order.Side.Value == OrderSide.SideValue.Buy ? AppDictionary.Instance[":OrderSummaryBosCollarHighBuy"] : AppDictionary.Instance[":OrderSummaryBosCollarHighSell"],
					string.Format(EditNumberCulture, _valueFormat, _orderCalculateResponse.NorsavanCollarHigh),
					_data.DataReceiver.Unit);
				UiTask.BeginInvoke(() =>
				{
					MessageBox.CustomTwoButtons(message, ":orderCollarModify_Title", () => onYes(), () => onNo(), ":OrderConfirmationCollarOK", ":OrderConfirmationCollarEnchance");
				});
			}
			else if (_orderCalculateResponse.NorsavanCollarLow.HasValue)
			{
				string message = string.Format(
					_order.Side.Value == OrderSide.SideValue.Buy ? AppDictionary.Instance[":OrderSummaryBosCollarLowBuy"] : AppDictionary.Instance[":OrderSummaryBosCollarLowSell"],
					string.Format(EditNumberCulture, _valueFormat, _orderCalculateResponse.NorsavanCollarLow),
					_data.DataReceiver.Unit);
				UiTask.BeginInvoke(() =>
				{
					MessageBox.CustomTwoButtons(message, ":orderCollarModify_Title", () => onYes(), () => onNo(), ":OrderConfirmationCollarOK", ":OrderConfirmationCollarEnchance");
				});
			}
			else
			{
				UiTask.BeginInvoke(() =>
				{
					onSkip();
				});
			}
		}

		/// <summary>
		/// A valid reply confirms, navigates away and uninitializes. An invalid reply without
		/// disconnect shows the error and clears the pending order. On a disconnect failure the
		/// handler stays attached and nothing is shown.
		/// </summary>
		private void OnOrderSent(object sender, OrderEventArgs args)
		{
			HideWaitForResponse();
			if (args.IsValid)
			{
				_order.OrderStatusHandler -= OnOrderSent;
				UiTask.BeginInvoke(() =>
				{
					MessageBox.Message(":orderOk_Text", ":orderOk_Title");
					NavigateTo();
					_data.Uninit();
				});

			}
			else
			{
				if(!args.Disconnect)
				{
					_order.OrderStatusHandler -= OnOrderSent;
					UiTask.BeginInvoke(() =>
					{
						BosMessageBox.Show(":orderError_Text", ":orderError_Title", args);
						SummaryVisible.Value = false;
						_order = null;
						_orderCalculate = null;
					});
				}
			}
		}

		/// <summary>
		/// Pre-calculation reply: the returned OrderQty sets the initial count and enables count
		/// validation.
		/// </summary>
		private void OnOrderCalculatedBeforeSet(object sender, OrderCalculateEventArgs args)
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
					_canValidate = true;
					UpdateUi();
				});
			}
			else if(!args.Disconnect)
			{
				UiTask.BeginInvoke(() =>
				{
					BosMessageBox.Show(string.Empty, ":orderError_Title", args);
					_orderCalculate = null;
				});
			}
		}

		/// <summary>
		/// Everything runs on the UI thread. The request is cleared first so Update can send
		/// another one. A null Data means the screen was uninitialized meanwhile. Security info is
		/// stored first because the following updates read it; a failure closes the screen.
		/// </summary>
		private void OnSecInfoHandler(object sender, SecInfoEventArgs args)
		{
			UiTask.BeginInvoke(() =>
			{
				_secInfoRequest.SecInfoHandler -= OnSecInfoHandler;
				_secInfoRequest = null;
				HideWaitForResponse();
				if(_data.Data == null)
				{
					return;
				}
				if (args.IsValid)
				{
					_data.UpdateNorsavanSecInfo(args.SecInfoResponse);
					UpdateAfterBosSecInfo();
					UpdateWithBosSecInfo();
					SetExchangeValue();
				}
				else
				{
					BosMessageBox.Show(string.Empty, ":orderError_Title", args);
					Close();
				}
			});
		}

		/// <summary>
		/// Without step quotes this gives 0. Otherwise it moves one tick, whose size
		/// StepsQuotes.GetTick picks for the current value and direction.
		/// </summary>
		private double ComputeStep(bool up, double value)
		{
			if (_data.SecInfoResponse == null || _data.SecInfoResponse.StepsQuotes == null)
			{
				return 0;
			}
			return (double)CalculatingHelper.ComputeStep(up?1: -1, value, _data.SecInfoResponse.StepsQuotes.GetTick(value, up ? 1 : -1));
		}

		/// <summary>
		/// A null grossValue comes from the AccountBalance setting and a set value from the
		/// OrderValue setting. The handler is attached before the request is sent.
		/// </summary>
		private void PrepareCalculateBeforeSetOrder(double? grossValue)
		{
			_order = _data.Data.GenerateOrder();
			_data.SetForeignDataInOrder(_order);
			_orderCalculate = _order.CreateOrderCalculateBeforeSetOrder(grossValue);
			_orderCalculate.OrderCalculateHandler += OnOrderCalculatedBeforeSet;
			ShowWaitForResponse();
			_tallelioClient.OrderCalculate(_orderCalculate);
		}

		/// <summary>
		/// For new cash-segment orders, settings may start a pre-calculation: AccountBalance only
		/// for Buy, OrderValue for any chosen side. In those cases the refresh waits for
		/// OnOrderCalculatedBeforeSet; otherwise UpdateUi runs now.
		/// </summary>
		private void PrepareAdditionalData()
		{
			if (ElteVex.Provider.SymbolsTools.IsCashSegment(_data.RequestedProperties) && !Modify.Value)
			{
				switch (SingletonSettings<NorsavanSettings>.Instance.ShareOrderValueType)
				{
					case ShareOrderValueType.AccountBalance :
						if (_data.Data.OrderSide.Value == OrderSide.SideValue.Buy)
						{
							PrepareCalculateBeforeSetOrder(null);
							return;
						}
						break;
					case ShareOrderValueType.OrderValue :
						if (_data.Data.OrderSide.Value != OrderSide.SideValue.NoSide)
						{
							PrepareCalculateBeforeSetOrder(SingletonSettings<NorsavanSettings>.Instance.ShareOrderValue);
							return;
						}
						break;
				}
			}
			UpdateUi();
		}

		private void UpdateValueFormat(SymbolProperties properties)
		{
			_valueFormat = NumberFormatter.GetPrecisionNumberFormat(properties.Precision, properties.MaxPrecision);
				// Formats such as the default {0:n2} insert a group separator. Clearing it keeps
				// edit text like 1234.50 parseable by LimitApply, which allows only a decimal
				// point.
				EditNumberCulture.NumberFormat.NumberGroupSeparator = string.Empty;
		}

		/// <summary>
		/// The changed value is ignored; both labels are rebuilt from current data.
		/// </summary>
		private void UpdateButtonsLabels(FieldValue val)
		{
			BuyLabels.Update(_data.DataReceiver.BuyValue, _data.DataReceiver.BuyVolume, null);
			SellLabels.Update(_data.DataReceiver.SellValue, _data.DataReceiver.SellVolume, null);

		}

		/// <summary>
		/// A unit change updates button units and the limit label. The market name is filled only
		/// for the CboeFeed provider code, with the currency when properties are known.
		/// </summary>
		private void UpdateButtonUnits()
		{
			BuyLabels.UpdateUnitString(_data.DataReceiver.Unit.StringValue);
			SellLabels.UpdateUnitString(_data.DataReceiver.Unit.StringValue);

			LimitLabel.StringValue = string.Format(AppDictionary.Instance[":OrderLimitFormat"], _data.DataReceiver.Unit.StringValue);

			if (_data.RequestedSymbol.ProviderCode == AvailableProviders.ProviderCode.CboeFeed)
			{
				MarketName.StringValue = _data.RequestedProperties != null
					? NorsavanDataHelper.FormatMarketCurrency(_data.RequestedSymbol.Market, _data.RequestedProperties.Currency)
					: NorsavanDataHelper.FormatMarketCurrency(_data.RequestedSymbol.Market);
			}
			else
			{
				MarketName.StringValue = string.Empty;
			}

			Find<UiStackPanel>("TitleStackPanel")?.RecalcLayout();
		}

		/// <summary>
		/// For multicurrency accounts outside IsFromGpw markets, the account label gets the
		/// settlement currency in parentheses. Confirm navigates away and uninitializes; cancel
		/// calls Correct.
		/// </summary>
		private void ShowSummary(OrderCalculateResponse response)
		{
			SummaryVisible.Value = true;
			var accountName = _data.GetCurrentAccount().IsMulticurrencyAccount && !ElteVex.Provider.SymbolsTools.IsFromGpw(_data.Data.Symbol.Market) ? AccountName.StringValue + " (" + (_order.SettlementCurrency?.ValueDesc ?? string.Empty) + ")" : AccountName.StringValue;
			SingleOrderSummary.ShowSingleOrderPopup(AppDictionary.Instance[":OrderConfirmation"], accountName, _order, response, _data.Data.Symbol, _data.RequestedProperties, _data.SecInfoResponse,
				() =>
				{
					NavigateTo();
					_data.Uninit();
				},
				()=>Correct());
		}

		/// <summary>
		/// Like ShowSummary, but it shows the stored identifiers of the order being modified.
		/// </summary>
		private void ShowModifySummary()
		{
			SummaryVisible.Value = true;

			var accountName = _data.GetCurrentAccount().IsMulticurrencyAccount && !ElteVex.Provider.SymbolsTools.IsFromGpw(_data.Data.Symbol.Market) ? AccountName.StringValue + " (" + (_order.SettlementCurrency?.ValueDesc ?? string.Empty) + ")" : AccountName.StringValue;
			SingleOrderSummary.ShowSingleOrderModifyPopup(AppDictionary.Instance[":orderModify_Title"], accountName,
				_modifiedOrderId, _modifiedOrderDisplayId,
				_order, _data.Data.Symbol, 
				_data.RequestedProperties, 
				() =>
				{
					NavigateTo();
					_data.Uninit();
				},
				() =>
				{
					Correct();
				});
		}

		/// <summary>
		/// Builds the request from the current account and symbol ISIN and adds foreign data; the
		/// handler is attached before sending.
		/// </summary>
		private void SendSecInfoRequest()
		{
			_secInfoRequest = new SecInfoRequest
			{
				AccountNumber = _data.Data.AccountId,
				Isin = _data.Data.Symbol.Isin
			};

			_data.SetForeignDataInSecInfoRequest(_secInfoRequest);
			_secInfoRequest.SecInfoHandler += OnSecInfoHandler;

			_tallelioClient.GetSecInfo(_secInfoRequest);
		}

		/// <summary>
		/// Applies defaults only to new orders: the default validity, the close time as TimeTo when
		/// fixed dates are allowed, and DateFrom raised to the trade date.
		/// </summary>
		private void UpdateAfterBosSecInfo()
		{
			bool validityEdit = _data.SecInfoResponse.ValidityType.HasFlag(SecInfoResponse.ValidityTypeEx.fixedDate);
			if (_data.SecInfoResponse.NorsavanDefaultTimeInForce != null && !_data.IsModifying)
			{
				_data.Data.TimeInForce = TimeInForceInternal.FromValidity(_data.SecInfoResponse.NorsavanDefaultTimeInForce.Value, false);
			}

			if (!_data.IsModifying)
			{
				if (validityEdit)
				{
					if (_data.SecInfoResponse.NorsavanCloseTime.HasValue)
					{
						_data.Data.TimeTo = _data.SecInfoResponse.NorsavanCloseTime.Value.TimeOfDay;
					}
				}

				if (_data.SecInfoResponse.TradeDate.HasValue && !Modify.Value)
				{
					if (_data.Data.DateFrom < _data.SecInfoResponse.TradeDate.Value)
					{
						_data.Data.DateFrom = _data.SecInfoResponse.TradeDate.Value;
					}
				}
			}
		}

		/// <summary>
		/// Rebuilds both availability arrays from the security info. Validity position 0 also needs
		/// the day flag, and position 4 the fixedDate flag. PEG is never offered while modifying.
		/// </summary>
		private void UpdateWithBosSecInfo()
		{
			for (int i = 0; i < OrderType.Labels.Length; i++)
			{
				var type = new OrderType();
				type.FromLabelIndex(i);
				if(_data.IsModifying && type.Value == OrderType.ValueType.PEG)
				{
					_avaliableOrderTypes[i] = null;
				}
				else if (_data.SecInfoResponse.AvalibleOrderTypes.Find(ot => ot.Type.Value == type.Value) != null)
				{
					_avaliableOrderTypes[i] = OrderType.Labels[i];
				}
				else
				{
					_avaliableOrderTypes[i] = null;
				}
			}

			for (int i = 0; i < TimeInForceInternal.Labels.Length; i++)
			{
				var type = TimeInForceInternal.FromIndex(i);

				if (i == 0 && !_data.SecInfoResponse.ValidityType.HasFlag(SecInfoResponse.ValidityTypeEx.day))
				{
					_avaliableValidityTimes[i] = null;
				}
				else if (i == 4 && !_data.SecInfoResponse.ValidityType.HasFlag(SecInfoResponse.ValidityTypeEx.fixedDate))
				{
					_avaliableValidityTimes[i] = null;
				}
				else if (_data.SecInfoResponse.AvaliableValidityOrderType.Find(vt => vt.Value == type) != null)
				{
					_avaliableValidityTimes[i] = TimeInForceInternal.LabelsLong[i];
				}
				else
				{
					_avaliableValidityTimes[i] = null;
				}
			}

			// New orders take the initial count suggested after security info; modified or resent
			// orders keep theirs.
			if(!Modify.Value && !_resend)
			{
				int? initial = _data.GetInitialCountAfterNorsavanSec();

				if (initial.HasValue)
				{
					_data.Data.Count = initial.Value;
				}
			}

			// For Sell orders, count validation is switched on here before the refresh.
			UiTask.BeginInvoke(() =>
			{
				_canValidate |= _data.Data.OrderSide.Value == OrderSide.SideValue.Sell;
				UpdateUi();
			});
		}
		private void ShowWaitForResponse()
		{
			WaitForResponseVisible.Value = true;
		}

		private void HideWaitForResponse()
		{
			UiTask.BeginInvoke(() =>
			{
				WaitForResponseVisible.Value = false;
			});
		}

		/// <summary>
		/// Extra info is shown for any symbol whose provider code is not BossaFeed.
		/// </summary>
		private void UpdateCboeVisibible(Symbol symbol)
		{
			VisibleCboeInfo.Value = symbol != null && symbol.ProviderCode != AvailableProviders.ProviderCode.BossaFeed;
		}
	}
}

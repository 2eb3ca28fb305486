/*
 * Builds the bound display data for the modal confirmation popups for a new, cancelled or modified
 * single order. Each static Show method creates a summary with header, account and lower-cased
 * unit text. It then fills the shared fields through Update and fills the detail rows, attaching
 * the caller's completed and closed callbacks. The instance is assigned to the matching
 * controller's static NewControllerSummary before the named view is opened. The shared strings and
 * flags are the values the popup view displays and uses to toggle rows.
 */
using EvroMex;
using EvroMex.MessagesSend;
using ElteVex;
using ElteVex.Provider;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using Welralin.CommonUi;
using System;
using Microsoft.Xna.Framework;
using Welralin.FenveTec.Logic.OrderPopup;
using EvroMex.MessagesReceived;
using ElteVex.Enums;
using Welralin.CommonUi.Logic;
using Welralin.FenveTec.Controllers;
using Welralin.CommonUi.DataObjects;
using EvroMex.Enums;
using static Welralin.CommonUi.Views.UiDispositionAndContent;
using Sitana.Framework.Ui.DefinitionFiles;

namespace Welralin.FenveTec.Logic
{
	public class SingleOrderSummary : SingleOrderSummaryBase
	{
		/// <summary>
		/// The order this summary describes. It is set once by the constructor.
		/// </summary>
		public readonly Order Order;

		/// <summary>
		/// Only ShowSingleOrderModifyPopup assigns this; the other popups leave it at its default.
		/// </summary>
		public NormetorOrderId NewOrderId;
		public readonly SharedString Header = new SharedString();
		public readonly SharedString Account = new SharedString();
		public readonly SharedString ExchangeRate = new SharedString();
		public readonly SharedString Side = new SharedString();
		public readonly ColorWrapper SideColor = new ColorWrapper();
		public readonly SharedString Otp = new SharedString();
		public readonly SharedString Name = new SharedString();
		public readonly SharedString NameSuffix = new SharedString();
		public readonly SharedString Count = new SharedString();
		public readonly SharedString Unit = new SharedString();
		public readonly SharedString Limit = new SharedString();
		public readonly SharedString LimitAct = new SharedString();
		public readonly SharedString LimitPeg = new SharedString();
		public readonly SharedString Validity = new SharedString();
		public readonly SharedValue<bool> LimitActVisible = new SharedValue<bool>();
		public readonly SharedValue<bool> LimitPegVisible = new SharedValue<bool>();
		public readonly SharedValue<bool> LimitUnitEnabled = new SharedValue<bool>();
		public readonly SharedValue<bool> WujWminVisible = new SharedValue<bool>();
		public readonly SharedValue<bool> WujVisible = new SharedValue<bool>();
		public readonly SharedValue<bool> WminVisible = new SharedValue<bool>();
		public readonly SharedString Wuj = new SharedString();
		public readonly SharedString Wmin = new SharedString();

		/// <summary>
		/// Instances are created only through the static Show methods, which fill all fields.
		/// </summary>
		protected SingleOrderSummary(Order order)
		{
			Order = order;
		}

		public static void ShowSingleOrderPopup(string headerString, string accountString, Order order, OrderCalculateResponse response, Symbol symbol, SymbolProperties properties, SecInfoResponse secInfoResponse, EmptyArgsVoidDelegate onCompleted, EmptyArgsVoidDelegate onClosed)
		{
			SingleOrderSummary summary = new SingleOrderSummary(order)
			{
				Header = { StringValue = headerString },
				Account = { StringValue = accountString },
				Unit = { StringValue = UnitHelper.GetUnit(properties).ToLowerInvariant()},
			};

			// The rate row gets text only when the calculation response carries NorsavanQtnValue;
			// otherwise it is empty.
			summary.ExchangeRate.StringValue = response.NorsavanQtnValue.HasValue ? string.Format(AppDictionary.Instance[":OrderExchangeRateFormat"], response.NorsavanQtnValue.Value) : string.Empty;

			summary.Update(order, symbol, properties);
			summary.FillPositionsNewOrder(order, response, properties, secInfoResponse);

			summary.SendCompleted += onCompleted;
			summary.SummaryClosed += onClosed;

			// The summary is handed over through a static field before the view opens, so it is
			// already in place when the popup is shown.
			SingleOrderSummaryController.NewControllerSummary = summary;
			ModalPopupController.Current.Show("[BRAND]/Views/Order/SingleOrderSummary");
		}

		/// <summary>
		/// The detail rows show the existing order's display id, and no calculation response is
		/// needed.
		/// </summary>
		public static void ShowSingleOrderCancelPopup(string headerString, string accountString, Order order, Symbol symbol, SymbolProperties properties, EmptyArgsVoidDelegate onCompleted, EmptyArgsVoidDelegate onClosed)
		{
			SingleOrderSummary summary = new SingleOrderSummary(order)
			{
				Header = { StringValue = headerString },
				Account = { StringValue = accountString },
				Unit = { StringValue = UnitHelper.GetUnit(properties).ToLowerInvariant()}
			};

			summary.Update(order, symbol, properties);
			summary.FillDetailsOrderOperation(order.DisplayOrderId);
			
			summary.SendCompleted += onCompleted;
			summary.SummaryClosed += onClosed;

			SingleOrderCancelController.NewControllerSummary = summary;
			ModalPopupController.Current.Show("[BRAND]/Views/Order/SingleOrderCancel");
		}

		/// <summary>
		/// The detail rows show displayNewOrderId, while NewOrderId keeps the new order's
		/// identifier on the summary.
		/// </summary>
		public static void ShowSingleOrderModifyPopup(string headerString, string accountString, NormetorOrderId newOrderId, string displayNewOrderId, Order order, Symbol symbol, SymbolProperties properties, EmptyArgsVoidDelegate onCompleted, EmptyArgsVoidDelegate onClosed)
		{
			SingleOrderSummary summary = new SingleOrderSummary(order)
			{
				Header = { StringValue = headerString },
				Account = { StringValue = accountString },
				Unit = { StringValue = UnitHelper.GetUnit(properties).ToLowerInvariant()},
				NewOrderId = newOrderId
			};

			summary.Update(order, symbol, properties);
			summary.FillDetailsOrderOperation(displayNewOrderId);

			summary.SendCompleted += onCompleted;
			summary.SummaryClosed += onClosed;

			SingleOrderModifyController.NewControllerSummary = summary;
			ModalPopupController.Current.Show("[BRAND]/Views/Order/SingleOrderModify");
		}

		/// <summary>
		/// Copies order, symbol and properties values into the shared fields. properties may be
		/// null, in which case precision falls back to 0 and maximum precision to 2.
		/// </summary>
		private void Update(Order order, Symbol symbol, SymbolProperties properties)
		{
			// A missing quote currency falls back to PLN for the market suffix text.
			Currency ccy = order.QuoteCurrency ?? new Currency(Currency.ValueType.Pln);
			int precision = properties?.Precision ?? 0;
			int maxPrecision = properties?.MaxPrecision ?? 2;

			Side.StringValue = order.Side.Label();
			// Sides that are neither buy nor sell leave SideColor unchanged.
			if (order.Side.IsBuySide)
			{
				SideColor.Value = Singleton<ColorsManager>.Instance[":BuyText"].Value;
			}
			else if (order.Side.IsSellSide)
			{
				SideColor.Value = Singleton<ColorsManager>.Instance[":SellText"].Value;
			}

			// The OTP row is set only for a non-zero deferred payment type.
			if (order.Otp.Value != DeferredPaymentType.DeferredPaymentValue.Zero)
			{
				Otp.StringValue = AppDictionary.Instance[":OrderSummaryOtpLabel"] + " " + order.Otp.AsLabel();
			}

			// Provider code 0 shows the long name with no suffix. Other providers show the short
			// name plus "(market currency ISIN)".
			if (symbol.ProviderCode == 0)
			{
				Name.StringValue = symbol.LongName;
				NameSuffix.Clear();
			}
			else
			{
				Name.StringValue = symbol.ShortName;
				NameSuffix.StringValue = "(" + NorsavanDataHelper.FormatMarketCurrencyNoEllipsis(symbol.Market, ccy) + " " + symbol.Isin + ")";
			}
			Count.Format("{0}", order.OrderQty);

			// Limit and MarketAsLimitIoc orders show the formatted price with its unit. Other
			// types, such as a market order, show the type's label instead, with the unit
			// disabled.
			if (order.Type.Value == OrderType.ValueType.Limit || order.Type.Value == OrderType.ValueType.MarketAsLimitIoc)
			{
				Limit.StringValue = NumberFormatter.FormatNumberWithSpaces(order.Price.GetValueOrDefault(), precision, maxPrecision);
				LimitUnitEnabled.Value = true;
			}
			else
			{
				Limit.StringValue = order.Type.Label();
				LimitUnitEnabled.Value = false;
			}
			
			if (order.ActivationLimit != null)
			{
				LimitAct.StringValue = NumberFormatter.FormatNumberWithSpaces(order.ActivationLimit.GetValueOrDefault(), precision, maxPrecision);
				LimitActVisible.Value = true;
			}
			else
			{
				LimitActVisible.Value = false;
			}

			// A null price counts as 0 here, so a BestPegOrder100 order without a price hides the
			// peg row.
			if (order.Type.Value == OrderType.ValueType.BestPegOrder100 && order.Price.GetValueOrDefault() > 0)
			{
				LimitPegVisible.Value = true;
				LimitPeg.StringValue = NumberFormatter.FormatNumberWithSpaces(order.Price.GetValueOrDefault(), precision, maxPrecision);
			}
			else
			{
				LimitPegVisible.Value = false;
			}

			// For a dated validity, ExpireTime (date plus time) takes precedence over ExpireDate.
			// If neither is set, the text is empty. Other validity types use their long label.
			if (order.ValidityOrderType.Value == ValidityOrderType.ValidityOrderValue.Validity)
			{
				string str = string.Empty;

				if (order.ExpireTime.HasValue)
				{
					str = String.Format(AppDictionary.Instance[":OrderSummaryTo"] + " {0} {1}", DateTimeHelper.FormatShortDate(order.ExpireTime.Value), DateTimeHelper.FormatTime(order.ExpireTime.Value.TimeOfDay));
				}
				else if (order.ExpireDate.HasValue)
				{
					str = String.Format(AppDictionary.Instance[":OrderSummaryTo"] + " {0}", DateTimeHelper.FormatShortDate(order.ExpireDate.Value));
				}

				Validity.StringValue = str;
			}
			else
			{
				Validity.StringValue = TimeInForceInternal.LongLabelFromValidity(order.ValidityOrderType.Value);
			}

			// Both quantities are formatted with zero decimals, and each row is shown only when
			// its value is present.
			if (order.MaxFloor.HasValue)
			{
				WujVisible.Value = true;
				Wuj.StringValue = NumberFormatter.FormatNumberWithSpaces(order.MaxFloor.GetValueOrDefault(), 0, 0);
			}
			else
			{
				WujVisible.Value = false;
			}

			if (order.MinQty.HasValue)
			{
				WminVisible.Value = true;
				Wmin.StringValue = NumberFormatter.FormatNumberWithSpaces(order.MinQty.GetValueOrDefault(), 0, 0);
			}
			else
			{
				WminVisible.Value = false;
			}

			// The shared section shows when at least one of the two rows is visible.
			WujWminVisible.Value = WminVisible.Value || WujVisible.Value;
		}

		/// <summary>
		/// Clears Positions, then picks a detail filler by side and market segment. SellShort in
		/// Cash or CatalystCash uses the cash sell details with ISIN, market and security info. Any
		/// other side in those segments uses cash buy details. Non-cash segments use contracted
		/// details for every side. Unlike Update, this reads properties.MarketSegment with no null
		/// check.
		/// </summary>
		private void FillPositionsNewOrder(Order order, OrderCalculateResponse response, SymbolProperties properties, SecInfoResponse secInfoResponse)
		{
			Positions.Clear();

			switch (order.Side.Value)
			{
				case OrderSide.SideValue.SellShort:
					
					switch (properties.MarketSegment.Value)
					{
						case MarketSegment.ValueMarket.Cash:
						case MarketSegment.ValueMarket.CatalystCash:
							{
								FillDetailsCashSell(order.AccountNumber, order.Isin, order.SettlementCurrency, order.Market, response, secInfoResponse);
								break;
							}
						default:
							{
								FillDetailsContracted(order.AccountNumber, order.SettlementCurrency, response);
								break;
							}
					}

					break;

				default:

					switch (properties.MarketSegment.Value)
					{
						case MarketSegment.ValueMarket.Cash:
						case MarketSegment.ValueMarket.CatalystCash:
							{
								FillDetailsCashBuy(order.AccountNumber, order.SettlementCurrency, response);
								break;
							}
						default:
							{
								FillDetailsContracted(order.AccountNumber, order.SettlementCurrency, response);
								break;
							}
					}

					break;
			}
		}
	}
}

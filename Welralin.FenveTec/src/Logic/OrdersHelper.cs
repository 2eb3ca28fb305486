/*
 * Builds rich-text order summaries and simple quantity figures for order entry. The first
 * FormatRichTextFromOrder renders a single order as one string. The second renders a DDM multi-leg
 * order as one string for the main leg plus one per sub commission from FillSubCommision, and also
 * appends section titles to the caller's headers list. Text pieces come from AppDictionary format
 * strings and are joined with markup such as **bold**, &nbsp; and newlines. The internal helpers
 * derive counts from book volumes and from position data, where SetValueFromPositionData prefers
 * the security-info value over the wallet count.
 */
using EvroMex;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using ElteVex;
using ElteVex.Enums;
using ElteVex.PortableLogic;
using ElteVex.Provider;
using Welralin.CommonUi.Logic;
using Sitana.Framework;
using Sitana.Framework.Ui.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welralin.FenveTec.Logic
{
    public static class OrdersHelper
    {
        public const int MaxPriceValue = 999999;

        public static string FormatRichTextFromOrder(Order order, Symbol symbol, SymbolProperties properties, string orderId = null)
        {
            // Callers may pass another id to show in place of the order's own display id.
            if (orderId == null)
                orderId = order.DisplayOrderId;

            // Without symbol properties, prices fall back to 2 decimals and a max precision of 0.
            int precision = properties?.Precision ?? 2;
            int maxPrecision = properties?.MaxPrecision ?? 0;

            // The opening part holds the side, symbol long name and quantity without decimals; any
            // side other than Buy is printed as Sell.
            String output = String.Format(AppDictionary.Instance[":OrderSummaryCountFormat"], (order.Side.Value == OrderSide.SideValue.Buy) ? AppDictionary.Instance[":OrderSideBuy"] : AppDictionary.Instance[":OrderSideSell"], symbol.LongName, NumberFormatter.FormatNumberWithSpaces(order.OrderQty, 0));

            // Peg orders print the type label in the limit slot and then the price as the peg
            // value; they get no activation part.
            if (order.Type.Value == OrderType.ValueType.Peg)
            {
                output += String.Format(AppDictionary.Instance[":OrderSummaryLimitPriceFormat"], order.Type.Label());
                output += String.Format(AppDictionary.Instance[":OrderSummaryLimitPegFormat"], NumberFormatter.FormatNumberWithSpaces(order.Price ?? 0, precision, maxPrecision));
            }
            else
            {
                // Only limit and trailing-limit orders show a numeric price; other types show
                // their type label. A null price prints as 0.
                if (order.Type.Value == OrderType.ValueType.Limit || order.Type.Value == OrderType.ValueType.TrailingLimit)
                    output += String.Format(AppDictionary.Instance[":OrderSummaryLimitPriceFormat"], NumberFormatter.FormatNumberWithSpaces(order.Price ?? 0, precision, maxPrecision));
                else
                    output += String.Format(AppDictionary.Instance[":OrderSummaryLimitPriceFormat"], order.Type.Label());

                // A null activation limit is formatted as 0 rather than skipped, so the activation
                // part is left out only when the formatter returns an empty string.
                string limitActivation = NumberFormatter.FormatNumberWithSpaces(order.ActivationLimit ?? 0, precision, maxPrecision);
                if (!string.IsNullOrEmpty(limitActivation))
                    output += String.Format(AppDictionary.Instance[":OrderSummaryLimitActFormat"], limitActivation);
            }

            // Good-till orders show the expiry time when present, otherwise the expiry date, and
            // nothing if both are null. Other validities print a long label, which is told whether
            // an expiry time exists.
            if (order.ValidityOrderType.Value == ValidityOrderType.ValidityOrderValue.GoodTillDateTime)
            {
                if (order.ExpireTime != null)
                {
                    output += String.Format(AppDictionary.Instance[":OrderSummaryExpireTimeFormat"], DateTimeHelper.FormatShortDate(order.ExpireTime.Value, false), DateTimeHelper.FormatTime(order.ExpireTime.Value.TimeOfDay));
                }
                else
                    if (order.ExpireDate != null)
                {
                    output += String.Format(AppDictionary.Instance[":OrderSummaryExpireDateFormat"], DateTimeHelper.FormatShortDate(order.ExpireDate.Value, false));
                }


            }
            else
            {
                output += String.Format(AppDictionary.Instance[":OrderSummaryValidityKindFormat"], TimeInForceInternal.LongLabelFromValidity(order.ValidityOrderType.Value, order.ExpireTime != null));
            }

            // Null and zero MaxFloor are both treated as absent.
            if ((order.MaxFloor ?? 0) > 0)
            {
                output += String.Format(AppDictionary.Instance[":OrderSummaryValidityWujFormat"], NumberFormatter.FormatNumberWithSpaces(order.MaxFloor.Value, 0));
            }

            // When both MaxFloor and MinQty are shown they share a line separated by spaces;
            // otherwise MinQty starts a new line.
            if ((order.MinQty ?? 0) > 0)
            {
                if ((order.MaxFloor ?? 0) > 0)
                {
                    output += " &nbsp; ";
                }
                else
                {
                    output += "\n";
                }
                output += String.Format(AppDictionary.Instance[":OrderSummaryValidityWminFormat"], NumberFormatter.FormatNumberWithSpaces(order.MinQty.Value, 0));
            }

            // The order number always closes the text.
            output += String.Format(AppDictionary.Instance[":OrderSummaryOrderNumberFormat"], orderId);

            return output;
        }

        /// <summary>
        /// Returns the main-leg text first, then one entry per sub commission. As a side effect,
        /// headers gets two titles for DDM and DdmStopSell, three for DdmOco and none for other
        /// kinds.
        /// </summary>
        public static string[] FormatRichTextFromOrder(OrderMultileg order, NewDDMPlusCommisionData commissionData, List<string> headers)
        {
            var result = new List<string>();
            Symbol symbol = commissionData.RequestedSymbol;
            int precision = commissionData.RequestedProperties.Precision;
            int maxPrecision = commissionData.RequestedProperties.MaxPrecision;
            string output1 = order.OrderSide.Label();
            // output2 starts as null; += on a null string treats it as empty, so the first append
            // just sets it.
            string output2 = null;

            if (commissionData.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DDM)
            {
                headers.Add(AppDictionary.Instance[":OrderSummaryMainCommissionTitle"]);
                headers.Add(AppDictionary.Instance[":OrderSummaryMainCommissionTitle2"]);
            }
            else if (commissionData.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DdmStopSell)
            {
                headers.Add(AppDictionary.Instance[":OrderSummaryMainCommissionTitle3"]);
                headers.Add(AppDictionary.Instance[":OrderSummaryMainCommissionTitle4"]);
            }
            else if (commissionData.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DdmOco)
            {
                headers.Add(AppDictionary.Instance[":OrderSummaryMainCommissionTitle"]);
                headers.Add(AppDictionary.Instance[":OrderSummaryMainCommissionTitle3"]);
                headers.Add(AppDictionary.Instance[":OrderSummaryMainCommissionTitle4"]);
            }

            // Only the two deferred-payment kinds listed add the payment label after the side.
            if (order.Otp.Value == DeferredPaymentType.DeferredPaymentValue.CompensateMoney || order.Otp.Value == DeferredPaymentType.DeferredPaymentValue.RebatePaymentAmount)
                output1 = output1 + " " + AppDictionary.Instance[":OrderSummaryOtpLabel"] + " " + order.Otp.AsLabel();

            output2 += String.Format(AppDictionary.Instance[":OrderSummaryCountFormat2"], output1, symbol.LongName,
                NumberFormatter.FormatNumberWithSpaces(commissionData.Quantity, 0));

            // The main-leg price is the numeric limit for Limit orders, otherwise the type label,
            // using the requested symbol's precision.
            output2 += String.Format(AppDictionary.Instance[":OrderSummaryLimitPriceFormat2"],
                    (commissionData.CurrentCommisionData.OrderType.Value == OrderType.ValueType.Limit)
                    ? NumberFormatter.FormatNumberWithSpaces(commissionData.CurrentCommisionData.Limit, precision, maxPrecision)
                    : commissionData.CurrentCommisionData.OrderType.Label());

            string priceLabel = null;
            // When the security info flags the activation value as a percent, the sell and stop
            // activation values below are printed with 2 decimals instead of the symbol precision.
            bool bosActPercent = commissionData.SecInfoResponse.NorsavanActPercent.GetValueOrDefault();

            // The label for the activation value depends on the DDM kind; any other kind leaves it
            // null.
            if (commissionData.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DdmSell || commissionData.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DdmStopSell)
            {
                priceLabel = AppDictionary.Instance[":OrderSummaryActivationPrice"];
            }
            else if (commissionData.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DdmStop)
            {
                priceLabel = AppDictionary.Instance[":OrderSummaryActivationTresHold"];
            }
            else if (commissionData.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DDM || commissionData.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DdmOco)
            {
                priceLabel = AppDictionary.Instance[":OrderSummaryActivationLimit"];
            }

            // A null ActivationLimit leaves the activation part out. The first branch tests
            // commissionData's DDM type for the sell kinds but the order's own type for DdmStop.
            // If neither branch matches, the label is written with no value after it.
            if (commissionData.CurrentCommisionData.ActivationLimit.HasValue)
            {
                output2 += ", " + priceLabel + " &nbsp;";

                if (commissionData.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DdmSell || commissionData.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DdmStopSell || order.NorsavanDdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DdmStop)
                {
                    // For example, with the percent flag set and a symbol precision of 4, the
                    // value is formatted with precision 2 and max precision 2, followed by
                    // ActivationLimitSuffix.
                    output2 += string.Format("**{0}**", NumberFormatter.FormatNumberWithSpaces(commissionData.CurrentCommisionData.ActivationLimit.Value, bosActPercent ? 2 : precision, bosActPercent ? 2 : maxPrecision)) + " &nbsp;" + commissionData.ActivationLimitSuffix;
                }
                else if (order.NorsavanDdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DDM || order.NorsavanDdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DdmOco)
                {
                    // This branch uses the symbol precision and adds no suffix.
                    output2 += string.Format("**{0}**", NumberFormatter.FormatNumberWithSpaces(commissionData.CurrentCommisionData.ActivationLimit.GetValueOrDefault(), precision, maxPrecision));
                }
            }

            output2 += AppDictionary.Instance[":OrderSummaryValid"] + " ";
            // Day validity shows the time-in-force label and, if set, the order's trade date.
            // Other validities fill the trade-date format with the trade date, the expiry date and
            // an optional effective time.
            if (commissionData.CurrentCommisionData.TimeInForce == TimeInForceInternal.ValueType.Day)
            {
                output2 += String.Format(AppDictionary.Instance[":OrderSummaryValidFrom"],
                    TimeInForceInternal.LongLabel(commissionData.CurrentCommisionData.TimeInForce).TrimEnd());

                if (order.TradeDate != null)
                    output2 += String.Format(" &nbsp; **{0}**", DateTimeHelper.FormatShortDate(order.TradeDate.Value, true).TrimEnd());
            }
            else
            {
                // Stays null unless EffectiveTimeSet, so the format receives null for its third
                // argument.
                String effectiveTime = null;

                if (commissionData.CurrentCommisionData.EffectiveTimeSet)
                {
                    effectiveTime = string.Format("&nbsp; **{0}**", DateTimeHelper.FormatTime(commissionData.CurrentCommisionData.EffectiveTime.TimeOfDay));
                }

                output2 += string.Format(
                    AppDictionary.Instance[":OrderSummaryTradeDate"],
                    DateTimeHelper.FormatShortDateWithoutYear(commissionData.CurrentCommisionData.TradeDate),
                    DateTimeHelper.FormatShortDate(commissionData.CurrentCommisionData.ExpireDate, false),
                    effectiveTime
                );
            }

            result.Add(output2);

            if (commissionData.CurrentCommisionData.SubCommissionsData != null)
            {
                // Each sub commission is rendered with the priceLabel chosen for the main leg;
                // FillSubCommision replaces it only for OCO.
                for (var i = 0; i < commissionData.CurrentCommisionData.SubCommissionsData.Count(); i++)
                {
                    result.Add(FillSubCommision(i, commissionData, priceLabel));
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Renders sub commission subIdx, which must be a valid index into SubCommissionsData.
        /// Reassigning priceLabel inside changes only the local copy.
        /// </summary>
        public static string FillSubCommision(int subIdx, NewDDMPlusCommisionData commissionData, string priceLabel)
        {
            int precision = commissionData.RequestedProperties.Precision;
            int maxPrecision = commissionData.RequestedProperties.MaxPrecision;
            string output3 = null;
            string output4 = commissionData.CurrentCommisionData.SubCommissionsData[subIdx].OrderSide.Label();

            output3 += string.Format("**{0}**", output4);

            // For OCO the sub leg is labelled as an activation price and shows no symbol, quantity
            // or limit. Other kinds add the symbol name, quantity, and limit or type label.
            if (commissionData.DdmOrderType.Value == DdmOrderType.DdmOrderTypeValue.DdmOco)
            {
                priceLabel = AppDictionary.Instance[":OrderSummaryActivationPrice"];
            }
            else
            {
                output3 += string.Format("\n**{0}** &nbsp;", commissionData.CurrentSymbol.LongName);
            }

            if (commissionData.DdmOrderType.Value != DdmOrderType.DdmOrderTypeValue.DdmOco)
            {
                // Quantity is printed with ToString, not with the grouped formatter used for the
                // main leg.
                output3 += String.Format(AppDictionary.Instance[":OrderSummaryAdditionalCountFormat"],
                    commissionData.CurrentCommisionData.SubCommissionsData[subIdx].Quantity.ToString());

                output3 += String.Format(AppDictionary.Instance[":OrderSummaryAdditionalPriceLimitFormat"],
                        (commissionData.CurrentCommisionData.SubCommissionsData[subIdx].OrderType.Value == OrderType.ValueType.Limit)
                        ? NumberFormatter.FormatNumberWithSpaces(commissionData.CurrentCommisionData.SubCommissionsData[subIdx].Limit, precision, maxPrecision)
                        : commissionData.CurrentCommisionData.SubCommissionsData[subIdx].OrderType.Label());

            }

            // A null activation limit leaves out both the label and the value.
            if (commissionData.CurrentCommisionData.SubCommissionsData[subIdx].ActivationLimit.HasValue)
            {
                output3 += " &nbsp;" + priceLabel + "&nbsp; ";

                output3 += string.Format("**{0}**", NumberFormatter.FormatNumberWithSpaces(commissionData.CurrentCommisionData.SubCommissionsData[subIdx].ActivationLimit.GetValueOrDefault(), precision, maxPrecision));
            }

            return output3;
        }

        /// <summary>
        /// Sums the offers from level min(startingOffer, last index) down to 0, truncating each to
        /// int. Example: offers {3.7, 2, 5} with startingOffer 1 gives 3 + 2 = 5, and with
        /// startingOffer 10 gives 3 + 2 + 5 = 10. An empty array or a negative start gives 0,
        /// because the loop starts below 0.
        /// </summary>
        internal static int GetCumulativeOffersValue(double[] offers, int startingOffer)
        {
            int result = 0;

            for (int i = Math.Min(startingOffer, offers.Length - 1); i >= 0; i--)
            {
                result += (int)offers[i];
            }

            return result;
        }

        /// <summary>
        /// A sell is matched against the buy side and a buy against the sell side, using only the
        /// top level, so index 0 must exist.
        /// </summary>
        internal static int CalculateDerivateAmountOffers(OrderSide.SideValue orderSideValue, double[] buyVolume, double[] sellVolume)
        {
            if (orderSideValue == OrderSide.SideValue.Sell)
            {
                return (int)buyVolume[0];
            }
            else
            {
                return (int)sellVolume[0];
            }
        }

        /// <summary>
        /// Uses the same opposite-side choice as above, but sums the levels up to startingOffer.
        /// </summary>
        internal static int CalculateDerivateAmountOffersCumulative(OrderSide.SideValue orderSideValue, double[] buyVolume, double[] sellVolume, int startingOffer)
        {
            if (orderSideValue == OrderSide.SideValue.Sell)
            {
                return GetCumulativeOffersValue(buyVolume, startingOffer);
            }
            else
            {
                return GetCumulativeOffersValue(sellVolume, startingOffer);
            }
        }

        /// <summary>
        /// Non-sell orders return orderQty unchanged. Sells return the held position truncated to
        /// int, or 0 when neither source has a value.
        /// </summary>
        internal static int CalculateShareAccountBalance(OrderSide.SideValue orderSideValue, int orderQty, SecInfoResponse secInfoResponse, WalletPaperCount? paperCount = null)
        {
            if (orderSideValue != OrderSide.SideValue.Sell)
                return orderQty;

            double value = 0;
            SetValueFromPositionData(ref value, secInfoResponse, paperCount);

            return (int)value;
        }

        /// <summary>
        /// For sells, returns the smaller of orderQty and the held balance. For example, qty 150
        /// with 100 held gives 100, and qty 80 gives 80.
        /// </summary>
        internal static int CalculateShareOrderValue(OrderSide.SideValue orderSideValue, int orderQty, SecInfoResponse secInfoResponse, WalletPaperCount? paperCount = null)
        {
            if (orderSideValue != OrderSide.SideValue.Sell)
                return orderQty;

            double value = 0;
            SetValueFromPositionData(ref value, secInfoResponse, paperCount);

            int balance = (int)value;
            if (orderQty < balance)
                return orderQty;

            return balance;
        }

        /// <summary>
        /// Buys are uncapped (int.MaxValue); sells are capped at the held position.
        /// </summary>
        internal static int CalculateMaxCount(OrderSide.SideValue sideValue, SecInfoResponse secInfoResponse, WalletPaperCount? paperCount = null)
        {
            int maxCount = int.MaxValue;
            if (sideValue == OrderSide.SideValue.Sell)
            {
                double maxValue = 0;
                SetValueFromPositionData(ref maxValue, secInfoResponse, paperCount);
                maxCount = (int)maxValue;
            }

            return maxCount;
        }

        /// <summary>
        /// B110 takes precedence when present, even if paperCount is also given. value is left
        /// untouched when neither source is available, so callers start it at 0.
        /// </summary>
        internal static void SetValueFromPositionData(ref double value, SecInfoResponse secInfoResponse, WalletPaperCount? paperCount)
        {
            if (secInfoResponse != null)
                if (secInfoResponse.B110 != null)
                {
                    value = secInfoResponse.B110.Value;
                    return;
                }

            if (paperCount != null)
            {
                value = paperCount.Value.PaperQty;
            }
        }
    }
}

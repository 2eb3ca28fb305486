/*
 * Builds the rows of an order summary screen. Each FillDetails method appends labelled, formatted
 * values to Positions, drawn from a calculation response and from position reports held by the
 * shared client, then marks the last row it added. SendCompleted and SummaryClosed are raised
 * through the On methods, synchronously on the calling thread. Positions is not cleared here, so
 * each fill appends to existing rows.
 */
using System;
using System.Linq;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Core;
using Welralin.CommonUi;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using EvroMex;
using EvroMex.MessagesSend;
using EvroMex.MessagesReceived;
using ElteVex.Provider;
using ElteVex;

namespace Welralin.FenveTec.Logic
{
	public abstract class SingleOrderSummaryBase
	{
		public event EmptyArgsVoidDelegate SendCompleted;
		public event EmptyArgsVoidDelegate SummaryClosed;

		public void OnSendCompleted()
		{
			if (SendCompleted != null)
				SendCompleted();
		}
		public void OnSummaryClosed()
		{
			if (SummaryClosed != null)
				SummaryClosed();
		}

        /// <summary>
        /// One summary row; IsLast marks the final row of a fill.
        /// </summary>
        public class Position
        {
            public string Label;
            public string Value;
            public string Currency;
            public bool IsLast;
        };

        public ItemsList<Position> Positions = new ItemsList<Position>();

		protected void FillDetailsOrderOperation(string orderId)
		{
            // A single row, so it is marked last directly.
            Positions.Add(new Position { Label = AppDictionary.Instance[":OrderSummaryOrderID"], Value = orderId, Currency = null, IsLast = true });
		}

		protected void FillDetailsCashSell(string accountNumber, string isin, Currency settlementCurrency, Market market,
            OrderCalculateResponse response, SecInfoResponse secInfoResponse)
		{
            // A null settlement currency falls back to SymbolsTools.CurrencyPLN for the lookup and
            // the currency text.
            if (settlementCurrency == null)
                settlementCurrency = SymbolsTools.CurrencyPLN;

			double stateQuantity = 0;

			// May be null when no report matches account, ISIN, currency and market; the mid buy
			// price row is then left out.
			PositionReport positionReport = Services.Get<TallelioClient>().FindPositionReport(accountNumber, isin, settlementCurrency, market);
            
            // The registry quantity comes from B110 and stays 0 when the response or its value is
            // missing.
            if (secInfoResponse != null)
            {
                if (secInfoResponse.B110.HasValue)
                {
                    stateQuantity = secInfoResponse.B110.Value;
                }
            }
            double value = stateQuantity;
            Positions.Add(new Position { Label = AppDictionary.Instance[":OrderSummaryRegistryState"],
                                         Value = NumberFormatter.FormatNumberWithSpaces(value, 0, 0, true),
                                         Currency = AppDictionary.Instance[":OrderSummaryRegistryStateCount"] });

			// Null net value or commission is shown as 0.
			Positions.Add(new Position { Label = AppDictionary.Instance[":OrderSummaryCommisionWithCharge"], 
                                         Value = NumberFormatter.FormatNumberWithSpaces(response.NorsavanNetValue ?? 0, 2, 0, true),
                                         Currency = settlementCurrency.ValueDesc.ToLowerInvariant() });

			Positions.Add(new Position { Label = AppDictionary.Instance[":OrderSummaryCommisionCharge"], 
                                         Value = NumberFormatter.FormatNumberWithSpaces(response.Commission ?? 0, 2, 0, true),
                                         Currency = settlementCurrency.ValueDesc.ToLowerInvariant() });

			if (positionReport != null)
			{
                Positions.Add(new Position { Label = AppDictionary.Instance[":OrderSummaryMidBuyPrice"], 
                                             Value = NumberFormatter.FormatNumberWithSpaces(positionReport.BSCZ ?? 0, 2, 0, false),
                                             Currency = settlementCurrency.ValueDesc.ToLowerInvariant() });
			}
            // The last row is the mid buy price when a report exists, otherwise the commission
            // row.
            Positions.Last().IsLast = true;
		}

		protected void FillDetailsCashBuy(string accountNumber, Currency settlementCurrency,
			OrderCalculateResponse response)
		{
            if (settlementCurrency == null)
                settlementCurrency = SymbolsTools.CurrencyPLN;

			// BCAV from the account's financial report, or 0 when no report is found.
			double value = Services.Get<TallelioClient>().FindPositionReportFinancial(accountNumber, settlementCurrency)?.BCAV ?? 0;
            Positions.Add(new Position { Label = AppDictionary.Instance[":OrderSummaryBuyMeasures"], 
                                         Value = NumberFormatter.FormatNumberWithSpaces(value, 2, 0, true),
                                         Currency = settlementCurrency.ValueDesc.ToLowerInvariant() });

            Positions.Add(new Position { Label = AppDictionary.Instance[":OrderSummaryCommisionWithCharge"], 
                                         Value = NumberFormatter.FormatNumberWithSpaces(response.NorsavanNetValue ?? 0, 2, 0, true),
                                         Currency = settlementCurrency.ValueDesc.ToLowerInvariant() });
            
            Positions.Add(new Position { Label = AppDictionary.Instance[":OrderSummaryCommisionCharge"], 
                                         Value = NumberFormatter.FormatNumberWithSpaces(response.Commission ?? 0, 2, 0, true),
                                         Currency = settlementCurrency.ValueDesc.ToLowerInvariant() });

            Positions.Last().IsLast = true;
        }

		protected void FillDetailsContracted(string accountNumber, Currency settlementCurrency, OrderCalculateResponse response)
		{
            if (settlementCurrency == null)
                settlementCurrency = SymbolsTools.CurrencyPLN;

			// One report feeds both the BCSH and BDPT rows; each shows 0 when the report is
			// missing.
			PositionReport positionReport = Services.Get<TallelioClient>().FindPositionReportFinancial(accountNumber, settlementCurrency);

			double value = positionReport?.BCSH ?? 0;

            Positions.Add(new Position
            {
                Label = AppDictionary.Instance[":OrderSummaryTypicalAccount"],
                Value = NumberFormatter.FormatNumberWithSpaces(value, 2, 0, true),
                Currency = settlementCurrency.ValueDesc.ToLowerInvariant()
            });

			value = positionReport?.BDPT ?? 0;
            Positions.Add(new Position { Label = AppDictionary.Instance[":OrderSummaryDeposit"],
                                         Value = NumberFormatter.FormatNumberWithSpaces(value, 2, 0, true),
                                         Currency = settlementCurrency.ValueDesc.ToLowerInvariant() });

            // The gross value is shown here, where the cash fills show the net value.
            Positions.Add(new Position
            { 
                Label = AppDictionary.Instance[":OrderSummaryCommisionValue"],
                Value = NumberFormatter.FormatNumberWithSpaces(response.NorsavanGrossValue ?? 0, 2, 0, true),
                Currency = settlementCurrency.ValueDesc.ToLowerInvariant() 
            });

            Positions.Add(new Position
            {
                Label = AppDictionary.Instance[":OrderSummaryCommisionCharge"],
                Value = NumberFormatter.FormatNumberWithSpaces(response.Commission ?? 0, 2, 0, true),
                Currency = settlementCurrency.ValueDesc.ToLowerInvariant()
            });
            Positions.Last().IsLast = true;
        }
	}
}

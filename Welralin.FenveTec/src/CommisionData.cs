/*
 * Holds the values of one order being entered and turns them into an Order message. GenerateOrder
 * picks the order type and prices from OrderType, Limit and ActivationLimit. It maps TimeInForce
 * to a validity with an optional expiry, and sends Wuj and Wmin as MaxFloor and MinQty only for
 * orders without an activation price.
 */
using System;

using ElteVex;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi;
using Welralin.FenveTec.BosPackets.Secondary;
using Sitana.Framework.Cs;
using EvroMex;
using EvroMex.MessagesSend;
using OrderSide = ElteVex.Enums.OrderSide;
using OrderType = ElteVex.Enums.OrderType;
using Symbol = ElteVex.Provider.Symbol;
using ValidityOrderType = EvroMex.ValidityOrderType;

namespace Welralin.FenveTec
{
	public class CommisionData
	{
		public NormetorOrderId NormetorOrderId { get; set; }
		public string DisplayOrderId { get; set; }
		public string AccountId { get; set; }
		public OrderSide OrderSide { get; set; }
		public DateTime DateFrom { get; set; }
		public DateTime DateTo { get; set; }
		public TimeSpan TimeTo { get; set; }
		public Symbol Symbol { get; set; }
		public OrderType OrderType { get; set; }
		/// <summary>
		/// GenerateOrder does not read this value.
		/// </summary>
		public Currency AccountCurrency { get; set; } = new(Currency.ValueType.Unknown);
		public TimeInForceInternal.ValueType TimeInForce { get; set; }
		public DeferredPaymentType DeferredPayment { get; set; }
		public double Limit { get; set; }
		public double ActivationLimit { get; set; }
		public int Wmin { get; set; }
		public int Wuj { get; set; }
		public int Count { get; set; }
		public bool CountChanged { get; set; }

		#region public methods
		public Order GenerateOrder()
		{
			OrderType orderTypeToSend = OrderType;
			float? activationPrice = null;
			float? orderPrice = null;
			DateTime? expireDate = null;
			DateTime? expireTime = null;
			float? maximum = null;
			float? minimum = null;
			ValidityOrderType validityOrderType = ValidityOrderType.ValidityOrderValue.Unknown;

			// A limit order sends Limit as its price. A pegged order sends ActivationLimit as its
			// price, but only when that is positive.
			if (orderTypeToSend.Value == OrderType.ValueType.Limit)
			{
				orderPrice = (float)Limit;
			}
			else if (orderTypeToSend.Value == OrderType.ValueType.Pegged && ActivationLimit > 0)
			{
				orderPrice = (float)ActivationLimit;
			}

			// A positive activation limit turns Market into Stop and Limit into StopLimit; for
			// example, Limit 10 with ActivationLimit 9.5 becomes StopLimit with Price 10 and
			// ActivationLimit 9.5. Other types keep their type and get no activation price.
			if (ActivationLimit > 0 && orderTypeToSend.Value != OrderType.ValueType.Pegged)
			{
				switch (orderTypeToSend.Value)
				{
					case OrderType.ValueType.Market:
						activationPrice = (float)ActivationLimit;
						orderTypeToSend = OrderType.ValueType.Stop;
						break;
					case OrderType.ValueType.Limit:
						activationPrice = (float)ActivationLimit;
						orderTypeToSend = OrderType.ValueType.StopLimit;
						break;
				}
			}

			// A TimeInForce value not listed here leaves the validity at Unknown with no expiry.
			switch (TimeInForce)
			{
				case TimeInForceInternal.ValueType.Day:

					validityOrderType = ValidityOrderType.ValidityOrderValue.Day;
					break;

				case TimeInForceInternal.ValueType.Fixing:

					validityOrderType = ValidityOrderType.ValidityOrderValue.Fixing;
					break;

				case TimeInForceInternal.ValueType.OnClose:

					validityOrderType = ValidityOrderType.ValidityOrderValue.OnClose;
					break;

				case TimeInForceInternal.ValueType.ToDay:

					// ToDay expires on DateTo's date, while ToTime expires on DateFrom's day at
					// TimeTo's time of day; whole days in TimeTo are dropped, because only its
					// Hours, Minutes and Seconds are used.
					validityOrderType = ValidityOrderType.ValidityOrderValue.Time;
					expireDate = DateTo;
					break;

				case TimeInForceInternal.ValueType.ToTime:

					validityOrderType = ValidityOrderType.ValidityOrderValue.Time;
					expireTime = new DateTime(DateFrom.Year, DateFrom.Month, DateFrom.Day, TimeTo.Hours, TimeTo.Minutes, TimeTo.Seconds);
					break;

				case TimeInForceInternal.ValueType.Wia:

					validityOrderType = ValidityOrderType.ValidityOrderValue.WIA;
					break;

				case TimeInForceInternal.ValueType.Wla:

					validityOrderType = ValidityOrderType.ValidityOrderValue.WLA;
					break;
			}

			// Both limits are sent only when positive and only when no activation price was set,
			// so stop and stop-limit orders never carry them.
			if (Wuj > 0 && !activationPrice.HasValue)
			{
				maximum = (float)Wuj;
			}

			if (Wmin > 0 && !activationPrice.HasValue)
			{
				minimum = (float)Wmin;
			}


			// Symbol must be set before this call because its Isin is read here.
			return new Order()
			{
				Isin = Symbol.Isin,
				Side = OrderSide,
				OrderQty = Count,
				TradeDate = DateFrom,

				ActivationLimit = activationPrice,
				Price = orderPrice,
				AccountNumber = AccountId,
				Type = orderTypeToSend,
				ExpireDate = expireDate,
				ExpireTime = expireTime,
				

				ValidityOrderType = validityOrderType,
				MaxFloor = maximum,
				MinQty = minimum,
				Otp = DeferredPayment
			};
		}
		#endregion
	}
}

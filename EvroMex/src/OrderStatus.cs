/*
 * Wraps order status codes as an EnumerationChar type and maps them to display text in two ways.
 * Label gives text for every known status. A separate history table of six statuses drives a
 * selection list: its position order is the index used by FromHistoryLabelIndex and
 * ToHistoryIndex, and position 0 (Unknow) is the fallback for null or for statuses missing from
 * the table.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using ElteVex.EnumTools;
using Sitana.Framework.Ui.Core;

namespace EvroMex
{
	public class OrderStatus : EnumerationChar<OrderStatus, OrderStatus.OrderStatusValue>
	{
		/// <summary>
		/// Pairs a status with its history-list caption.
		/// </summary>
		private class HistoryValueDescription
		{
			public OrderStatusValue StatusValue;

			public string Description;
		}

		public enum OrderStatusValue
		{
			Unknow = -1,
			New = 48,
			PartiallyExecuted = 49,
			Executed = 50,
			Canceled = 52,
			CancelWaiting = 54,
			Rejected = 56,
			Closed = 57,
			NewWaiting = 65,
			Expired = 67,
			ModificationWaiting = 69
		}

		/// <summary>
		/// Order matters: indexes 0 to 5 are Unknow, New, Executed, Closed, Canceled, Rejected.
		/// Reordering changes what every stored index means. The captions are read from
		/// AppDictionary once, when the static field is first initialised, and then keep that text.
		/// </summary>
		private static readonly HistoryValueDescription[] _historyValueDescription = new HistoryValueDescription[6]
		{
			new HistoryValueDescription
			{
				StatusValue = OrderStatusValue.Unknow,
				Description = AppDictionary.Instance[":OrderStatusValueUnknow"]
			},
			new HistoryValueDescription
			{
				StatusValue = OrderStatusValue.New,
				Description = AppDictionary.Instance[":OrderStatusValueNew"]
			},
			new HistoryValueDescription
			{
				StatusValue = OrderStatusValue.Executed,
				Description = AppDictionary.Instance[":OrderStatusValueExecuted"]
			},
			new HistoryValueDescription
			{
				StatusValue = OrderStatusValue.Closed,
				Description = AppDictionary.Instance[":OrderStatusValueClosed"]
			},
			new HistoryValueDescription
			{
				StatusValue = OrderStatusValue.Canceled,
				Description = AppDictionary.Instance[":OrderStatusValueCanceled"]
			},
			new HistoryValueDescription
			{
				StatusValue = OrderStatusValue.Rejected,
				Description = AppDictionary.Instance[":OrderStatusValueRejected"]
			}
		};

		/// <summary>
		/// Builds a new array on each call, in the same order as the table, so the position of a
		/// caption equals its history index.
		/// </summary>
		public static string[] LabelsHistoryOrderStatuses => _historyValueDescription.Select((HistoryValueDescription valDesc) => valDesc.Description).ToArray();

		public static implicit operator OrderStatus(OrderStatusValue someValue)
		{
			return new OrderStatus
			{
				_value = someValue
			};
		}

		/// <summary>
		/// PartiallyExecuted and the waiting statuses appear only here, not in the history table;
		/// Unknow falls to the default and gives an empty string.
		/// </summary>
		public string Label()
		{
			switch (base.Value)
			{
			case OrderStatusValue.New:
				return AppDictionary.Instance[":OrderStatusValueNew"];
			case OrderStatusValue.PartiallyExecuted:
				return AppDictionary.Instance[":OrderStatusValuePartiallyExecuted"];
			case OrderStatusValue.Executed:
				return AppDictionary.Instance[":OrderStatusValueExecuted"];
			case OrderStatusValue.Canceled:
				return AppDictionary.Instance[":OrderStatusValueCanceled"];
			case OrderStatusValue.CancelWaiting:
				return AppDictionary.Instance[":OrderStatusValueCancelWaiting"];
			case OrderStatusValue.Rejected:
				return AppDictionary.Instance[":OrderStatusValueRejected"];
			case OrderStatusValue.Closed:
				return AppDictionary.Instance[":OrderStatusValueClosed"];
			case OrderStatusValue.NewWaiting:
				return AppDictionary.Instance[":OrderStatusValueNewWaiting"];
			case OrderStatusValue.Expired:
				return AppDictionary.Instance[":OrderStatusValueExpired"];
			case OrderStatusValue.ModificationWaiting:
				return AppDictionary.Instance[":OrderStatusValueModificationWaiting"];
			default:
				return string.Empty;
			}
		}

		/// <summary>
		/// Out-of-range input gives null rather than throwing. Example: index 2 converts Executed
		/// through the implicit operator.
		/// </summary>
		public static OrderStatus FromHistoryLabelIndex(int index)
		{
			if (index < 0 || _historyValueDescription.Length <= index)
			{
				return null;
			}
			return _historyValueDescription[index].StatusValue;
		}

		/// <summary>
		/// Null, or a status absent from the table such as PartiallyExecuted, falls back to entry
		/// 0's Unknow caption.
		/// </summary>
		public static string ToHistoryLabel(OrderStatus orderStatus)
		{
			if (orderStatus == null)
			{
				return _historyValueDescription[0].Description;
			}
			return _historyValueDescription.FirstOrDefault((HistoryValueDescription valDesc) => valDesc.StatusValue == orderStatus._value)?.Description ?? _historyValueDescription[0].Description;
		}

		/// <summary>
		/// Returns the table position; null or a status absent from the table gives 0. Example:
		/// Closed gives 3.
		/// </summary>
		public static int ToHistoryIndex(OrderStatus orderStatus)
		{
			if (orderStatus == null)
			{
				return 0;
			}
			int num = Array.FindIndex(_historyValueDescription, (HistoryValueDescription valDesc) => valDesc.StatusValue == orderStatus._value);
			if (num == -1)
			{
				num = 0;
			}
			return num;
		}
	}
}

/*
 * Event data for a transaction-history reply; it is valid only when the list is set and holds at
 * least one report.
 */
using System.Collections.Generic;
using EvroMex.MessagesReceived;

namespace EvroMex
{
	public class TransHistoryEventArgs : ReceiveMessageEventArgs
	{
		public List<OrderExecutionReport> Transactions { get; internal set; }

		public bool ReceiveAllOrders { get; internal set; }

		public override bool IsValid
		{
			get
			{
				if (Transactions != null)
				{
					return Transactions.Count > 0;
				}
				return false;
			}
		}
	}
}

using System.Collections.Generic;
using EvroMex.MessagesSend;

namespace EvroMex
{
	/// <summary>
	/// One page of the order history; valid when the page arrived.
	/// </summary>
	public class OrderHistoryEventArgs : ReceiveMessageEventArgs
	{
		public List<Order> HistoryOrders { get; internal set; }

		public bool ReceiveAllOrders { get; internal set; }

		public override bool IsValid
		{
			get
			{
				return HistoryOrders != null;
			}
		}
	}
}

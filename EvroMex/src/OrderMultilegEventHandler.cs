/*
 * Event data carrying the orders of a multi-leg order.
 */
using System.Collections.Generic;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;

namespace EvroMex
{
	public class OrderMultilegEventHandler : ReceiveMessageEventArgs
	{
		public List<Order> Orders { get; internal set; }

		/// <summary>
		/// Unlike the other event types, an empty list is also invalid.
		/// </summary>
		public override bool IsValid
		{
			get
			{
				return Orders != null && Orders.Count > 0;
			}
		}
	}
}

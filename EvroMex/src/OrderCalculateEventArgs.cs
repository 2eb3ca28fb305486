/*
 * Event data for an order-calculation reply; it counts as valid once the response has been set.
 */
using EvroMex.MessagesReceived;

namespace EvroMex
{
	public class OrderCalculateEventArgs : ReceiveMessageEventArgs
	{
		public OrderCalculateResponse OrderCalculateResponse { get; internal set; }

		public override bool IsValid => OrderCalculateResponse != null;
	}
}

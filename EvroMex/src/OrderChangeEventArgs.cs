using EvroMex.MessagesReceived;

namespace EvroMex
{
	/// <summary>
	/// Answer to an order change. A null report means the order is not known locally, which is
	/// not a failure, so only a reject or a link failure makes it invalid.
	/// </summary>
	public class OrderChangeEventArgs : ReceiveMessageEventArgs
	{
		public OrderExecutionReport OrderExecutionReport { get; internal set; }

		public OrderCancelReject OrderCancelReject { get; internal set; }

		public override bool IsValid
		{
			get
			{
				return !Disconnect && !ConnectionError && !LackResponse && MessageReject == null && BusinessMessageReject == null && OrderCancelReject == null;
			}
		}
	}
}

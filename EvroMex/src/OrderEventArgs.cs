using EvroMex.MessagesReceived;

namespace EvroMex
{
	/// <summary>
	/// Answer to a new order; valid only when an execution report arrived.
	/// </summary>
	public class OrderEventArgs : ReceiveMessageEventArgs
	{
		public OrderExecutionReport OrderExecutionReport { get; internal set; }

		public override bool IsValid
		{
			get
			{
				return OrderExecutionReport != null;
			}
		}
	}
}

using System;
using EvroMex.MessagesReceived;

namespace EvroMex
{
	/// <summary>
	/// Common result of a request: an answer, a reject, or one of the three link failures
	/// (disconnect, connection error, no answer in time).
	/// </summary>
	public abstract class ReceiveMessageEventArgs : EventArgs
	{
		public bool Disconnect { get; internal set; }

		public bool ConnectionError { get; internal set; }

		public bool LackResponse { get; internal set; }

		public MessageReject MessageReject { get; internal set; }

		public BusinessMessageReject BusinessMessageReject { get; internal set; }

		public abstract bool IsValid { get; }
	}
}

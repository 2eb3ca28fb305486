/*
 * Event data for a received confirmation request.
 */
using EvroMex.MessagesReceived;

namespace EvroMex
{
	public class ConfirmationRequestEventArgs : ReceiveMessageEventArgs
	{
		public ConfirmRequest ConfirmRequest { get; internal set; }

		/// <summary>
		/// The event counts as valid only once a ConfirmRequest has been attached.
		/// </summary>
		public override bool IsValid
		{
			get
			{
				return ConfirmRequest != null;
			}
		}
	}
}

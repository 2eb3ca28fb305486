/*
 * Event data carrying a received credit information response.
 */
using EvroMex.MessagesReceived;

namespace EvroMex
{
	public class CreditInfoEventArgs : ReceiveMessageEventArgs
	{
		public EvroMex.MessagesReceived.CreditInfoResponse CreditInfoResponse { get; internal set; }

		/// <summary>
		/// Valid only when CreditInfoResponse has been set, because the response is the only data
		/// the event carries.
		/// </summary>
		public override bool IsValid
		{
			get
			{
				return CreditInfoResponse != null;
			}
		}
	}
}

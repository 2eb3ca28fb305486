/*
 * Event data carrying a security information response.
 */
using EvroMex.MessagesReceived;

namespace EvroMex
{
	public class SecInfoEventArgs : ReceiveMessageEventArgs
	{
		public SecInfoResponse SecInfoResponse { get; internal set; }

		/// <summary>
		/// Valid only when the response has been set.
		/// </summary>
		public override bool IsValid
		{
			get
			{
				return SecInfoResponse != null;
			}
		}
	}
}

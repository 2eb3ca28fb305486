/*
 * Event data carrying a transfer data response.
 */
using EvroMex.MessagesReceived;

namespace EvroMex
{
	public class TransferDataEventArgs : ReceiveMessageEventArgs
	{
		public TransferDataResponse TransferDataResponse { get; internal set; }

		/// <summary>
		/// Valid only once TransferDataResponse has been set.
		/// </summary>
		public override bool IsValid
		{
			get
			{
				return TransferDataResponse != null;
			}
		}
	}
}

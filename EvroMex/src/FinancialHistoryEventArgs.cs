using System.Collections.Generic;
using EvroMex.MessagesReceived;

namespace EvroMex
{
	/// <summary>
	/// One page of the financial history; valid when the page arrived.
	/// </summary>
	public class FinancialHistoryEventArgs : ReceiveMessageEventArgs
	{
		public List<FinancialHistoryResponse> FinancialHistory { get; internal set; }

		public bool ReceiveAllOrders { get; internal set; }

		public override bool IsValid
		{
			get
			{
				return FinancialHistory != null;
			}
		}
	}
}

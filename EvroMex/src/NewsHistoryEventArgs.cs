/*
 * Event data for a page or batch of news history.
 */
using System.Collections.Generic;
using EvroMex.MessagesReceived;

namespace EvroMex
{
	public class NewsHistoryEventArgs : ReceiveMessageEventArgs
	{
		public List<News> NewsHistory { get; internal set; }
		/// <summary>
		/// Set when every page of the history has been received.
		/// </summary>
		public bool ReceiveAllPages { get; internal set; }
		/// <summary>
		/// An empty list still counts as valid. Only a null list is rejected.
		/// </summary>
		public override bool IsValid
		{
			get
			{
				return NewsHistory != null;
			}
		}
	}
}

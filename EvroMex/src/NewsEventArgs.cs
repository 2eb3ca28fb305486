using System;
using System.Collections.Generic;
using EvroMex.MessagesReceived;

namespace EvroMex
{
	/// <summary>
	/// One news item as it arrives, or the whole list received up to an image end.
	/// </summary>
	public class NewsEventArgs : EventArgs
	{
		public News NewNews { get; internal set; }

		public List<News> ReceivedNews { get; internal set; }
	}
}

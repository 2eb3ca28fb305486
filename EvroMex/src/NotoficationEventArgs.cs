/*
 * Event data carrying a single news item as a notification.
 */
using System;
using EvroMex.MessagesReceived;

namespace EvroMex
{
	public class NotoficationEventArgs : EventArgs
	{
		#region Properties
		public News News { get; private set; }
		#endregion

		#region Public
		/// <summary>
		/// The news item is set once here and cannot be replaced later.
		/// </summary>
		public NotoficationEventArgs(News news)
		{
			this.News = news;
		}
		#endregion
	}
}

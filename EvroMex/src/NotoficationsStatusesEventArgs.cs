/*
 * Event data for the list of notification statuses received from the server.
 */
using System.Collections.Generic;

namespace EvroMex
{
	public class NotoficationsStatusesEventArgs : ReceiveMessageEventArgs
	{
		private List<NotificationStatus> _notoficationStatuses;

		public List<NotificationStatus> NotoficationStatuses
		{
			get
			{
				return _notoficationStatuses;
			}
		}

		/// <summary>
		/// Only a null list is invalid. An empty list passes.
		/// </summary>
		public override bool IsValid
		{
			get
			{
				return _notoficationStatuses != null;
			}
		}

		/// <summary>
		/// Keeps the caller's list instance, so changes the caller makes to that list show through
		/// NotoficationStatuses.
		/// </summary>
		public NotoficationsStatusesEventArgs(List<NotificationStatus> notoficationStatuses)
		{
			_notoficationStatuses = notoficationStatuses;
		}
	}
}

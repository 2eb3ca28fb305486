using System.Collections.Generic;

namespace EvroMex.MessagesReceived
{
    /// <summary>
    /// Message for server NotoficationsStatusRequest
    /// </summary>
    public class NotoficationsStatusResponse : Answer
    {
        List<NotificationStatus> _notoficationStatuses;

        /// <summary>
        /// Parameter that indicates the notification status.
        /// </summary>
        public List<NotificationStatus> NotoficationStatuses
        {
            get { return _notoficationStatuses; }
        }

        /// <summary>
        /// Original request Id token
        /// </summary>
        public RequestId UserRequestId { get; private set; }


		/// <summary>
		/// Creates a new message.
		/// </summary>
        public NotoficationsStatusResponse()
        : base("U19")
        {
        }

		/// <summary>
		/// Parses a message.
		/// </summary>
		/// <param name="code">Tag.</param>
		/// <param name="value">Value.</param>
		/// <returns>True if the message is parsed.</returns>
		protected override bool ParseSpecificField(int code, string value)
		{
			// 10613 must come before the first 10612, or Add fails on a null list.
			switch (code)
			{
				case 923:
					UserRequestId = new RequestId(value);
					return true;

				case 10613:
					_notoficationStatuses = new List<NotificationStatus>();
					return true;

				// Each 10612 starts a new status and also gives that tag to the status itself.
				case 10612:
					_currentStatus = new NotificationStatus();
					_notoficationStatuses.Add(_currentStatus);
					return _currentStatus.ParseSpecificField(code, value);

				// Tags after a status belong to it; before any status they are rejected.
				default:
					if (_currentStatus == null)
						return false;
					return _currentStatus.ParseSpecificField(code, value);

			}
		}

		internal override void Process()
		{
			MessageProcessor.OnNotoficationsStatus(this);
		}

		NotificationStatus _currentStatus;		
    }
}

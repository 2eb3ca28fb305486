using System;

namespace EvroMex.MessagesReceived
{
    /// <summary>
    /// Base class for StockCalendar and MacroCalendar
    /// </summary>
    public abstract class NorsavanCalendar : InformationServicesMessage
    {
        /// <summary>
        /// Calendar publication date.
        /// </summary>
        public DateTime PublishDate { get; private set; }
        /// <summary>
        /// Body of publication.
        /// </summary>
        public string Body { get; private set; }

        /// <summary>
        /// Creates NorsavanCalendar with  message type.
        /// </summary>
        /// <param name="messageType">Type of message</param>
        public NorsavanCalendar(string messageType)
            : base(messageType)
        {
        }

		/// <summary>
		/// Sets the current value or the message.
		/// </summary>
		/// <param name="code">Tag.</param>
		/// <param name="value">Value.</param>
		protected override bool ParseSpecificField(int code, string value)
		{
			// 10635 and 10643 are read here; the tags of each calendar type are left to
			// subclasses.
			if (base.ParseSpecificField(code, value))
				return true;

			switch (code)
			{
				case 10635:
					PublishDate = FixValueParser.ParseUtcDateTime(value);
					return true;

				case 10643:
					Body = value;
					return true;
				default:
					return false;
			}
		}

		/// <summary>
		/// The cast throws if message is not a NorsavanCalendar.
		/// </summary>
		internal override void Update(InformationServicesMessage message)
		{
			base.Update(message);

			var calendar = (NorsavanCalendar)message;

			PublishDate = calendar.PublishDate;
			Body = calendar.Body;
		}
    }
}

using System;

namespace EvroMex.MessagesReceived
{
    /// <summary>
    /// Message from information servers. Contains exachange session commentary.
    /// </summary>
    public class SessionComment : NorsavanComment
    {
        /// <summary>
        /// Equals true to for SessionComment, false for MarketComment.
        /// </summary>
        public override bool IsSessionComment { get { return true; } }
        /// <summary>
        /// Session commentary date.
        /// </summary>
        public DateTime SessionDate { get; private set; }

		/// <summary>
		/// Creates a new message.
		/// </summary>
		public SessionComment()
			: base("U24") { }


		/// <summary>
		/// Sets the current value or the message.
		/// </summary>
		/// <param name="code">Tag.</param>
		/// <param name="value">Value.</param>
		protected override bool ParseSpecificField(int code, string value)
		{
			// Base tags take priority, so 10646 is checked only after the comment fields.
			if (base.ParseSpecificField(code, value))
				return true;

			if (code == 10646)
			{
				SessionDate = FixValueParser.ParseUtcDateTime(value);
				return true;
			}

			return false;
		}

		internal override void Process()
		{
			// Base clears the attachment cursor before handing the message on.
			base.Process();
			MessageProcessor.OnSessionComment(this);
		}

		/// <summary>
		/// The cast throws if message is not a SessionComment.
		/// </summary>
		internal override void Update(InformationServicesMessage message)
		{
			base.Update(message);
			SessionDate = ((SessionComment)message).SessionDate;
		}
    }
}

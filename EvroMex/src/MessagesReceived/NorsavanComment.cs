using System.Collections.Generic;

namespace EvroMex.MessagesReceived
{
    /// <summary>
    /// Base class for MarketComment and SessionComment.
    /// </summary>
    public abstract class NorsavanComment : InformationServicesMessage
    {
        /// <summary>
        /// For <see cref="SessionComment"/> always true. For <see cref="MarketComment"/> always false.
        /// </summary>
        public abstract bool IsSessionComment { get; }
        public bool MustBeOpenedAtOnce { get; internal set; }
        /// <summary>
        /// Comment publication date.
        /// </summary>
        public System.DateTime PublishDate { get; private set; }
        /// <summary>
        /// Comment author.
        /// </summary>
        public string Author { get; private set; }
        /// <summary>
        /// Comment subject.
        /// </summary>
        public string Subject { get; private set; }
        ///<summary>
        /// Commentary body.
        /// </summary>
        public string Body { get; private set; }
        /// <summary>
        /// Collection of attachments which are connected to comment.
        /// </summary>
        public List<Attachment> Attachments { get; private set; }

        /// <summary>
        /// Creates NorsavanComment message.
        /// </summary>
        /// <param name="msgType">Message type.</param>
        public NorsavanComment(string msgType)
            : base(msgType)
        {
        }

		/// <summary>
		/// Sets the current value or the message.
		/// </summary>
		/// <param name="code">Tag.</param>
		/// <param name="value">Value.</param>
		protected override bool ParseSpecificField(int code, string value)
		{
			// The base takes the first 10667 as the publication id, so only later 10667 tags reach
			// this switch as attachment ids.
			if (base.ParseSpecificField(code, value))
				return true;

			switch (code)
			{
				case 10635:
					PublishDate = FixValueParser.ParseUtcDateTime(value);
					return true;

				case 10637:
					Author = value;
					return true;

				case 10639:
					Subject = value;
					return true;

				case 10643:
					Body = value;
					return true;

				// An attachment id before the 10672 list start is parsed and dropped.
				case 10667:
					int norsavanId = int.Parse(value);
					if (Attachments != null)
					{
						Attachments.Add(_currentAttachment = new Attachment(norsavanId));
					}
					return true;

				// Starts a fresh attachment list and drops any entries parsed so far.
				case 10672:
					Attachments = new List<Attachment>();
					return true;

				// Unknown tags fill the latest attachment, if there is one.
				default:
					if (_currentAttachment != null && _currentAttachment.ParseSpecificField(code, value))
						return true;
					return false;
			}
		}

		internal override void Update(InformationServicesMessage messsage)
		{
			base.Update(messsage);

			var comment = (NorsavanComment)messsage;

			PublishDate = comment.PublishDate;
			Author = comment.Author;
			Subject = comment.Subject;
			Body = comment.Body;
			// The list is shared with the newer message, not copied.
			Attachments = comment.Attachments;
		}

		/// <summary>
		/// Clears the cursor only; subclasses call this and then hand the message on.
		/// </summary>
		internal override void Process()
		{
			_currentAttachment = null;
		}

		Attachment _currentAttachment;
    }
}

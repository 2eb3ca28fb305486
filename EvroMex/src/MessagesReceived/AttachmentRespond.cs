using System;
using ElteVex;

namespace EvroMex.MessagesReceived
{
    /// <summary>
    /// Attachment informations respond.
    /// </summary>
    public class AttachmentRespond : Answer
    {
		/// <summary>
		/// Original request Id token.
		/// </summary>
		public RequestId UserRequestId { get; private set; }
		/// <summary>
		/// Attachment binary number in database.
		/// </summary>
		public int NorsavanId { get; private set; }
		/// <summary>
		/// Parent comment binary number in database.
		/// </summary>
		public int NorsavanParentId { get; private set; }
		/// <summary>
		/// Type of attachment.
		/// </summary>
		public NewsAttachmentType AttachmentType { get; private set; }
		/// <summary>
		/// Content of attachment.
		/// </summary>
		public string AttachmentContent { get; private set; }

		/// <summary>
		/// Creates a new message.
		/// </summary>
		public AttachmentRespond()
        : base("U27") { }

		/// <summary>
		/// Parses a message.
		/// </summary>
		/// <param name="code">Tag.</param>
		/// <param name="value">Value.</param>
		/// <returns>True if the message is parsed.</returns>
		protected override bool ParseSpecificField(int code, string value)
		{
			switch (code)
			{
				case 923:
					UserRequestId = new RequestId(value);
					return true;

				case 10628:
					AttachmentContent = value;
					return true;

				// Links the attachment to its parent comment or news item.
				case 10633:
					NorsavanParentId = int.Parse(value);
					return true;

				// int.Parse throws on empty or non-numeric ids.
				case 10667:
					NorsavanId = int.Parse(value);
					return true;

				case 10671:
					AttachmentType = EnumTools.EnumerationType<NewsAttachmentType, NewsAttachmentType.NewsAttachmentTypeValue>.FromString(value);
					return true;

				default:
					return false;
			}
		}

		internal override void Process()
		{
			MessageProcessor.OnCommentAttachment(this);
		}
    }
}

using System;
using System.Collections.Generic;
using ElteVex;

namespace EvroMex.MessagesReceived
{
    /// <summary>
    /// This composite record is transfered after receiving SearchPapRequest(query for search).
    /// </summary>
    public class PapNews : Answer
    {
        /// <summary>
        /// Информация о публикации.
        /// </summary>
        public int NorsavanId;
        /// <summary>
        /// Original request Id token.
        /// </summary>
        public RequestId UserRequestId { get; private set; }
        /// <summary>
        /// Information about PAP news.
        /// </summary>
        public PapType PapType { get; private set; }
        /// <summary>
        /// PAP news subject.
        /// </summary>
        public string PapSubject { get; private set; }
        /// <summary>
        /// PAP publication date.
        /// </summary>
        public DateTime PapDateTime { get; private set; }
        /// <summary>
        /// Consultant.
        /// </summary>
        public string  PapCompany { get; private set; }
        /// <summary>
        /// Specifies whether the CR has access to the report or not.
        /// </summary>
        public bool Access { get; private set; }
        /// <summary>
        /// Presents PAP news text for NORSAVANInfoNews utilities.
        /// </summary>
        public string NorsavanPapText { get; private set; }
        /// <summary>
        /// Report chapters.
        /// </summary>
        public List<Chapter> Chapters { get; private set; }
        /// <summary>
        /// Attachments, which are relates to this PAP news.
        /// </summary>
        public List<Attachment> Attachments { get; private set; }

        /// <summary>
        /// Contains PAP reports with symplyfied aditional data set.
        /// </summary>
        public PapNews()
        : base("U22")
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
			// The first 10667 is the news id; later ones are attachment ids once 10668 has created
			// the list.
			switch (code)
			{
				case 923:
					UserRequestId = new RequestId(value);
					return true;

				case 10626:
					NorsavanPapText = value;
					return true;

				case 10630:
					PapSubject = value;
					return true;

				case 10632:
					PapType = EnumTools.EnumerationType<PapType, PapType.PapTypeValue>.FromString(value);
					return true;

				case 10667:
					int norsavanId = int.Parse(value);
					// An id of 0 is not taken as set, so a later 10667 would take the news id slot
					// instead.
					if (NorsavanId == 0)
						NorsavanId = norsavanId;
					else if (Attachments != null)
					{
						_currentAttachment = new Attachment(norsavanId);
						Attachments.Add(_currentAttachment);
					}
					return true;

				case 10668:
					Attachments = new List<Attachment>();
					return true;

				case 10670:
					PapDateTime = ParsePapDateTime(value);
					return true;

				case 10673:
					Chapters = new List<Chapter>();
					return true;

				// Requires 10673 first; each chapter label opens a chapter that the following
				// 10677 fills.
				case 10675:
					Chapters.Add(_currentChapter = new Chapter(value));
					return true;

				case 10692:
					Access = FixValueParser.ParseBool(value);
					return true;

				case 10691:
					PapCompany = value;
					return true;

				// Tags go to the chapter first, then the attachment, so the chapter wins a tag
				// both accept.
				default:
					if (_currentChapter != null && _currentChapter.ParseSpecificField(code, value))
						return true;
					if (_currentAttachment != null && _currentAttachment.ParseSpecificField(code, value))
						return true;
					return false;
			}
		}

		internal override void Process()
		{
			_currentChapter = null;
			_currentAttachment = null;
			MessageProcessor.OnPapNews(this);
		}

		/// <summary>
		/// The format is chosen by the value's length: a value as long as the extended format uses
		/// it, any other uses the short one and throws if it does not match.
		/// </summary>
		internal static DateTime ParsePapDateTime(string value)
		{
			if (value.Length == FixDefines.FixPapDateTimeFormatEx.Length)
				return DateTime.ParseExact(value, FixDefines.FixPapDateTimeFormatEx, null);

			return DateTime.ParseExact(value, FixDefines.FixPapDateTimeFormat, null);
		}

		/// <summary>
		/// Lets the search response feed tags into an embedded news item without its own message
		/// framing.
		/// </summary>
		internal bool UpdateSpecificField(int code, string value)
		{
			return ParseSpecificField(code, value);
		}

		Chapter _currentChapter;
		Attachment _currentAttachment;

        /// <summary>
        /// Report chapter.
        /// </summary>
        public class Chapter
        {
            /// <summary>
            /// Chapter label.
            /// </summary>
            public string Label { get; private set; }
            /// <summary>
            /// Chapter content.
            /// </summary>
            public string Content { get; private set; }

			internal Chapter(string label)
			{
				Label = label;
			}

			internal bool ParseSpecificField(int code, string value)
			{
				switch (code)
				{
					case 10675:
						Label = value;
						return true;
					case 10677:
						Content = value;
						return true;
					default:
						return false;
				}
			}
        }

    }
}

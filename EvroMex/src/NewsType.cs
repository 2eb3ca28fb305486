namespace EvroMex
{
	/// <summary>
	/// Kind of a news message, tag 10501, as one character.
	/// </summary>
	public class NewsType : ElteVex.EnumTools.EnumerationChar<NewsType, NewsType.NewsTypeValue>
	{
		static public implicit operator NewsType(NewsTypeValue someValue)
		{
			return new NewsType { _value = someValue };
		}

		public enum NewsTypeValue
		{
			Unknow = -1,
			Welcome = 'W',
			Outlook = 'O',
			Order = 'D',
			Statement = 'S',
			Pap = 'P',
			HelpDesk = 'H',
			Info = 'I',
			// The messages center lists the welcome messages (they are confirmed as welcome news)
			Message = Welcome,
		}
	}
}

namespace EvroMex
{
	/// <summary>
	/// State of a news message, tag 10503, as one character; ImageEnd closes an image.
	/// </summary>
	public class NewsState : ElteVex.EnumTools.EnumerationChar<NewsState, NewsState.NewsStateValue>
	{
		static public implicit operator NewsState(NewsStateValue someValue)
		{
			return new NewsState { _value = someValue };
		}

		public enum NewsStateValue
		{
			Unknow = -1,
			New = 'N',
			Confirm = 'C',
			Request = 'R',
			ImageEnd = 'E',
			All = 'A',
			// A message not read yet is a new one (only New ones are confirmed)
			toRead = New,
		}
	}
}

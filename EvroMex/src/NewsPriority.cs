namespace EvroMex
{
	/// <summary>
	/// Urgency of a news message, tag 61: 0 normal, 1 flash.
	/// </summary>
	public class NewsPriority : ElteVex.EnumTools.EnumerationChar<NewsPriority, NewsPriority.NewsPriorityValue>
	{
		static public implicit operator NewsPriority(NewsPriorityValue someValue)
		{
			return new NewsPriority { _value = someValue };
		}

		public enum NewsPriorityValue
		{
			Unknow = -1,
			Normal = '0',
			Flash = '1',
		}
	}
}

namespace EvroMex
{
	/// <summary>
	/// Market filter of an order history request, tag 30; Any and All are one filter.
	/// </summary>
	public class MarketId : ElteVex.EnumTools.EnumerationChar<MarketId, MarketId.MarketIdValue>
	{
		static public implicit operator MarketId(MarketIdValue someValue)
		{
			return new MarketId { _value = someValue };
		}

		public enum MarketIdValue
		{
			Unknow = -1,
			All = 'A',
			Any = All,
		}
	}
}

namespace EvroMex
{
	/// <summary>
	/// Which date a history request filters on, tag 10540: the session or the disposition date.
	/// </summary>
	public class NorsavanDateType : ElteVex.EnumTools.EnumerationChar<NorsavanDateType, NorsavanDateType.NorsavanDateTypeValue>
	{
		static public implicit operator NorsavanDateType(NorsavanDateTypeValue someValue)
		{
			return new NorsavanDateType { _value = someValue };
		}

		public enum NorsavanDateTypeValue
		{
			Unknow = -1,
			Session = 'S',
			Disposition = 'D',
		}
	}
}

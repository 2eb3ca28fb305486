namespace EvroMex
{
	/// <summary>
	/// Order group asked for by an order history request, tag 10715.
	/// </summary>
	public class NorsavanOrdStatus : ElteVex.EnumTools.EnumerationChar<NorsavanOrdStatus, NorsavanOrdStatus.NorsavanOrdStatusValue>
	{
		static public implicit operator NorsavanOrdStatus(NorsavanOrdStatusValue someValue)
		{
			return new NorsavanOrdStatus { _value = someValue };
		}

		public enum NorsavanOrdStatusValue
		{
			Unknow = -1,
			Archive = 'A',
		}
	}
}

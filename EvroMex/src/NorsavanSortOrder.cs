namespace EvroMex
{
	/// <summary>
	/// Sort order of a history request, tag 10539.
	/// </summary>
	public class NorsavanSortOrder : ElteVex.EnumTools.EnumerationChar<NorsavanSortOrder, NorsavanSortOrder.NorsavanSortOrderValue>
	{
		static public implicit operator NorsavanSortOrder(NorsavanSortOrderValue someValue)
		{
			return new NorsavanSortOrder { _value = someValue };
		}

		public enum NorsavanSortOrderValue
		{
			Unknow = -1,
			Date = 'D',
		}
	}
}

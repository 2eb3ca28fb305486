using ElteVex.EnumTools;

namespace EvroMex
{
	/// <summary>
	/// Wraps a one-character order type code; each enum value is the character itself.
	/// </summary>
	public class DdmOrderType : EnumerationChar<DdmOrderType, DdmOrderType.DdmOrderTypeValue>
	{
		public enum DdmOrderTypeValue
		{
			Unknow = -1,

			Stop = 'S',
			TrailingStop = 'T',
			Oto = 'U',
			Oco = 'W',
			Oro = 'Z'
		}

		public static implicit operator DdmOrderType(DdmOrderTypeValue someValue)
		{
			return new DdmOrderType { _value = someValue };
		}
	}
}

using ElteVex.EnumTools;

namespace EvroMex
{
	/// <summary>
	/// Integer codes 3 to 5 for the kind of linked order group.
	/// </summary>
	public class LegOrdType : EnumerationType<LegOrdType, LegOrdType.LegOrdTypeValue>
	{
		public enum LegOrdTypeValue
		{
			Unknow = -1,

			OrderOto = 3,
			OrderOco = 4,
			OrderOro = 5,

			// Names the DDM order screens use for the same kinds
			Forward = OrderOto, Repo = OrderOco, Deposit = OrderOro,
		}

		public static implicit operator LegOrdType(LegOrdTypeValue someValue)
		{
			return new LegOrdType { _value = someValue };
		}
	}
}

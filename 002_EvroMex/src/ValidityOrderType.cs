using ElteVex.EnumTools;

namespace EvroMex
{
	/// <summary>
	/// Order validity values; Unknow marks a value not in the set.
	/// </summary>
	public class ValidityOrderType : EnumerationType<ValidityOrderType, ValidityOrderType.ValidityOrderValue>
	{
		public enum ValidityOrderValue
		{
			Unknow = -1,
			Day = 0,
			GTC = 1,
			VFA = 2,
			IOC = 3,
			FOK = 4,
			GTD = 6,
			VFC = 7,
			ForceGTDTime = 89
		}

		public static implicit operator ValidityOrderType(ValidityOrderValue someValue)
		{
			return new ValidityOrderType
			{
				_value = someValue
			};
		}
	}
}

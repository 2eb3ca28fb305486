namespace EvroMex
{
	/// <summary>
	/// Kind of instrument of a position, tag 167, by name or number.
	/// </summary>
	public class SecurityType : ElteVex.EnumTools.EnumerationType<SecurityType, SecurityType.SecurityTypeValue>
	{
		static public implicit operator SecurityType(SecurityTypeValue someValue)
		{
			return new SecurityType { _value = someValue };
		}

		public enum SecurityTypeValue
		{
			Unknow = -1,
			Derivatives,
			Bonds,
			Options,
		}
	}
}

/*
 * Wraps the account-type enum as an EnumerationChar type, with implicit conversions in both
 * directions; No, power and power2 are aliases of the three main values.
 */
using ElteVex.EnumTools;

namespace EvroMex
{
	public class Ike : EnumerationChar<Ike, Ike.IkeValue>
	{
		public enum IkeValue
		{
			Unknow = -1,
			None = 78,
			IKE = 89,
			IKZE = 90,

			// Names the account lists use for the same values
			No = None, power = IKE, power2 = IKZE
		}

		/// <summary>
		/// Same value as IkeValue.None, kept as a constant so it can be used where a compile-time
		/// value is required.
		/// </summary>
		public const IkeValue Zwykly = IkeValue.None;

		/// <summary>
		/// Reads ike.Value, so converting a null Ike throws NullReferenceException.
		/// </summary>
		public static implicit operator IkeValue(Ike ike)
		{
			return ike.Value;
		}

		public static implicit operator Ike(IkeValue someValue)
		{
			return new Ike
			{
				_value = someValue
			};
		}
	}
}

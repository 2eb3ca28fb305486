/*
 * Wraps the deferred-payment enum as an EnumerationChar type. The alias names reuse the numbers of
 * No, Yes and Credit, so each alias converts to the same underlying value.
 */
using ElteVex.EnumTools;

namespace EvroMex
{
	public class DeferredPayment : EnumerationChar<DeferredPayment, DeferredPayment.DeferredPaymentValue>
	{
		public enum DeferredPaymentValue
		{
			Unknow = -1,
			No = 78,
			Yes = 84,
			Credit = 80,

			// Names the order screens use for the same values
			CV = No,
			VV = Yes, Possible = Yes,
			PV = Credit, Cash = Credit
		}

		public static implicit operator DeferredPayment(DeferredPaymentValue someValue)
		{
			return new DeferredPayment
			{
				_value = someValue
			};
		}
	}
}

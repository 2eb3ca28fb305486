using ElteVex.EnumTools;

namespace EvroMex
{
	/// <summary>
	/// Wraps a one-character acknowledgement code; each enum value is the character itself.
	/// </summary>
	public class NorsavanAckType : EnumerationChar<NorsavanAckType, NorsavanAckType.NorsavanAckTypeValue>
	{
		public enum NorsavanAckTypeValue
		{
			Unknow = -1,

			NorsavanCreditAdmission = 'A',
			NorsavanCreditPayInterest = 'I',
			NorsavanCreditPay = 'P',
			NorsavanTransfer = 'T',
			NorsavanApp = 'L',
		}

		/// <summary>
		/// Lets a NorsavanAckTypeValue be assigned where a NorsavanAckType is expected.
		/// </summary>
		public static implicit operator NorsavanAckType(NorsavanAckTypeValue someValue)
		{
			return new NorsavanAckType { _value = someValue };
		}
	}
}

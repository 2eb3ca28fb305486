/*
 * Wraps the deferred-payment-type enum as an EnumerationChar type and turns its three real values
 * into display labels from AppDictionary. Each alias shares the number of Without, Insecure or
 * Secure, so it gets the same label.
 */
using ElteVex.EnumTools;
using Sitana.Framework.Ui.Core;

namespace EvroMex
{
	public class DeferredPaymentType : EnumerationChar<DeferredPaymentType, DeferredPaymentType.DeferredPaymentValue>
	{
		public enum DeferredPaymentValue
		{
			Unknow = -1,
			Insecure = 84,
			Secure = 80,
			Without = 78,

			// Names the order screens use for the same values
			CV = Without, NoSplit = Without, Zero = Without, None = Without,
			VV = Insecure, Split = Insecure, CompensateMoney = Insecure,
			PV = Secure, Cash = Secure, RebatePaymentAmount = Secure
		}

		/// <summary>
		/// Goes through the implicit operator below, so each read builds a new instance holding
		/// Without.
		/// </summary>
		public static DeferredPaymentType OtpNone { get { return DeferredPaymentValue.Without; } }

		public static implicit operator DeferredPaymentType(DeferredPaymentValue someValue)
		{
			return new DeferredPaymentType
			{
				_value = someValue
			};
		}

		public string AsLabel()
		{
			return AsLabel(base.Value);
		}

		/// <summary>
		/// Aliases fall into the case of the value they equal; Unknow, or any number outside the
		/// three cases, gives an empty string rather than a dictionary lookup.
		/// </summary>
		public static string AsLabel(DeferredPaymentValue value)
		{
			switch (value)
			{
			case DeferredPaymentValue.Insecure:
				return AppDictionary.Instance[":DeferredPaymentValueOtpT"];
			case DeferredPaymentValue.Secure:
				return AppDictionary.Instance[":DeferredPaymentValueOtpP"];
			case DeferredPaymentValue.Without:
				return AppDictionary.Instance[":DeferredPaymentValueLackOtp"];
			default:
				return string.Empty;
			}
		}
	}
}

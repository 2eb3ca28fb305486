/*
 * Wraps the order-validity enum as an EnumerationType rather than EnumerationChar, with an
 * implicit conversion from the raw value. Every name below the eight main ones is an alias sharing
 * one of their numbers, so for example Wia, WIA and Uan all convert to IOC.
 */
using ElteVex.EnumTools;

namespace EvroMex
{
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
			ForceGTDTime = 89,

			// Names the order screens use for the same values
			Unknown = Unknow,
			Blank = Day,
			Fixing = VFA,
			OnClose = VFC, Close = VFC,
			Wia = IOC, WIA = IOC, Uan = IOC,
			Wla = FOK, WLA = FOK, Ual = FOK,
			Time = GTD, Time_Day = GTD, Validity = GTD, GoodTillDateTime = GTD, UNTIL_TIME = GTD,
			GTT = ForceGTDTime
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

/*
 * Maps the single-character status of an information record (exists, deleted, new, updated) to
 * enum values.
 */
using ElteVex.EnumTools;

namespace EvroMex
{
	public class InfoStatus : EnumerationChar<InfoStatus, InfoStatus.InfoStatusValue>
	{
		public enum InfoStatusValue
		{
			Unknow = -1,

			DbExist = 'A',
			Delete = 'D',
			New = 'N',
			Update = 'U',

			// Names the calendar and comment lists use
			Add = DbExist, Rectify = New,
		}

		public static implicit operator InfoStatus(InfoStatusValue someValue)
		{
			return new InfoStatus { _value = someValue };
		}
	}

}

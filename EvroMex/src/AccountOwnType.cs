/*
 * Wraps the account-ownership enum as an EnumerationChar type; Own is a second name for Owner's
 * value.
 */
using ElteVex.EnumTools;

namespace EvroMex
{
	public class AccountOwnType : EnumerationChar<AccountOwnType, AccountOwnType.OwnTypeValue>
	{
		public enum OwnTypeValue
		{
			Unknow = -1,
			Owner = 79,
			Proxy = 80,
			Own = Owner
		}

		public static implicit operator AccountOwnType(OwnTypeValue someValue)
		{
			return new AccountOwnType
			{
				_value = someValue
			};
		}
	}
}

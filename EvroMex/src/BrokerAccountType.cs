/*
 * Maps the single-character broker account type codes to enum values and gives each one a
 * description. Its labels reuse the bank account dictionary keys.
 */
using ElteVex.EnumTools;
using Sitana.Framework.Ui.Core;

namespace EvroMex
{
	public class BrokerAccountType : EnumerationChar<BrokerAccountType, BrokerAccountType.AccountTypeValue>
	{
		public enum AccountTypeValue
		{
			Unknow = -1,

			Forex = 'F',
			Foreign = 'K',
			Cash = 'M',
			Contracted = 'P',

			// Names the account lists use for the same types
			Undefined = Unknow,
			zwykle = Cash, ShareAccount = Cash,
			instrumenty = Contracted,
			cfd = Forex,
			marginowe = Foreign, Margin = Foreign, CollateralAccount = Foreign,
			/// <summary>
			/// The ike name parses to Unknow, so it gets an empty Description.
			/// </summary>
			ike = Unknow,
		}

		public static implicit operator BrokerAccountType(AccountTypeValue someValue)
		{
			return new BrokerAccountType { _value = someValue };
		}

		/// <summary>
		/// Returns string.Empty, not null, for Unknow and for any value without a case.
		/// </summary>
		public string Description()
		{
			switch (_value)
			{
				case AccountTypeValue.Forex: return AppDictionary.Instance[":BankAccountTypeForex"];
				case AccountTypeValue.Foreign: return AppDictionary.Instance[":BankAccountTypeInternalForeign"];
				case AccountTypeValue.Cash: return AppDictionary.Instance[":BankAccountTypeInternalCash"];
				case AccountTypeValue.Contracted: return AppDictionary.Instance[":BankAccountTypeInternalContract"];
			}
			return string.Empty;
		}


	}

}

/*
 * Maps the single-character bank account type codes to enum values and to localized labels from
 * AppDictionary.
 */
using ElteVex.EnumTools;
using Sitana.Framework.Ui.Core;

namespace EvroMex
{
	public class BankAccountType : EnumerationChar<BankAccountType, BankAccountType.AccountTypeValue>
	{
		public enum AccountTypeValue
		{
			Unknow = -1,

			InternalForex = 'F',
			InternalIke = 'I',
			Internal = 'J',
			InternalCash = 'K',
			InternalForeign = 'R',
			InternalContract = 'T',
			ExternalBankCzk = 'X',
			ExternalBank = 'Z',

		}

		public static implicit operator BankAccountType(AccountTypeValue someValue)
		{
			return new BankAccountType { _value = someValue };
		}

		/// <summary>
		/// ExternalBankCzk and ExternalBank share one label. GetBankAccountDescription tells them
		/// apart by adding the currency. Unknow, or any value not listed, falls through and returns
		/// null.
		/// </summary>
		public string AsLabel()
		{
			switch (Value)
			{
				case AccountTypeValue.InternalForex: return AppDictionary.Instance[":BankAccountTypeForex"];
				case AccountTypeValue.InternalIke: return AppDictionary.Instance[":BankAccountTypeIKE"];
				case AccountTypeValue.Internal: return AppDictionary.Instance[":BankAccountTypeIKZE"];
				case AccountTypeValue.InternalCash: return AppDictionary.Instance[":BankAccountTypeInternalCash"];
				case AccountTypeValue.InternalForeign: return AppDictionary.Instance[":BankAccountTypeInternalForeign"];
				case AccountTypeValue.InternalContract: return AppDictionary.Instance[":BankAccountTypeInternalContract"];
				case AccountTypeValue.ExternalBankCzk:
				case AccountTypeValue.ExternalBank: return AppDictionary.Instance[":BankAccountTypeExternalBank"];
			}
			// A null label here differs from BrokerAccountType.Description, which returns an empty
			// string instead.
			return null;
		}
	}
}

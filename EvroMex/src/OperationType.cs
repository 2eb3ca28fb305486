/*
 * Lists the numeric operation filters for account history, with full and short localized labels.
 * It also maps between a filter value and its position in a per-account-type option list, so a UI
 * selector can show labels by index. Contracted accounts get one extra option. Labels,
 * GetCurrentValueIndex and SetValueFromCurrentLabelIndex all use the same list from
 * AccountTypeToOperation, which keeps indexes consistent.
 */
using System;
using Sitana.Framework.Ui.Core;
using ElteVex.EnumTools;

namespace EvroMex
{
	public class OperationType : EnumerationType<OperationType, OperationType.OperationTypeValue>
	{
		public enum OperationTypeValue
		{
			Unknow = -1,

			WithoutTransactions = 0,
			Payments = 1,
			Withdrawals = 2,
			Feeds = 3,
			Repayments = 4,
			Dividends = 5,
			Transactions = 6,
			All = 7,
			ProfitLostWithoutProvision = 10,
		}

		public static implicit operator OperationType(OperationTypeValue someValue)
		{
			return new OperationType { _value = someValue };
		}
		public string AsLabel() { return AsLabel(Value); }

		/// <summary>
		/// Throws ArgumentException for Unknow or any value without a case, unlike the other label
		/// methods here, which return null or empty text.
		/// </summary>
		public static string AsLabel(OperationTypeValue value)
		{
			switch (value)
			{
				case OperationTypeValue.WithoutTransactions: return AppDictionary.Instance[":OperationTypeWithoutTransactions"];
				case OperationTypeValue.Payments: return AppDictionary.Instance[":OperationTypePayments"];
				case OperationTypeValue.Withdrawals: return AppDictionary.Instance[":OperationTypeWithdrawals"];
				case OperationTypeValue.Feeds: return AppDictionary.Instance[":OperationTypeFeeds"];
				case OperationTypeValue.Repayments: return AppDictionary.Instance[":OperationTypeRepayments"];
				case OperationTypeValue.Dividends: return AppDictionary.Instance[":OperationTypeDividends"];
				case OperationTypeValue.Transactions: return AppDictionary.Instance[":OperationTypeTransactions"];
				case OperationTypeValue.All: return AppDictionary.Instance[":OperationTypeAll"];
				case OperationTypeValue.ProfitLostWithoutProvision: return AppDictionary.Instance[":OperationTypeProfitLostWithoutProvision"];
			}
			throw new ArgumentException("Nieznana wartość: " + value.ToString());
		}

		/// <summary>
		/// Only two values have a separate short key. All others fall back to AsLabel and share its
		/// exception for unknown values.
		/// </summary>
		public static string AsShortLabel(OperationTypeValue value)
		{
			switch (value)
			{
				case OperationTypeValue.WithoutTransactions: return AppDictionary.Instance[":OperationTypeWithoutTransactionsShort"];
				case OperationTypeValue.ProfitLostWithoutProvision: return AppDictionary.Instance[":OperationTypeProfitLostWithoutProvisionShort"];
			}
			return AsLabel(value);
		}


		/// <summary>
		/// Option order for contracted accounts. ProfitLostWithoutProvision sits at index 7 and All
		/// at index 8.
		/// </summary>
		static OperationTypeValue[] _operationForContractedAccount = { OperationTypeValue.WithoutTransactions, 
																		 	OperationTypeValue.Payments, 
																			OperationTypeValue.Withdrawals, 
																			OperationTypeValue.Feeds, 
																			OperationTypeValue.Repayments, 
																			OperationTypeValue.Dividends, 
																			OperationTypeValue.Transactions,
		                                             						OperationTypeValue.ProfitLostWithoutProvision,
																			OperationTypeValue.All };

		/// <summary>
		/// Option order for all other accounts, without ProfitLostWithoutProvision, so All is at
		/// index 7 here.
		/// </summary>
		static OperationTypeValue[] _operationForCommonAccount = { OperationTypeValue.WithoutTransactions, 
																		 OperationTypeValue.Payments, 
																			OperationTypeValue.Withdrawals, 
																			OperationTypeValue.Feeds, 
																			OperationTypeValue.Repayments, 
																			OperationTypeValue.Dividends, 
																			OperationTypeValue.Transactions,
																			OperationTypeValue.All };

		/// <summary>
		/// Only Contracted selects the longer list. Every other value, Unknow included, gets the
		/// common one. The shared static array is returned, not a copy, so callers must not write
		/// into it.
		/// </summary>
		public static OperationTypeValue[] AccountTypeToOperation(BrokerAccountType.AccountTypeValue value)
		{
			if (value == BrokerAccountType.AccountTypeValue.Contracted)
			{
				return _operationForContractedAccount;
			}
			else
			{
				return _operationForCommonAccount;
			}
		}

		/// <summary>
		/// Builds labels in list order, so label i matches operation i. For example, on a
		/// contracted account labels[7] is the ProfitLostWithoutProvision label.
		/// </summary>
		public static string[] Labels(BrokerAccountType.AccountTypeValue accountType)
		{
			OperationTypeValue[] operations = AccountTypeToOperation(accountType);
			string[] labels = new string[operations.Length];
			for (int i = 0; i < operations.Length; ++i)
			{
				labels[i] = AsLabel(operations[i]);
			}
			return labels;
		}

		/// <summary>
		/// Returns 0, which is WithoutTransactions, when the current value is not in the list. For
		/// example, ProfitLostWithoutProvision with a non-contracted account gives 0.
		/// </summary>
		public int GetCurrentValueIndex(BrokerAccountType.AccountTypeValue accountType)
		{
			OperationTypeValue[] operations = AccountTypeToOperation(accountType);
			for (int i = 0; i < operations.Length; ++i)
			{
				if (operations[i] == _value)
				{
					return i;
				}
			}
			return 0;
		}

		/// <summary>
		/// An index outside the list, such as -1 or the list length, sets All instead of throwing.
		/// On a common account index 7 also gives All.
		/// </summary>
		public void SetValueFromCurrentLabelIndex(BrokerAccountType.AccountTypeValue accountType, int labelIndex)
		{
			OperationTypeValue[] operations = AccountTypeToOperation(accountType);
			if (0 <= labelIndex && labelIndex < operations.Length)
			{
				_value = operations[labelIndex];
				return;
			}
			_value = OperationTypeValue.All;
		}



	}
}

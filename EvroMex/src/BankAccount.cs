/*
 * Holds one bank account's details as they arrive field by field from a received message. The
 * constructor sets the account number and starts an empty date list, then ParseSpecificField fills
 * the remaining properties by numeric field code. GetBankAccountDescription builds display text
 * from the parsed type and, for two types, the currency.
 */
using System;
using System.Collections.Generic;
using Sitana.Framework;
using ElteVex;
using ElteVex.EnumTools;

using Sitana.Framework.Ui.Core;

namespace EvroMex
{
	public class BankAccount
	{
		public string NorsavanTransferBankAccount { get; private set; }
		public string NorsavanTransferBankName { get;  private set; }
		public BankAccountType AccountType { get; private set; }
		public string NorsavanTrnansferAccountOwner { get; private set; }
		public string NorsavanTransferAccountCurrency { get; private set; }
		/// <summary>
		/// Repeated date fields are appended to this list rather than replacing it, so it can hold
		/// several entries.
		/// </summary>
		public List<DateTime> NorsavanTransferDates { get; private set; }



		internal BankAccount(string norsavanTransferBankAccount)
		{
			NorsavanTransferBankAccount = norsavanTransferBankAccount;
			NorsavanTransferDates = new List<DateTime>();

		}

		/// <summary>
		/// Codes not listed are ignored. Each listed code except 10529 overwrites its property, so
		/// a later field with the same code wins.
		/// </summary>
		internal void ParseSpecificField(int code, string value)
		{
			switch (code)
			{
				case 10523: NorsavanTransferBankAccount = value; break;
				// AccountType stays null until this code has been parsed.
				case 10525: AccountType = BankAccountType.FromString(value); break;
				case 10527: NorsavanTransferAccountCurrency = value; break;
				case 10529:
					{
						NorsavanTransferDates.Add(FixValueParser.ParseDate(value)); break;
					}
				case 10591: NorsavanTransferBankName = value; break;
				case 10593: NorsavanTrnansferAccountOwner = value; break;
			}
		}

		public string GetBankAccountDescription()
		{
			// Reads AccountType.Value, so AccountType must already have been set through code
			// 10525.
			switch (AccountType.Value)
			{
				case BankAccountType.AccountTypeValue.InternalForeign:
				case BankAccountType.AccountTypeValue.ExternalBankCzk:
					// For example, an InternalForeign account in EUR gives its type label followed
					// by " EUR".
					return AccountType.AsLabel() + " " + NorsavanTransferAccountCurrency;
				default: return AccountType.AsLabel();
			}
		}

	}
}

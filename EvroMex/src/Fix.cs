/*
 * Gives FIX field tags their standard FIX names by aliasing FixFieldCode constants, so both names
 * denote the same numbers.
 */
namespace EvroMex
{
	/// <summary>
	/// Standard FIX tag numbers under their FIX names; the numbers are those of FixFieldCode.
	/// </summary>
	internal static class Fix
	{
		/// <summary>
		/// As const fields, these values are copied into each place of use at compile time. Each
		/// FixFieldCode member used here must itself be a constant.
		/// </summary>
		public const int Account = FixFieldCode.AccountNumber;
		public const int Currency = FixFieldCode.QuoteCurrency;
		public const int SecurityIDSource = FixFieldCode.SecurityIdSource;
		public const int OrdStatus = FixFieldCode.OrderStatus;
		public const int SecurityID = FixFieldCode.SecurityId;
		public const int Side = FixFieldCode.OrderSide;
		public const int EncryptMethod = FixFieldCode.EncryptMethod;
		public const int HeartBtInt = FixFieldCode.HeartBtInt;
		public const int SettlCurrency = FixFieldCode.SettlCurrency;
		public const int ResetSeqNumFlag = FixFieldCode.ResetSeqNumFlag;
		public const int EncodedText = FixFieldCode.EncodedText;
		public const int UserName = FixFieldCode.Username;
		public const int DefaultApplVerID = FixFieldCode.DefaultApplVerId;
	}
}

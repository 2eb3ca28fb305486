namespace ElteVex.Enums
{
	using System;

	/// <summary>
	/// Flags combine, e.g. Records | Offers is 5, so every new value must be a fresh power of two.
	/// </summary>
	[Flags]
	public enum SubscribeType
	{
		Records = 1,
		CurrentState = 2,
		Offers = 4,
		LatestTransactions = 8,
		History = 16
	}
}

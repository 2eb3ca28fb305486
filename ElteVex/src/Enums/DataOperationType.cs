/*
 * Operation kinds come in two groups: each Price variant equals its base kind plus 10, so Split 4
 * becomes PriceSplit 14.
 */
namespace ElteVex.Enums
{
	public enum DataOperationType
	{
        Dyvidend = 1,
        AdvanceDyvidend = 2,
        PreEmptiveRights = 3,
        Split = 4,
        ReverseSplit = 5,
        Spin = 6,

        PriceDyvidend = 11,
        PriceAdvanceDyvidend = 12,
        PricePreEmptiveRights = 13,
        PriceSplit = 14,
        PriceReverseSplit = 15,
        PriceSpin = 16
	}
}

/*
 * Returns the opposite side, Sell for Buy and Buy for Sell; any other value gives SideValue cast
 * from -1.
 */
using ElteVex.Enums;

namespace Welralin.FenveTec
{
	public static class SideExtension
	{
		public static OrderSide opositeValueToValue(this OrderSide order)
		{
			if( order.Value == OrderSide.SideValue.Buy )
			{
				return OrderSide.SideValue.Sell;
			}
			else if (order.Value == OrderSide.SideValue.Sell)
			{
				return OrderSide.SideValue.Buy;
			}

			return (OrderSide.SideValue) (-1);
		}
	}
}

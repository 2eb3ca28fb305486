/*
 * Produces an OrderCalculate for a multileg order by calling CreateOrderCalculate on the given
 * commission data.
 */
using EvroMex.MessagesSend;

namespace Welralin.FenveTec
{
	public static class OrderMultilegExtension
	{
		public static OrderCalculate OrderCalculate(this OrderMultileg order, NewDDMPlusCommisionData commisionData)
		{
			return commisionData.CreateOrderCalculate();
		}
	}
}

/*
 * Maps a DdmOrderType to a zero-based index in the order Bond 0, Descrete 1, Forward 2, Repo 3,
 * Deposit 4.
 */
using EvroMex;
using ElteVex;
using ElteVex.Enums;
using Sitana.Framework.Cs;
using Welralin.FenveTec.Controllers;
using Welralin.FenveTec.Logic;

namespace Welralin.FenveTec
{
	public static class DdmOrderTypeExtension
	{
		public static int ValueToindex(this DdmOrderType order)
		{
			// Any value outside those five cases leaves this at 0, so it reads the same as Bond.
			int index = 0;

			switch( order.Value )
			{
			case DdmOrderType.DdmOrderTypeValue.Bond:
				index = 0;
				break;
			case DdmOrderType.DdmOrderTypeValue.Descrete:
				index = 1;
				break;
			case DdmOrderType.DdmOrderTypeValue.Forward:
				index = 2;
				break;
			case DdmOrderType.DdmOrderTypeValue.Repo:
				index = 3;
				break;
			case DdmOrderType.DdmOrderTypeValue.Deposit:
				index = 4;
				break;
			}

			return index;
		}
	}
}

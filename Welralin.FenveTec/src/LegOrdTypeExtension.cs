/*
 * Converts a DdmOrderType into the LegOrdType with the same name, covering Repo, Forward and
 * Deposit.
 */
using System;
using EvroMex;

namespace Welralin.FenveTec
{
	public static class LegOrdTypeExtension
	{
		public static LegOrdType ConvertFrom(this LegOrdType type, DdmOrderType orderType)
		{
		    switch (orderType.Value)
		    {
		        case DdmOrderType.DdmOrderTypeValue.Repo:
		            return LegOrdType.LegOrdTypeValue.Repo;
		        case DdmOrderType.DdmOrderTypeValue.Forward:
		            return LegOrdType.LegOrdTypeValue.Forward;
		        case DdmOrderType.DdmOrderTypeValue.Deposit:
		            return LegOrdType.LegOrdTypeValue.Deposit;

                // Bond, Descrete and any other value have no leg counterpart and throw
                // ArgumentException.
                default:
                    throw new ArgumentException("unsupporter type");
            }
		}
	}
}

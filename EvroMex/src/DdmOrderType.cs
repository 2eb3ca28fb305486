using ElteVex.EnumTools;

namespace EvroMex
{
	/// <summary>
	/// Wraps a one-character order type code; each enum value is the character itself.
	/// </summary>
	public class DdmOrderType : EnumerationChar<DdmOrderType, DdmOrderType.DdmOrderTypeValue>
	{
		public enum DdmOrderTypeValue
		{
			Unknow = -1,

			Stop = 'S',
			TrailingStop = 'T',
			Oto = 'U',
			Oco = 'W',
			Oro = 'Z',

			// Names the DDM order screens use for the same kinds, in the order of their labels.
			NonValue = Unknow,
			Bond = Stop, Descrete = TrailingStop, Forward = Oto, Repo = Oco, Deposit = Oro,
			DdmSell = Stop, DdmStop = TrailingStop, DDM = Oto, DdmOco = Oco, DdmStopSell = Oro,
			DetailsLine = Stop, NewDetailsOSO = TrailingStop, StopLoss = Oto, DetailsOCO = Oco, NewDetailsRTS = Oro
		}

		// The kinds by name, compared with a DdmOrderType through its value.
		public const DdmOrderTypeValue Stop = DdmOrderTypeValue.Stop, Stk = DdmOrderTypeValue.TrailingStop, Oto = DdmOrderTypeValue.Oto, Oco = DdmOrderTypeValue.Oco, Oro = DdmOrderTypeValue.Oro;

		public static implicit operator DdmOrderTypeValue(DdmOrderType type)
		{
			return type.Value;
		}

		public static implicit operator DdmOrderType(DdmOrderTypeValue someValue)
		{
			return new DdmOrderType { _value = someValue };
		}
	}
}

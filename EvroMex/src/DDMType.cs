/*
 * Maps the single-character DDM order type codes to enum values. Label turns each value into
 * localized text from AppDictionary.
 */
using Sitana.Framework.Ui.Core;
using ElteVex.EnumTools;

namespace EvroMex
{
	public class DDMType : EnumerationChar<DDMType, DDMType.DDMTypeValue>
	{
		/// <summary>
		/// The Oco, Oro and Oto groups each have a main or take-profit leg and a stop-loss or sub
		/// leg, with a separate code per leg.
		/// </summary>
		public enum DDMTypeValue
		{
			Unknow = -1,

			Stop = 'A',
			TrailingStop = 'B',
			OcoMain = 'C',
			OcoTakeProfit = 'D',
			OcoStopLoss = 'E',
			OroTakeProfit = 'R',
			OroStopLoss = 'S',
			OtoMain = 'T',
			OtoSubMain = 'U',
		}

		public static implicit operator DDMType(DDMTypeValue someValue)
		{
			return new DDMType { _value = someValue };
		}

		/// <summary>
		/// Each known value has its own dictionary key. Unknow, or any code not listed, returns
		/// string.Empty instead of throwing.
		/// </summary>
		public string Label()
		{
			switch (Value)
			{
				case DDMTypeValue.Stop:
					return AppDictionary.Instance[":DDMTypeDescriptionStop"];
				case DDMTypeValue.TrailingStop:
					return AppDictionary.Instance[":DDMTypeDescriptionTrailingStop"];
				case DDMTypeValue.OcoMain:
					return AppDictionary.Instance[":DDMTypeDescriptionOcoMain"];
				case DDMTypeValue.OcoTakeProfit:
					return AppDictionary.Instance[":DDMTypeDescriptionOcoTakeProfit"];
				case DDMTypeValue.OcoStopLoss:
					return AppDictionary.Instance[":DDMTypeDescriptionOcoStopLoss"];
				case DDMTypeValue.OroTakeProfit:
					return AppDictionary.Instance[":DDMTypeDescriptionOroTakeProfit"];
				case DDMTypeValue.OroStopLoss:
					return AppDictionary.Instance[":DDMTypeDescriptionOroStopLoss"];
				case DDMTypeValue.OtoMain:
					return AppDictionary.Instance[":DDMTypeDescriptionOtoMain"];
				case DDMTypeValue.OtoSubMain:
					return AppDictionary.Instance[":DDMTypeDescriptionOtoSlave"];
                default:
                    return string.Empty;
			}
		}
	}
}

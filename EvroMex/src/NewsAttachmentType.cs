/*
 * Converts news attachment type codes of one or two characters to enum members and back, on top of
 * the enumeration base class.
 */
using System;
using ElteVex.EnumTools;

namespace EvroMex
{
	public class NewsAttachmentType:EnumerationChar<NewsAttachmentType, NewsAttachmentType.NewsAttachmentTypeValue>
	{
		public static implicit operator NewsAttachmentType(NewsAttachmentTypeValue someValue) { return new NewsAttachmentType { _value = someValue }; }

		protected override bool TryParse(string stringValue)
		{
			// Packs the first character into the low byte and the second shifted up eight bits,
			// the same layout used to build the two-character members.
			int n = -1;
			if (stringValue.Length == 1)
				n = stringValue[0];
			else if (stringValue.Length == 2)
				n = stringValue[0] | (stringValue[1] << 8);
			var sn = $"{n}";
			var legalValue = _defaultValue;
			// The number is parsed as a decimal string, and only values declared in the enum
			// succeed.
			if (Enum.TryParse(sn, out legalValue) && Enum.IsDefined(typeof(NewsAttachmentTypeValue), legalValue))
			{
				_value = legalValue;
				return true;
			}
			return false;
		}
		public override string ToString()
		{
			return $"{_value} ({ValueToString()})";
		}
		public override string ValueToString()
		{
			if (_value.Equals(_defaultValue))
				throw new FormatException($"Niepoprawna wartość {_value} dla enuma: {typeof(NewsAttachmentTypeValue)}");
			// Two-character members need explicit codes because the default branch yields a single
			// character.
			switch (_value)
			{
				case NewsAttachmentTypeValue.DocX: return "DX";
				case NewsAttachmentTypeValue.Png: return "PN";
				case NewsAttachmentTypeValue.Xml: return "XM";
				case NewsAttachmentTypeValue.Xlsx: return "XX";
				default: return $"{(char)(Convert.ToInt32(_value))}";
			}
		}
		public enum NewsAttachmentTypeValue
		{
			Unknow = -1,
			Doc = 0x0044, 
			Jpeg = 0x004A,
			Message = 0x004D,
			News = 0x004E,
			Pdf = 0x0050,
			Report = 0x0052,
			UnknowType = 0x0055,
			Xls = 0x0058,
			DocX = (0x0058 << 8) | 0x0044,
			Png = (0x004E << 8) | 0x0050,
			Xml = (0x004D << 8) | 0x0058,
			Xlsx = (0x0058 << 8) | 0x0058
		};
	}
}

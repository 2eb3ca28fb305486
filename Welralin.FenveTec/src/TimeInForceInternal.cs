/*
 * Translates between ValidityOrderType values and a local seven-member ValueType whose integer
 * value indexes three label arrays. FromValidity uses isTime to turn GTD into ToTime or ToDay, the
 * label helpers look that result up, and FromIndex maps a ValueType index back to a validity.
 */
using System;
using EvroMex;

using Sitana.Framework.Ui.Core;

namespace Welralin.FenveTec
{
	public class TimeInForceInternal
	{
		/// <summary>
		/// order time in force enumeration
		/// </summary>
		public enum ValueType
		{
			ToDay = 0,
			Day = 1,
			Wla = 2,
			Wia = 3,
			ToTime = 4,
			Fixing = 5,
			OnClose = 6,
		}

		/// <summary>
		/// Ordered by ValueType so (int)type is the index; each array needs an entry at the same
		/// position for every member.
		/// </summary>
		public static readonly string[] Labels =
		{
			AppDictionary.Instance[":TimeInForceToDay"],
			AppDictionary.Instance[":TimeInForceDay"], 
			AppDictionary.Instance[":TimeInForceWLA"], 
			AppDictionary.Instance[":TimeInForceWIA"], 
			AppDictionary.Instance[":TimeInForceToTime"], 
			AppDictionary.Instance[":TimeInForceOnFix"], 
			AppDictionary.Instance[":TimeInForceOnClose"], 
		};

		/// <summary>
		/// An out-of-range type throws IndexOutOfRangeException.
		/// </summary>
		public static string Label( ValueType type )
		{
			return Labels[ (int)type ];
		}

		public static readonly string[] LabelsLong =
		{
			AppDictionary.Instance[":TimeInForceLongToDay"],
			AppDictionary.Instance[":TimeInForceLongDay"], 
			AppDictionary.Instance[":TimeInForceLongWLA"], 
			AppDictionary.Instance[":TimeInForceLongWIA"], 
			AppDictionary.Instance[":TimeInForceLongToTime"], 
			AppDictionary.Instance[":TimeInForceLongOnFix"], 
			AppDictionary.Instance[":TimeInForceLongOnClose"], 
		};

		/// <summary>
		/// Like LabelsLong but with null at position 0, so ToDay has no label in this list.
		/// </summary>
		public static readonly string[] LabelsNoToDay =
		{
			null,
			AppDictionary.Instance[":TimeInForceLongDay"], 
			AppDictionary.Instance[":TimeInForceLongWLA"], 
			AppDictionary.Instance[":TimeInForceLongWIA"], 
			AppDictionary.Instance[":TimeInForceLongToTime"], 
			AppDictionary.Instance[":TimeInForceLongOnFix"],
			AppDictionary.Instance[":TimeInForceLongOnClose"], 
		};

		public static string LongLabel(ValueType type)
		{
			return LabelsLong[ (int)type ];
		}

		public static string LabelFromValidity(ValidityOrderType.ValidityOrderValue value, bool isTime)
		{
			return Label(FromValidity(value, isTime));
		}

		/// <summary>
		/// isTime defaults to false, so GTD gets the long ToDay label unless told otherwise.
		/// </summary>
		public static string LongLabelFromValidity(ValidityOrderType.ValidityOrderValue value, bool isTime = false)
		{
			return LongLabel(FromValidity(value, isTime));
		}

		/// <summary>
		/// GTD becomes ToTime when isTime is true and ToDay otherwise, GTT always becomes ToTime,
		/// and any unlisted value falls back to Day.
		/// </summary>
		public static ValueType FromValidity(ValidityOrderType.ValidityOrderValue value, bool isTime)
		{
			switch( value )
			{
			case ValidityOrderType.ValidityOrderValue.Day: return ValueType.Day;
			case ValidityOrderType.ValidityOrderValue.GTD : return isTime ? ValueType.ToTime : ValueType.ToDay;
			case ValidityOrderType.ValidityOrderValue.Wla : return ValueType.Wla;
			case ValidityOrderType.ValidityOrderValue.Wia : return ValueType.Wia;
			case ValidityOrderType.ValidityOrderValue.Fixing: return ValueType.Fixing;
			case ValidityOrderType.ValidityOrderValue.OnClose: return ValueType.OnClose;
			case ValidityOrderType.ValidityOrderValue.GTT: return ValueType.ToTime;
			}

			return ValueType.Day;
		}

		/// <summary>
		/// Reverses FromValidity for indexes 0 to 6, except that ToDay and ToTime both give GTD, so
		/// GTT never comes back; any other index gives the value cast from -1.
		/// </summary>
		public static ValidityOrderType.ValidityOrderValue FromIndex( int index )
		{
			switch( (ValueType)index )
			{
			case ValueType.Day: return ValidityOrderType.ValidityOrderValue.Day;
			case ValueType.ToDay: return ValidityOrderType.ValidityOrderValue.GTD;
			case ValueType.ToTime: return ValidityOrderType.ValidityOrderValue.GTD;
			case ValueType.Wla: return ValidityOrderType.ValidityOrderValue.Wla;
			case ValueType.Wia: return ValidityOrderType.ValidityOrderValue.Wia;
			case ValueType.Fixing: return ValidityOrderType.ValidityOrderValue.Fixing;
			case ValueType.OnClose: return ValidityOrderType.ValidityOrderValue.OnClose;
            default: return (ValidityOrderType.ValidityOrderValue)(-1);
			}
		}
	}
}

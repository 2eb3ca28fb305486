/*
 * Comparison operator value with conversions between the enum, its position in a label list and
 * its symbol, plus a swap of direction.
 */
using System;
using ElteVex.EnumTools;
using Sitana.Framework;
using Sitana.Framework.Ui.Core;

namespace ElteVex.Enums
{
    public class CompareOperator : EnumerationChar<CompareOperator, CompareOperator.ValueType>
    {
        /// <summary>
        /// Order must match ValueType, because the enum's integer is used directly as the index:
        /// moreOrEqualThan is 3 and picks "&gt;=".
        /// </summary>
        public static readonly string[] Labels = new string[] {"<", ">", "<=", ">=", "=", "<>"};

        public enum ValueType
        {
            lessThan,
            moreThan,
            lessOrEqualThan,
            moreOrEqualThan,
            equals,
            notEquals,
        }

        public Int32 ValueToLabelIndex()
        {
            return (Int32) Value;
        }

        public String Label()
        {
            return Labels[(Int32) Value];
        }

        /// <summary>
        /// No range check: an index outside 0 to 5 is stored as is and makes Label throw
        /// IndexOutOfRangeException later.
        /// </summary>
        public void FromLabelIndex(Int32 index)
        {
            _value = (ValueType) index;
        }

        /// <summary>
        /// Swaps the direction of the ordering operators, &lt; with &gt; and &lt;= with &gt;=, and
        /// exchanges = with &lt;&gt;. Each call builds a new instance through the implicit
        /// conversion.
        /// </summary>
        public CompareOperator OpositeValue()
        {
            switch (_value)
            {
                case ValueType.equals:
                    return ValueType.notEquals;
                case ValueType.notEquals:
                    return ValueType.equals;
                case ValueType.lessOrEqualThan:
                    return ValueType.moreOrEqualThan;
                case ValueType.moreOrEqualThan:
                    return ValueType.lessOrEqualThan;
                case ValueType.lessThan:
                    return ValueType.moreThan;
                case ValueType.moreThan:
                    return ValueType.lessThan;
                default:
                    throw new ArgumentOutOfRangeException("OpositeValue does not support type " + _value.ToString());
            }
        }

        public static implicit operator CompareOperator(ValueType someValue)
        {
            return new CompareOperator {_value = someValue};
        }
    }
}

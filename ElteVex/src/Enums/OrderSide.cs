/*
 * Order side value with Buy and Sell shortcuts, value-based equality operators and a localized
 * label.
 */
using System;
using ElteVex.EnumTools;
using Sitana.Framework.Ui.Core;

namespace ElteVex.Enums
{
    public class OrderSide : EnumerationType<OrderSide, OrderSide.SideValue>
    {
        /// <summary>
        /// Aliases share numbers, so a switch or comparison cannot tell them from the base name:
        /// Any and Blank are -1, Both is 0, Forward is 1.
        /// </summary>
        public enum SideValue
        {
            Unknow = -1,
            Buy = 1,
            Sell = 2,
            None = 0,
            // Other names callers use. "Any side" of a filter is -1, as the transactions' filter
            // takes it; None is the orders' filters' "no change".
            Any = Unknow,
            BUY = Buy,
            buy = Buy,
            Forward = Buy,
            sell = Sell,
            SellShort = Sell,
            Revert = Sell,
            notset = Any,
            Both = None,
            Invalid = Unknow,
            NoSide = Unknow,
            NonValue = Unknow,
            Blank = Unknow,
        }

        /// <summary>
        /// Each access builds a fresh instance through the implicit conversion, so comparing by
        /// reference would fail; the operators below compare values.
        /// </summary>
        public static OrderSide Buy => SideValue.Buy;
        public static OrderSide Sell => SideValue.Sell;
        public static OrderSide Invalid => SideValue.Unknow;

        /// <summary>
        /// Sides compare by value, so "side == OrderSide.Buy" holds for any Buy instance.
        /// </summary>
        public static bool operator ==(OrderSide left, OrderSide right)
        {
            // The static object.Equals avoids recursing into this operator, returns true for two
            // nulls and false when only one side is null.
            return Equals(left, right);
        }

        public static bool operator !=(OrderSide left, OrderSide right)
        {
            return !Equals(left, right);
        }

        public bool IsBuySide
        {
            get { return SideValue.Buy == _value; }
        }

        public bool IsSellSide
        {
            get { return SideValue.Sell == _value; }
        }

        public static implicit operator OrderSide(SideValue someValue)
        {
            return new OrderSide {_value = someValue};
        }

        public string Label()
        {
            // Only Buy and Sell have labels; every other value, including None and -1, gives an
            // empty string.
            switch (Value)
            {
                case SideValue.Buy: return AppDictionary.Instance[":OrderSideBuy"];
                case SideValue.Sell: return AppDictionary.Instance[":OrderSideSell"];
            }
            return String.Empty;
        }
    }
}

/*
 * Wraps the ValueType enum in an EnumerationType class that converts implicitly from ValueType and
 * from OrderSide.SideValue and supplies display labels. Buy and Sell reuse the OrderSide labels,
 * while Both and Cont are read from AppDictionary.
 */
using ElteVex.EnumTools;
using Sitana.Framework;
using Sitana.Framework.Ui.Core;

namespace ElteVex.Enums
{
    public class StartOrderSide : EnumerationType<StartOrderSide, StartOrderSide.ValueType>
    {
        public enum ValueType
        {
            Cont,
            Both,
            Buy,
            Sell
        }

        static public implicit operator StartOrderSide(ValueType someValue)
        {
            return new StartOrderSide {_value = someValue};
        }

        static public implicit operator StartOrderSide(OrderSide.SideValue orderside)
        {
            return new StartOrderSide() { _value = FromOrderSide(orderside) };
        }

        static public ValueType FromOrderSide(OrderSide.SideValue orderside)
        {
            switch (orderside)
            {
                case OrderSide.SideValue.Buy:
                    return ValueType.Buy;
                case OrderSide.SideValue.Sell:
                    return ValueType.Sell;
                case OrderSide.SideValue.Both:
                    return ValueType.Both;
                // Any SideValue other than Buy, Sell or Both falls back to Cont.
                default:
                    return ValueType.Cont;
            }
        }

        public string Label()
        {
            return Label(Value);
        }

        public static string Label(ValueType value)
        {
            switch (value)
            {
                // Casting to OrderSide through its conversion from SideValue makes the Buy and
                // Sell text match the OrderSide labels.
                case ValueType.Buy: return ((OrderSide)OrderSide.SideValue.Buy).Label();
                case ValueType.Sell: return ((OrderSide)OrderSide.SideValue.Sell).Label();
                case ValueType.Both: return AppDictionary.Instance[":StartOrderSideBoth"];
                case ValueType.Cont: return AppDictionary.Instance[":StartOrderSideCont"];
                // Reached only for a value outside the four named members, for example an integer
                // cast to ValueType.
                default: return string.Empty;
            }
        }
    }
}

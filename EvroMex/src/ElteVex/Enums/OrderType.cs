namespace ElteVex.Enums
{
    using ElteVex.EnumTools;
    using Sitana.Framework.Ui.Core;

    /// <summary>
    /// Represents order type in app
    /// </summary>
    public class OrderType : EnumerationChar<OrderType, OrderType.ValueType>
    {
        /// <summary>
        /// Entries are looked up by LabelIndex values 0 to 3, so their order must match Pkc, Limit,
        /// Pcr, Peg. Strings are resolved once, when the class is first used.
        /// </summary>
        public static readonly string[] Labels = new string[]
        {
            AppDictionary.Instance[":OrderTypePKC"],
            AppDictionary.Instance[":OrderTypeLimit"],
            AppDictionary.Instance[":OrderTypePCR"],
            AppDictionary.Instance[":OrderTypePEG"],
        };

        /// <summary>
        /// Same order as Labels without the last entry, so indices 0 to 2 mean the same thing in
        /// both arrays.
        /// </summary>
        public static readonly string[] LabelsNoPeg = new string[]
        {
            AppDictionary.Instance[":OrderTypePKC"],
            AppDictionary.Instance[":OrderTypeLimit"],
            AppDictionary.Instance[":OrderTypePCR"],
        };

        /// <summary>
        /// Version for serialization
        /// </summary>
        public enum ValueType
        {
            /// <summary>
            /// Not in either label array. ValueToLabelIndex returns -1 for it.
            /// </summary>
            Unknow = -1,
            
            // Zlecenie warunkowe po cenie kupna/sprzedaży
            Pkc = '1',

            // Zlecenie limitowane
            Limit = '2',

            // Zlecenie warunkowe stop-loss (ceny poniżej)
            Stop = '3',
            
            // Zlecenie stop-limit
            StopLimit = '4',

            // Zlecenie warunkowe po ustalonej cenie
            Pcr = 'K',
           
            // Zlecenie warunkowe po cenie rynkowej
            Peg = 'P',

            // Names the order screens use for the same types
            Market = Pkc, PKC = Pkc,
            LIMIT = Limit,
            STOP_LOSS = StopLimit, StopLossLimit = StopLimit, LimitSL = StopLimit, TrailingLimit = StopLimit, MarketAsLimitIoc = StopLimit,
            TrailingStopLimit = Stop,
            PCR = Pcr, AlmostMarket = Pcr, MarketWithLeftOverAsLimit = Pcr,
            PEG = Peg, Pegged = Peg, BestPegOrder100 = Peg, FOR_ASSET = Peg, MarketWIthProtection = Peg
        }

        /// <summary>
        /// The types the DDM order screens name, compared with an OrderType through its value.
        /// </summary>
        public const ValueType Stop = ValueType.Pkc, Stk = ValueType.Pcr, Pcro = ValueType.Pcr, Limit = ValueType.Limit;

        public static implicit operator ValueType(OrderType orderType)
        {
            return orderType.Value;
        }

        /// <summary>
        /// Numbering restarts at Stop = 0, so Stop shares 0 with Pkc and StopLimit shares 1 with
        /// Limit. Pcr comes out as 2 and Peg as 3, matching the Labels positions.
        /// </summary>
        private enum LabelIndex
        {
            // Zlecenie warunkowe po cenie kupna/sprzedaży
            Pkc = 0,

            // Zlecenie limitowane
            Limit,

            // Zlecenie warunkowe stop-loss (ceny poniżej)
            Stop = 0,

            // Zlecenie stop-limit
            StopLimit,

            // Zlecenie warunkowe po ustalonej cenie
            Pcr,
           
            // Zlecenie warunkowe po cenie rynkowej
            Peg
        }


        /// <summary>
        /// Returns index of Labels array value coresponding to values
        /// </summary>
        /// <returns>Index of Labels array value</returns>
        public int ValueToLabelIndex()
        {
            // Any value without a case, including Unknow, falls through to -1.
            switch (Value)
            {
                // Zlecenie warunkowe po cenie kupna/sprzedaży
                case ValueType.Pkc:
                    return (int)LabelIndex.Pkc;
                    
                // Zlecenie limitowane
                case ValueType.Limit:
                    return (int)LabelIndex.Limit;

                // Zlecenie warunkowe stop-loss (ceny poniżej)
                case ValueType.Stop:
                    // Gives 0, the same index as Pkc, so Label() shows the Pkc text for Stop.
                    return (int)LabelIndex.Stop;

                // Zlecenie stop-limit
                case ValueType.StopLimit:
                    // Gives 1, the same index as Limit.
                    return (int)LabelIndex.StopLimit;

                // Zlecenie warunkowe po ustalonej cenie
                case ValueType.Pcr:
                    return (int)LabelIndex.Pcr;

                // Zlecenie warunkowe po cenie rynkowej
                case ValueType.Peg:
                    return (int)LabelIndex.Peg;
            }

            // Label() indexes Labels with this, so -1 throws IndexOutOfRangeException there.
            return -1;
        }

        /// <summary>
        /// Returns string label coresponsind to value
        /// </summary>
        /// <returns>Label coresponding to value</returns>
        public string Label()
        {
            // Throws for values that map to -1.
            return Labels[ValueToLabelIndex()];
        }

        /// <summary>
        /// Sets enum value on basis of label index
        /// </summary>
        /// <param name="index">Index of label</param>
        public void FromLabelIndex(int index)
        {
            // Index 0 always becomes Pkc and 1 always becomes Limit, because Stop and StopLimit
            // share those numbers. Any index outside 0 to 3 leaves _value unchanged.
            switch ((LabelIndex)index)
            {
                // Zlecenie warunkowe po cenie kupna/sprzedaży
                case LabelIndex.Pkc:
                    _value = ValueType.Pkc;
                    break;

                // Zlecenie limitowane
                case LabelIndex.Limit:
                    _value = ValueType.Limit;
                    break;

                // Zlecenie warunkowe po ustalonej cenie
                case LabelIndex.Pcr:
                    _value = ValueType.Pcr;
                    break;

                // Zlecenie warunkowe po cenie rynkowej
                 case LabelIndex.Peg:
                     _value = ValueType.Peg;
                     break;
            }
        }

        /// <summary>
        /// Impicit opeartor from OrderType value type to <see cref="OrderType"/>
        /// </summary>
        /// <param name="someValue">OrderType value type</param>
        /// <returns>Returns OrderType</returns>
        public static implicit operator OrderType(OrderType.ValueType someValue)
        {
            // Wraps the raw value without checking it, so Unknow or any casted char is accepted.
            return new OrderType() { _value = someValue };
        }

        /// <summary>
        /// Impicit opeartor from label index to <see cref="OrderType"/>
        /// </summary>
        /// <param name="valueIndex">Index of label - value type value is not supported</param>
        /// <returns>Returns OrderType</returns>
        public static implicit operator OrderType(int valueIndex)
        {
            // The int is read as a label position (0 to 3), not as a ValueType char code. For
            // example, 2 gives Pcr, not Limit.
            OrderType value = new OrderType();
            value.FromLabelIndex(valueIndex);
            return value;
        }
    }
}

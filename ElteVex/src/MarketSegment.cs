using System;

namespace ElteVex
{
    /// <summary>
    /// Wraps a ValueMarket, like Enums.AssetCategory. FromString takes the segment name (any case)
    /// or its number; anything else, null included, gives None.
    /// </summary>
    public class MarketSegment
    {
        public ValueMarket Value { get; set; }

        public static MarketSegment FromString(string segment)
        {
            ValueMarket value;
            if (!Enum.TryParse(segment, true, out value) || !Enum.IsDefined(typeof(ValueMarket), value))
            {
                value = ValueMarket.None;
            }
            return value;
        }

        public static implicit operator MarketSegment(ValueMarket value)
        {
            return new MarketSegment { Value = value };
        }

        /// <summary>
        /// Names used by callers for the same segment are aliases. Cash, Contracted, Fis,
        /// CatalystCash and Forex are told apart in switches, so they stay distinct.
        /// </summary>
        public enum ValueMarket
        {
            None = 0,
            Cash = 1,
            Share = Cash,
            Stock = Cash,
            WSE = Cash,
            Contracted = 2,
            Contr = Contracted,
            Derivative = Contracted,
            Derivate = Contracted,
            Fk = Contracted,
            Fis = 3,
            Bond = 4,
            CatalystCash = 5,
            Swi = 6,
            Forex = 7,
            CFD = Forex,
        }
    }
}

/*
 * Represents a currency as an enum value paired with a text code from the fixed table _desc. The
 * Value setter and FromCurrencyString both go through that table, the first from value to code and
 * the second from code to value. Anything unmatched ends up as XXX, which IsValid reports as not
 * valid.
 */
using System;
using System.Linq;

namespace Welralin.CommonUi.DataObjects
{
    public class Currency : IEquatable<Currency>
    {
        public enum ValueType
        {
            AUD = 036,
            CAD = 124,
            HRK = 191,
            CZK = 203,
            HKD = 344,
            HUF = 348,
            JPY = 392,
            NZD = 554,
            CHF = 756,
            GBP = 826,
            USD = 840,
            RON = 946,
            EUR = 978,
            PLN = 985,
            XXX = 999,
            GBX = 1000,
            // Choices that are no currency (never given to the Value setter).
            NULL = 0,
            Quote = -1,
            SAME = -2,
            // Other names callers use.
            ISOCode826 = GBP,
            ISOCode840 = USD,
            ISOCode978 = EUR,
            ISOCode985 = PLN,
            ISOCode999 = XXX,
            UNKNOWN = XXX,
            Unknown = XXX,
            Pln = PLN,
            pln = PLN,
            cad = CAD,
            chf = CHF,
            eur = EUR,
            gbp = GBP,
            usd = USD,
        }    

        public ValueType Value
        {
            get { return _value; }
            set
            {
                _value = value;
                // First throws InvalidOperationException for a value with no row in _desc, such as
                // NULL, Quote or SAME.
                _valueDesc = _desc.First(x => x.Value == _value).Desc;
            }
        }

        public string ValueDesc
        {
            get { return _valueDesc; }
        }

        public bool IsValid
        {
            get { return _value != ValueType.XXX; }
        }

        ValueType _value = ValueType.XXX;
        string _valueDesc = string.Empty;

        public Currency(ValueType value)
        {
            Value = value;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Currency);
        }

        public bool Equals(Currency currency)
        {
            if (currency == null) return false;
            return Value == currency.Value;
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            return ValueDesc;
        }

        public static Currency FromCurrencyString(string name)
        {
            // With no matching code, FirstOrDefault yields a default tuple whose Value is 0.
            // Matching is exact and case-sensitive, so "usd" or null falls back to XXX.
            var value = _desc.FirstOrDefault(x => x.Desc == name).Value;

            return value != 0 ? new Currency(value) : new Currency(ValueType.XXX);
        }

        public static string GetSafeValueDesc(Currency currency)
        {
            return currency != null ? currency.ValueDesc : "";
        }

        /// <summary>
        /// XXX has a blank code, so an invalid currency prints as an empty string, just as
        /// GetSafeValueDesc does for null.
        /// </summary>
        static readonly (ValueType Value, string Desc)[] _desc =
        {
            ( ValueType.XXX, ""),
            ( ValueType.AUD, "AUD"),
            ( ValueType.CAD, "CAD"),
            ( ValueType.HRK, "HRK"),
            ( ValueType.CZK, "CZK"),
            ( ValueType.HKD, "HKD"),
            ( ValueType.HUF, "HUF"),
            ( ValueType.JPY, "JPY"),
            ( ValueType.NZD, "NZD"),
            ( ValueType.CHF, "CHF"),
            ( ValueType.GBP, "GBP"),
            ( ValueType.USD, "USD"),
            ( ValueType.RON, "RON"),
            ( ValueType.EUR, "EUR"),
            ( ValueType.PLN, "PLN"),
            ( ValueType.GBX, "GBX"),
        };
    }
}

/*
 * Wraps a category enum in a class so single-letter codes can be turned into categories and enum
 * values assigned where an AssetCategory is expected.
 */
using System;

namespace ElteVex.Enums
{
    public class AssetCategory
    {
        private CategoryValue _value;

        public CategoryValue Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Exact, case-sensitive match on one letter; lowercase, longer strings, empty or null all
        /// give Unspecified. Each return goes through the implicit conversion below, so every call
        /// yields a new instance.
        /// </summary>
        public static AssetCategory FromString(string category)
        {
            switch (category)
            {
                case "A":
                    return CategoryValue.Share;
                case "F":
                    return CategoryValue.FuturesContract;
                case "I":
                    return CategoryValue.Index;
                case "O":
                    return CategoryValue.Bond;
                case "T":
                    return CategoryValue.ETF;
                case "W":
                    return CategoryValue.StructuredProduct;
                case "X":
                    return CategoryValue.Option;
            }
            return CategoryValue.Unspecified;
        }

        public static implicit operator AssetCategory(CategoryValue value)
        {
            return new AssetCategory { _value = value };
        }

        /// <summary>
        /// Commodities and Fx are aliases with the values of FuturesContract and Option, so they
        /// compare equal to those and FromString never yields them separately.
        /// </summary>
        public enum CategoryValue
        {
            Unspecified = 0x00, //Brak
            Share = 0x01, //A - Akcje
            FuturesContract = 0x02, //F - Kontrakty Terminowe
            Index = 0x03, //I - Indeksy
            Bond = 0x04, //O - Obligacje
            ETF = 0x05, //T - ETF 
            StructuredProduct = 0x06, //W - Produtky strukturyzowane
            Option = 0x07, //X - Opcje
            // Other names callers use for the contract categories.
            Commodities = FuturesContract,
            Fx = Option,
        }
    }
}

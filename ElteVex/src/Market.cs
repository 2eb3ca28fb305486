/*
 * Holds a market short name in upper case, so equality and hashing treat names that differ only in
 * letter case as one market.
 */
using System;

namespace ElteVex
{
    public class Market : IEquatable<Market>
    {
        public String ShortName { get; private set; }

        public bool IsValid { get { return !string.IsNullOrEmpty(ShortName); } }

        public Market(string shortName)
        {
            // A null name throws NullReferenceException here; an empty one is kept and makes
            // IsValid false.
            ShortName = shortName.ToUpperInvariant();
        }

        public int Compare(Market market)
        {
            // This comparison is culture-sensitive, unlike the ordinal Equals.
            return string.Compare(ShortName, market.ShortName); 
        }

        public override int GetHashCode()
        {
            return ShortName.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Market);
        }

        public bool Equals(Market obj)
        {
            if(obj == null) return false;
            return ShortName.Equals(obj.ShortName);
        }

        public override string ToString()
        {
            return ShortName;
        }
    }
}

/*
 * Identifies a position report by account, ISIN, market and currency. Each property setter
 * recomputes a cached hash, so GetHashCode follows the current field values. Equality needs a
 * non-blank account on both sides and compares the ISIN without regard to case.
 */
using System;
using Welralin.CommonUi.DataObjects;
using ElteVex;
using Sitana.Framework.Utils;

namespace EvroMex
{
    public class PositionReportId : IEquatable<PositionReportId>
    {
        private int _hashCode;
        private string _account;
        private string _isin;
        private Market _market = ElteVex.Provider.SymbolsTools.GPWMarket;
        private Currency _currency;

        public string Account { get { return _account; } set { _account = value; RecalculateHashCode(); } }
        public string Isin { get { return _isin; } set { _isin = value; RecalculateHashCode(); } }
        public Market Market { get { return _market; } set { _market = value; RecalculateHashCode(); } }
        public Currency Currency { get { return _currency; } set { _currency = value; RecalculateHashCode(); } }

        public override bool Equals(object objToCompare)
        {
            return Equals(objToCompare as PositionReportId);
        }

        public bool Equals(PositionReportId other)
        {
            if (other == null)
                return false;

            // An id with a blank account equals no other id, not even an identical one.
            if (string.IsNullOrWhiteSpace(Account) || string.IsNullOrWhiteSpace(other.Account))
                return false;

            // Null and empty ISINs count as equal, and "pl1" matches "PL1".
            if ((string.IsNullOrEmpty(Isin) && !string.IsNullOrEmpty(other.Isin)) || (!string.IsNullOrEmpty(Isin) && string.IsNullOrEmpty(other.Isin)) || (!string.IsNullOrEmpty(Isin) && !string.IsNullOrEmpty(other.Isin) && !Isin.Equals(other.Isin, StringComparison.OrdinalIgnoreCase)))
                return false;

            return Account.Equals(other.Account) && Market.Equals(other.Market) && Currency.Equals(other.Currency);
        }

        public override int GetHashCode()
        {
            return _hashCode;
        }

        private void RecalculateHashCode()
        {
            // Upper-casing the ISIN keeps ids that differ only in ISIN case on the same hash. Null
            // parts concatenate as empty text.
            _hashCode = (Account + Isin?.ToUpperInvariant() + Market?.ShortName + Currency).GetHashCode();
        }
    }
}

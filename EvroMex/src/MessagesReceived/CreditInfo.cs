/*
 * Holds one credit facility's number, date range and amounts as nullable values, so a field that
 * was never received stays null rather than zero. The setters and the constructor are internal, so
 * only code in this assembly creates and fills instances.
 */
using Welralin.CommonUi.DataObjects;
using System;

namespace EvroMex.MessagesReceived
{
    public class CreditInfo
    {
        public string CreditNumber { get; internal set; }

        public DateTime? NorsavanCreditDateFrom { get; internal set; }

        public DateTime? NorsavanCreditDateTo { get; internal set; }

        public double? NorsavanCreditLimit { get; internal set; }

        public double? NorsavanCreditLever { get; internal set; }

        public double? NorsavanCreditBlockade { get; internal set; }

        public double? NorsavanCreditDepth { get; internal set; }

        public double? NorsavanCreditAdmission { get; internal set; }

        internal CreditInfo()
        {
        }
    }
}

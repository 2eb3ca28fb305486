/*
 * Maps each app request kind to a short wire code and back. ToMessage and FromMessage cover the
 * same nine codes, so a round trip through both returns the starting value. Any other value or
 * string raises ArgumentException. The alias members share numbers with earlier members, so they
 * convert to the same codes, and FromMessage hands back that shared value.
 */
using System;

namespace EvroMex.Enums
{
    public enum NorsavanAppRequestType
    {
        ActivationBiometric = 0,
        ResignBiometric = 1,
        ActivationQuickOrder = 2,
        ResignQuickOrder = 3,
        ActivationOneClick = 4,
        ResignOneClick = 5,
        ActivationForeign = 6,
        ActivateCboeQuotes = 7,
        ActivationKIDETF = 8,
        // Working accounts list: its wire code is not known, ToMessage throws for it
        NORSAVAN_WORKINGACCOUNTS = 9,

        // Names the app screens use for the same requests
        AutorizeAccess = ActivationBiometric,
        AutorizeTurnoffAccess = ResignBiometric,
        CboeAccess = ActivateCboeQuotes,
        BosOrderForeigns = ActivationForeign
    }

    public static class NorsavanAppRequestTypeExtension
    {
        /// <summary>
        /// Both directions use these constants, which keeps the encoding and the decoding in step;
        /// changing a code here changes both.
        /// </summary>
        private const string BMTBIA = "BMTBIA";
        private const string BMTBIR = "BMTBIR";
        private const string BMTORQ = "BMTORQ";
        private const string BMTORQR = "BMTORQR";
        private const string BMTOROC = "BMTOROC";
        private const string BMTOROCR = "BMTOROCR";
        private const string BMTORFRN = "BMTORFRN";
        private const string NCBOE = "NCBOE";
        private const string ETFKID = "ETFKID";

        public static string ToMessage(this NorsavanAppRequestType Type)
        {
            // Aliases reach the case of the member they share a number with, for example
            // CboeAccess (7) returns NCBOE.
            switch(Type)
            {
                case NorsavanAppRequestType.ActivationBiometric: return BMTBIA;
                case NorsavanAppRequestType.ResignBiometric: return BMTBIR;
                case NorsavanAppRequestType.ActivationQuickOrder: return BMTORQ;
                case NorsavanAppRequestType.ResignQuickOrder: return BMTORQR;
                case NorsavanAppRequestType.ActivationOneClick: return BMTOROC;
                case NorsavanAppRequestType.ResignOneClick: return BMTOROCR;
                case NorsavanAppRequestType.ActivationForeign: return BMTORFRN;
                case NorsavanAppRequestType.ActivateCboeQuotes: return NCBOE;
                case NorsavanAppRequestType.ActivationKIDETF: return ETFKID;
            }

            // Reached for NORSAVAN_WORKINGACCOUNTS (9) and for any integer cast to this enum that
            // has no case above.
            throw new ArgumentException();
        }

        public static NorsavanAppRequestType FromMessage(string message)
        {
            // Matching is exact and case-sensitive, so "ncboe" fails. A null message matches no
            // case and falls through to the throw.
            switch (message)
            {
                case BMTBIA: return NorsavanAppRequestType.ActivationBiometric;
                case BMTBIR: return NorsavanAppRequestType.ResignBiometric;
                case BMTORQ: return NorsavanAppRequestType.ActivationQuickOrder;
                case BMTORQR: return NorsavanAppRequestType.ResignQuickOrder;
                case BMTOROC: return NorsavanAppRequestType.ActivationOneClick;
                case BMTOROCR: return NorsavanAppRequestType.ResignOneClick;
                case BMTORFRN: return NorsavanAppRequestType.ActivationForeign;
                case NCBOE: return NorsavanAppRequestType.ActivateCboeQuotes;
                case ETFKID: return NorsavanAppRequestType.ActivationKIDETF;
            }

            throw new ArgumentException();
        }
    }
}

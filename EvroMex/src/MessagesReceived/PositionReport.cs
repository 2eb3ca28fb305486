/*
 * Reads a position or cash report ("AP") one field at a time. Identity fields fill ReportId,
 * header fields fill request data, and type/value pairs set the nullable balance properties
 * through SetProperty. A balance stays null until a field sets it, which lets Update merge a newer
 * report into a stored one without erasing values the newer report leaves out. The account and
 * ISIN queries separate security positions from money reports, and Process hands the parsed report
 * to MessageProcessor, which must be assigned before Process is called.
 */
using EvroMex.Accounts;
using static EvroMex.TallelioDataParser;
using Welralin.CommonUi.DataObjects;
using ElteVex;
using ElteVex.EnumTools;
using System;

namespace EvroMex.MessagesReceived
{
    /// <summary>
    /// Position or cash report; ReportId (account, ISIN, market, currency) identifies the record,
    /// and a report without ISIN holds account money data.
    /// </summary>
    public class PositionReport : Answer
    {
        /// <summary>
        /// Holds the property name from the last 707 until the next 707, so a second 708 with no
        /// new 707 sets the same property again.
        /// </summary>
        private string _typePositionAmount;
        /// <summary>
        /// Holds the property name from the last 703 for the 704 values that follow, on the same
        /// rule as the 707/708 pair.
        /// </summary>
        private string _typeBankAmount;

        public RequestId PositionRequestId { get; private set; }
        public string PositionMaintRaportId { get; private set; }
        /// <summary>
        /// Filled by Int32.Parse, so a non-numeric value throws; Answer.Parse catches this, logs it
        /// and returns false.
        /// </summary>
        public int TotalNumberPositionReports { get; private set; }
        public string SymbolLongName { get; private set; }
        public string SymbolShortName { get; private set; }
        public Currency QuoteCurrency { get; private set; }
        public Currency SettlementCurrency { get; private set; }
        public Currency CurrencyExchFrom { get; private set; }
        public Currency CurrencyExchTo { get; private set; }
        /// <summary>
        /// Null here means the message did not carry the field; 10720, 10721 and 730 each set one
        /// of these three through FixValueParser.ParseDouble.
        /// </summary>
        public Nullable<double> CurrencyExchangeRate { get; private set; }
        public Nullable<double> ReferencePriceInQuoteCurrency { get; private set; }
        public Nullable<double> ReferencePriceInSettlementCurrency { get; private set; }

        /// <summary>
        /// AccountNumber, Isin and Market only read ReportId, so they show what fields 1, 48 and
        /// 10717 put into the report key.
        /// </summary>
        public string AccountNumber
        {
            get { return ReportId.Account; }
        }

        public string Isin
        {
            get { return ReportId.Isin; }
        }

        public Market Market
        {
            get { return ReportId.Market; }
        }

        /// <summary>
        /// Amount and BlockAmount are only aliases of B110 and B120.
        /// </summary>
        public double? Amount
        {
            get { return B110; }
        }

        public double? BlockAmount
        {
            get { return B120; }
        }

        public SecurityType SecurityType { get; private set; }

        /// <summary>
        /// The B-prefixed balances have no case of their own in ParseSpecificField; they are set
        /// only by reflection when a 703 or 707 value matches a property name exactly. For example,
        /// 707 "BCSH" followed by 708 sets BCSH from the parsed 708 value.
        /// </summary>
        public Nullable<double> BCSH { get; private set; }

        public Nullable<double> BAUL { get; private set; }

        public Nullable<double> BCAV { get; private set; }

        public Nullable<double> BCLO { get; private set; }

        public Nullable<double> BALO { get; private set; }

        public Nullable<double> BCLB { get; private set; }

        public Nullable<double> BALB { get; private set; }

        public Nullable<double> BBFB { get; private set; }

        public Nullable<double> BBBO { get; private set; }

        public Nullable<double> BMXB { get; private set; }

        public Nullable<double> BMXO { get; private set; }

        public Nullable<double> BAAB { get; private set; }

        public Nullable<double> BMAB { get; private set; }

        public Nullable<double> BDSG { get; private set; }

        public Nullable<double> BDPT { get; private set; }

        public Nullable<double> BDPL { get; private set; }

        public Nullable<double> BDPU { get; private set; }

        public Nullable<double> BDPA { get; private set; }

        public Nullable<double> BSPA { get; private set; }

        public Nullable<double> BWVL { get; private set; }

        public Nullable<double> BDLS { get; private set; }

        public Nullable<double> BPPL { get; private set; }

        public Nullable<double> BFLO { get; private set; }

        public Nullable<double> BSVL { get; private set; }

        public Nullable<double> B110 { get; private set; }

        public Nullable<double> B120 { get; private set; }

        public Nullable<double> B210 { get; private set; }

        public Nullable<double> BBLK { get; private set; }

        public Nullable<double> BVAL { get; private set; }

        public Nullable<double> BSCZ { get; private set; }

        public Nullable<double> BVAQ { get; private set; }

        public Nullable<double> BSCQ { get; private set; }

        /// <summary>
        /// No ISIN means account money data rather than a security position.
        /// </summary>
        public bool IsFinancialData => string.IsNullOrEmpty(Isin);

        /// <summary>
        /// A security position with zero or missing amount, blocked amount and BBLK counts as
        /// removed; money reports are never treated so.
        /// </summary>
        public bool IsEmptyOrRemoved => !IsFinancialData && (Amount ?? 0) == 0 && (BlockAmount ?? 0) == 0 && (BBLK ?? 0) == 0;

        /// <summary>
        /// Created with the object, so the cases for fields 1, 48, 15, 120 and 10717 can assign its
        /// members without a null check.
        /// </summary>
        public PositionReportId ReportId { get; private set; } = new PositionReportId();

        public PositionReport() : base("AP")
        {
        }

        /// <summary>
        /// Returns false only from the default branch, so every listed code counts as consumed,
        /// including 704 and 708 values that find no property.
        /// </summary>
        protected override bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case 1:
                    ReportId.Account = value;
                    return true;

                case 48:
                    ReportId.Isin = value;
                    return true;

                // The quote currency fills the key currency only when none is set yet; field order
                // changes nothing because 120 overrides it.
                case 15:
                    QuoteCurrency = Currency.FromCurrencyString(value);
                    if (ReportId.Currency == null)
                    {
                        ReportId.Currency = QuoteCurrency;
                    }
                    return true;

                case 120:
                    SettlementCurrency = Currency.FromCurrencyString(value);
                    // The settlement currency always wins as the key currency over the quote
                    // currency.
                    ReportId.Currency = SettlementCurrency;
                    return true;

                case 10717:
                    ReportId.Market = new Market(value);
                    return true;

                case 55:
                    SymbolLongName = value;
                    return true;

                case 455:
                    SymbolShortName = value;
                    return true;

                case 167:
                    // Converts the text through the shared enumeration helper; what an unmatched
                    // string yields depends on that helper.
                    SecurityType = EnumerationType<SecurityType, SecurityType.SecurityTypeValue>.FromString(value);
                    return true;

                //--- nagłówek ---
                case 710:
                    PositionRequestId = new RequestId(value);
                    return true;

                case 721:
                    PositionMaintRaportId = value;
                    return true;

                case 727:
                    // Int32.Parse can throw on a bad value; the catch in Answer.Parse stops the
                    // exception from leaving Parse.
                    TotalNumberPositionReports = Int32.Parse(value);
                    return true;

                case 10718:
                    CurrencyExchFrom = Currency.FromCurrencyString(value);
                    return true;

                case 10719:
                    CurrencyExchTo = Currency.FromCurrencyString(value);
                    return true;

                case 10720:
                    // The exchange-rate pair 10718/10719 and this rate are stored separately and
                    // play no part in the report key.
                    CurrencyExchangeRate = FixValueParser.ParseDouble(value);
                    return true;

                case 10721:
                    ReferencePriceInQuoteCurrency = FixValueParser.ParseDouble(value);
                    return true;

                case 730:
                    ReferencePriceInSettlementCurrency = FixValueParser.ParseDouble(value);
                    return true;

                // Type/value pairs: 703 or 707 names a property, and the following 704 or 708 sets
                // it by reflection, so a type must come before its value.
                case 703:
                    _typeBankAmount = value;
                    return true;

                case 704:
                    // A value before any type, or with an unknown name, is ignored.
                    SetProperty(_typeBankAmount, value);
                    return true;

                case 707:
                    _typePositionAmount = value;
                    return true;

                case 708:
                    SetProperty(_typePositionAmount, value);
                    return true;

                default:
                    return false;
            }
        }


        /// <summary>
        /// Matches on SettlementCurrency, not ReportId.Currency. A report that carried only field
        /// 15 has a null SettlementCurrency, so it matches only a null currency. For example,
        /// account "ab12" checked with "AB12" and a null currency, where neither report has a 120
        /// field, gives true.
        /// </summary>
        internal bool HasAccountCurrency(string accountNumber, Currency currency)
        {
            if (string.IsNullOrWhiteSpace(AccountNumber) || string.IsNullOrWhiteSpace(accountNumber))
            {
                return false;
            }

            // The account compares case-insensitively here but exactly in the two methods below.
            if (!AccountNumber.Equals(accountNumber, StringComparison.OrdinalIgnoreCase))
                return false;

            // Currencies must both be null or both equal.
            if ((SettlementCurrency == null && currency != null)
                || (SettlementCurrency != null && currency == null)
                || (SettlementCurrency != null && currency != null && !SettlementCurrency.Equals(currency)))
                return false;

            return true;
        }

        /// <summary>
        /// True only for a security position of exactly this account. Parse never stores a blank
        /// value, so after parsing Isin is either unset or non-blank.
        /// </summary>
        internal bool IsReportSymbolForAccount(string accountNumber)
        {
            if (string.IsNullOrWhiteSpace(AccountNumber) || string.IsNullOrWhiteSpace(accountNumber))
            {
                return false;
            }

            if (string.IsNullOrWhiteSpace(Isin))
                return false;

            return AccountNumber == accountNumber;
        }

        /// <summary>
        /// The mirror of IsReportSymbolForAccount: true only for a money report (no ISIN) whose
        /// account matches exactly.
        /// </summary>
        public bool IsReportForAccount(string accountNumber)
        {
            if (string.IsNullOrWhiteSpace(AccountNumber) || string.IsNullOrWhiteSpace(accountNumber))
            {
                return false;
            }

            if (!string.IsNullOrWhiteSpace(Isin))
                return false;

            return AccountNumber == accountNumber;
        }


        /// <summary>
        /// Merges a newer report: only values it carries overwrite, so a missing field keeps the
        /// old value. Identity and currency fields are not copied.
        /// </summary>
        internal void Update(PositionReport positionReport)
        {
            // A null check, not a zero check, decides what is copied, so a zero in the newer
            // report overwrites the old value. For example, old BCSH 100 with no BCSH in the newer
            // report stays 100, while a newer BCSH of 0 sets it to 0. Symbol names, security type,
            // exchange rates, reference prices and header fields are not copied either.
            if (positionReport.BCSH != null)
            {
                BCSH = positionReport.BCSH;
            }
            if (positionReport.BAUL != null)
            {
                BAUL = positionReport.BAUL;
            }

            if (positionReport.BCAV != null)
            {
                BCAV = positionReport.BCAV;
            }

            if (positionReport.BCLO != null)
            {
                BCLO = positionReport.BCLO;
            }

            if (positionReport.BALO != null)
            {
                BALO = positionReport.BALO;
            }

            if (positionReport.BCLB != null)
            {
                BCLB = positionReport.BCLB;
            }

            if (positionReport.BALB != null)
            {
                BALB = positionReport.BALB;
            }

            if (positionReport.BBFB != null)
            {
                BBFB = positionReport.BBFB;
            }

            if (positionReport.BBBO != null)
            {
                BBBO = positionReport.BBBO;
            }

            if (positionReport.BMXB != null)
            {
                BMXB = positionReport.BMXB;
            }

            if (positionReport.BMXO != null)
            {
                BMXO = positionReport.BMXO;
            }

            if (positionReport.BAAB != null)
            {
                BAAB = positionReport.BAAB;
            }

            if (positionReport.BMAB != null)
            {
                BMAB = positionReport.BMAB;
            }

            if (positionReport.BDSG != null)
            {
                BDSG = positionReport.BDSG;
            }

            if (positionReport.BDPT != null)
            {
                BDPT = positionReport.BDPT;
            }

            if (positionReport.BDPL != null)
            {
                BDPL = positionReport.BDPL;
            }

            if (positionReport.BDPU != null)
            {
                BDPU = positionReport.BDPU;
            }

            if (positionReport.BDPA != null)
            {
                BDPA = positionReport.BDPA;
            }

            if (positionReport.BSPA != null)
            {
                BSPA = positionReport.BSPA;
            }

            if (positionReport.BWVL != null)
            {
                BWVL = positionReport.BWVL;
            }

            if (positionReport.BDLS != null)
            {
                BDLS = positionReport.BDLS;
            }

            if (positionReport.BPPL != null)
            {
                BPPL = positionReport.BPPL;
            }


            // B110 and B120 feed Amount and BlockAmount, so merging them can change
            // IsEmptyOrRemoved. For example, an old B110 of 5 replaced by 0, with B120 and BBLK
            // null or 0, makes the position count as removed.
            if (positionReport.B110 != null)
            {
                B110 = positionReport.B110;
            }

            if (positionReport.B120 != null)
            {
                B120 = positionReport.B120;
            }

            if (positionReport.B210 != null)
            {
                B210 = positionReport.B210;
            }

            if (positionReport.BBLK != null)
            {
                BBLK = positionReport.BBLK;
            }

            if (positionReport.BVAL != null)
            {
                BVAL = positionReport.BVAL;
            }

            if (positionReport.BSCZ != null)
            {
                BSCZ = positionReport.BSCZ;
            }

            if (positionReport.BFLO != null)
            {
                BFLO = positionReport.BFLO;
            }

            if (positionReport.BVAQ != null)
            {
                BVAQ = positionReport.BVAQ;
            }

            if (positionReport.BSCQ != null)
            {
                BSCQ = positionReport.BSCQ;
            }

            if (positionReport.BSVL != null)
            {
                BSVL = positionReport.BSVL;
            }
        }

        /// <summary>
        /// Also used in the error log written by Answer.Parse, so a money report shows only its
        /// account number.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrWhiteSpace(Isin))
            {
                return $"Numer: {AccountNumber}";
            }
            return $"Numer: {AccountNumber}, Isin: {Isin}";
        }

        /// <summary>
        /// Calls the processor without a null check, unlike NorsavanConfig and NorsavanAppAnswer,
        /// so MessageProcessor must be set before Process runs.
        /// </summary>
        internal override void Process()
        {
            MessageProcessor.OnPositionReport(this);
        }
    }
}

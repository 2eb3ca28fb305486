using System;
using System.Collections.Generic;
using System.Linq;
using EvroMex.MessagesReceived;
using Sitana.Framework;
using Welralin.CommonUi;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Core;
using Welralin.CommonUi.DataObjects;

namespace Welralin.FenveTec.DataObjects
{
    /// <summary>
    /// Keeps separate balances for PLN, EUR, USD and GBP.
    /// </summary>
    public class AccountSummaryForeign : AccountSummaryBase
    {
        /// <summary>
        /// Updates account summary values from <paramref name="report"/> object.
        /// </summary>
        internal override void UpdateAccountSummary(PositionReport report)
        {
            if (report == null)
            {
                throw new ArgumentNullException("report");
            }

            if (report.SettlementCurrency == null || !report.SettlementCurrency.IsValid)
            {
                return;
            }

            switch (report.SettlementCurrency.Value)
            {
                case Currency.ValueType.USD:
                    CurrencyValuesUsd.UpdateAccountSummary(report);
                    break;
                case Currency.ValueType.EUR:
                    CurrencyValuesEur.UpdateAccountSummary(report);
                    break;
                case Currency.ValueType.PLN:
                    CurrencyValuesPln.UpdateAccountSummary(report);
                    break;
                case Currency.ValueType.GBP:
                    CurrencyValuesGbp.UpdateAccountSummary(report);
                    break;
            }
        }

        /// <summary>
        /// Updates account summary values automatically in order given below.
        /// </summary>
        internal override void UpdateAccountSummary()
        {
            // Each currency is refreshed in this order.
            Currency.ValueType[] currencySequence = { Currency.ValueType.PLN, Currency.ValueType.EUR, Currency.ValueType.USD, Currency.ValueType.GBP };

            foreach (var currency in currencySequence)
            {
                var report = _tallelioClient.FindPositionReportFinancial(SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber, new Currency(currency));

                if (report == null)
                {
                    // An empty report has no valid currency, so the call below does nothing and
                    // the previous values for that currency are kept.
                    report = new PositionReport();
                }

                UpdateAccountSummary(report);
            }
        }

        /// <summary>
        /// Account summary values of selected currency. See <see cref="CurrencyValues"/>
        /// </summary>
        public CurrencyValues CurrencyValuesPln      {  get; }   =   new CurrencyValues();
        /// <summary>
        /// Account summary values of selected currency. See <see cref="CurrencyValues"/>
        /// </summary>
        public CurrencyValues CurrencyValuesEur      {  get; } =     new CurrencyValues();
        /// <summary>
        /// Account summary values of selected currency. See <see cref="CurrencyValues"/>
        /// </summary>
        public CurrencyValues CurrencyValuesUsd      {  get; } =     new CurrencyValues();
        /// <summary>
        /// Account summary values of selected currency. See <see cref="CurrencyValues"/>
        /// </summary>
        public CurrencyValues CurrencyValuesGbp      {  get; } =     new CurrencyValues();

        /// <summary>
        /// Class provides account summary information related to selected currency.
        /// </summary>
        public class CurrencyValues
        {
            /// <summary>
            /// Resources of the account.
            /// </summary>
            public readonly SharedFieldValue Resources = new SharedFieldValue(2);
            /// <summary>
            /// Cash value of account.
            /// </summary>
            public readonly SharedFieldValue Cash = new SharedFieldValue(2);
            /// <summary>
            /// Dues of the account.
            /// </summary>
            public readonly SharedFieldValue Dues = new SharedFieldValue(2);
            /// <summary>
            /// Blocked ammount of the account resources.
            /// </summary>
            public readonly SharedFieldValue Blocked = new SharedFieldValue(2);
            /// <summary>
            /// Cash value of the blocked resources.
            /// </summary>
            public readonly SharedFieldValue BlockedCash = new SharedFieldValue(2);
            /// <summary>
            /// Dues value of the blocked resources.
            /// </summary>
            public readonly SharedFieldValue BlockedDues = new SharedFieldValue(2);
            /// <summary>
            /// Values of the papers in the account.
            /// </summary>
            public readonly SharedFieldValue PapersValue = new SharedFieldValue(2);
            /// <summary>
            /// Total value of the account.
            /// </summary>
            public readonly SharedFieldValue TotalValue = new SharedFieldValue(2);

            /// <summary>
            /// Label of total account value in given currency.
            /// </summary>
            public readonly SharedString TotalValueLabel = new SharedString();

            /// <summary>
            /// Updates account summary information from <see cref="PositionReport"/> object.
            /// </summary>
            /// <param name="report">Information is refreshed with this <see cref="PositionReport"/> object</param>
            public void UpdateAccountSummary(PositionReport report)
            {
                // The label is built only once, from the first report's currency description.
                if (TotalValueLabel.Length == 0)
                {
                    TotalValueLabel.StringValue = AppDictionary.Instance[":AccountSummaryValueTotal"] + " " + report.SettlementCurrency.ValueDesc;
                }

                // A missing value is shown as 0.
                Resources.Set(report.BCAV.GetValueOrDefault());
                Cash.Set(report.BCSH.GetValueOrDefault());
                Dues.Set(report.BAUL.GetValueOrDefault());
                Blocked.Set(report.BFLO.GetValueOrDefault());
                BlockedCash.Set(report.BCLO.GetValueOrDefault());
                BlockedDues.Set(report.BALO.GetValueOrDefault());
                PapersValue.Set(report.BSVL.GetValueOrDefault());
                TotalValue.Set(report.BWVL.GetValueOrDefault());
            }
        }
    }
}

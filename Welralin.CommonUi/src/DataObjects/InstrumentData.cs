/*
 * Extends InstrumentDataBase with a list of transaction rows: one row is appended per record, the
 * list is rebuilt wholesale on synchronization and cleared on a new session. Each row holds
 * display strings for time, value, volume and LOP. The value column is coloured by the row's
 * change from the previous transaction. Reads and writes of the list go through _instrumentSynch.
 * When buy/sell is enabled, the constructor also links each offer level's volume to the
 * HasBuyOffer and HasSellOffer flags.
 */
using System;
using System.Globalization;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Filters;
using Sitana.Framework.Ui.Views.QuickData;
using ElteVex;
using ElteVex.Containers;
using ElteVex.DataOperations;
using ElteVex.Provider;
using Welralin.CommonUi;
using Welralin.CommonUi.Logic;
using Sitana.Framework.Ui.Core;
using Sitana.Framework;
using Sitana.Framework.Cs;

namespace Welralin.CommonUi.DataObjects
{
    /// <summary>
    /// Variant of InstrumentDataBase with transactions data.
    /// </summary>
    public sealed class InstrumentData : InstrumentDataBase
    {
        /// <summary>
        /// Transactions to display.
        /// </summary>
        public ItemsList<TransactionDataRow> Transactions
        {
            get
            {
                // The lock covers only reading or replacing the reference, not later use of the
                // returned list.
                lock( _instrumentSynch )
                {
                    return _transactions;
                }
            }
            set
            {
                lock( _instrumentSynch )
                {
                    _transactions = value;
                }
            }
        }

        /// <summary>
        /// Synchronization object.
        /// </summary>
        readonly object _instrumentSynch = new object();

        /// <summary>
        /// Transactions to display.
        /// </summary>
        ItemsList<TransactionDataRow> _transactions = new ItemsList<TransactionDataRow>();

        /// <summary>
        /// True if instrument has Lops.
        /// </summary>
        public readonly SharedValue<bool> HasLop = new SharedValue<bool>();

        /// <summary>
        /// Constructor.
        /// </summary>
        public InstrumentData()
        {
            // Init must run first: it creates the VolumeBuy and VolumeSell entries that
            // InternalInit subscribes to, which would otherwise still be null.
            Init();
            InternalInit();
        }

        /// <summary>
        /// Refresh instrument data.
        /// </summary>
        /// <param name="symbol">Symbol structure</param>
        /// <param name="properties">Symbol properties structure</param>
        /// <param name="refreshValues">True - force value refresh</param>
        protected override void RefreshInstrument(Symbol symbol, SymbolProperties properties, bool refreshValues)
        {
            base.RefreshInstrument(symbol, properties, refreshValues);

            // Only the value column is reformatted; the time, volume and LOP labels keep their
            // text.
            Transactions.ForEach((datarow) => datarow.UpdatePrecision(properties.Precision, properties.MaxPrecision));
        }

        void InternalInit()
        {
            if (Services.Get<AppBehavior>().EnableBuySell)
            {
                for (int i = 0; i < VolumeBuy.Length; ++i)
                {
                    // Copied into a local so each handler captures its own level; the loop
                    // variable is shared by all iterations.
                    int index = i;
                    // A level counts as having an offer exactly when its volume holds a value.
                    VolumeBuy[i].Value.ValueChanged += (s) => { HasBuyOffer[index].Value = s.HasValue; };
                }

                for (int i = 0; i < VolumeSell.Length; ++i)
                {
                    int index = i;
                    VolumeSell[i].Value.ValueChanged += (s) => { HasSellOffer[index].Value = s.HasValue; };
                }
            }

        }

        protected override void OnRecord(ref Record record)
        {
            base.OnRecord(ref record);

            HasLop.Value = record.Lop.HasValue;

            // Calculate change
            double change = 0;
            // The change is measured against the last row and stays 0 for the first row or for a
            // record without a value; e.g. last 101.5 and new 102 give 0.5 and the increase
            // colour.
            if( Transactions.Count > 0 )
            {
                if( record.Value.HasValue )
                {
                    change = record.Value.Value - Transactions[Transactions.Count - 1].TransactionValue;
                }
            }

            lock( _instrumentSynch )
            {
                // Precision falls back to 0 until symbol properties have arrived.
                _transactions.Add( new TransactionDataRow( Properties?.Precision ?? 0, Properties?.MaxPrecision ?? 0, record, change ) );
            }
        }

        protected override void OnSynchronization(Synchronization synchronization)
        {
            base.OnSynchronization(synchronization);

            // Raised only when the synchronization carries data; the list is rebuilt below either
            // way.
            if (synchronization.HasData)
            {
                HasTransactions.Value = true;
            }

            lock (_instrumentSynch)
            {
                _transactions.Clear();
            }

            // These are parallel lists indexed by times. values, volumes and lops may each be
            // null, but times must be present, and each list that is present must be at least as
            // long as times.
            var values = synchronization.Values;
            var volumes = synchronization.Volumes;
            var lops = synchronization.Lops;
            var times = synchronization.Times;
            HasLop.Value = (lops != null);

            // Starting from the first value makes the first row's change 0.
            double prevValue = 0;
            if (values != null && values.Count > 0)
            {
                prevValue = values[0];
            }

            for (int i = 0; i < times.Count; ++i)
            {
                double? value = values?[i];
                double? volume = volumes?[i];
                double? lop = lops?[i];
                DateTime? time = times[i];

                double change = value.HasValue ? (value.Value - prevValue) : 0;

                lock (_instrumentSynch)
                {
                    _transactions.Add(new TransactionDataRow(Properties?.Precision ?? 0, Properties?.MaxPrecision ?? 0, time, value, volume, lop, change));
                }

                // A row without a value resets the comparison base to 0, so the next row with a
                // value gets its full value as its change.
                prevValue = value.HasValue ? value.Value : 0;
            }
        }

        protected override void OnSessionChanged(DateTime date)
        {
            base.OnSessionChanged(date);

            // The Transactions property takes the same lock again inside, which Monitor allows
            // because it is re-entrant.
            lock (_instrumentSynch)
            {
                Transactions.Clear();
            }
        }

        /// <summary>
        /// Transactions data row.
        /// </summary>
        public class TransactionDataRow : QuickDataRow
        {
            /// <summary>
            /// Column positions in Labels and Colors.
            /// </summary>
            private const int TimeIndex = 0;
            private const int ValueIndex = 1;
            private const int VolumeIndex = 2;
            private const int LopIndex = 3;

            /// <summary>
            /// Shared by all rows and filled when the first row is constructed.
            /// </summary>
            static private CultureInfo _numericCulture;
            static private ColorWrapper _increaseColor;
            static private ColorWrapper _decreaseColor;
            static private ColorWrapper _normalColor;

            /// <summary>
            /// Transaction value to format.
            /// </summary>
            public readonly double TransactionValue;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="record">Exchange record.</param>
            /// <param name="change">Value change to transaction before</param>
            public TransactionDataRow(int minPrec, int maxPrec, Record record, double change)
                : this( minPrec, maxPrec, record.Time, record.Value, record.Volume, record.Lop, change)
            {
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="time">Transaction time.</param>
            /// <param name="value">Value to format.</param>
            /// <param name="volume">Volume to format.</param>
            /// <param name="change">Change since last transaction.</param>
            public TransactionDataRow(int minPrec, int maxPrec, DateTime? time, double? value, double? volume, double? lop, double change)
            {
                if (_increaseColor == null)
                {
                    _increaseColor = Singleton<ColorsManager>.Instance[ ":IncreaseTextColor"];
                    _decreaseColor = Singleton<ColorsManager>.Instance[ ":DecreaseTextColor"];
                    _normalColor = Singleton<ColorsManager>.Instance[ ":Text"];
                }

                if (_numericCulture == null)
                {
                    _numericCulture = new CultureInfo("en-US");
                    // en-US number format with a space as group separator, so "n0" turns 1234567
                    // into "1 234 567".
                    _numericCulture.NumberFormat.NumberGroupSeparator = " ";
                }

                // Four columns start with the normal colour and empty text; only the value
                // column's colour is changed below.
                Colors = new ColorWrapper[] { _normalColor, _normalColor, _normalColor, _normalColor };
				Labels = new string[] {"", "", "", ""};

                if (change > 0)
                {
                    Colors[1] = _increaseColor;
                }
                else if (change < 0)
                {
                    Colors[1] = _decreaseColor;
                }

                if (time.HasValue)
                {
                    // Two-digit hours, minutes and seconds, e.g. 09:05:07; the date part is
                    // dropped.
                    Labels[TimeIndex] = string.Format(@"{0:00}:{1:00}:{2:00}", time.Value.Hour, time.Value.Minute, time.Value.Second);
                }
                else
                {
                    Labels[TimeIndex] = string.Empty;
                }

                if (value.HasValue)
                {
                    Labels[ValueIndex] = NumberFormatter.FormatNumberWithSpaces( value.Value, minPrec, maxPrec );
                    TransactionValue = value.Value;
                }
                else
                {
                    Labels[ValueIndex] = string.Empty;
                    // 0.0 is stored when there is no value, and OnRecord compares the next record
                    // against it.
                    TransactionValue = 0.0;
                }

                if (volume.HasValue)
                {
                    Labels[VolumeIndex] = volume.Value.ToString(@"n0", _numericCulture);
                }
                else
                {
                    Labels[VolumeIndex] = string.Empty;
                }

                if (lop.HasValue)
                {
                    Labels[LopIndex] = lop.Value.ToString(@"n0", _numericCulture);
                }
                else
                {
                    Labels[LopIndex] = string.Empty;
                }
            }

            /// <summary>
            /// Recomputes the value text from the stored number, so a precision change needs no raw
            /// record.
            /// </summary>
            internal void UpdatePrecision(int minPrec, int maxPrec)
            {
                Labels[ValueIndex] = NumberFormatter.FormatNumberWithSpaces(TransactionValue, minPrec, maxPrec);
            }
        }
    }
}

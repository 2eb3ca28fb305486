/*
 * Receives market-data callbacks through IDataReceiver and maps them onto shared fields that UI
 * code binds to. These cover prices, volumes, daily limits, change, status and five levels of buy
 * and sell offers. Each explicit interface method forwards to a protected virtual method so
 * subclasses can extend handling. The expected order is: a subclass constructor calls Init to
 * create the offer arrays; symbol properties then set Properties and precision; current-state and
 * offer updates then fill the values. A new session date resets values and offers, and repeated
 * notifications for the same date are ignored.
 */
using System;
using Sitana.Framework.Cs;
using ElteVex;
using ElteVex.Containers;
using ElteVex.Interfaces;
using ElteVex.Provider;
using Welralin.CommonUi;
using ElteVex.DataOperations;
using Welralin.CommonUi.Logic;

namespace Welralin.CommonUi.DataObjects
{
    /// <summary>
    /// Instrument data produced from received market data.
    /// </summary>
    public class InstrumentDataBase : IDataReceiver
    {
        /// <summary>
        /// Fixed two decimals for turnover, also used as the precision of ChangePrc.
        /// </summary>
        private const int _turnoverPrecision = 2;
        /// <summary>
        /// Minimum number of decimals for VWAP.
        /// </summary>
        private const int _vwapPrecision = 2;
        /// <summary>
        /// Number of offer levels per side held in every per-level array.
        /// </summary>
        private const int _offersCount = 5;

        /// <summary>
        /// Symbol-defining properties.
        /// </summary>
        public SymbolProperties Properties { get; private set; }

        #region Public fields

        /// <summary>
        /// Current value.
        /// </summary>
        public readonly SharedFieldValue Value = new SharedFieldValue();

        /// <summary>
        /// Current volume.
        /// </summary>
        public readonly SharedFieldValue Volume = new SharedFieldValue();

        /// <summary>
        /// Volume of all transactions.
        /// </summary>
        public readonly SharedFieldValue VolumeAll = new SharedFieldValue();

        /// <summary>
        /// Number of transactions.
        /// </summary>
        public readonly SharedFieldValue TransactionCount = new SharedFieldValue();

        /// <summary>
        /// Volume Weighted Average Price.
        /// </summary>
        public readonly SharedFieldValue VWAP = new SharedFieldValue();

        /// <summary>
        /// Change in points.
        /// </summary>
        public readonly SharedFieldValue ChangePt = new SharedFieldValue();

        /// <summary>
        /// Change in percents.
        /// </summary>
        public readonly SharedFieldValue ChangePrc = new SharedFieldValue( _turnoverPrecision );

        /// <summary>
        /// Daily max.
        /// </summary>
        public readonly SharedFieldValue Max = new SharedFieldValue();

        /// <summary>
        /// Daily min.
        /// </summary>
        public readonly SharedFieldValue Min = new SharedFieldValue();

        /// <summary>
        /// Reference price.
        /// </summary>
        public readonly SharedFieldValue Reference = new SharedFieldValue();

        /// <summary>
        /// Current ticker.
        /// </summary>
        public readonly SharedString Ticker = new SharedString();

        /// <summary>
        /// Current isin.
        /// </summary>
        public readonly SharedString ISIN = new SharedString();

        /// <summary>
        /// Daily open.
        /// </summary>
        public readonly SharedFieldValue Open = new SharedFieldValue();

        /// <summary>
        /// Daily close.
        /// </summary>
        public readonly SharedFieldValue Close = new SharedFieldValue();

        /// <summary>
        /// Static max.
        /// </summary>
        public readonly SharedFieldValue Smax = new SharedFieldValue();
        /// <summary>
        /// Static min.
        /// </summary>
        public readonly SharedFieldValue Smin = new SharedFieldValue();

        /// <summary>
        /// Dynamic max.
        /// </summary>
        public readonly SharedFieldValue Dmax = new SharedFieldValue();

        /// <summary>
        /// Dynamic min.
        /// </summary>
        public readonly SharedFieldValue Dmin = new SharedFieldValue();

        /// <summary>
        /// Settlement.
        /// </summary>
        public readonly SharedFieldValue Settlement = new SharedFieldValue();

        /// <summary>
        /// Turnover.
        /// </summary>
        public readonly SharedFieldValue Turnover = new SharedFieldValue();

        /// <summary>
        /// LOP.
        /// </summary>
        public readonly SharedFieldValue Lop = new SharedFieldValue();

        /// <summary>
        /// Instrument status.
        /// </summary>
        public readonly SharedString Status = new SharedString();

        /// <summary>
        /// Category name
        /// </summary>
        public readonly SharedString Category = new SharedString();

        /// <summary>
        /// Market name.
        /// </summary>
        public readonly SharedString Market = new SharedString();

        /// <summary>
        /// Offers.
        /// </summary>
        public readonly SharedFieldValue[] CountBuy = new SharedFieldValue[_offersCount];
        /// <summary>
        /// Per-level arrays, index 0 being the first offers line; their elements stay null until
        /// Init runs.
        /// </summary>
        public readonly SharedFieldValue[] CountSell = new SharedFieldValue[_offersCount];

        public readonly SharedFieldValue[] VolumeBuy = new SharedFieldValue[_offersCount];
        public readonly SharedFieldValue[] VolumeSell = new SharedFieldValue[_offersCount];

        public readonly SharedFieldValue[] ValueBuy = new SharedFieldValue[_offersCount];
        public readonly SharedFieldValue[] ValueSell = new SharedFieldValue[_offersCount];

        public readonly SharedFieldValue[] MeanValueBuy = new SharedFieldValue[_offersCount];
        public readonly SharedFieldValue[] MeanValueSell = new SharedFieldValue[_offersCount];

        /// <summary>
        /// Running totals over levels 0 through i, computed in OnOffersLine.
        /// </summary>
        public readonly SharedFieldValue[] SumVolumeBuy = new SharedFieldValue[_offersCount];
        public readonly SharedFieldValue[] SumVolumeSell = new SharedFieldValue[_offersCount];

        /// <summary>
        /// Currency.
        /// </summary>
        public readonly SharedString Currency = new SharedString();

        /// <summary>
        /// Unit.
        /// </summary>
        public readonly SharedString Unit = new SharedString();

        /// <summary>
        /// Time.
        /// </summary>
        public readonly SharedTimeValue Time = new SharedTimeValue();

        /// <summary>
        /// True if transactions data is available.
        /// </summary>
        public SharedValue<bool> HasTransactions = new SharedValue<bool>();

        /// <summary>
        /// True if instrument can be traded.
        /// </summary>
        public readonly SharedValue<bool> CanTrade = new SharedValue<bool>();

        /// <summary>
        /// True if buy offer exists at given level.
        /// </summary>
        public readonly SharedValue<bool>[] HasBuyOffer = new SharedValue<bool>[_offersCount];

        /// <summary>
        /// True if sell offer exists at given level.
        /// </summary>
        public readonly SharedValue<bool>[] HasSellOffer = new SharedValue<bool>[_offersCount];
        #endregion

        /// <summary>
        /// Date of last data processed by instrument.
        /// </summary>
        DateTime _lastDate = DateTime.MinValue;

        /// <summary>
        /// Constructor.
        /// </summary>
        public InstrumentDataBase()
        {
            // Only the offer flags are created here; the other per-level arrays depend on Init.
            for (int i = 0; i < _offersCount; ++i)
            {
                HasBuyOffer[i] = new SharedValue<bool>();
                HasSellOffer[i] = new SharedValue<bool>();
            }
        }

        #region Protected methods

        /// <summary>
        /// Refresh Instrument data.
        /// </summary>
        /// <param name="symbol">Symbol structure</param>
        /// <param name="properties">Symbol properties structure</param>
        /// <param name="refreshValues">True - force value refresh</param>
        protected virtual void RefreshInstrument(Symbol symbol, SymbolProperties properties, bool refreshValues)
        {
            // Kept for OnCurrentState and for subclasses, which read precision and category from
            // it.
            Properties = properties;

            Currency.StringValue = properties.Currency.ValueDesc;
            Unit.StringValue = UnitHelper.GetUnit( properties );

            CanTrade.Value = SymbolsTools.IsTransactionAsset( symbol, properties );

            Market.StringValue = symbol.Market.ShortName;
            ISIN.StringValue = symbol.Isin;
            Ticker.StringValue = symbol.LongName;
            Category.StringValue = UnitHelper.GetCategory( properties );

            // Price-like fields take both the symbol's precision and its maximum precision.
            Value.UpdatePrecission(properties.Precision, properties.MaxPrecision, refreshValues);
            ChangePt.UpdatePrecission(properties.Precision, properties.MaxPrecision, refreshValues);
            Max.UpdatePrecission(properties.Precision, properties.MaxPrecision, refreshValues);
            Min.UpdatePrecission(properties.Precision, properties.MaxPrecision, refreshValues);
            Reference.UpdatePrecission(properties.Precision, properties.MaxPrecision, refreshValues);
            // VWAP gets at least two decimals: precision 0 gives 2, while precision 4 stays 4.
            if (properties.Precision < _vwapPrecision)
            {
                VWAP.UpdatePrecission(_vwapPrecision, refreshValues);
            }
            else
            {
                VWAP.UpdatePrecission(properties.Precision, refreshValues);
            }
            Open.UpdatePrecission(properties.Precision, properties.MaxPrecision, refreshValues);
            Close.UpdatePrecission(properties.Precision, properties.MaxPrecision, refreshValues);
            Smax.UpdatePrecission(properties.Precision, properties.MaxPrecision, refreshValues);
            Smin.UpdatePrecission(properties.Precision, properties.MaxPrecision, refreshValues);
            Dmax.UpdatePrecission(properties.Precision, properties.MaxPrecision, refreshValues);
            Dmin.UpdatePrecission(properties.Precision, properties.MaxPrecision, refreshValues);
            // Turnover always uses two decimals, whatever the symbol.
            Turnover.UpdatePrecission(_turnoverPrecision, refreshValues);
            Settlement.UpdatePrecission(properties.Precision, properties.MaxPrecision, refreshValues);
            for( int i = 0; i < _offersCount; ++i)
            {
                ValueBuy[i].UpdatePrecission(properties.Precision, properties.MaxPrecision, refreshValues);
                ValueSell[i].UpdatePrecission(properties.Precision, properties.MaxPrecision, refreshValues);

                // Mean prices use only the symbol's precision, without the maximum.
                MeanValueBuy[i].UpdatePrecission(properties.Precision, refreshValues);
                MeanValueSell[i].UpdatePrecission(properties.Precision, refreshValues);
            }
        }

        /// <summary>
        /// Initialize values.
        /// </summary>
        protected virtual void Init()
        {
            // Virtual and not called by the base constructor; a derived constructor must call it
            // before any offer or precision update touches the arrays.
            for (int i = 0; i < _offersCount; ++i)
            {
                CountBuy[i] = new SharedFieldValue();
                CountSell[i] = new SharedFieldValue();
                VolumeBuy[i] = new SharedFieldValue();
                VolumeSell[i] = new SharedFieldValue();
                ValueBuy[i] = new SharedFieldValue();
                ValueSell[i] = new SharedFieldValue();
                SumVolumeBuy[i] = new SharedFieldValue();
                SumVolumeSell[i] = new SharedFieldValue();
                MeanValueBuy[i] = new SharedFieldValue();
                MeanValueSell[i] = new SharedFieldValue();
            }
        }

        /// <summary>
        /// Clears price, volume and count at every level; sums and means are left as they are.
        /// </summary>
        protected virtual void ClearOffers()
        {
            for (int i = 0; i < ValueSell.Length; ++i)
            {
                ValueSell[i].Clear();
                ValueBuy[i].Clear();

                VolumeSell[i].Clear();
                VolumeBuy[i].Clear();

                CountSell[i].Clear();
                CountBuy[i].Clear();
            }
        }

        /// <summary>
        /// Record received.
        /// </summary>
        /// <param name="record">Record received</param>
        protected virtual void OnRecord(ref Record record)
        {
            // Any record means the instrument has transactions.
            HasTransactions.Value = true;
        }

        /// <summary>
        /// Synchronization received.
        /// </summary>
        /// <param name="synchronization">Synchronization container</param>
        protected virtual void OnSynchronization(Synchronization synchronization)
        {
        }

        protected virtual void OnLastTransaction( LatestTransactions.LastTransaction[] transactions )
        {
            // An empty array leaves the flag as it was.
            if( transactions.Length != 0 )
            {
                HasTransactions.Value = true;
            }
        }

        protected virtual void OnOffersLine( ref OffersLines offers )
        {
            var offersLines = offers.OffersLine;
            // At most five lines are used; levels beyond the received count are emptied after the
            // loop.
            int count = Math.Min(_offersCount, offersLines.Count);

            // A single scratch value is reset or set before each Set call and reused for every
            // field.
            var value = new FieldValue();

            double sumVolume = 0;
            double volume = 0;

            double sumValue = 0;
            double value2 = 0;

            double sellSumV = 0;
            double buySumV = 0;

            // Once a level has zero sell quantity, this flag stays true, and that level and all
            // deeper ones get empty sell volume, total, count and mean. The buy side does the same
            // with negativeVolumeReached, which is likewise set by a zero buy quantity.
            bool zeroVolumeReached = false;
            bool negativeVolumeReached = false;

            for (int i = 0; i < count; ++i)
            {
                var offer = offersLines[i];

                // sell volume
                if ((offer.QSell == 0) || zeroVolumeReached)
                {
                    value.Reset();
                    zeroVolumeReached = true;
                }
                else
                {
                    value.SetValue(offer.QSell);

                    // A negative quantity is shown but not added to the running total.
                    if (offer.QSell > 0)
                    {
                        sumVolume += offer.QSell;
                    }
                }

                VolumeSell[i].Set(value);

                if ((sumVolume > 0) && (!zeroVolumeReached))
                {
                    value.SetValue(sumVolume);
                }
                else
                {
                    value.Reset();
                }

                SumVolumeSell[i].Set(value);

                if ((offer.NSell == 0) || zeroVolumeReached)
                {
                    value.Reset();
                }
                else
                {
                    value.SetValue(offer.NSell);
                }

                CountSell[i].Set(value);

                // buy volume
                if ((offer.QBuy == 0) || negativeVolumeReached)
                {
                    value.Reset();
                    negativeVolumeReached = true;
                }
                else
                {
                    value.SetValue(offer.QBuy);

                    if (offer.QBuy > 0)
                    {
                        volume += offer.QBuy;
                    }
                }

                VolumeBuy[i].Set(value);

                if ((volume > 0) && (!negativeVolumeReached))
                {
                    value.SetValue(volume);
                }
                else
                {
                    value.Reset();
                }

                SumVolumeBuy[i].Set(value);

                if ((offer.NBuy == 0) || negativeVolumeReached)
                {
                    value.Reset();
                }
                else
                {
                    value.SetValue(offer.NBuy);
                }

                CountBuy[i].Set(value);

                // value
                if (offer.Sell == 0)
                {
                    value.Reset();
                }
                else
                {
                    value.SetValue(offer.Sell);

                    if (offer.Sell > 0)
                    {
                        // Running volume-weighted sums: Sell 100 with QSell 10, then Sell 101 with
                        // QSell 30, give (1000 + 3030) / 40 = 100.75 as the mean at level 1.
                        sumValue += offer.Sell * offer.QSell;
                        value2 += offer.QSell;
                    }
                }

                ValueSell[i].Set(value);

                // The mean is emptied from the first zero-volume level onward, even though the
                // sums keep accumulating.
                if ((value2 > 0) && (sumValue > 0) && (!zeroVolumeReached))
                {
                    value.SetValue(sumValue / value2);
                }
                else
                {
                    value.Reset();
                }

                MeanValueSell[i].Set(value);

                if (offer.Buy == 0)
                {
                    value.Reset();
                }
                else
                {
                    value.SetValue(offer.Buy);

                    if (offer.Buy > 0)
                    {
                        // sellSumV accumulates Buy × QBuy and buySumV accumulates QBuy, so their
                        // ratio is the buy-side weighted mean price.
                        sellSumV += offer.Buy * offer.QBuy;
                        buySumV += offer.QBuy;
                    }
                }

                ValueBuy[i].Set(value);

                if ((buySumV > 0) && (sellSumV > 0) && (!negativeVolumeReached))
                {
                    value.SetValue(sellSumV / buySumV);
                }
                else
                {
                    value.Reset();
                }

                MeanValueBuy[i].Set(value);
            }

            // Levels from count up to five are emptied, e.g. three lines leave levels 3 and 4
            // empty.
            value.Reset();
            for (int i = count; i < _offersCount; ++i)
            {
                CountSell[i].Set(value);
                CountBuy[i].Set(value);
                VolumeSell[i].Set(value);
                VolumeBuy[i].Set(value);
                ValueSell[i].Set(value);
                ValueBuy[i].Set(value);
                SumVolumeSell[i].Set(value);
                SumVolumeBuy[i].Set(value);
                MeanValueSell[i].Set(value);
                MeanValueBuy[i].Set(value);
            }
        }

        /// <summary>
        /// Called when new session has started.
        /// </summary>
        /// <param name="date">New session date.</param>
        protected virtual void OnSessionChanged(DateTime date)
        {
            // Fields such as Volume, the daily min and max, open and close are not reset here.
            HasTransactions.Value = false;
            var value = new FieldValue();
            Value.Set(value);
            ChangePrc.Set(value);
            ChangePt.Set(value);
            Turnover.Set(value);
            VWAP.Set(value);
            Time.Clear();

            for (int i = 0; i < _offersCount; ++i)
            {
                CountSell[i].Set(value);
                CountBuy[i].Set(value);

                VolumeSell[i].Set(value);
                VolumeBuy[i].Set(value);

                ValueSell[i].Set(value);
                ValueBuy[i].Set(value);
            }

            // The virtual ClearOffers runs last, so an override can clear further fields on a
            // session change.
            ClearOffers();
        }
        #endregion

        #region IDataReceived implementation

        /// <summary>
        /// Called when Record has been received.
        /// </summary>
        /// <param name="record">Record to process</param>
        void IDataReceiver.OnRecord(ref Record record)
        {
            // Explicit interface members forward to the protected virtual methods, which are the
            // points subclasses override.
            OnRecord( ref record );
        }

        /// <summary>
        /// Called when current state was received.
        /// </summary>
        /// <param name="currentState">Current state package.</param>
        void IDataReceiver.OnCurrentState(ref CurrentState currentState)
        {
            // With TkoPriority set, value and volume come from GetTko and GetTwo instead of the
            // plain fields, and the flag is passed on to Set.
            bool tko = currentState.TkoPriority;
            var value = tko ? currentState.GetTko(false) : currentState.Value;
            var volume = tko ? currentState.GetTwo(false) : currentState.Volume;

            Value.Set(value, tko);
            Volume.Set(volume, tko);

            VolumeAll.Set(currentState.TotalVolume);
            TransactionCount.Set(currentState.TransactionCount);

            // Reads Properties.Category directly, so symbol properties must have arrived through
            // OnSymbolProperties before the first current state.
            CalculatingHelper.CalculateVWAP(currentState, Properties.Category.Value, Properties?.Multiplier ?? 0, VWAP);

            Min.Set(currentState.DailyMin);
            Max.Set(currentState.DailyMax);
            Open.Set(currentState.DailyOpen);
            Close.Set(currentState.DailyClose);
            Smax.Set(currentState.LimitMax);
            Smin.Set(currentState.LimitMin);
            Dmax.Set(currentState.DynamicMax);
            Dmin.Set(currentState.DynamicMin);
            Turnover.Set(currentState.TurnOver);
            Lop.Set(currentState.Lop);
            Settlement.Set(currentState.Settlement);

            // Empty text when the state carries no status.
            Status.StringValue = currentState.Status.HasValue ? NomStringsHelper.StatusName(currentState.Status.Value) : string.Empty;
            Time.Set(currentState.DateTime);

            var value2 = new FieldValue();
			var reference = currentState.Reference;
			Reference.Set(reference);

			// Without a value or a reference, both change fields are emptied.
			if( !value.HasValue || !reference.HasValue )
			{
				value2.Reset();
				ChangePt.Set( value2 );
				ChangePrc.Set( value2 );
				return;
			}

			// The changes are recomputed only when the value or the reference changed; otherwise
			// the previous change fields stay.
			if( value.IsChanged || reference.IsChanged )
			{
				// Example: value 105 and reference 100 give ChangePt 5 and ChangePrc 5.
				double diff = value.Value - reference.Value;

				value2.SetValue(diff);

				ChangePt.Set(value2);

				// A zero reference skips the division.
				if(reference.Value != 0)
				{
					value2.SetValue(diff / reference.Value * 100);
					ChangePrc.Set(value2);
				}
				else
				{
					value2.SetValue(0);
					ChangePrc.Set(0);
				}
			}
        }

        void IDataReceiver.OnOffersLine(ref OffersLines offers)
        {
            OnOffersLine(ref offers);
        }

        void IDataReceiver.OnSynchroniaztion(Synchronization synchronization)
        {
            OnSynchronization(synchronization);
        }

        void IDataReceiver.OnSynchronizationStep(int step)
        {
        }

        void IDataReceiver.OnSessionChanged(DateTime date)
        {
            // Only a date different from the last handled one starts a new session; the first call
            // always does unless its date is DateTime.MinValue.
            if (date != _lastDate)
            {
                OnSessionChanged(date);
                // Stored only after the session handlers have run.
                _lastDate = date;
            }
        }

        void IDataReceiver.OnLastTransaction(LatestTransactions.LastTransaction[] transactions)
        {
            OnLastTransaction(transactions);
        }

        void IDataReceiver.OnHistory(History history)
        {
        }

        void IDataReceiver.OnDataOperations(DataOperations historyOperations)
        {
        }

        void IDataReceiver.OnSymbolProperties(Symbol symbolData, SymbolProperties symbolProperties)
        {
            // Always passes true as refreshValues when symbol properties arrive.
            RefreshInstrument(symbolData, symbolProperties, true);
        }
        #endregion
    }
}

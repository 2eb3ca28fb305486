/*
 * Collects one symbol's current value, reference price, five offer levels and properties from
 * three IDataReceiver callbacks. It copies them into SharedFieldValue fields for display and into
 * raw arrays used to prefill new orders. Each callback updates its own data, then passes its own
 * received flag and the combined flags of the other two to CallSymbolDataReceivedOnCollectedData.
 * That method raises OnAllDataReceived a single time, when the last missing piece arrives.
 * ClearReceiverState resets the flags so the event can fire again, while ClearReceiverData wipes
 * the stored values.
 */
using System;
using ElteVex.Interfaces;
using ElteVex.Containers;
using ElteVex.Provider;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using Welralin.CommonUi;
using ElteVex;
using ElteVex.DataOperations;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Views;
using ElteVex.Enums;
using ElteVex.EnumTools;

namespace Welralin.FenveTec.Logic
{
    public class NewCommisionDataReceiver : IDataReceiver
    {
        /// <summary>
        /// Last reference price from OnCurrentState, or null when the update had none;
        /// GetInitialLimit uses it as its final fallback.
        /// </summary>
        private double? _reference;
        private double? _currentValue;
        public SharedFieldValue Value = new SharedFieldValue();
        public SharedFieldValue ChangePt = new SharedFieldValue();
        public SharedFieldValue ChangePrc = new SharedFieldValue(2);
        public SharedFieldValue BuyValue = new SharedFieldValue(2);
        public SharedFieldValue SellValue = new SharedFieldValue(2);
        public SharedFieldValue BuyVolume = new SharedFieldValue();
        public SharedFieldValue SellVolume = new SharedFieldValue();
        public SharedString Unit = new SharedString();

        /// <summary>
        /// Index is the offer level (0 to 4); 0.0 marks an empty level. Only level 0 is mirrored
        /// into the shared display fields.
        /// </summary>
        private readonly double[] _buyValue = new double[5];
        private readonly double[] _sellValue = new double[5];
        private readonly double[] _buyVolume = new double[5];
        private readonly double[] _sellVolume = new double[5];
        /// <summary>
        /// Set by InitSymbolProperties and cleared to null by ClearReceiverData.
        /// </summary>
        private SymbolProperties _requestedProperties;

        /// <summary>
        /// Fires once after value, offers and properties have all arrived since the last
        /// ClearReceiverState.
        /// </summary>
        public event EmptyArgsVoidDelegate OnAllDataReceived;
        public event EmptyArgsVoidDelegate OnNonTransactionAsset;

        public bool SymbolValueReceived { get; private set; }
        public bool SymbolOffersReceived { get; private set; }
        public bool SymbolPropertiesReceived { get; private set; }

        public bool AllDataReceived => SymbolValueReceived && SymbolOffersReceived && SymbolPropertiesReceived;

        public double? CurrentReference => _reference;
        public double? CurrentValue => _currentValue;
        /// <summary>
        /// These return the live arrays rather than copies, so later offer updates are visible to
        /// callers holding them.
        /// </summary>
        public double[] CurrentBuyValue => _buyValue;
        public double[] CurrentBuyVolume => _buyVolume;
        public double[] CurrentSellValue => _sellValue;
        public double[] CurrentSellVolume => _sellVolume;
        public SymbolProperties RequestedProperties => _requestedProperties;

        /// <summary>
        /// Resets only the flags; the values stay, and the next complete set of callbacks raises
        /// OnAllDataReceived again.
        /// </summary>
        public void ClearReceiverState()
        {
            SymbolValueReceived = false;
            SymbolOffersReceived = false;
            SymbolPropertiesReceived = false;
        }

        public void ClearReceiverData()
        {
            Value.Set(default(FieldValue));
            ChangePt.Set(default(FieldValue));
            ChangePrc.Set(default(FieldValue));
            BuyValue.Set(default(FieldValue));
            SellValue.Set(default(FieldValue));
            BuyVolume.Set(default(FieldValue));
            SellVolume.Set(default(FieldValue));
            _requestedProperties = null;
            _currentValue = null;
            _reference = null;
            Array.Clear(_sellValue, 0, _sellValue.Length);
            Array.Clear(_buyValue, 0, _buyValue.Length);
            Array.Clear(_sellVolume, 0, _sellVolume.Length);
            Array.Clear(_buyVolume, 0, _buyVolume.Length);
        }

        /// <summary>
        /// A buy order reads the sell side at the given level, and a sell order reads the buy side.
        /// The price is truncated to int, and -100 and -20 select Market and
        /// MarketWithLeftOverAsLimit; any other value, including 0.0 for an empty level, gives
        /// Limit. offer must be 0 to 4.
        /// </summary>
        public OrderType GetInitialOrderType(OrderSide side, int offer)
        {
            int value = (int)(side.Value == OrderSide.SideValue.Buy ? _sellValue[offer] : _buyValue[offer]);

            switch (value)
            {
                case -100:
                    return OrderType.ValueType.Market;
                case -20:
                    return OrderType.ValueType.MarketWithLeftOverAsLimit;
                default:
                    return OrderType.ValueType.Limit;
            }
        }

        public double GetInitialLimit(OrderSide side, int offer)
        {
            // Uses the opposite-side price; if it is not positive, falls back to the current
            // value, then to the reference, then to 0. Example: a buy with _sellValue[0] = 0,
            // CurrentValue null and reference 12.5 returns 12.5.
            double limit = side.Value == OrderSide.SideValue.Buy ? _sellValue[offer] : _buyValue[offer];
            if (limit <= 0.0)
            {
                limit = CurrentValue ?? 0.0;
                if (limit <= 0.0)
                    limit = CurrentReference ?? 0.0;
            }
            return limit;
        }

        /// <summary>
        /// properties must not be null. Only the price fields take the symbol's precision;
        /// ChangePrc and the volume fields keep their constructed precision.
        /// </summary>
        public void InitSymbolProperties(SymbolProperties properties)
        {
            _requestedProperties = properties;

            Unit.StringValue = UnitHelper.GetUnit(_requestedProperties);

            SellValue.UpdatePrecission(_requestedProperties.Precision, _requestedProperties.MaxPrecision);
            BuyValue.UpdatePrecission(_requestedProperties.Precision, _requestedProperties.MaxPrecision);
            Value.UpdatePrecission(_requestedProperties.Precision, _requestedProperties.MaxPrecision);
            ChangePt.UpdatePrecission(_requestedProperties.Precision, _requestedProperties.MaxPrecision);
        }

        void IDataReceiver.OnCurrentState(ref CurrentState currentState)
        {
            // Cleared first so that a field missing from this update leaves null rather than a
            // stale number.
            _reference = null;
            _currentValue = null;
            var currentValue = currentState.Value;
            var reference = currentState.Reference;
            CurrentState.FieldValue<double> tkoValue = currentState.GetTko(false);
            // A tko value takes precedence over the current value for display, and Value.Set is
            // told whether the tko value was the one used.
            var transactionValue = tkoValue.HasValue ? tkoValue : currentValue;

            Value.Set(transactionValue, tkoValue.HasValue);

            FieldValue changeValue = default(FieldValue);
            // The change fields are reset when either input is missing. They are recomputed only
            // when an input is marked changed; otherwise they keep their previous values. Example:
            // a value of 105 against a reference of 100 gives ChangePt 5 and ChangePrc 5.0.
            if (!transactionValue.HasValue || !reference.HasValue)
            {
                changeValue.Reset();
                ChangePt.Set(changeValue);
                ChangePrc.Set(changeValue);
            }
            else if (transactionValue.IsChanged || reference.IsChanged)
            {
                double change = transactionValue.Value - reference.Value;
                changeValue.SetValue(change, true);
                ChangePt.Set(changeValue);
                changeValue.SetValue((change/reference.Value)*100.0, true);
                ChangePrc.Set(changeValue);
            }

            if (currentState.Reference.HasValue)
            {
                _reference = currentState.Reference.Value;
            }

            // Stores the plain current value, not the tko value, so the GetInitialLimit fallback
            // ignores tko.
            if (currentValue.HasValue)
            {
                _currentValue = currentValue.Value;
            }

            CallSymbolDataReceivedOnCollectedData(SymbolValueReceived, SymbolOffersReceived && SymbolPropertiesReceived, () => SymbolValueReceived = true);
         }

        void IDataReceiver.OnOffersLine(ref OffersLines offersLines)
        {
            for (int i = 0; i < offersLines.OffersLine.Count; ++i)
            {
                // Levels are indexed by list position, so the list must hold at most five entries
                // to fit the arrays.
                var item = offersLines.OffersLine[i];
                // A zero price on one side clears that level's stored value; only level 0 also
                // resets the displayed fields.
                if (item.Sell != 0)
                {
                    _sellValue[i] = item.Sell;
                    _sellVolume[i] = item.QSell;
                    if (i == 0)
                    {
                        FieldValue fieldValue = default(FieldValue);
                        fieldValue.SetValue(item.Sell, true);
                        SellValue.Set(fieldValue);
                        fieldValue.SetValue(item.QSell, true);
                        SellVolume.Set(fieldValue);
                    }
                }
                else
                {
                    _sellValue[i] = 0.0;
                    _sellVolume[i] = 0.0;
                    if (i == 0)
                    {
                        SellValue.Set(default(FieldValue));
                        SellVolume.Set(default(FieldValue));
                    }
                }
                if (item.Buy != 0)
                {
                    _buyValue[i] = item.Buy;
                    _buyVolume[i] = item.QBuy;
                    if (i == 0)
                    {
                        FieldValue fieldValue = default(FieldValue);
                        fieldValue.SetValue(item.Buy, true);
                        BuyValue.Set(fieldValue);
                        fieldValue.SetValue(item.QBuy, true);
                        BuyVolume.Set(fieldValue);
                    }
                }
                else
                {
                    _buyValue[i] = 0.0;
                    _buyVolume[i] = 0.0;
                    if (i == 0)
                    {
                        BuyValue.Set(default(FieldValue));
                        BuyVolume.Set(default(FieldValue));
                    }
                }
            }
            // Zeroes the levels beyond the received list, so that a shorter update leaves no stale
            // deeper levels.
            for (int i = offersLines.OffersLine.Count; i < 5; ++i)
            {
                _buyValue[i] = 0.0;
                _sellValue[i] = 0.0;
                _buyVolume[i] = 0.0;
                _sellVolume[i] = 0.0;
            }

            CallSymbolDataReceivedOnCollectedData(SymbolOffersReceived, SymbolValueReceived && SymbolPropertiesReceived, () => SymbolOffersReceived = true);
        }

        void IDataReceiver.OnSymbolProperties(Symbol symbolData, SymbolProperties symbolProperties)
        {
            // The event is only a notice: properties are still applied and counted as received.
            if (!symbolData.IsTransactionAsset(symbolProperties))
            {
                OnNonTransactionAsset?.Invoke();
            }

            InitSymbolProperties(symbolProperties);

            CallSymbolDataReceivedOnCollectedData(SymbolPropertiesReceived, SymbolOffersReceived && SymbolValueReceived, () => SymbolPropertiesReceived = true);
        }



        /// <summary>
        /// The non-short-circuit &amp; gives the same result as &amp;&amp; here. Because
        /// activateCurrentState runs after the event, AllDataReceived is still false inside
        /// OnAllDataReceived handlers, and a repeated callback for an already-received piece never
        /// re-fires the event.
        /// </summary>
        private void CallSymbolDataReceivedOnCollectedData(bool currentProcessState, bool otherProcessState, Action activateCurrentState)
        {
            if (!currentProcessState & otherProcessState)
            {
                OnAllDataReceived?.Invoke();
            }

            activateCurrentState();
        }


        /// <summary>
        /// The remaining callbacks are deliberately empty; this receiver only needs value, offers
        /// and properties.
        /// </summary>
        void IDataReceiver.OnRecord(ref Record newObject)
        {
        }

        void IDataReceiver.OnSynchroniaztion(Synchronization newObject)
        {
        }

        void IDataReceiver.OnSynchronizationStep(int step)
        {
        }

        void IDataReceiver.OnSessionChanged(DateTime copyDate)
        {
        }

        void IDataReceiver.OnLastTransaction(LatestTransactions.LastTransaction[] transaction)
        {
        }

        void IDataReceiver.OnHistory(History history)
        {
        }

        void IDataReceiver.OnDataOperations(DataOperations historyOperations)
        {
        }
    }
}

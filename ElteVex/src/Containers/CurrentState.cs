/*
 * Holds one instrument's latest quote as a mutable struct of per-field slots, each recording a
 * value, whether it was filled and whether it changed since the last clear. Data comes in through
 * SetValue, SetDateTime and SetStatus, which raise the changed flag. Readers take slots through
 * the properties and GetTko/GetTwo. ClearChangeAfterSend then drops only the changed flags, while
 * ResetAllSeries empties everything. The TKO priority flag decides which parallel pair is visible:
 * Value and Volume, or Tko and Two. Being a struct, a copy held by a caller is detached from the
 * stored state.
 */
using System;
using ElteVex.Enums;
using ElteVex.Interfaces;

namespace ElteVex.Containers
{
    public struct CurrentState : IDataContainer
    {
        /// <summary>
        /// Aliases share the numeric value of the field they name, so
        /// SetValue(CurrentStateField.Open, ...) lands in the DailyOpen case and writes _dailyOpen;
        /// only the eighteen values from Value to Settlement reach a slot.
        /// </summary>
        public enum CurrentStateField
        {
            Value,
            Tko,
            Volume,
            Two,
            TotalVolume,
            TransactionCount,
            Turnover,
            Lop,
            DailyOpen,
            DailyClose,
            Reference,
            DailyMax,
            DailyMin,
            LimitMin,
            LimitMax,
            DynamicMax,
            DynamicMin,
            Settlement,
            // Other names callers use for the same fields.
            ExchangeRate = Value,
            TransactionTurnover = Two,
            SessionVolume = TotalVolume,
            TransactionsCount = TransactionCount,
            SessionTransactionCount = TransactionCount,
            TurnOver = Turnover,
            SessionTurnover = Turnover,
            VolumeStep = Lop,
            Open = DailyOpen,
            Close = DailyClose,
            ReferencePrice = Reference,
            Max = DailyMax,
            DailyHigh = DailyMax,
            Min = DailyMin,
            DailyLow = DailyMin,
            StaticMinCollars = LimitMin,
            StaticMaxCollars = LimitMax,
            DynamicMaxCollars = DynamicMax,
            DynamicMinCollars = DynamicMin,
            DailySettlements = Settlement,
            SessionSettlementValue = Settlement,
        }
        /// <summary>
        /// Never assigned, so it stays default: no value, not changed, Value 0. Getters return it
        /// in place of a slot that the TKO priority hides.
        /// </summary>
        private readonly FieldValue<Double> _null;

        private FieldValue<Double> _value;
        private FieldValue<Double> _tko;
        private FieldValue<Double> _volume;
        private FieldValue<Double> _two;
        private FieldValue<Double> _totalVolume;
        private FieldValue<Double> _transactionCount;
        private FieldValue<Double> _turnOver;
        private FieldValue<Double> _lop;
        private FieldValue<Double> _dailyOpen;
        private FieldValue<Double> _dailyClose;
        private FieldValue<Double> _reference;
        private FieldValue<Double> _dailyMax;
        private FieldValue<Double> _dailyMin;
        private FieldValue<Double> _limitMin;
        private FieldValue<Double> _limitMax;
        private FieldValue<Double> _dynamicMax;
        private FieldValue<Double> _dynamicMin;
        private FieldValue<Double> _settlement;
        private FieldValue<SymbolStatus> _status;
        /// <summary>
        /// When true, Value and Volume read as empty and Tko and Two become visible; when false,
        /// the reverse, unless GetTko/GetTwo are called with considerAbsolute.
        /// </summary>
        private Boolean _tkoPriority;

        /// <summary>
        /// Starts false in a default struct, so EmptyValueAllowed is true until ResetAllSeries sets
        /// this flag.
        /// </summary>
        private Boolean _noTransactionsReceived;
        private FieldValue<DateTime> _dateTime;

        /// <summary>
        /// The returned FieldValue is a struct copy; changing it does not touch this state.
        /// </summary>
        public FieldValue<Double> Value
        {
            get { return _tkoPriority ? _null : _value; }
        }

        public FieldValue<Double> Volume
        {
            get { return _tkoPriority ? _null : _volume; }
        }

        public FieldValue<Double> TotalVolume
        {
            get { return _totalVolume; }
        }

        public FieldValue<Double> TransactionCount
        {
            get { return _transactionCount; }
        }

        public FieldValue<Double> TurnOver
        {
            get { return _turnOver; }
        }

        public FieldValue<Double> Lop
        {
            get { return _lop; }
        }

        public FieldValue<Double> DailyOpen
        {
            get { return _dailyOpen; }
        }

        public FieldValue<Double> DailyClose
        {
            get { return _dailyClose; }
        }

        public FieldValue<Double> Reference
        {
            get { return _reference; }
        }

        public FieldValue<Double> DailyMax
        {
            get { return _dailyMax; }
        }

        public FieldValue<Double> DailyMin
        {
            get { return _dailyMin; }
        }

        public FieldValue<Double> LimitMin
        {
            get { return _limitMin; }
        }

        public FieldValue<Double> LimitMax
        {
            get { return _limitMax; }
        }

        public FieldValue<SymbolStatus> Status
        {
            get { return _status; }
        }

        public FieldValue<Double> DynamicMax
        {
            get { return _dynamicMax; }
        }

        public FieldValue<Double> DynamicMin
        {
            get { return _dynamicMin; }
        }

        public FieldValue<Double> Settlement
        {
            get { return _settlement; }
        }

        public FieldValue<DateTime> DateTime
        {
            get { return _dateTime; }
        }

        public Boolean TkoPriority
        {
            get { return _tkoPriority; }
        }

        public Boolean HasData
        {
            get
            {
                // True as soon as any listed slot has HasValue set; a slot given its default value
                // with showDefault false does not count.
                return _dateTime.HasValue  || _value.HasValue || _tko.HasValue || _two.HasValue || _volume.HasValue || _totalVolume.HasValue || _transactionCount.HasValue || _turnOver.HasValue ||
                       _lop.HasValue || _dailyOpen.HasValue || _dailyClose.HasValue || _reference.HasValue || _dailyMax.HasValue || _dailyMin.HasValue || _limitMin.HasValue || _limitMax.HasValue ||
                       _settlement.HasValue || _status.HasValue;
            }
        }

        public Boolean EmptyValueAllowed
        {
            get { return !_noTransactionsReceived; }
        }

        public FieldValue<Double> GetTko(Boolean considerAbsolute = false)
        {
            // Example: with _tkoPriority false, GetTko() gives the empty _null slot while
            // GetTko(true) gives the stored Tko slot; with priority true both calls give it.
            return considerAbsolute || _tkoPriority ? _tko : _null;
        }

        /// <summary>
        /// Same rule as GetTko, but the caller must pass considerAbsolute explicitly.
        /// </summary>
        public FieldValue<Double> GetTwo(Boolean considerAbsolute)
        {
            return considerAbsolute || _tkoPriority ? _two : _null;
        }

        /// <summary>
        /// Empties every slot, values included, then marks the state as having had no transactions
        /// and turns TKO priority off, so after a reset Value and Volume are the visible pair and
        /// EmptyValueAllowed is false.
        /// </summary>
        public void ResetAllSeries()
        {
            _dateTime.ClearValueAndChange();
            _value.ClearValueAndChange();
            _tko.ClearValueAndChange();
            _two.ClearValueAndChange();
            _volume.ClearValueAndChange();
            _totalVolume.ClearValueAndChange();
            _transactionCount.ClearValueAndChange();
            _turnOver.ClearValueAndChange();
            _lop.ClearValueAndChange();
            _dailyOpen.ClearValueAndChange();
            _dailyClose.ClearValueAndChange();
            _reference.ClearValueAndChange();
            _dailyMax.ClearValueAndChange();
            _dailyMin.ClearValueAndChange();
            _limitMin.ClearValueAndChange();
            _limitMax.ClearValueAndChange();
            _dynamicMax.ClearValueAndChange();
            _dynamicMin.ClearValueAndChange();
            _settlement.ClearValueAndChange();
            _status.ClearValueAndChange();

            _noTransactionsReceived = true;
            _tkoPriority = false;
        }

        /// <summary>
        /// Keeps every value and HasValue flag and drops only IsChanged, so afterwards IsChanged is
        /// true only on slots set again after this call.
        /// </summary>
        public void ClearChangeAfterSend()
        {
            _value.ClearChange();
            _tko.ClearChange();
            _volume.ClearChange();
            _two.ClearChange();
            _totalVolume.ClearChange();
            _transactionCount.ClearChange();
            _turnOver.ClearChange();
            _lop.ClearChange();
            _dailyOpen.ClearChange();
            _dailyClose.ClearChange();
            _reference.ClearChange();
            _dailyMax.ClearChange();
            _dailyMin.ClearChange();
            _limitMin.ClearChange();
            _limitMax.ClearChange();
            _dynamicMax.ClearChange();
            _dynamicMin.ClearChange();
            _settlement.ClearChange();
            _status.ClearChange();
            _dateTime.ClearChange();
        }

        public void SetTkoPriority(Boolean value)
        {
            _tkoPriority = value;
        }

        public void SetNoTransactionsReceived(Boolean value)
        {
            _noTransactionsReceived = value;
        }

        /// <summary>
        /// Passes showDefault false, so default(DateTime) leaves the slot without a value and
        /// unchanged.
        /// </summary>
        public void SetDateTime(DateTime value)
        {
            _dateTime.SetValue(value, false);
        }

        public void ClearDateTime()
        {
            _dateTime.ClearValueAndChange();
        }

        /// <summary>
        /// default(SymbolStatus) leaves the status slot empty, the same rule as SetDateTime.
        /// </summary>
        public void SetStatus(SymbolStatus status)
        {
            _status.SetValue(status, false);
        }

        /// <summary>
        /// showDefault decides whether 0 counts as data: SetValue(Lop, 0, false) leaves _lop empty,
        /// SetValue(Lop, 0, true) fills it and marks it changed.
        /// </summary>
        public void SetValue(CurrentStateField field, Double value, Boolean showDefault)
        {
            switch (field)
            {
                case CurrentStateField.Value:
                    _value.SetValue(value, showDefault);
                    break;
                case CurrentStateField.Tko:
                    _tko.SetValue(value, showDefault);
                    break;
                case CurrentStateField.Volume:
                    _volume.SetValue(value, showDefault);
                    break;
                case CurrentStateField.Two:
                    _two.SetValue(value, showDefault);
                    break;
                case CurrentStateField.TotalVolume:
                    _totalVolume.SetValue(value, showDefault);
                    break;
                case CurrentStateField.TransactionCount:
                    _transactionCount.SetValue(value, showDefault);
                    break;
                case CurrentStateField.Turnover:
                    _turnOver.SetValue(value, showDefault);
                    break;
                case CurrentStateField.Lop:
                    _lop.SetValue(value, showDefault);
                    break;
                case CurrentStateField.DailyOpen:
                    _dailyOpen.SetValue(value, showDefault);
                    break;
                case CurrentStateField.DailyClose:
                    _dailyClose.SetValue(value, showDefault);
                    break;
                case CurrentStateField.Reference:
                    _reference.SetValue(value, showDefault);
                    break;
                case CurrentStateField.DailyMax:
                    _dailyMax.SetValue(value, showDefault);
                    break;
                case CurrentStateField.DailyMin:
                    _dailyMin.SetValue(value, showDefault);
                    break;
                case CurrentStateField.LimitMin:
                    _limitMin.SetValue(value, showDefault);
                    break;
                case CurrentStateField.LimitMax:
                    _limitMax.SetValue(value, showDefault);
                    break;
                case CurrentStateField.DynamicMax:
                    _dynamicMax.SetValue(value, showDefault);
                    break;
                case CurrentStateField.DynamicMin:
                    _dynamicMin.SetValue(value, showDefault);
                    break;
                case CurrentStateField.Settlement:
                    _settlement.SetValue(value, showDefault);
                    break;
                // Reached only by values outside 0 to 17, such as an integer cast to the enum;
                // aliases never get here.
                default:
                    throw new ArgumentOutOfRangeException("field", "nieprawidłowo uzupełniony CS");
            }
        }

        /// <summary>
        /// Lists only the date, the priority flag and seven of the numeric slots, for diagnostics.
        /// </summary>
        public override String ToString()
        {
            return String.Format("\nDane CurrentState:\n\tDateTime: {0}\n\t_tkoPriority: {1}\n\t_value: {2}\n\t_tko {3}\n\t_volume: {4}\n\t_two: {5}\n\t_totalVolume: {6}\n\t_transacionCount: {7}\n\t_turnOver: {8}\n",
                                 _dateTime, _tkoPriority, _value, _tko, _volume, _two, _totalVolume, _transactionCount, _turnOver);
        }

        /// <summary>
        /// Wartość serii danych w stanie bieżącym
        /// </summary>
        /// <typeparam name="FieldType">typ wartości</typeparam>
        public struct FieldValue<FieldType> where FieldType : struct
        {
            /// <summary>
            /// One per closed generic type; it is the value that counts as empty in SetValue and
            /// the value a cleared slot is reset to, e.g. 0.0 for Double.
            /// </summary>
            private static readonly FieldType _defaultValue = default(FieldType);

            /// <summary>
            /// Wartość przechowywana w serii
            /// </summary>
            public FieldType Value;
            /// <summary>
            /// Czy w ogóle została uzupełniona seria
            /// </summary>
            public Boolean HasValue;
            /// <summary>
            /// Czy na serii nastąpiła zmiana
            /// </summary>
            public Boolean IsChanged;

            /// <summary>
            /// Wyczyszczenie informacji o zmianie na serii
            /// </summary>
            public void ClearChange()
            {
                IsChanged = false;
            }

            /// <summary>
            /// Wyczyszczenie wartości z serii danych
            /// </summary>
            public void ClearValueAndChange()
            {
                // Unlike ClearChange, this also forgets the value, so HasValue is false and Value
                // reads as the default.
                HasValue = false;
                IsChanged = false;
                Value = _defaultValue;
            }

            /// <summary>
            /// Uzupełnienie wartości serii danych
            /// </summary>
            /// <param name="value">Wartość</param>
            /// <param name="showDefault">Czy pokazywac wartość równą wartości domyślnej</param>
            public void SetValue(FieldType value, Boolean showDefault)
            {
                // A default value with showDefault false is treated as absence, not as a change:
                // both flags go false even if the slot held data before, so setting 0 after an
                // earlier 5 clears HasValue.
                if (!showDefault && value.Equals(_defaultValue))
                {
                    HasValue = false;
                    IsChanged = false;
                }
                else
                {
                    HasValue = true;
                    // IsChanged goes true on every accepted set, even when the new value equals
                    // the old one.
                    IsChanged = true;
                }
                // Stored in both branches; in the first it equals the default anyway.
                Value = value;
            }
        }
    }
}

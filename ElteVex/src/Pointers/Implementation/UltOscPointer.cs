/*
 *  http://stockcharts.com/school/doku.php?id=chart_school:technical_indicators:ultimate_oscillator
 *  http://www.traders.com/Documentation/FEEDbk_docs/2001/01/OY/Kaufman/Kaufman.html
 * */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElteVex.Pointers.Implementation
{
    class UltOscPointer : PointerBase
    {
        // variables specific to UltOsc
        private List<double> _pInH;
        /// <summary>
        /// Together with _pInH, these are the low and close lists read by CalcTerms. They are
        /// reassigned from the input series on full and last-bar passes.
        /// </summary>
        private List<double> _pInL;
        private List<double> _pInC;
        /// <summary>
        /// Scratch values of CalcTerms: _dCloseMinusTrueLow and _dTrueRange are its results, and
        /// the rest are intermediates.
        /// </summary>
        double _dTempLT;
        double _dTempHT;
        double _dTempCY;
        double _dTrueLow;
        double _dCloseMinusTrueLow;
        double _dTrueRange;
        double _dTempDouble;
        /// <summary>
        /// Running sums for the three windows, with window 1 the shortest after sorting. The A
        /// totals add close minus true low, and the B totals add true range.
        /// </summary>
        double _dA1Total;
        double _dA2Total;
        double _dA3Total;
        double _dB1Total;
        double _dB2Total;
        double _dB3Total;

        /// <summary>
        /// Snapshot of the totals and trailing indices taken just before the last bar is added. It
        /// is restored when that bar is recalculated in place.
        /// </summary>
        double _dA1TotalLast;
        double _dA2TotalLast;
        double _dA3TotalLast;
        double _dB1TotalLast;
        double _dB2TotalLast;
        double _dB3TotalLast;

        /// <summary>
        /// Index of the oldest bar in each window; that bar is removed after each value is formed.
        /// </summary>
        int _unTrailingIdx1;
        int _unTrailingIdx2;
        int _unTrailingIdx3;
        int _unTrailingIdx1Last;
        int _unTrailingIdx2Last;
        int _unTrailingIdx3Last;
        /// <summary>
        /// Scratch arrays used to sort the three periods in OnCalculate.
        /// </summary>
        int[] _arrayUsedFlag = new int[3];
        int[] _arrayPeriods = new int[3];
        int[] _arraySortedPeriods = new int[3];

        public UltOscPointer(PointerDescription pointerDescription)
            : base(pointerDescription)
        {
        }

        protected override void OnCalculate()
        {
            double unTimePeriod1Value = _description.Params[0].Value;
            double unTimePeriod2Value = _description.Params[1].Value;
            double unTimePeriod3Value = _description.Params[2].Value;

            // Every period must fit in the data; if any is longer than the input, there is no
            // output.
            if (_inputLength < unTimePeriod1Value)
            {
                OutputLength = 0;
                return;
            }
            if (_inputLength < unTimePeriod2Value)
            {
                OutputLength = 0;
                return;
            }
            if (_inputLength < unTimePeriod3Value)
            {
                OutputLength = 0;
                return;
            }

            _pInH = _inputSeries.Max;
            _pInL = _inputSeries.Min;
            _pInC = _inputSeries.Close;

            int outputRange = 0;
            int unLookback = 0;

            _arrayPeriods[0] = (int)unTimePeriod1Value;
            _arrayPeriods[1] = (int)unTimePeriod2Value;
            _arrayPeriods[2] = (int)unTimePeriod3Value;

            _arrayUsedFlag[0] = 0;
            _arrayUsedFlag[1] = 0;
            _arrayUsedFlag[2] = 0;

            // Selection sort, largest first: each round picks the biggest unused period, so 7, 28,
            // 14 becomes 28, 14, 7.
            for (int i = 0; i < 3; i++)
            {
                int unTemFlag1 = 0;
                int unTemFlag2 = 0;
                for (int j = 0; j < 3; j++)
                {
                    if (_arrayUsedFlag[j] == 0 && _arrayPeriods[j] > unTemFlag1)
                    {
                        unTemFlag1 = _arrayPeriods[j];
                        unTemFlag2 = j;
                    }
                }

                _arrayUsedFlag[unTemFlag2] = 1;

                _arraySortedPeriods[i] = unTemFlag1;
            }

            // Reversed so that window 1 is the shortest and gets weight 4, and window 3 is the
            // longest and gets weight 1. The lookback is the longest period, e.g. 28, so the first
            // value is computed at index 28.
            _arrayPeriods[0] = _arraySortedPeriods[2];
            _arrayPeriods[1] = _arraySortedPeriods[1];
            _arrayPeriods[2] = _arraySortedPeriods[0];
            unLookback = _arraySortedPeriods[0];

            // Pre-fills each window with period - 1 bars ending just before the lookback bar;
            // period 7 with lookback 28 sums bars 22 to 27.
            PrimeTols(ref _dA1Total, ref _dB1Total, _arrayPeriods[0], unLookback);
            PrimeTols(ref _dA2Total, ref _dB2Total, _arrayPeriods[1], unLookback);
            PrimeTols(ref _dA3Total, ref _dB3Total, _arrayPeriods[2], unLookback);

            // First bar to leave each window, e.g. 28 - 7 + 1 = 22.
            _unTrailingIdx1 = unLookback - _arrayPeriods[0] + 1;
            _unTrailingIdx2 = unLookback - _arrayPeriods[1] + 1;
            _unTrailingIdx3 = unLookback - _arrayPeriods[2] + 1;

            while (unLookback < _inputLength)
            {
                // Saves state before the last bar is added, so a later in-place update of the last
                // bar can restart from here.
                if (unLookback == _inputLength - 1)
                {
                    _unTrailingIdx1Last = _unTrailingIdx1;
                    _unTrailingIdx2Last = _unTrailingIdx2;
                    _unTrailingIdx3Last = _unTrailingIdx3;
                    _dA1TotalLast = _dA1Total;
                    _dB1TotalLast = _dB1Total;
                    _dA2TotalLast = _dA2Total;
                    _dB2TotalLast = _dB2Total;
                    _dA3TotalLast = _dA3Total;
                    _dB3TotalLast = _dB3Total;
                }

                // Adds the current bar to all three windows and forms the weighted ratio. It then
                // removes each window's oldest bar, so every window again holds period - 1 bars
                // for the next step.
                CalcTerms(unLookback);

                _dA1Total += _dCloseMinusTrueLow;
                _dA2Total += _dCloseMinusTrueLow;
                _dA3Total += _dCloseMinusTrueLow;
                _dB1Total += _dTrueRange;
                _dB2Total += _dTrueRange;
                _dB3Total += _dTrueRange;

                double dNumerator = 0.0;
                // A B total of zero makes its term contribute 0 instead of dividing by zero.
                if (!MathHelper.EqualsZero(_dB1Total))
                {
                    dNumerator += 4.0 * (_dA1Total / _dB1Total);
                }
                if (!MathHelper.EqualsZero(_dB2Total))
                {
                    dNumerator += 2.0 * (_dA2Total / _dB2Total);
                }
                if (!MathHelper.EqualsZero(_dB3Total))
                {
                    dNumerator += 1.0 * (_dA3Total / _dB3Total);
                }

                CalcTerms(_unTrailingIdx1);

                _dA1Total -= _dCloseMinusTrueLow;
                _dB1Total -= _dTrueRange;

                CalcTerms(_unTrailingIdx2);

                _dA2Total -= _dCloseMinusTrueLow;
                _dB2Total -= _dTrueRange;

                CalcTerms(_unTrailingIdx3);

                _dA3Total -= _dCloseMinusTrueLow;
                _dB3Total -= _dTrueRange;

                // The weights 4, 2 and 1 sum to 7, so the value is a weighted mean of the ratios
                // times 100. Ratios 0.6, 0.5 and 0.4 give 100 × 3.8 / 7 ≈ 54.3.
                _outputSeries[0][outputRange] = 100.0 * (dNumerator / 7.0);

                outputRange++;
                unLookback++;
                _unTrailingIdx1++;
                _unTrailingIdx2++;
                _unTrailingIdx3++;
            }

            OutputLength = outputRange;
            _lastLength = _inputLength;
            // The first lookback bars have no value; 100 bars with lookback 28 give 72 values and
            // an offset of 28.
            MoveOutput(0, _lastLength - outputRange);
        }
       
        protected override void OnCalculateLast()
        {
            // Set before anything else so that CalcTerms below reads the current input lists.
            _pInH = _inputSeries.Max;
            _pInL = _inputSeries.Min;
            _pInC = _inputSeries.Close;

            if (OutputLength == 0)
            {
                Calculate(_inputLength);
                return;
            }

            // Same length: the last bar changed, so the totals and trailing indices roll back to
            // the snapshot taken before it was added. New length: the current state becomes the
            // snapshot for the new bar, and one more value is counted.
            if (_lastLength == _inputLength)
            {
                _unTrailingIdx1 = _unTrailingIdx1Last;
                _unTrailingIdx2 = _unTrailingIdx2Last;
                _unTrailingIdx3 = _unTrailingIdx3Last;
                _dA1Total = _dA1TotalLast;
                _dB1Total = _dB1TotalLast;
                _dA2Total = _dA2TotalLast;
                _dB2Total = _dB2TotalLast;
                _dA3Total = _dA3TotalLast;
                _dB3Total = _dB3TotalLast;
            }
            else
            {
                _unTrailingIdx1Last = _unTrailingIdx1;
                _unTrailingIdx2Last = _unTrailingIdx2;
                _unTrailingIdx3Last = _unTrailingIdx3;
                _dA1TotalLast = _dA1Total;
                _dB1TotalLast = _dB1Total;
                _dA2TotalLast = _dA2Total;
                _dB2TotalLast = _dB2Total;
                _dA3TotalLast = _dA3Total;
                _dB3TotalLast = _dB3Total;
                OutputLength++;
            }

            // Same add, weight and remove steps as the full pass, applied to the last bar only.
            CalcTerms(_inputLength - 1);

            _dA1Total += _dCloseMinusTrueLow;
            _dA2Total += _dCloseMinusTrueLow;
            _dA3Total += _dCloseMinusTrueLow;
            _dB1Total += _dTrueRange;
            _dB2Total += _dTrueRange;
            _dB3Total += _dTrueRange;
            double dNumerator = 0.0;
            if (!MathHelper.EqualsZero(_dB1Total))
            {
                dNumerator += 4.0 * (_dA1Total / _dB1Total);
            }
            if (!MathHelper.EqualsZero(_dB2Total))
            {
                dNumerator += 2.0 * (_dA2Total / _dB2Total);
            }
            if (!MathHelper.EqualsZero(_dB3Total))
            {
                dNumerator += 1.0 * (_dA3Total / _dB3Total);
            }

            CalcTerms(_unTrailingIdx1);

            _dA1Total -= _dCloseMinusTrueLow;
            _dB1Total -= _dTrueRange;

            CalcTerms(_unTrailingIdx2);

            _dA2Total -= _dCloseMinusTrueLow;
            _dB2Total -= _dTrueRange;

            CalcTerms(_unTrailingIdx3);

            _dA3Total -= _dCloseMinusTrueLow;
            _dB3Total -= _dTrueRange;

            // Written at the bar's input index.
            _outputSeries[0][_inputLength - 1] = 100.0 * (dNumerator / 7.0);

            _unTrailingIdx1++;
            _unTrailingIdx2++;
            _unTrailingIdx3++;

            _lastLength = _inputLength;
        }

        /// <summary>
        /// Computes buying pressure, which is the close minus the lower of the low and the previous
        /// close. It also computes true range, the largest of high - low and the distances from the
        /// previous close to the high and to the low. For example, low 9, high 12, previous close 8
        /// and close 11 give 3 and 4. It reads the bar before, so a_unDay must be at least 1.
        /// </summary>
        private void CalcTerms(int a_unDay)
        {
            _dTempLT = _pInL[a_unDay];
            _dTempHT = _pInH[a_unDay];
            _dTempCY = _pInC[a_unDay - 1];

            _dTrueLow = Math.Min(_dTempLT, _dTempCY);
            _dCloseMinusTrueLow = _pInC[a_unDay] - _dTrueLow;

            _dTrueRange = _dTempHT - _dTempLT;

            _dTempDouble = Math.Abs(_dTempCY - _dTempHT);
            if (_dTempDouble > _dTrueRange)
            {
                _dTrueRange = _dTempDouble;
            }
            _dTempDouble = Math.Abs(_dTempCY - _dTempLT);
            if (_dTempDouble > _dTrueRange)
            {
                _dTrueRange = _dTempDouble;
            }
        }

        /// <summary>
        /// Resets both totals, then sums bars from a_unstartIdx - a_unPeriod + 1 up to a_unstartIdx
        /// - 1, leaving the start bar itself to the main loop.
        /// </summary>
        private void PrimeTols(ref double a_dATotal, ref double a_dBTotal, int a_unPeriod, int a_unstartIdx)
        {
            a_dATotal = 0.0;
            a_dBTotal = 0.0;

            for (int i = a_unstartIdx - a_unPeriod + 1; i < a_unstartIdx; i++)
            {
                CalcTerms(i);
                a_dATotal += _dCloseMinusTrueLow;
                a_dBTotal += _dTrueRange;
            }
        }

        /// <summary>
        /// Clears every running total, snapshot, trailing index and _lastLength, so the next pass
        /// starts from nothing.
        /// </summary>
        protected override void Initialize()
        {
            _lastLength = 0;
            _dA1Total = 0.0;
            _dA2Total = 0.0;
            _dA3Total = 0.0;
            _dB1Total = 0.0;
            _dB2Total = 0.0;
            _dB3Total = 0.0;

            _unTrailingIdx1 = 0;
            _unTrailingIdx2 = 0;
            _unTrailingIdx3 = 0;
            _unTrailingIdx1Last = 0;
            _unTrailingIdx2Last = 0;
            _unTrailingIdx3Last = 0;
            _dA1TotalLast = 0.0;
            _dA2TotalLast = 0.0;
            _dA3TotalLast = 0.0;
            _dB1TotalLast = 0.0;
            _dB2TotalLast = 0.0;
            _dB3TotalLast = 0.0;
        }
    }
}

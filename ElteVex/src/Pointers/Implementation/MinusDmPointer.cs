/*
 * Computes the minus directional movement of a high/low series. For each bar, the drop in low
 * counts when it is positive and larger than the rise in high; otherwise the bar's value is 0.
 * With a period of 1 or less, each bar's raw value is output. Above 1, the first period-1 raw
 * values are summed and then smoothed as previous - previous/period + raw. OnCalculate runs the
 * whole series and saves the state after the second-to-last bar; OnCalculateLast either restores
 * that state to redo a revised last bar, or saves the current state and appends one bar.
 */
using System;
using System.Linq;

namespace ElteVex.Pointers.Implementation
{
    internal class MinusDmPointer : PointerBase
    {
        private double _dDiffP;
        /// <summary>
        /// Each ...Last field holds the matching working field as it stood before the last bar was
        /// applied, so a revised last bar can be replayed from there.
        /// </summary>
        private double _dDiffPLast;
        private double _dDiffM;
        private double _dDiffMLast;
        private double _dPrevHigh;
        private double _dPrevHighLast;
        private double _dPrevLow;
        private double _dPrevLowLast;
        private double _dPrevMinusDM;
        private double _dPrevMinusDMLast;

        public MinusDmPointer(PointerDescription pointerDescription)
            : base(pointerDescription)
        {
        }

        protected override void OnCalculate()
        {
            Param pUnTimePeriod = _description.Params[0];

            var max = _inputSeries.Max;
            var min = _inputSeries.Min;

            // If there are too few bars for the period, it returns with no new output.
            if ((int)pUnTimePeriod.Value >= max.Count())
            {
                return;
            }

            int unLookbackTotal = 0;
            int unWarmUpPeriod;
            if ((int)pUnTimePeriod.Value > 1)
                unWarmUpPeriod = (int)pUnTimePeriod.Value - 1;
            else
                unWarmUpPeriod = 1;

            double tempReal = 0;
            unLookbackTotal = 0;
            int today = (int)pUnTimePeriod.Value;
            // With a period of 1 or less no smoothing applies, and output k holds the raw value
            // for bar k+1.
            if (today <= 1)
            {
                today = 0;
                _dPrevHigh = max[today];
                _dPrevLow = min[today];

                while (today < _inputLength)
                {
                    today++;
                    tempReal = max[today];
                    _dDiffP = tempReal - _dPrevHigh;
                    _dPrevHigh = tempReal;

                    tempReal = min[today];
                    _dDiffM = _dPrevLow - tempReal;
                    _dPrevLow = tempReal;

                    // Example: previous high 10 and high 10.5 give a rise of 0.5, and previous low
                    // 9 and low 8 give a drop of 1. The drop is positive and larger, so the value
                    // is 1.
                    if ((_dDiffM > 0) && (_dDiffP < _dDiffM))
                        _outputSeries[0][unLookbackTotal] = _dDiffM;
                    else
                        _outputSeries[0][unLookbackTotal] = 0;

                    // Reached while processing the second-to-last bar, so the saved fields exclude
                    // the last bar.
                    if (today == _inputLength - 2)
                    {
                        _dDiffPLast = _dDiffP;
                        _dPrevHighLast = _dPrevHigh;

                        _dDiffMLast = _dDiffM;
                        _dPrevLowLast = _dPrevLow;

                    }

                    unLookbackTotal++;
                }

                OutputLength = unLookbackTotal;
                MoveOutput(0, _inputLength - unLookbackTotal);
                _lastLength = _inputLength;

                return;
            }

            {
                today = 0;
                _dPrevHigh = max[today];
                _dPrevLow = min[today];

                // Warm-up sums the raw values of bars 1 through period-1 into _dPrevMinusDM; with
                // period 14 that is 13 bars, and the first output belongs to bar 13.
                int i = unWarmUpPeriod;
                while (i-- > 0)
                {
                    today++;
                    tempReal = max[today];
                    _dDiffP = tempReal - _dPrevHigh;
                    _dPrevHigh = tempReal;

                    tempReal = min[today];
                    _dDiffM = _dPrevLow - tempReal;
                    _dPrevLow = tempReal;

                    if ((_dDiffM > 0) && (_dDiffP < _dDiffM))
                        _dPrevMinusDM += _dDiffM;
                }

                i = unLookbackTotal;
                while (i-- != 0)
                {
                    today++;
                    tempReal = max[today];
                    _dDiffP = tempReal - _dPrevHigh;
                    _dPrevHigh = tempReal;

                    tempReal = min[today];
                    _dDiffM = _dPrevLow - tempReal;
                    _dPrevLow = tempReal;

                    if ((_dDiffM > 0) && (_dDiffP < _dDiffM))
                        _dPrevMinusDM = _dPrevMinusDM - (_dPrevMinusDM / (int)pUnTimePeriod.Value) + _dDiffM;
                    else
                        _dPrevMinusDM -= _dPrevMinusDM / (int)pUnTimePeriod.Value;
                }

                // The warm-up sum is emitted unchanged as the first output.
                _outputSeries[0][unLookbackTotal] = _dPrevMinusDM;
                unLookbackTotal++;

                while (today < _inputLength-1)
                {
                    today++;
                    tempReal = max[today];
                    _dDiffP = tempReal - _dPrevHigh;
                    _dPrevHigh = tempReal;

                    tempReal = min[today];
                    _dDiffM = _dPrevLow - tempReal;
                    _dPrevLow = tempReal;

                    // Wilder step: with period 14, a previous value of 28 and a raw value of 3,
                    // this gives 28 - 2 + 3 = 29. Without a qualifying drop, the value decays to
                    // 26.
                    if ((_dDiffM > 0) && (_dDiffP < _dDiffM))
                        _dPrevMinusDM = _dPrevMinusDM - (_dPrevMinusDM / (int)pUnTimePeriod.Value) + _dDiffM;
                    else
                        _dPrevMinusDM -= _dPrevMinusDM / (int)pUnTimePeriod.Value;

                    _outputSeries[0][unLookbackTotal] = _dPrevMinusDM;
                    unLookbackTotal++;
                    // today == _inputLength - 2 means the bar just processed is the one before
                    // last; OnCalculateLast restores from this point when the last bar is revised.
                    if (today == _inputLength - 2)
                    {
                        _dDiffPLast = _dDiffP;
                        _dPrevHighLast = _dPrevHigh;

                        _dDiffMLast = _dDiffM;
                        _dPrevLowLast = _dPrevLow;

                        _dPrevMinusDMLast = _dPrevMinusDM;

                    }

                }
            }

            OutputLength = _inputLength;

            // The second argument is the number of leading bars without a value, which is period-1
            // in this branch.
            MoveOutput(0, _inputLength - unLookbackTotal);
            _lastLength = _inputLength;

            return;
        }

        protected override void OnCalculateLast()
        {
            // If nothing has been computed yet, it falls back to a full pass.
            if (OutputLength == 0)
            {
                Calculate(_inputLength);
                return;
            }
            Param pUnTimePeriod = _description.Params[0];

            var high = _inputSeries.Max;
            var low = _inputSeries.Min;

            double tempReal;

            // Same length means the last bar was revised: it restores the state from before that
            // bar and drops its output so the output is rewritten.
            if (_inputLength == _lastLength)
            {
                _dDiffP = _dDiffPLast;
                _dPrevHigh = _dPrevHighLast;

                _dDiffM = _dDiffMLast;
                _dPrevLow = _dPrevLowLast;

                _dPrevMinusDM = _dPrevMinusDMLast;

                OutputLength--;

            }
            else
            {
                // A new bar arrived: the current state, which already includes the previous last
                // bar, becomes the snapshot for a later revision of the new bar.
                _dDiffPLast = _dDiffP;
                _dPrevHighLast = _dPrevHigh;

                _dDiffMLast = _dDiffM;
                _dPrevLowLast = _dPrevLow;

                _dPrevMinusDMLast = _dPrevMinusDM;

            }
            // A zero smoothed value sends the work to a full recalculation instead of a single
            // step.
            if (MathHelper.EqualsZero(_dPrevMinusDM))
            {
                Calculate(_inputLength);
                return;
            }

            if ((int)pUnTimePeriod.Value <= 1)
            {
                tempReal = high[_inputLength - 1];
                _dDiffP = tempReal - _dPrevHigh;
                _dPrevHigh = tempReal;

                tempReal = low[_inputLength - 1];
                _dDiffM = _dPrevLow - tempReal;
                _dPrevLow = tempReal;

                if ((_dDiffM > 0) && (_dDiffP < _dDiffM))
                    _outputSeries[0][OutputLength] = _dDiffM;
                else
                    _outputSeries[0][OutputLength] = 0;

                _lastLength = _inputLength;

                return;
            }

            tempReal = high[_inputLength - 1];
            _dDiffP = tempReal - _dPrevHigh;
            _dPrevHigh = tempReal;

            tempReal = low[_inputLength - 1];
            _dDiffM = _dPrevLow - tempReal;
            _dPrevLow = tempReal;

            // Runs one smoothing step for the newest bar, using the same formula as the full pass,
            // and appends the result at OutputLength.
            if ((_dDiffM > 0) && (_dDiffP < _dDiffM))
                _dPrevMinusDM = _dPrevMinusDM - (_dPrevMinusDM / (int)pUnTimePeriod.Value) + _dDiffM;
            else
                _dPrevMinusDM -= _dPrevMinusDM / (int)pUnTimePeriod.Value;

            _outputSeries[0][OutputLength] = _dPrevMinusDM;
            OutputLength++;
            _lastLength = _inputLength;

        }

        protected override void Initialize()
        {
            _dDiffP = 0;
            _dDiffPLast = 0;
            _dDiffM = 0;
            _dDiffMLast = 0;
            _dPrevHigh = 0;
            _dPrevHighLast = 0;
            _dPrevLow = 0;
            _dPrevLowLast = 0;
            _dPrevMinusDM = 0;
            _dPrevMinusDMLast = 0;
        }
    }
}

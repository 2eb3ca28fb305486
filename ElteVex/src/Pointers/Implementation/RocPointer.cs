/*
 * Computes the rate of change in percent between each close and the close period bars earlier, as
 * ((close[t] / close[t-period]) - 1) * 100, writing 0 when the earlier close is zero. _trailingIdx
 * walks the earlier close one step for each bar, and its saved copy lets OnCalculateLast redo a
 * revised last bar.
 */
using System;

namespace ElteVex.Pointers.Implementation
{
    internal class RocPointer : PointerBase
    {
        private int _trailingIdx;
        private int _trailingIdxLast;

        public RocPointer(PointerDescription pointerDescription)
            : base(pointerDescription)
        {
        }

        protected override void OnCalculate()
        {
            Param pUnTimePeriod = _description.Params[0];

            // If there are too few bars, or the period is outside the parameter's range, the
            // output is left untouched.
            if (_inputLength < (pUnTimePeriod.Value))
            {
                return;
            }

            if (pUnTimePeriod.Value < pUnTimePeriod.RangeMin || pUnTimePeriod.Value > pUnTimePeriod.RangeMax)
            {
                return;
            }

            int i = 0;
            var close = _inputSeries.Close;
            double tempReal = 0;

            // Example: with _trailingIdx starting at 0 as Initialize sets it, period 10 and 50
            // bars give 40 values. The first compares bar 10 with bar 0, and the last compares bar
            // 49 with bar 39.
            int today = (int)pUnTimePeriod.Value;
            try
            {
                while ( today < _inputLength)
                {
                    tempReal = close[_trailingIdx];
                    // Saved before the increment, so _trailingIdxLast is the index used for the
                    // last bar, which is 39 in that example.
                    if (today == _inputLength - 1)
                    {
                        _trailingIdxLast = _trailingIdx;
                    }
                    _trailingIdx++;
                    if (tempReal != 0)
                        _outputSeries[0][i] = ((close[today] / tempReal) - 1) * 100;
                    else
                        _outputSeries[0][i] = 0;
                    i++;
                    today++;
                }

                _lastLength = _inputLength;
                OutputLength = i;

                // The offset is the number of bars without a value, which equals the period.
                MoveOutput(0, _inputLength - i);
            }
            catch (Exception e)
            {
                var s = e.Message;
                throw;
            }
        }

        protected override void OnCalculateLast()
        {
            try
            {
                var lastIdx = _lastLength;
                double tempReal = 0.0;
                
                var close = _inputSeries.Close;


                if (OutputLength == 0)
                {
                    Calculate(_inputLength);
                    return;
                }

           
                // Same length means the last close was revised: the saved trailing index is
                // reused, the value at bar _lastLength-1 is replaced, and OutputLength is left as
                // it is.
                if (_inputLength == _lastLength)
                {
                    _trailingIdx = _trailingIdxLast;

                    tempReal = close[ _trailingIdx ];
                    _trailingIdx++;

                    if (!MathHelper.EqualsZero(tempReal))
                        _outputSeries[0][_lastLength - 1] = ((close[_inputLength - 1] / tempReal) - 1) * 100;
                    else
                        _outputSeries[0][_lastLength - 1] = 0;

                }
                else
                {
                    // One new bar arrived: the current trailing index becomes the saved one, and
                    // the result goes to slot _lastLength. That is the old length, which is the
                    // new bar's index when exactly one bar was added.
                    _trailingIdxLast = _trailingIdx;

                    tempReal = close[_trailingIdx];
                    _trailingIdx++;

                    if (!MathHelper.EqualsZero(tempReal))
                        _outputSeries[0][_lastLength] = ((close[_inputLength - 1] / tempReal) - 1) * 100;
                    else
                        _outputSeries[0][_lastLength] = 0;
                  
                        // Need to update our output range.
                    OutputLength++;
                    _lastLength = _inputLength;
                }
            }
            catch (Exception e)
            {
                var s = e.Message;
                throw;
            }
        }

        protected override void Initialize()
        {
            _lastLength = 0;
            
            _trailingIdx = 0;
            _trailingIdxLast = 0;
        
        }
    }
}

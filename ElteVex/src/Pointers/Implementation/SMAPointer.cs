/*
 * Simple moving average of the close series, written to output series 0. A full pass sums the
 * first window starting at the description's InputStartIndex, then slides the window across the
 * input by adding each new close and subtracting the one that leaves. Later single-bar updates
 * reuse the running sum in _temporarySum. They either append a bar or rework the last one in place
 * when the input length has not changed.
 */
using System.Collections.Generic;



namespace ElteVex.Pointers.Implementation
{
    public class SMAPointer : PointerBase
    {
        /// <summary>
        /// Running sum of the closes in the current window, shared by the full pass and incremental
        /// updates.
        /// </summary>
        private double _temporarySum;
        /// <summary>
        /// Close of the last bar seen, so an in-place update can remove that bar's old value from
        /// the sum.
        /// </summary>
        private double _previousPrice;

        public SMAPointer(PointerDescription description)
            : base(description)
        {
        }

        protected override void OnCalculate()
        {
            Param periodValue = _description.Params[0];

            // Needs at least period bars after InputStartIndex; for example, period 5 with start 2
            // needs 7 bars. Otherwise nothing is computed and OutputLength is left untouched.
            if (_inputLength < periodValue.Value + _description.InputStartIndex)
            {
                return;
            }
            _temporarySum = 0.0;

            var prices = _inputSeries.Close;

            int period = (int)periodValue.Value;
            var output = _outputSeries[0];

            var firstPointerValueIndex = InitFirstPointerValue(prices, output, period);

            // Counts the first average; CalculateSum adds one for each later bar.
            OutputLength = 1;


            CalculateSum(prices, output, firstPointerValueIndex, period);

            _lastLength = _inputLength;
            _previousPrice = prices[_inputLength - 1];

        }


        protected override void OnCalculateLast()
        {
            var output = _outputSeries[0];
            if (OutputLength == 0)
            {
                Calculate(_inputLength);
                return;
            }
                
            var prices = _inputSeries.Close;
            int period = (int)_description.Params[0].Value;
            _temporarySum += prices[_inputLength - 1];
            // Same length means the last bar changed rather than a new bar arriving. The old close
            // of that bar is taken out, so the window does not slide and OutputLength stays the
            // same.
            if (_inputLength == _lastLength)
            {
                //first calculation after presenation type change
                _temporarySum -= _previousPrice;
            }
            else
            {
                // New bar: drop the close that falls out of the window. With period 3 and 10 bars
                // that is index 6, leaving indices 7 to 9.
                _temporarySum -= prices[_inputLength - period - 1];
                ++OutputLength;
            }
            output[_inputLength - 1] = _temporarySum / period;
            _lastLength = _inputLength;
            _previousPrice = prices[_inputLength - 1];

        }

        /// <summary>
        /// InitFirstPointerValue.
        /// </summary>
        /// <param name="closeSerie"></param>
        /// <param name="output"></param>
        /// <param name="period"></param>
        /// <returns></returns>
        private int InitFirstPointerValue(List<double> closeSerie, List<double> output, int period)
        {
            int index = _description.InputStartIndex;
            for (; index < period + _description.InputStartIndex; ++index)
            {
                _temporarySum += (double)closeSerie[index];
            }
            
            // The first average lands on the last bar of the first window; period 3 with start 0
            // puts it at index 2. The returned index is the first bar after that window.
            output[period - 1 + _description.InputStartIndex] = _temporarySum / period;

            return index;
        }

        /// <summary>
        /// Calculate.
        /// </summary>
        /// <param name="closeSerie"></param>
        /// <param name="output"></param>
        /// <param name="startIndex"></param>
        /// <param name="period"></param>
        private void CalculateSum(List<double> closeSerie, List<double> output, int startIndex, int period)
        {
            for (int index = startIndex; index < _inputLength; ++index)
            {
                _temporarySum += closeSerie[index];
                // The window slides by one, and index - period is the bar that just left it.
                _temporarySum -= closeSerie[index - period];
                output[index] = _temporarySum / period;
                ++OutputLength;
            }
        }

        protected override void Initialize()
        {
            
        }
    }
}

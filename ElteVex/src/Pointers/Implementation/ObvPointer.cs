/*
 * Computes on-balance volume from closes and volumes, accumulating onto the previous total. Each
 * bar adds its volume when the close rises, subtracts it when the close falls, and adds nothing
 * when the close is unchanged.
 */
namespace ElteVex.Pointers.Implementation
{
    internal class ObvPointer : PointerBase
    {
        public ObvPointer(PointerDescription pointerDescription)
            : base(pointerDescription)
        {
        }

        protected override void Initialize()
        {
           
        }

        protected override void OnCalculate()
        {
            if (_inputLength < 2)
            {
                OutputLength = 0;
                return;
            }
            // Bar i writes output slot i-1, so the first bar has no value and slot 0 starts from
            // 0. For example, closes 10, 11 with volume 500 on the second bar give 500.
            int i = 1;
            while (i < _inputLength)
            {
                // i1 - is output array index;
                int i1 = i - 1;

                var high = _inputSeries.Close[i];
                var preHigh = _inputSeries.Close[i - 1];
                var vol = _inputSeries.Volume[i];
                double prePvy = 0.0;

                if (i1 > 0)
                {
                    prePvy = _outputSeries[0][i1 - 1];
                }

                double dir = 0.0;
                if (high > preHigh)
                {
                    dir = 1.0;
                }
                else if (high < preHigh)
                {
                    dir = -1.0;
                }

                _outputSeries[0][i1] = prePvy + dir * vol;
                ++i;
            }
            _lastLength = _inputLength;
            OutputLength = i - 1;
            // One leading bar has no value, so the offset is 1.
            MoveOutput(0, _inputLength - OutputLength);
        }

        protected override void OnCalculateLast()
        {
            if (OutputLength == 0)
            {
                Calculate(_inputLength);
                return;
            }
            // Works on the last bar only and indexes the output by bar: slot len-1 is written from
            // the total in slot len-2, so a revised bar is simply overwritten.
            int i = _inputLength - 1;
            int i1 = i - 1;

            var high = _inputSeries.Close[i];
            var preHigh = _inputSeries.Close[i - 1];
            var vol = _inputSeries.Volume[i];
            double prePvy = 0.0;

            if (i1 > 0)
            {
                prePvy = _outputSeries[0][i1];
            }

            double dir = 0.0;
            if (high > preHigh)
            {
                dir = 1.0;
            }
            else if (high < preHigh)
            {
                dir = -1.0;
            }

            _outputSeries[0][i1 + 1] = prePvy + dir * vol;

            ++i;
            _lastLength = _inputLength;
            // OutputLength is set from the input length again, to len-1, which holds for both a
            // new and a revised bar.
            OutputLength = i - 1;
        }
    }
}

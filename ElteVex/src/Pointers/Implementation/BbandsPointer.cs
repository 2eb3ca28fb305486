/*
 * Derives three bands from a standard deviation helper over close prices. Output 0 is the helper's
 * moving average plus its deviation, output 1 is the moving average itself, and output 2 is the
 * average minus the deviation. Each OnCalculate builds a fresh STDDEV pointer from this pointer's
 * first two parameters and copies its results; OnCalculateLast forwards to the helper's
 * CalculateLast and rebuilds only the final index.
 */
using System;
using System.Collections.Generic;

namespace ElteVex.Pointers.Implementation
{
    class BbandsPointer : PointerBase
    {
        /// <summary>
        /// Created anew by InitStdDev on every full calculation and reused by OnCalculateLast,
        /// whose OutputLength check sends it to a full Calculate first when nothing has been
        /// computed yet.
        /// </summary>
        PointerBase _StdDev;

        public BbandsPointer(PointerDescription pointerDescription)
            : base(pointerDescription)
        {
        }

        protected override void OnCalculate()
        {
            InitStdDev();

            _StdDev.Calculate(_inputLength);

            int unLength = _StdDev.OutputLength;

            if (unLength == 0)
            {
                OutputLength = 0;
                return;
            }

            // Output 0 briefly holds the raw deviation, and the loop turns it into the upper band
            // in place. Output 2 is not cleared and is written by index, so it must already hold
            // at least unLength items.
            _outputSeries[0].Clear();
            _outputSeries[0].AddRange(_StdDev.OutputSeries(0));

            _outputSeries[1].Clear();
            _outputSeries[1].AddRange(((StddevPointer)_StdDev).MaBuff);

            for (int i = 0; i < unLength; i++)
            {
                double pDev = _outputSeries[0][i];
                // Example: average 100 and deviation 4 give an upper band of 104 and a lower band
                // of 96.
                _outputSeries[0][i] = _outputSeries[1][i] + pDev;
                _outputSeries[2][i] = _outputSeries[1][i] - pDev;
            }

            OutputLength = unLength;
        }

        protected override void OnCalculateLast()
        {
            if (OutputLength == 0)
            {
                Calculate(_inputLength);
                return;
            }

            _StdDev.CalculateLast(_inputLength);

            int unLength = _StdDev.OutputLength;

            int nIdx = unLength - 1;
            _outputSeries[0][nIdx] = _StdDev.OutputSeries(0)[nIdx];
            // MaBuff is read by casting the helper, so the STDDEV description must produce a
            // StddevPointer.
            _outputSeries[1][nIdx] = ((StddevPointer)_StdDev).MaBuff[nIdx];

            double pDev = _outputSeries[0][nIdx];
            _outputSeries[0][nIdx] = _outputSeries[1][nIdx] + pDev;
            _outputSeries[2][nIdx] = _outputSeries[1][nIdx] - pDev;

            OutputLength = unLength;
        }

        private void InitStdDev()
        {
            _StdDev = null;

            Param pOptInTimePerios = _description.Params[0];

            Param pOptInNbDev = _description.Params[1]; ;

            PointerDescription pointerDasc = PointerFactory.CreateDescription(PointerType.PointerTypeValue.STDDEV);
            pointerDasc.ChangeParamValue(0, pOptInTimePerios);
            pointerDasc.ChangeParamValue(1, pOptInNbDev);

            _StdDev = PointerFactory.CreatePointer(pointerDasc);

            InputSeries input = new InputSeries();
            input.Close = _inputSeries.Close;

            if (!_StdDev.Init(input))
                throw new ArgumentException("STDDEV.Init failede");
        }

        protected override void Initialize()
        {
        }

    }   // class BbandsPointer
}   // namespace ElteVex.Pointers.Implementation

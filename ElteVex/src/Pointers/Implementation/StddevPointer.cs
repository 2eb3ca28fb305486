/*
 * Standard-deviation style indicator built on an inner VAR pointer over the same closes. Each full
 * pass creates a fresh VAR pointer and copies its output into series 0. It then replaces each
 * positive variance with its square root times parameter 1 and passes the resulting offset to
 * MoveOutput. Later updates recompute only the last value from the VAR pointer's own incremental
 * update.
 */
using System;
using System.Collections.Generic;

namespace ElteVex.Pointers.Implementation
{
    class StddevPointer : PointerBase
    {
        PointerBase _varPtr;

        /// <summary>
        /// chart use this property for drawing only!!! not for calculating!! 
        /// </summary>
        public List<double> MaBuff
        {
            // Fails with a null reference before the first full pass, while _varPtr is still null.
            get { return ((VarPointer)_varPtr).MAOutput; }
        }
        public StddevPointer(PointerDescription pointerDescription)
            : base(pointerDescription)
        {

        }

        private void InitVar()
        {
            _varPtr = null;
            Param price = _description.Params[0];
            Param typeOfMA = _description.Params[1];

            var descriptionOfVar = PointerFactory.CreateDescription(PointerType.PointerTypeValue.VAR);
            // Parameter 0 of this pointer becomes the VAR pointer's parameter 0.
            descriptionOfVar.ChangeParamValue(0, price);
            _varPtr = PointerFactory.CreatePointer(descriptionOfVar);

            if (!_varPtr.Init(new InputSeries() { Close = _inputSeries.Close}))
            {
                throw new ArgumentException("VAR.Init failede");
            }
        }

        protected override void OnCalculate()
        {
            double unPeriodValue = _description.Params[1].Value;


            // Parameter 1 is compared against the bar count; when it is larger, the output is
            // marked empty and the VAR pointer is not built.
            if ((int)unPeriodValue > _inputLength)
            {
                OutputLength = 0;
                return;
            }

            InitVar();

            _varPtr.Calculate(_inputLength);

            _outputSeries[0].Clear();
            _outputSeries[0].AddRange(_varPtr.OutputSeries(0));
            int count = _varPtr.OutputLength;
            if (count == 0)
            {
                OutputLength = 0;
                return;
            }

            // A positive variance becomes its square root times parameter 1, NaN stays NaN, and
            // zero or negative values become 0. For example, variance 4 with parameter 1 equal to
            // 2 gives 4.
            for (int i = 0; i < count; ++i)
            {
                double output = _outputSeries[0][i];
                if (output > 0.0)
                {
                    _outputSeries[0][i] = Math.Sqrt(output) * unPeriodValue;
                }
                else if (Double.IsNaN(output))
                {
                    _outputSeries[0][i] = Double.NaN;
                }
                else
                {
                    _outputSeries[0][i] = 0.0;
                }
            }

            OutputLength = count;
            MoveOutput(0, _inputLength - OutputLength);
        }

        protected override void OnCalculateLast()
        {
            // With no previous result, a full pass is run first.
            if (OutputLength == 0)
            {
                Calculate(_inputLength);
                return;
            }

            _varPtr.CalculateLast(_inputLength);


            // The last VAR value sits at index OutputLength - 1 of the VAR series, and this
            // pointer writes the same index. A NaN here fails the > 0 test and becomes 0.
            int index = _varPtr.OutputLength;
            double output = _varPtr.OutputSeries(0)[index - 1];
            if (output > 0d)
            {
                _outputSeries[0][index - 1] = Math.Sqrt(output) * _description.Params[1].Value;
            }
            else
            {
                _outputSeries[0][index - 1] = 0.0;
            }
            OutputLength = index;
        }

        protected override void Initialize()
        {
        }
    }
}

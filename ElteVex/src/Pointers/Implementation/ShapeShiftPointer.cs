using System;
using System.Collections.Generic;

namespace ElteVex.Pointers.Implementation
{
    /// <summary>
    /// Shift pointer: a moving average of the close series,
    /// EMA for EMA-based types, SMA otherwise.
    /// </summary>
    class ShapeShiftPointer : PointerBase
    {
        PointerBase _pAverage = null;

        public ShapeShiftPointer(PointerDescription description) : base(description) { }

        protected override void Initialize()
        {
        }
        
        

        /// <summary>
        /// OnCalculate.
        /// </summary>
        protected override void OnCalculate()
        {
            // assing a_unPeriod value.
            double boostValue = _description.Params[0].Value;

            // create algorigram for type of "Shift"
            PointerType.PointerTypeValue baseType = PointerType.PointerTypeValue.SMA;
            // EMA, the EMA base variant and MACD map to an EMA average, and so does a moving-average
            // slot whose hidden second parameter holds EMA; every other type falls back to SMA.
            switch (Type.Value)
            {
                case PointerType.PointerTypeValue.EMA:
                case PointerType.PointerTypeValue.EMA_originalVersion_BASE:
                case PointerType.PointerTypeValue.MACD:
                    baseType = PointerType.PointerTypeValue.EMA;
                    break;
            }

            if (_description.Params[1].Value == (int)PointerType.PointerTypeValue.EMA)
            {
                baseType = PointerType.PointerTypeValue.EMA;
            }

            
            // Creat a base average pointer
            var avgPointerDescription = PointerFactory.CreateDescription(baseType);
            // Parameter 0 of the new average takes this pointer's own first parameter, so the
            // average period follows this pointer's setting.
            avgPointerDescription.ChangeParamValue(0, boostValue);

            // Create a new instance of the algorithm
            _pAverage = PointerFactory.CreatePointer(avgPointerDescription.Type, avgPointerDescription);

            // initialize the algorithm
            if (!_pAverage.Init(new InputSeries() { Close = _inputSeries.Close}))
            {
                // Init failure is fatal here; the caller gets an exception rather than an empty
                // output.
                throw new ArgumentException("_pAverage.Init failede");
            }
                

            // calculate the underlying indicator
            _pAverage.Calculate(_inputLength);

            // copy the result
            CopyOutput();

        }


        /// <summary>
        /// OnCalculateLast.
        /// </summary>
        protected override void OnCalculateLast()
        {
            // A null average means OnCalculate never completed, so there is no state to extend
            // incrementally and a full calculation is run instead.
            if (_pAverage == null)
            {
                // first time, except, cause _pAvr.Calcualte was aborted need to calculate again;
                Calculate(_inputLength);
                return;
            }
                

            // calculate last
            _pAverage.CalculateLast(_inputLength);
           
            // copy the result
            CopyOutput();

        }


        /// <summary>
        /// CopyOutput.
        /// </summary>
        private void CopyOutput()
        {
            //copy the result
            _outputSeries[0].Clear();
            // The output is replaced wholesale each time, so its length always mirrors the inner
            // average's buffer.
            _outputSeries[0].AddRange(_pAverage.OutputSeries(0));
            OutputLength = _pAverage.OutputLength;
        }
    }
}

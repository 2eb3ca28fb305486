/*
 * Slow stochastic built from a STOCHBASE pointer, which gets its fast-K period, slow period and MA
 * type from parameters 0 to 2. The inner pointer's series 1 becomes series 0 here. A second moving
 * average of it becomes series 1, typed by parameter 2 with its period from parameter 3, and is
 * padded with NaN at the front to line up with the input. The inner pointer's series 0 is kept in
 * _KFastBuf. Updates re-initialize both inner pointers over the current data and ask each for its
 * last value.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElteVex.Pointers.Implementation
{
    class StochSPointer : PointerBase
    {
        private PointerBase _MA = null;
        private PointerBase _StochFast = null;
        /// <summary>
        /// Copy of the inner pointer's series 0.
        /// </summary>
        private List<double> _KFastBuf = new List<double>();

        public StochSPointer(PointerDescription pointerDescription)
            : base(pointerDescription)
        {

        }

        

        private void InitMA()
        {
            _MA = null;
            double maTypeValue = _description.Params[2].Value;
            double tempSPeriod = _description.Params[3].Value;
            var params_ = PointerFactory.CreateDescription((PointerType.PointerTypeValue)(int)maTypeValue);
            params_.ChangeParamValue(0, tempSPeriod);

            _MA = PointerFactory.CreatePointer(params_.Type, params_);

            if (!_MA.Init(new InputSeries() { Close = _outputSeries[0]}))
            {
                throw new ArgumentException("Ma.Init failede");
            }
        }

        private void InitStochasticFast()
        {
            _StochFast = null;

            double fastK_InTimePeriod = _description.Params[0].Value;
            double slowD_InTimePeriod = _description.Params[1].Value;
            double slowD_InMAType = _description.Params[2].Value;

            var params_ = PointerFactory.CreateDescription(PointerType.PointerTypeValue.STOCHBASE);

           
            params_.ChangeParamValue(0, fastK_InTimePeriod);
            params_.ChangeParamValue(1, slowD_InTimePeriod);
            params_.ChangeParamValue(2, slowD_InMAType);

            _StochFast = PointerFactory.CreatePointer(params_.Type, params_);
            
            if (!_StochFast.Init(new InputSeries() { Close = _inputSeries.Close, Max = _inputSeries.Max, Min = _inputSeries.Min}))
            {
                throw new ArgumentException("StochFast.Init failede");
            }

            ReallocateKFastBuffer();
        }
        private void ReallocateKFastBuffer()
        {
            // When the buffer is not already longer than the input, Resize is called on it with
            // twice the input length and NaN as the fill value.
            if (_KFastBuf.Count > _inputLength) return;
            _KFastBuf.Resize(_inputLength * 2, double.NaN);
        }
        protected override void Initialize()
        {
            _KFastBuf.Clear();
            _MA = null;
            _StochFast = null;
        }
        protected override void OnCalculate()
        {
            InitStochasticFast();
            
            _StochFast.Calculate(_inputLength);
            OutputLength = _StochFast.OutputLength;
            // Zero output from the inner stochastic stops the pass here, and series 0 and 1 are
            // left as they were.
            if (OutputLength == 0) return;

            // copy the result
            _KFastBuf.Clear();
            _KFastBuf.AddRange(_StochFast.OutputSeries(0));
            _outputSeries[0].Clear();
            _outputSeries[0].AddRange(_StochFast.OutputSeries(1));


            InitMA();

            // Moves the MA's start past the leading NaN values of series 0, so the average begins
            // at the first real value.
            while (double.IsNaN(_outputSeries[0][_MA.Description.InputStartIndex]))
            {
                _MA.Description.InputStartIndex += 1 ;
            }

            _MA.Calculate(_inputLength);

            _outputSeries[1].Clear();
            // Series 1 gets one NaN for each bar without an MA value, followed by the MA's last
            // OutputLength values. For example, 50 bars with 40 MA values gives 10 NaN followed by
            // those 40.
            _outputSeries[1].Resize(_inputLength - _MA.OutputLength, double.NaN);
            _outputSeries[1].InsertRange(_inputLength - _MA.OutputLength, _MA.OutputSeries(0).GetRange(_MA.OutputSeries(0).Count - _MA.OutputLength, _MA.OutputLength));
        }
        protected override void OnCalculateLast()
        {
            if (OutputLength == 0)
            {
                Calculate(_inputLength);
            }
            else
            {
                if(!_StochFast.Init(new InputSeries() { Close = _inputSeries.Close, Max = _inputSeries.Max, Min = _inputSeries.Min}))
                {
                    throw new ArgumentException("StochFast.Init failede");
                }
                
                ReallocateKFastBuffer();
                _StochFast.CalculateLast(_inputLength);


                _KFastBuf.Clear();
                _KFastBuf.AddRange(_StochFast.OutputSeries(0));

                _outputSeries[0].Clear();
                _outputSeries[0].AddRange(_StochFast.OutputSeries(1));

                // The MA is re-initialized on the freshly refilled series 0 before its incremental
                // update.
                if (!_MA.Init(new InputSeries() { Close = _outputSeries[0] }))
                {
                    throw new ArgumentException("Ma.Init failede");
                }


                _MA.CalculateLast(_inputLength);

                _outputSeries[1].Resize(_inputLength - _MA.OutputLength);
                _outputSeries[1].InsertRange(_inputLength - _MA.OutputLength, _MA.OutputSeries(0).GetRange(_MA.OutputSeries(0).Count - _MA.OutputLength, _MA.OutputLength));
                OutputLength = _MA.OutputLength;
            }
        }
    }
}

/*
 * Fast stochastic oscillator. For each bar it takes the close's position between the lowest low
 * and highest high of the last fast-K bars, scales it to 0–100, and writes it to output series 0.
 * A moving average of that series goes to series 1, with its type and period taken from parameters
 * 2 and 1. The MA pointer reads series 0 directly as its close input, so it is rebuilt only after
 * series 0 is filled and moved. _inputIndex and _outputIndex remember where the next bar goes, so
 * single-bar updates can append a bar or redo the last one.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ElteVex.Pointers.Implementation
{
    class StochBasePointer : PointerBase
    {
        /// <summary>
        /// Write position in series 0 for the next bar; after a full pass it is shifted to match
        /// input indices.
        /// </summary>
        private int _outputIndex = 0;
        private int _inputIndex = 0;
        private PointerBase _maPointer = null;
        /// <summary>
        /// Called with a window's start and end indices on the Max and Min series; both are reset
        /// at every full pass.
        /// </summary>
        private MinMaxElement _maxElement = new MaxElement();
        private MinMaxElement _minElement = new MinElement();

        public StochBasePointer(PointerDescription pointerDescription)
            : base(pointerDescription)
        {
        }
        protected override void Initialize()
        {
            _maPointer = null;
        }

        private void InitMA(int inputStartIndex)
        {
            double maType = _description.Params[2].Value;
            double unStochSPeriodValue = _description.Params[1].Value;

            _maPointer = null;
            // The description and the pointer itself are both created from the MA type in
            // parameter 2.
            PointerDescription params_ = PointerFactory.CreateDescription((PointerType.PointerTypeValue)(int)maType);
            params_.ChangeParamValue(0, unStochSPeriodValue);
            params_.InputStartIndex = inputStartIndex;

            _maPointer = PointerFactory.CreatePointer((PointerType.PointerTypeValue)(int)maType, params_);

            if (!_maPointer.Init(new InputSeries() { Close = _outputSeries[0]}))
            {
                throw new ArgumentException("smaPtr.Init failede");
            }
        }
        protected override void OnCalculate()
        {
            double unFastkPeriodValue = _description.Params[0].Value;
            double unStochSPeriodValue = _description.Params[1].Value;


            // Both the fast-K window and the smoothing window must fit in the data. With 20 bars,
            // fast-K 14 and period 3, the values are 7 and 5, so the pass runs; with 14 bars they
            // are 1 and -1, so it stops.
            int unBegIdx = _inputLength - (int)unFastkPeriodValue + 1;
            int TempInt = unBegIdx - (int)unStochSPeriodValue + 1;

            /* Identify the day at the start of the lookback for
             * the specified period. This is evaluated as:
             *
             *    unBegIdx - Back up "unFastkPeriod - 1" days.
             *
             *
             *   +1 One is added in the above expression because
             *      we don't include "Today" in the look back.
             *
             */

            if (unBegIdx <= 0 || TempInt <= 0)
            {
                return;
            }

            _maxElement.Reset();
            _minElement.Reset();

            // The first complete window ends at index fastK - 1; values are written from output
            // index 0 and moved afterwards.
            _inputIndex = (int)unFastkPeriodValue - 1;
            _outputIndex = 0;
            
            while (_inputIndex < _inputLength)
            {
                int startIndex = _inputIndex - (int)unFastkPeriodValue + 1;
                double highestHigh = _maxElement.GetValue(_inputSeries.Max, startIndex, _inputIndex);
                double lowestLow = _minElement.GetValue(_inputSeries.Min, startIndex, _inputIndex);
                double close = _inputSeries.Close[_inputIndex];

                // A flat window, where high equals low, gives 0 instead of a division by zero.
                if (highestHigh - lowestLow != 0.0)
                {
                    _outputSeries[0][_outputIndex] = ((close - lowestLow) / (highestHigh - lowestLow)) * 100.0;
                }
                else
                {
                    _outputSeries[0][_outputIndex] = 0;
                }


                _outputIndex++;
                _inputIndex++;
            }

            OutputLength = _outputIndex;
            // Count of leading bars without a value. It equals fastK - 1, because the loop ends
            // with _inputIndex at the input length.
            int outpuStartIndex = _inputIndex - _outputIndex;
            MoveOutput(0, outpuStartIndex);
            // Puts the write index onto input positions so that later updates write series 0 at
            // the bar's own input index.
            _outputIndex = _outputIndex + outpuStartIndex;

            // The MA starts where series 0 has its first value.
            InitMA(outpuStartIndex);

            _maPointer.Calculate(_inputLength);

            _outputSeries[1].Clear();

            _outputSeries[1].AddRange(_maPointer.OutputSeries(0));

            _lastLength = _inputLength;
        }

       
        protected override void OnCalculateLast()
        {
            if (OutputLength == 0)
            {
                Calculate(_inputLength);
                return;
            }
                

            // An unchanged length means the last bar was revised, so both indices step back and
            // that bar is recomputed in place. A new length appends one bar.
            if (_inputLength == _lastLength)
            {
                _inputIndex--;
                _outputIndex--;
            }
            else
            {
                OutputLength++;
                _lastLength = _inputLength;
            }

            double unFastkPeriodValue = _description.Params[0].Value;
            double unStochSPeriodValue = _description.Params[1].Value;

            int startIndex = _inputIndex - (int)unFastkPeriodValue + 1;
            double highestHigh = _maxElement.GetValue(_inputSeries.Max, startIndex, _inputIndex);
            double lowestLow = _minElement.GetValue(_inputSeries.Min, startIndex, _inputIndex);
            double close = _inputSeries.Close[_inputIndex];

            if (highestHigh - lowestLow != 0.0)
            {
                _outputSeries[0][_outputIndex] = ((close - lowestLow) / (highestHigh - lowestLow)) * 100.0;
            }
            else
            {
                _outputSeries[0][_outputIndex] = 0;
            }

            _inputIndex++;
            _outputIndex++;

            _maPointer.CalculateLast(_inputLength);
            _outputSeries[1].Clear();
            _outputSeries[1].AddRange(_maPointer.OutputSeries(0));
            // OutputLength is finally taken from the MA pointer, not from the K series.
            OutputLength = _maPointer.OutputLength;
        }
    }
}

/*
 * Computes MACD into three outputs. Output 0 is the difference of two EMAs of close (periods from
 * parameters 0 and 1), output 1 is the signal line (an EMA of that difference with the period from
 * parameter 2), and output 2 is the histogram (MACD minus signal). OnCalculate builds each EMA
 * from index 0, aligns series of different lengths by their ends, and reuses output buffers: the
 * two price EMAs land in outputs 0 and 1, then the MACD overwrites output 0 and the signal
 * overwrites output 1. MoveValues then shifts all outputs to line up with the input and moves the
 * stored indices with them. The per-EMA arrays (slots 0, 1 and 2 for the two price EMAs and the
 * signal) keep multipliers and the last two values, so OnCalculateLast can advance each EMA by one
 * step.
 */
using System;
using System.Linq;
using System.Collections.Generic;

namespace ElteVex.Pointers.Implementation
{
	class MacdPointer : PointerBase
    {
        private const int EMA_SHORT = 0;
        private const int EMA_LONG = 1;
        private const int EMA_SIGNAL = 2;

        /// <summary>
        /// Count of MACD values and, after MoveValues, the position just past the last one in
        /// output 0; _HistogramOutputIndex plays the same role for output 2.
        /// </summary>
        private int _macdOutputIndex;
        private int _HistogramOutputIndex;
        /// <summary>
        /// Set when EMA 1 yields more values, i.e. has the shorter period. The MACD is then EMA 1
        /// minus EMA 0, so the line is the shorter-period EMA minus the longer one whenever the
        /// periods differ, and OnCalculateLast subtracts in the same order.
        /// </summary>
        private bool _bShorterIsLonger;
        /// <summary>
        /// Per-EMA write position; CalculateEMA counts it up from 0 and leaves it equal to that
        /// EMA's value count.
        /// </summary>
        private int[] _outputIndex = new int[3] { -1, -1, -1 };
        private double[] _dmulti1 = new Double[3] { double.NaN, double.NaN, double.NaN };
        private double[] _dmulti2 = new Double[3] { double.NaN, double.NaN, double.NaN };
        private double[] m_currentEmaValue = new Double[3] { double.NaN, double.NaN, double.NaN };
        private double[] _previousEmaValue = new Double[3] { double.NaN, double.NaN, double.NaN };
        /// <summary>
        /// Indexed by output series, not by EMA: these are the value counts of outputs 0, 1 and 2.
        /// </summary>
        private int[] _arrunOutputLength = new int[3] { -1, -1, -1 };

        public MacdPointer(PointerDescription pointerDescription) : base(pointerDescription)
        {
        }

        /// <summary>
        /// EMA
        /// Exponential Moving Average: 
        /// It is a moving average. An exponential moving average applies increasing weight from the oldest sample to the newest sample. In other
        /// words, the newest sample has the most impact on the moving average.
        /// </summary>
        private void CalculateEMA(List<double> a_input, int a_unInputLength, int a_outputIndex, int a_emaTmpIndex)
        {
            // a_emaTmpIndex selects both the period parameter and the per-EMA state slot;
            // a_outputIndex selects the output series written.
            Param pOptInTimePeriod = _description.Params[a_emaTmpIndex];

            if (!pOptInTimePeriod.Validate())
            {
                _arrunOutputLength[a_outputIndex] = 0;
                return;
            }

            /* Verify required price component. */
            if (a_unInputLength < pOptInTimePeriod.Value)
            {
                _arrunOutputLength[a_outputIndex] = 0;
                return;
            }

            double dOutRealSma = 0.0;

            //   3. Calc first SMA, it is used as starting point for EMA, no moveOutput()
            PointerDescription smaDesc = PointerFactory.CreateDescription(PointerType.PointerTypeValue.SMA);
            smaDesc.ChangeParamValue(0, pOptInTimePeriod.Value);

            PointerBase smaPtr = PointerFactory.CreatePointer(smaDesc);

            if (!smaPtr.Init(new InputSeries { Close = a_input }))
                throw new ArgumentException("SMA.Init failede");

            // The SMA runs on exactly the first period inputs, so its last value is their mean,
            // which becomes the EMA's first value at index 0.
            smaPtr.Calculate((int)pOptInTimePeriod.Value);

            dOutRealSma = smaPtr.OutputSeries(0).Last();

            _outputSeries[a_outputIndex][0] = dOutRealSma;
            _outputIndex[a_emaTmpIndex]++;

            /* Process the data, initialize with the Simple Moving Average. */
            _dmulti1[a_emaTmpIndex] = 2.0 / (pOptInTimePeriod.Value + 1.0);

            _dmulti2[a_emaTmpIndex] = 1.0 - _dmulti1[a_emaTmpIndex];

            // Produces input length minus period plus 1 values, e.g. 19 for 30 closes at period
            // 12.
            for (int i = (int)pOptInTimePeriod.Value; i < a_unInputLength; i++)
            {
                double x = a_input[i];

                double ai = _outputSeries[a_outputIndex][_outputIndex[a_emaTmpIndex] - 1];
                _outputSeries[a_outputIndex][_outputIndex[a_emaTmpIndex]] = x * _dmulti1[a_emaTmpIndex] + ai * _dmulti2[a_emaTmpIndex];
                _outputIndex[a_emaTmpIndex]++;
            }

            _arrunOutputLength[a_outputIndex] = _outputIndex[a_emaTmpIndex];

            // The previous value is stored only when there are at least two values, which is why
            // OnCalculateLast recomputes fully when an EMA has just one (see PreviousEma).
            if (_outputIndex[a_emaTmpIndex] > 1)
            {
                m_currentEmaValue[a_emaTmpIndex] = _outputSeries[a_outputIndex][_outputIndex[a_emaTmpIndex] - 1];
                _previousEmaValue[a_emaTmpIndex] = _outputSeries[a_outputIndex][_outputIndex[a_emaTmpIndex] - 2];
            }
        }

        /// <summary>
        /// MACD Line: (12-day EMA - 26-day EMA)
        /// </summary>
        private void CalculateMACD()
        {
            List<double> ema_0Result = _outputSeries[0];
            List<double> ema_1Result = _outputSeries[1];

            int ema_0_Length = _arrunOutputLength[0];
            int ema_1_Length = _arrunOutputLength[1];


            // Both EMAs start at index 0 but cover different bars, so the longer series, from the
            // shorter period, is offset by the length difference to match bars.
            if (ema_1_Length > ema_0_Length)
            {
                ema_0Result = _outputSeries[1];
                ema_1Result = _outputSeries[0];

                ema_0_Length = _arrunOutputLength[1];
                ema_1_Length = _arrunOutputLength[0];

                _bShorterIsLonger = true;
            }

            int diff = ema_0_Length - ema_1_Length;

            _macdOutputIndex = 0;
            while (_macdOutputIndex < ema_1_Length)
            {
                // Example: 19 and 5 values give diff 14, so MACD[j] = longer[14 + j] - shorter[j]
                // for j from 0 to 4. Writing into output 0 in place works because each step reads
                // index j or diff + j before index j is written.
                _outputSeries[0][_macdOutputIndex] = ema_0Result[diff + _macdOutputIndex] - ema_1Result[_macdOutputIndex];
                _macdOutputIndex++;
            }

            _arrunOutputLength[0] = _macdOutputIndex;
        }

        /// <summary>
        /// Histogram Line: Difference of the MACD from the Signal Line (subtract 9-day EMA from the MACD line)
        /// </summary>
        private void CalculateHistogram()
        {
            // The signal starts signal-period - 1 MACD values later; e.g. 5 MACD values with
            // period 3 give 3 signal values and diff 2.
            int diff = _arrunOutputLength[0] - _arrunOutputLength[1];

            _HistogramOutputIndex = 0;
            while (_HistogramOutputIndex < _arrunOutputLength[1])
            {
                _outputSeries[2][_HistogramOutputIndex] =
                    _outputSeries[0][diff + _HistogramOutputIndex] - _outputSeries[1][_HistogramOutputIndex];

                _HistogramOutputIndex++;
            }

            _arrunOutputLength[2] = _HistogramOutputIndex;
        }


        private void CalculateLastEMA(List<double> a_input, int a_unInputLength, int a_emaTmpIndex)
        {
            // When the input length is unchanged, the newest input was revised, so the EMA is
            // recomputed from the saved previous value. When the input is longer, the current
            // value becomes the previous one, the EMA steps forward and its position advances.
            if (_inputLength == _lastLength) 
            {
                double x = a_input[a_unInputLength - 1];
                double ai = _previousEmaValue[a_emaTmpIndex];

                m_currentEmaValue[a_emaTmpIndex] = x * _dmulti1[a_emaTmpIndex] + ai * _dmulti2[a_emaTmpIndex];
            }
            else
            {
                double x = a_input[a_unInputLength - 1];
                double ai = m_currentEmaValue[a_emaTmpIndex];

                _previousEmaValue[a_emaTmpIndex] = m_currentEmaValue[a_emaTmpIndex];
                m_currentEmaValue[a_emaTmpIndex] = x * _dmulti1[a_emaTmpIndex] + ai * _dmulti2[a_emaTmpIndex];
                _outputIndex[a_emaTmpIndex]++;
            }
        }

        protected override void OnCalculate()
        {
            CalculateEMA(_inputSeries.Close, _inputLength, 0, 0);

            CalculateEMA(_inputSeries.Close, _inputLength, 1, 1);

            // One of the price EMAs could not be formed (invalid period or too few closes), so all
            // counts are cleared and nothing is output.
            if (_arrunOutputLength[0] == 0 || _arrunOutputLength[1] == 0)
            {
                OutputLength = 0;
                _arrunOutputLength[0] = 0;
                _arrunOutputLength[1] = 0;
                _arrunOutputLength[2] = 0;
                return;
            }

            CalculateMACD();

            // The signal reads the MACD from output 0 and overwrites output 1, whose price EMA is
            // no longer needed once the MACD exists.
            CalculateEMA(_outputSeries[0], _arrunOutputLength[0], 1, 2);

            // With too few MACD values for a signal, the MACD is still shifted into place and
            // reported, with no histogram.
            if (_arrunOutputLength[1] == 0)
            {
                MoveOutput(0, _inputLength - _arrunOutputLength[0]);
                MoveOutput(1, _inputLength - _arrunOutputLength[1]);

                OutputLength = (_arrunOutputLength[0] > 0 || _arrunOutputLength[1] > 0) ? _arrunOutputLength[0] : 0;
                _arrunOutputLength[2] = 0;

                return;
            }

            CalculateHistogram();

            MoveValues();

            // OutputLength is the MACD count only when all three series have values.
            OutputLength = (_arrunOutputLength[0] > 0 && _arrunOutputLength[1] > 0 && _arrunOutputLength[2] > 0)
                ? _arrunOutputLength[0] : 0;
        }

        /// <summary>
        /// Each output is shifted by input length minus its count, and the stored indices move by
        /// matching amounts. _macdOutputIndex becomes the input length, and the signal slot's
        /// _outputIndex becomes input length - 1, the index of the last signal value, which
        /// OnCalculateLast writes through.
        /// </summary>
        private void MoveValues()
        {
            MoveOutput(0, _inputLength - _arrunOutputLength[0]);
            MoveOutput(1, _inputLength - _arrunOutputLength[1]);
            MoveOutput(2, _inputLength - _arrunOutputLength[2]);

            _outputIndex[0] += _inputLength - _arrunOutputLength[0] - 1;
            _outputIndex[1] += _inputLength - _arrunOutputLength[1] - 1;
            _outputIndex[2] += _inputLength - _arrunOutputLength[2] - 1;

            _macdOutputIndex += _inputLength - _arrunOutputLength[0];
            _HistogramOutputIndex += _inputLength - _arrunOutputLength[2];
            _lastLength = _inputLength;
        }

        /// <summary>
        /// Right after OnCalculate this reduces to the value count of EMA emaIndex. For the signal,
        /// _outputIndex[2] is L - 1 after MoveValues, so (L - 1) - L + count + 1 = count; the same
        /// cancelling holds for slots 0 and 1 against the counts of outputs 0 and 1 used in
        /// MoveValues.
        /// </summary>
        private int PreviousEma( int emaIndex)
        {
            return  _outputIndex[emaIndex] - _lastLength + _arrunOutputLength[emaIndex] + 1;
        }


        /// <summary>
        /// Advances both price EMAs, the MACD, the signal and the histogram by one step for the
        /// newest close. It replaces the last values when the input length is unchanged and appends
        /// when the input grew. An empty series, or an EMA whose PreviousEma count is 1 and so has
        /// no stored previous value, sends it to a full Calculate instead.
        /// </summary>
        protected override void OnCalculateLast()
        {
            /* Validate period and check if need initialize value */
            if (_arrunOutputLength[0] == 0 || _arrunOutputLength[1] == 0 || _arrunOutputLength[2] == 0)
            {
                Calculate(_inputLength);
                return;
            }

            /* Validate period and check if need initialize value */
            if (PreviousEma(0) == 1 || PreviousEma(1) == 1 || PreviousEma(2) == 1)
            {
                Calculate(_inputLength);
                return;
            }

            /* Calculate the first (FAST) EMA */
            CalculateLastEMA(_inputSeries.Close, _inputLength, 0);

            /* Calculate the second (SLOW) EMA */
            CalculateLastEMA(_inputSeries.Close, _inputLength, 1);

            // The MACD uses the same subtraction order that CalculateMACD chose.
            if (_inputLength == _lastLength)
            {
                if (!_bShorterIsLonger)
                    _outputSeries[0][_macdOutputIndex - 1] = m_currentEmaValue[0] - m_currentEmaValue[1];
                else
                    _outputSeries[0][_macdOutputIndex - 1] = m_currentEmaValue[1] - m_currentEmaValue[0];
            }
            else
            {
                if (!_bShorterIsLonger)
                    _outputSeries[0][_macdOutputIndex] = m_currentEmaValue[0] - m_currentEmaValue[1];
                else
                    _outputSeries[0][_macdOutputIndex] = m_currentEmaValue[1] - m_currentEmaValue[0];

                _macdOutputIndex++;
                _arrunOutputLength[0] = _macdOutputIndex;
                OutputLength++;
            }

            /* Calculate the third EMA */
            CalculateLastEMA(_outputSeries[0], _macdOutputIndex, 2);

            // After MoveValues, _outputIndex[2] is the index of the newest signal value; an append
            // has just advanced it by one.
            _outputSeries[1][_outputIndex[2]] = m_currentEmaValue[2];

            if (_inputLength == _lastLength + 1)
                _arrunOutputLength[1] = _outputIndex[2];

            // The histogram for the newest bar is the newest MACD minus the newest signal,
            // overwritten or appended in the same way as the MACD.
            if (_inputLength == _lastLength)
                _outputSeries[2][_HistogramOutputIndex - 1] = _outputSeries[0][_macdOutputIndex - 1] - _outputSeries[1][_outputIndex[2]];
            else
            {
                _outputSeries[2][_HistogramOutputIndex] = _outputSeries[0][_macdOutputIndex - 1] - _outputSeries[1][_outputIndex[2]];
                _HistogramOutputIndex++;
                _arrunOutputLength[2] = _HistogramOutputIndex;
            }

            _lastLength = _inputLength;
        }

        /// <summary>
        /// Zeroes the write positions that CalculateEMA counts up from and the counts that
        /// OnCalculateLast checks, so the first OnCalculateLast after this takes the full path.
        /// _bShorterIsLonger is cleared because CalculateMACD only ever sets it.
        /// </summary>
        protected override void Initialize()
        {
            _lastLength = 0;

            _outputIndex[0] = 0;

            _dmulti1[0] = 0;
            _dmulti2[0] = 0;

            _previousEmaValue[0] = 0;
            _previousEmaValue[0] = 0;

            _outputIndex[1] = 0;

            _dmulti1[1] = 0;
            _dmulti2[1] = 0;

            _previousEmaValue[1] = 0;
            _previousEmaValue[1] = 0;

            _outputIndex[2] = 0;

            _dmulti1[2] = 0;
            _dmulti2[2] = 0;

            _previousEmaValue[2] = 0;
            _previousEmaValue[2] = 0;

            _macdOutputIndex = 0;
            _HistogramOutputIndex = 0;
            _bShorterIsLonger = false;

            _arrunOutputLength[0] = 0;
            _arrunOutputLength[1] = 0;
            _arrunOutputLength[2] = 0;
        }
    }   // class MacdPointer
}   // namespace ElteVex.Pointers.Implementation

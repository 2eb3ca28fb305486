/*
 * Variance of the close series around a moving average. For each bar that has an MA value, the
 * mean squared difference between the last period closes and that MA value goes to output series
 * 0. The MA pointer reads the same closes and takes its type from parameter 1 and its period from
 * parameter 0. _inputStartIndex and _maIndex track the next window start and MA position, so
 * single-bar updates can append a bar or redo the last one. StddevPointer reads the MA through
 * MAOutput.
 */
using System;
using System.Collections.Generic;

namespace ElteVex.Pointers.Implementation
{
    class VarPointer : PointerBase
    {
        PointerBase _maPointer = null;

        /// <summary>
        /// Start of the next variance window in the input.
        /// </summary>
        int _inputStartIndex = 0;
        /// <summary>
        /// Index of the next MA value; single-bar updates also use it as the output index.
        /// </summary>
        int _maIndex = 0;

        public List<double> MAOutput
        {
            // Throws a null reference until InitMA has run.
            get { return (_maPointer.OutputSeries(0)); }
        }
        public VarPointer(PointerDescription pointerDescription)
            : base(pointerDescription)
        {
        }
        protected override void OnCalculate()
        {
            double maPeriodValue = _description.Params[1].Value;

            double unTimePeriodValue = _description.Params[0].Value;

            // A period longer than the data gives no output, and OutputLength is not touched.
            if ((int)unTimePeriodValue > _inputLength)
            {
                
                return;
            }

            //create a SMA algirithm
            /*The average prize is calculated as a MA (moving average). 
            * the moving average is calulated within the period defined to include new prizes in this period and exclude old prizes 
            * based on Prize, instrument and Time buffers*/
            InitMA();

            //calculate a SMA indicator
            
            _maPointer.Calculate(_inputLength);

            int maOutputLen = _maPointer.OutputLength;
            if (maOutputLen <= 0) return;

            // The MA values are taken to end at the last bar, so the first one sits at input
            // length minus their count; 100 bars with 91 values give 9.
            int maStartIndex = _inputLength - maOutputLen;

            // Each window ends at its MA bar; MA start 9 with period 10 gives the window 0 to 9.
            _inputStartIndex = maStartIndex - (int)unTimePeriodValue +1;
            _maIndex = maStartIndex;

            /*calculate an output idicator */
            int dkfOut = 0;
            while (maStartIndex < _inputLength)
            {
                double sum = CalculateVar(_inputStartIndex, MAOutput[_maIndex]);
                _outputSeries[0][dkfOut] = sum;
                dkfOut++;
                maStartIndex++;
                _inputStartIndex++;
                _maIndex++;
            }
            //Sum calcylqted of VAR algoright has number of elements equals to  numebr of exemined moving average elements.
            OutputLength = _maIndex;//stetment is correct.
            _lastLength = _inputLength;
            // Values were written from index 0, and the offset passed is the count of bars without
            // one.
            MoveOutput(0, _inputLength - dkfOut);
            
        }

        private double CalculateVar(int a_inputStartIndex, double a_MAValue)
        {
            double unTimePeriodValue = _description.Params[0].Value;
            int dkfIndex = 0;
            double kfOutput = 0.0;
            // Divides by the period, not by period - 1; closes 1, 2 and 3 around an MA of 2 give
            // (1 + 0 + 1) / 3 ≈ 0.67.
            while (dkfIndex < (int)unTimePeriodValue)
            {
                double kfInputValue = _inputSeries.Close[dkfIndex + a_inputStartIndex] - a_MAValue;
                kfOutput += kfInputValue * kfInputValue;
                dkfIndex++;
            }          
            return kfOutput / (int)unTimePeriodValue;
        }

        protected override void OnCalculateLast()
        {
            if (OutputLength == 0)
            {
                Calculate(_inputLength);
                return;
            }
                
            // Once the input has grown beyond twice the MA series length, a full pass is run
            // instead of an update.
            if (_inputLength > MAOutput.Count * 2)
            {
                Calculate(_inputLength);
                return;
            }

            _maPointer.CalculateLast(_inputLength);

            // Same length means the last bar changed, so the window start and MA index step back
            // to point at that bar again.
            if (_inputLength == _lastLength)
            {
                _inputStartIndex--;
                _maIndex--;
            }

            // Uses the MA value just updated for the last bar.
            double result = CalculateVar(_inputStartIndex, MAOutput[_maIndex]);

            _outputSeries[0][_maIndex] = result;

            _inputStartIndex ++;         
            _maIndex++;

            OutputLength = _maIndex;
            _lastLength = _inputLength;
        }

        /// <summary>
        /// InitMA.
        /// </summary>
        private void InitMA()
        {
            _maPointer = null;

            double maTypeValue = _description.Params[1].Value;
            double unTimePeriodValue = _description.Params[0].Value;
            var maType = (PointerType) (PointerType.PointerTypeValue)(int)maTypeValue;

            var maPointerDescription = PointerFactory.CreateDescription(maType);
            maPointerDescription.ChangeParamValue(0, unTimePeriodValue);
            _maPointer = PointerFactory.CreatePointer(maType, maPointerDescription);

            if (!_maPointer.Init(new InputSeries() { Close = _inputSeries.Close }))
            {
                throw new ArgumentException("smaPtr.Init failede");
            }
        }

        protected override void Initialize()
        {
        }
    }
}

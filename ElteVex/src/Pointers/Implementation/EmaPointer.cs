/*
 * Computes an exponential moving average of close prices. OnCalculate seeds it with the simple
 * moving average of the first period closes, taken from a temporary SMA pointer. It then applies
 * ema = close * k + previous * (1 - k), with k = 2 / (period + 1), to each later close.
 * OnCalculateLast redoes only the final index from the value just before it.
 */
using System;

namespace ElteVex.Pointers.Implementation
{
   class EmaPointer : PointerBase
   {
      private int _outputIndex;
      private double _dmulti1;
      private double _dmulti2;

      public EmaPointer(PointerDescription pointerDescription) : base(pointerDescription)
      {
      }

      protected override void OnCalculate()
      {
         Param ldOptPeriod = _description.Params[0];
         if (_inputLength < ldOptPeriod.Value)
            return;

         double dOutRealSma = 0.0;
         PointerDescription smaDesc = PointerFactory.CreateDescription( PointerType.PointerTypeValue.SMA);
         smaDesc.InputStartIndex = 0;
         smaDesc.ChangeParamValue(0, ldOptPeriod);
         PointerBase smaPtr = PointerFactory.CreatePointer(PointerType.PointerTypeValue.SMA, smaDesc);

         InputSeries input = new InputSeries();
         input.Close = _inputSeries.Close;

         if (!smaPtr.Init(input))
            throw new ArgumentException( "smaPtr.Init failede");

         smaPtr.Calculate((int)ldOptPeriod.Value);
         dOutRealSma = smaPtr.OutputSeries(0)[(int)smaPtr.OutputFirstIndex - 1];

		  _outputIndex = _description.InputStartIndex;

		  _outputSeries[0][_outputIndex] = dOutRealSma;
		  _outputIndex++;

		  // Example: period 9 gives k = 0.2; a close of 50 after an EMA of 45 yields 10 + 36 = 46.
		  _dmulti1 = 2.0 / (ldOptPeriod.Value + 1.0);
         _dmulti2 = 1.0 - _dmulti1;

		  for (int i = (int)ldOptPeriod.Value; i < _inputLength; i++)
		  {
			 double x = _inputSeries.Close[i];

			 double ai = _outputSeries[0][_outputIndex - 1];
			 _outputSeries[0][_outputIndex] = x * _dmulti1 + ai * _dmulti2;
			_outputIndex ++;
		  }

		  _lastLength = _inputLength;
		  OutputLength = _outputIndex;
		  MoveOutput( 0, _inputLength - _outputIndex);
	    }

        protected override void OnCalculateLast()
        {
            if (OutputLength == 0)
            {
                Calculate(_inputLength);
                return;
            }

            // A single value means only the seed exists, with no earlier EMA to step from.
            if (_outputIndex == 1)
            {
                Calculate(_inputLength);
                return;
            }

            double x           = _inputSeries.Close[_inputLength - 1];
            // The outputs were shifted to end at the last input index, so index length-2 holds the
            // EMA before the final bar, whether that bar was revised or appended.
            double previousEma = _outputSeries[0][_inputLength - 2];

            _outputSeries[0][_inputLength - 1] = (x * _dmulti1) + (previousEma * _dmulti2);
            // Only an appended bar moves the counters; a revised bar just overwrites its value.
            if (_inputLength != _lastLength)
            {
                _outputIndex++;
                OutputLength = _outputIndex;
                _lastLength = _inputLength;
            }
        }

      protected override void Initialize()
      {
         _outputIndex = 0;
         _dmulti1 = 0.0;
         _dmulti2 = 0.0;
      }
   }
}

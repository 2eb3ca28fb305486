/*
 * Computes a commodity channel index from the typical price (high + low + close) / 3, using a ring
 * buffer that holds the last period typical prices. OnCalculate fills period-1 slots first. For
 * each later bar it stores the typical price, takes the mean and the mean absolute deviation of
 * the whole buffer, and outputs (price - mean) / (0.015 * mean deviation). _bufferPos marks the
 * slot to write next: OnCalculateLast steps it back one when the final bar is revised, so that
 * slot is overwritten, or uses the next slot when a bar is appended.
 */
using System;
using System.Collections.Generic;

using Sitana.Framework;

namespace ElteVex.Pointers.Implementation
{
   class CCiPointer : PointerBase
    {
       /// <summary>
       /// Index of the slot written next; after each bar it moves on and wraps at the end, so
       /// between bars it points at the oldest value.
       /// </summary>
       private int  _bufferPos;
       private List<double> _buffer = new List<double>();

       public CCiPointer(PointerDescription pointerDescription) : base(pointerDescription)
        {
        }

		protected override void OnCalculate()
		{
		   double dblPeriods = _description.Params[0].Value;

		   if( _inputLength < dblPeriods )
		   {
			  return;
		   }

			// One slot per period; together with the filling loop below, every slot is written
			// before the first mean reads the buffer.
			_buffer.Resize((int)dblPeriods, double.NaN);

			List<double> ahigh = _inputSeries.Max;
			List<double> alow = _inputSeries.Min;
			List<double> aclose = _inputSeries.Close;
			double today, lastSMA, lastMD;
			double newCCI;
			int i = 0;
			int outIdx = 0;
			int x;
			int lookbackMinusOne = (int)dblPeriods - 1;

			/* Calculate the first moving average of TypePrice. */
			if ((int)dblPeriods > 1)
			{
				while (i < lookbackMinusOne)
				{
					_buffer[_bufferPos] = (double)((ahigh[i] + alow[i] + aclose[i]) / 3.0);
					i++;

					BufferNextItem();
				}
			}

			// The first pass runs at bar period-1, the first bar with a full buffer, so outIdx
			// ends as input length minus period plus 1.
			do
			{
				today = (double)((ahigh[i] + alow[i] + aclose[i]) / 3.0);

				_buffer[_bufferPos] = today;

				lastSMA = 0;
				for (x = 0; x < (int)dblPeriods; x++)
					lastSMA += _buffer[x];
				lastSMA /= (double)dblPeriods;

				lastMD = 0;
				for (x = 0; x < (int)dblPeriods; x++)
					lastMD += Math.Abs(_buffer[x] - lastSMA);

				double dDeviationNumerator = today - lastSMA;
				// A typical price equal to the mean, or no spread in the buffer, yields 0 instead
				// of dividing.
				if (dDeviationNumerator != 0 && lastMD != 0)
				{
					// Example: typical price 105, mean 100 and a deviation sum of 40 over period
					// 10 give 5 / (0.015 * 4) ≈ 83.3.
					newCCI = dDeviationNumerator / (0.015 * (lastMD / dblPeriods));
					_outputSeries[0][outIdx] = newCCI;
				}
				else
				{
					newCCI = 0;
					_outputSeries[0][outIdx] = 0;
				}

				outIdx++;

				BufferNextItem();

				i++;
			} while (i < _inputLength);

			_lastLength = _inputLength;
			OutputLength = outIdx;

			MoveOutput( 0, _inputLength - outIdx);
		}

		protected override void OnCalculateLast()
		{
		   double dblPeriods = _description.Params[0].Value;

		   double newCCI;
		   double lastMD = 0;
		   double lastSMA = 0;
		   List<double> ahigh = _inputSeries.Max;
		   List<double> alow = _inputSeries.Min;
		   List<double> aclose = _inputSeries.Close;

		   double today;
		   int x = 0;

		   if (OutputLength == 0) 
		   {
				Calculate(_inputLength);
				return;
		   }

		   // When the input length is unchanged, the last bar was revised, and stepping back
		   // returns to the slot holding its old typical price. When the input is longer, the next
		   // slot (the oldest value) is replaced and one output is added.
		   if (_inputLength == _lastLength)
		   {
				BufferPrevItem();
		   }
			else
		   {
				OutputLength++; 
		   }

		   today = (double)((ahigh[_inputLength - 1] + alow[_inputLength - 1] + aclose[_inputLength - 1]) / 3.0);

		   _buffer[_bufferPos] = today;

		   lastSMA = 0;
		   for (x = 0; x < (int)dblPeriods; x++)
			  lastSMA += _buffer[x];
		   lastSMA /= (double)dblPeriods;

		   lastMD = 0;
		   for (x = 0; x < (int)dblPeriods; x++)
			  lastMD += Math.Abs(_buffer[x] - lastSMA);

		   double dDeviationNumerator = today - lastSMA;
		   if (dDeviationNumerator != 0 && lastMD != 0)
		   {
				newCCI = dDeviationNumerator / (0.015 * (lastMD / dblPeriods));
				_outputSeries[0][_inputLength - 1] = newCCI;
		   }
		   else
		   {
				newCCI = 0;
				_outputSeries[0][_inputLength - 1] = 0;
		   }
		   BufferNextItem();

		   _lastLength = _inputLength;
		}

		/// <summary>
		/// Example: with 5 slots, position 4 wraps to 0.
		/// </summary>
		private int BufferNextItem()
		{
		   if (_bufferPos == _buffer.Count - 1)
		   {
			  _bufferPos = 0;
		   }
		   else
		   {
			  _bufferPos++;
		   }
		   return _bufferPos;
		}

		private int BufferPrevItem()
		{
		   if (_bufferPos == 0)
		   {
			  _bufferPos = _buffer.Count - 1;
		   }
		   else
		   {
			  _bufferPos--;
		   }
		   return _bufferPos;
		}

		protected override void Initialize()
		{
			_bufferPos = 0;
		}

    }   // class CCiPointer
}   // namespace ElteVex.Pointers.Implementation

/*
 * Computes the relative strength index of closes with Wilder smoothing. The first value averages
 * the gains and losses of the first period changes; each later bar moves both averages by 1/period
 * of the gap to its own gain or loss. m_dCurr* hold the averages after the last bar and m_dPrev*
 * hold those before it. This lets OnCalculateLast either redo a revised last bar from m_dPrev* or
 * shift the pair forward for a new bar.
 */
namespace ElteVex.Pointers.Implementation
{
    class RsiPointer : PointerBase
    {
        double m_dPrevUpWIMA;
        double m_dPrevDownWIMA;

        double m_dCurrUpWIMA;
        double m_dCurrDownWIMA;

        public RsiPointer(PointerDescription pointerDescription)
            : base(pointerDescription)
        {
        }

        protected override void OnCalculate()
        {
            double period = _description.Params[0].Value;

            // period changes need period + 1 closes.
            if (_inputLength < period + 1 )
            {
                OutputLength = 0;
                return;
            }

            double dUpWildersMA = 0.0, dDownWildersMA = 0.0;

            var close = _inputSeries.Close;
            double dCurClose = 0, dPrevClose = 0;
            int i;

            for (i = 1; i < period + 1; i++)
            {
                dPrevClose = close[i - 1];
                dCurClose = close[i];

                if (dCurClose > dPrevClose)
                    dUpWildersMA += dCurClose - dPrevClose;
                else if (dCurClose < dPrevClose)
                    dDownWildersMA += dPrevClose - dCurClose;
            }

            // Example: over period 14, gains summing to 14 and losses summing to 7 give averages
            // of 1 and 0.5. That is a ratio of 2 and an output of 100 - 100/3, about 66.67.
            dUpWildersMA = dUpWildersMA / period;
            dDownWildersMA = dDownWildersMA / period;

            int dst = 0;
            // With no losses the output is 100, or 0 when there are no gains either.
            if (dDownWildersMA != 0)
                _outputSeries[0][dst] = 100 - (100 / (1 + (dUpWildersMA / dDownWildersMA)));
            else
                _outputSeries[0][dst] = dUpWildersMA != 0 ? 100 : 0;
            dst++;

            m_dCurrUpWIMA = dUpWildersMA;
            m_dCurrDownWIMA = dDownWildersMA;
            while (i < _inputLength)
            {
                dPrevClose = close[i - 1];
                dCurClose = close[i];

                dUpWildersMA = 0;
                dDownWildersMA = 0;

                if (dCurClose > dPrevClose)
                    dUpWildersMA = dCurClose - dPrevClose;
                else if (dCurClose < dPrevClose)
                    dDownWildersMA = dPrevClose - dCurClose;

                m_dPrevUpWIMA = m_dCurrUpWIMA;
                m_dPrevDownWIMA = m_dCurrDownWIMA;

                // Example: with period 14, a previous average of 1 and a gain of 2.4, the new
                // average is 1 + 1.4/14 = 1.1.
                m_dCurrUpWIMA = m_dPrevUpWIMA + (1.0 / period) * (dUpWildersMA - m_dPrevUpWIMA);
                m_dCurrDownWIMA = m_dPrevDownWIMA + (1.0 / period) * (dDownWildersMA - m_dPrevDownWIMA);

                if (m_dCurrDownWIMA != 0)
                {
                    _outputSeries[0][dst] = 100 - (100 / (1 + (m_dCurrUpWIMA / m_dCurrDownWIMA)));
                }
                else
                {
                    _outputSeries[0][dst] = m_dCurrUpWIMA != 0 ? 100 : 0;
                }

                i++; dst++;
            }

            // The first value belongs to bar period, so period bars come first without a value.
            MoveOutput(0, _inputLength - dst);

            OutputLength = dst;
            _lastLength = _inputLength;
        }

        protected override void OnCalculateLast()
        {
            // With a single output, the full pass never set m_dPrev*, so a revision of that only
            // bar is recomputed in full.
            if (OutputLength == 0 || OutputLength == 1 && _inputLength == _lastLength)
            {
                Calculate(_inputLength);
                return;
            }

            double period = _description.Params[0].Value;
            var close = _inputSeries.Close;

            int lastIdx = _inputLength - 1;

            double dUpWildersMA = 0, dDownWildersMA = 0;

            double dPrevClose = close[_inputLength - 2], dCurClose = close[_inputLength -1];

            if (dCurClose > dPrevClose)
                dUpWildersMA = dCurClose - dPrevClose;
            else if (dCurClose < dPrevClose)
                dDownWildersMA = dPrevClose - dCurClose;

            // Only a new bar moves the current averages into m_dPrev*. On a revision m_dPrev*
            // stays put, and the last bar is recomputed from it.
            if (_inputLength != _lastLength)
            {
                m_dPrevUpWIMA = m_dCurrUpWIMA;
                m_dPrevDownWIMA = m_dCurrDownWIMA;
            }

            m_dCurrUpWIMA = m_dPrevUpWIMA + (1.0 / period) * (dUpWildersMA - m_dPrevUpWIMA);
            m_dCurrDownWIMA = m_dPrevDownWIMA + (1.0 / period) * (dDownWildersMA - m_dPrevDownWIMA);

            if (m_dCurrDownWIMA != 0)
            {
                _outputSeries[0][lastIdx] = 100 - (100 / (1 + (m_dCurrUpWIMA / m_dCurrDownWIMA)));
            }
            else
            {
                _outputSeries[0][lastIdx] = m_dCurrUpWIMA != 0 ? 100 : 0;
            }

           
            // Adds 0 on a revision and 1 when one bar has been appended.
            OutputLength += _inputLength - _lastLength;
            _lastLength = _inputLength;
        }

        protected override void Initialize()
        {
            m_dPrevUpWIMA = 0;
            m_dPrevDownWIMA = 0;

            m_dCurrUpWIMA = 0;
            m_dCurrDownWIMA = 0;
        }
    }
}

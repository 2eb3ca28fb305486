/*
 * Computes an average directional index from the Max (high), Min (low) and Close lists of the
 * input. OnCalculate walks the bars in three phases. Bars 1 to period-1 add raw directional
 * movement and true range into running sums. The next period bars decay those sums and average
 * their directional index values into a first ADX, and every later bar updates the ADX by
 * period-weighted smoothing. Along the way it copies the running state at the second-to-last bar
 * into the *Last fields, which OnCalculateLast restores or refreshes to redo only the final bar,
 * replacing it when the input length is unchanged or appending it when the input grew.
 */
using System;
using System.Collections.Generic;

namespace ElteVex.Pointers.Implementation
{
    class AdxPointer : PointerBase
    {
        /// <summary>
        /// Each running value has a *Last twin holding its state after the second-to-last bar;
        /// OnCalculateLast starts from the twin so the final bar can be recomputed as often as it
        /// changes without being counted twice.
        /// </summary>
        private double m_dPrevMinusDM = 0;
        private double m_dPrevMinusDMLast = 0;
        private double m_dPrevTR = 0;
        private double m_dPrevTRLast = 0;
        private double m_dPrevHigh = 0;
        private double m_dPrevHighLast = 0;
        private double m_dPrevLow = 0;
        private double m_dPrevLowLast = 0;
        private double m_dPrevClose = 0;
        private double m_dPrevCloseLast = 0;
        private double m_dDiffP = 0;
        private double m_dDiffPLast = 0;
        private double m_dDiffM = 0;
        private double m_dDiffMLast = 0;
        private double m_dPrevPlusDM = 0;
        private double m_dPrevPlusDMLast = 0;
        /// <summary>
        /// Directional indicator values are recomputed from the smoothed sums on each bar and not
        /// carried between bars, so they have no *Last twin.
        /// </summary>
        private double m_dMinusDI = 0;
        private double m_dPlusDI = 0;
        private double m_dPrevADX = 0;
        private double m_dPrevADXLast = 0;
               
        public AdxPointer(PointerDescription pointerDescription) : base(pointerDescription)
        {
        }

        /// <summary>
        /// Returns the largest of high minus low, |high - previous close| and |low - previous
        /// close|. Example: high 10, low 8 and previous close 11 give 2, 1 and 3, so the result is
        /// 3; a gap from the prior close can lift it above the bar's own span.
        /// </summary>
        private double TrueRange(double a_dTh, double a_dTl, double a_dYc)
        {
            double th_tl = a_dTh - a_dTl;
            double Yc_Th = Math.Abs(a_dTh - a_dYc);

            if (Yc_Th > th_tl)
                th_tl = Yc_Th;

            double yc_tl = Math.Abs(a_dTl - a_dYc);
            if (yc_tl > th_tl)
                return yc_tl;
            else
                return th_tl;
        }

        /// <summary>
        /// OnCalculate's first phase adds into the DM and TR sums and the later phases decay them,
        /// so these must start at zero for the sums to cover only the current input.
        /// </summary>
        protected override void Initialize()
        {
            m_dDiffP = 0;
            m_dDiffPLast = 0;
            m_dDiffM = 0;
            m_dDiffMLast = 0;
            m_dPrevHigh = 0;
            m_dPrevHighLast = 0;
            m_dPrevLow = 0;
            m_dPrevLowLast = 0;
            m_dPrevTR = 0;
            m_dPrevTRLast = 0;
            m_dPrevMinusDM = 0;
            m_dPrevMinusDMLast = 0;
            m_dPrevPlusDM = 0;
            m_dPrevPlusDMLast = 0;
            m_dMinusDI = 0;
            m_dPlusDI = 0;
            m_dPrevADX = 0;
            m_dPrevADXLast = 0;
        }

        protected override void OnCalculate()
        {
            // The period is kept as a double because it serves both as a divisor in the smoothing
            // and, cast to int, as a loop count.
            double unPeriods = _description.Params[0].Value;

            // With too few bars for even the first phase, this returns without touching the output
            // or OutputLength.
            if (unPeriods > _inputLength)
                return;

            List<double> arrdHigh = _inputSeries.Max;
            List<double> arrdLow = _inputSeries.Min;
            List<double> arrdClose = _inputSeries.Close;

            double dDiff;
            double dAdxTemp = 0;

            int unOutIdx = 0;

            int unInIdx = 0;
            int unLookback = (int)unPeriods - 1;

            // Bar 0 only seeds the previous high, low and close; movement and true range start at
            // bar 1.
            m_dPrevHigh = arrdHigh[unInIdx];
            m_dPrevLow = arrdLow[unInIdx];
            m_dPrevClose = arrdClose[unInIdx];

            // First phase: bars 1 to period-1 (1 to 13 for period 14) add plain, undecayed values
            // to the sums.
            while (unLookback-- > 0)
            {
                unInIdx++;
                dDiff = arrdHigh[unInIdx];

                m_dDiffP = dDiff - m_dPrevHigh;
                m_dPrevHigh = dDiff;

                dDiff = arrdLow[unInIdx];

                m_dDiffM = m_dPrevLow - dDiff;
                m_dPrevLow = dDiff;
                // At most one side gains per bar. A down move counts only when it is positive and
                // larger than the up move, and an up move only when it is positive and larger than
                // the down move; equal moves, or no expansion, add nothing. Example: high +2 and
                // low -1 give diffP 2 and diffM 1, so +DM grows by 2.
                if ((m_dDiffM > 0) && (m_dDiffP < m_dDiffM))
                    m_dPrevMinusDM = m_dPrevMinusDM + m_dDiffM;
                else if ((m_dDiffP > 0) && (m_dDiffP > m_dDiffM))
                    m_dPrevPlusDM = m_dPrevPlusDM + m_dDiffP;

                // m_dPrevHigh and m_dPrevLow already hold this bar's values, while the close is
                // still the previous bar's until it is advanced below; TrueRange needs exactly
                // that order.
                dDiff = TrueRange(m_dPrevHigh, m_dPrevLow, m_dPrevClose);

                m_dPrevTR = m_dPrevTR + dDiff;
                m_dPrevClose = arrdClose[unInIdx];
            }

            // Second phase: the next period bars decay the sums and collect their DX values into
            // dAdxTemp.
            unLookback = (int)unPeriods;
            while (unLookback-- > 0)
            {
                unInIdx++;
                // The input must reach index 2*period-1, so it must hold at least 2*period bars
                // (28 for period 14); otherwise OutputLength is set to 0.
                if (unInIdx > _inputLength - 1)
                {
                    OutputLength = 0;
                    return;
                }

                dDiff = arrdHigh[unInIdx];

                m_dDiffP = dDiff - m_dPrevHigh;
                m_dPrevHigh = dDiff;

                dDiff = arrdLow[unInIdx];

                m_dDiffM = m_dPrevLow - dDiff;
                m_dPrevLow = dDiff;

                // Decay step: each sum loses a 1/period share before the new move is added, e.g. a
                // sum of 14 with period 14 becomes 13.
                m_dPrevMinusDM = m_dPrevMinusDM - (m_dPrevMinusDM / unPeriods);
                m_dPrevPlusDM = m_dPrevPlusDM - (m_dPrevPlusDM / unPeriods);

                if ((m_dDiffM > 0) && (m_dDiffP < m_dDiffM))
                    m_dPrevMinusDM += m_dDiffM;
                else if ((m_dDiffP > 0) && (m_dDiffP > m_dDiffM))
                    m_dPrevPlusDM += m_dDiffP;

                dDiff = TrueRange(m_dPrevHigh, m_dPrevLow, m_dPrevClose);

                m_dPrevTR = m_dPrevTR - (m_dPrevTR / unPeriods) + dDiff;

                m_dPrevClose = arrdClose[unInIdx];

                // A smoothed true range near zero (flat prices) skips the DI and DX computation to
                // avoid dividing by zero; that bar then adds nothing to dAdxTemp.
                if (!MathHelper.EqualsZero(m_dPrevTR))
                {
                    m_dMinusDI = 100.0 * (m_dPrevMinusDM / m_dPrevTR);
                    m_dPlusDI = 100.0 * (m_dPrevPlusDM / m_dPrevTR);

                    dDiff = m_dMinusDI + m_dPlusDI;
                    // DX = 100 * |-DI - +DI| / (-DI + +DI); e.g. -DI 20 and +DI 30 give 100 * 10 /
                    // 50 = 20.
                    if (!MathHelper.EqualsZero(dDiff))
                        dAdxTemp += 100.0 * (Math.Abs(m_dMinusDI - m_dPlusDI) / dDiff);

                }
            }
            // The first ADX is the DX sum divided by the full period, counting any bars skipped
            // above.
            m_dPrevADX = dAdxTemp / unPeriods;

            // Outputs are written from index 0 and shifted below to line up with the end of the
            // input.
            _outputSeries[0][unOutIdx] = m_dPrevADX;
            unOutIdx++;

            // Third phase: each remaining bar repeats the decay and DX steps and feeds the DX into
            // the ADX.
            while (unInIdx < _inputLength - 1)
            {
                unInIdx++;

                dDiff = arrdHigh[unInIdx];
                m_dDiffP = dDiff - m_dPrevHigh;
                m_dPrevHigh = dDiff;

                dDiff = arrdLow[unInIdx];
                m_dDiffM = m_dPrevLow - dDiff;
                m_dPrevLow = dDiff;

                m_dPrevMinusDM = m_dPrevMinusDM - (m_dPrevMinusDM / unPeriods);
                m_dPrevPlusDM = m_dPrevPlusDM - (m_dPrevPlusDM / unPeriods);
                if ((m_dDiffM > 0) && (m_dDiffP < m_dDiffM))
                    m_dPrevMinusDM += m_dDiffM;
                else if ((m_dDiffP > 0) && (m_dDiffP > m_dDiffM))
                    m_dPrevPlusDM += m_dDiffP;

                dDiff = TrueRange(m_dPrevHigh, m_dPrevLow, m_dPrevClose);

                m_dPrevTR = m_dPrevTR - (m_dPrevTR / unPeriods) + dDiff;
                m_dPrevClose = arrdClose[unInIdx];
                if (!MathHelper.EqualsZero(m_dPrevTR))
                {
                    m_dMinusDI = 100.0 * (m_dPrevMinusDM / m_dPrevTR);
                    m_dPlusDI = 100.0 * (m_dPrevPlusDM / m_dPrevTR);

                    dDiff = m_dMinusDI + m_dPlusDI;
                    if (!MathHelper.EqualsZero(dDiff))
                    {
                        dDiff = 100.0 * (Math.Abs(m_dMinusDI - m_dPlusDI) / dDiff);
                        // ADX = (previous * (period - 1) + DX) / period; e.g. previous 20, DX 34
                        // and period 14 give (260 + 34) / 14 = 21. A zero true range or DI sum
                        // leaves the ADX unchanged for that bar.
                        m_dPrevADX = ((m_dPrevADX * (unPeriods - 1)) + dDiff) / unPeriods;
                    }
                }
                _outputSeries[0][unOutIdx] = m_dPrevADX;
                unOutIdx++;

                // The state after the second-to-last bar is exactly what OnCalculateLast needs to
                // redo the last bar. The third phase reaches index length-2 only when the input
                // holds at least 2*period+2 bars; with fewer bars the snapshot is not taken here.
                if (unInIdx == _inputLength - 2)
                {
                    /* Save Last iteration value for caclulateLast */
                    m_dDiffPLast = m_dDiffP;
                    m_dPrevHighLast = m_dPrevHigh;
                    m_dDiffMLast = m_dDiffM;
                    m_dPrevLowLast = m_dPrevLow;
                    m_dPrevCloseLast = m_dPrevClose;
                    m_dPrevMinusDMLast = m_dPrevMinusDM;
                    m_dPrevTRLast = m_dPrevTR;
                    m_dPrevADXLast = m_dPrevADX;
                    m_dPrevPlusDMLast = m_dPrevPlusDM;
                }
            }

            // unOutIdx counts values from index 2*period-1 onward: 30 bars at period 14 give
            // indices 27 to 29, so 3 values.
            OutputLength = unOutIdx;
            // _lastLength lets OnCalculateLast tell a revised final bar from an appended one.
            _lastLength = _inputLength;

            // MoveOutput is given the lead-in count (input length minus values produced).
            // OutputLength then becomes that count plus the lead-in, which equals the input
            // length.
            MoveOutput(0, _inputLength - OutputLength);
            OutputLength = OutputLength + (_inputLength - OutputLength);
        }

        /// <summary>
        /// Recomputes only the final bar from the saved second-to-last state, falling back to a
        /// full Calculate when there is no output or no saved ADX.
        /// </summary>
        protected override void OnCalculateLast()
        {
            double unPeriods = _description.Params[0].Value;
            List<double> arrdHigh = _inputSeries.Max;
            List<double> arrdLow = _inputSeries.Min;
            List<double> arrdClose = _inputSeries.Close;

            if (OutputLength == 0) 
            {
                Calculate(_inputLength);
                return;
            }

            // An ADX snapshot of about zero means the state was never saved here, because the
            // input was too short for the third phase to reach the second-to-last bar, or the ADX
            // is zero; either way everything is recomputed.
            if (MathHelper.EqualsZero(m_dPrevADXLast))
            {
                Calculate(_inputLength);
                return;
            }

            double ldDiff;

            // When the input length is unchanged, the final bar was revised, so the snapshot is
            // restored to drop the bar's earlier contribution. When the input is longer, the
            // current state already covers the previous final bar, so it becomes the new snapshot
            // and one output slot is added.
            if (_inputLength == _lastLength)
            {
                m_dDiffP = m_dDiffPLast;
                m_dPrevHigh = m_dPrevHighLast;
                m_dDiffM = m_dDiffMLast;
                m_dPrevLow = m_dPrevLowLast;
                m_dPrevClose = m_dPrevCloseLast;
                m_dPrevMinusDM = m_dPrevMinusDMLast;
                m_dPrevTR = m_dPrevTRLast;
                m_dPrevADX = m_dPrevADXLast;
                m_dPrevPlusDM = m_dPrevPlusDMLast;
            }
            else
            {
                m_dDiffPLast = m_dDiffP;
                m_dPrevHighLast = m_dPrevHigh;
                m_dDiffMLast = m_dDiffM;
                m_dPrevLowLast = m_dPrevLow;
                m_dPrevCloseLast = m_dPrevClose;
                m_dPrevMinusDMLast = m_dPrevMinusDM;
                m_dPrevTRLast = m_dPrevTR;
                m_dPrevADXLast = m_dPrevADX;
                m_dPrevPlusDMLast = m_dPrevPlusDM;
                OutputLength = OutputLength + 1;
            }

            ldDiff = arrdHigh[_inputLength - 1];
            m_dDiffP = ldDiff - m_dPrevHigh;
            m_dPrevHigh = ldDiff;

            ldDiff = arrdLow[_inputLength - 1];
            m_dDiffM = m_dPrevLow - ldDiff;
            m_dPrevLow = ldDiff;

            m_dPrevMinusDM = m_dPrevMinusDM - (m_dPrevMinusDM / unPeriods);
            m_dPrevPlusDM = m_dPrevPlusDM - (m_dPrevPlusDM / unPeriods);
            if ((m_dDiffM > 0) && (m_dDiffP < m_dDiffM))
                m_dPrevMinusDM += m_dDiffM;
            else if ((m_dDiffP > 0) && (m_dDiffP > m_dDiffM))
                m_dPrevPlusDM += m_dDiffP;

            ldDiff = TrueRange(m_dPrevHigh, m_dPrevLow, m_dPrevClose);

            m_dPrevTR = m_dPrevTR - (m_dPrevTR / unPeriods) + ldDiff;
            m_dPrevClose = arrdClose[_inputLength - 1];

            if (!MathHelper.EqualsZero(m_dPrevTR))
            {
                m_dMinusDI = 100.0 * (m_dPrevMinusDM / m_dPrevTR);
                m_dPlusDI = 100.0 * (m_dPrevPlusDM / m_dPrevTR);

                ldDiff = m_dMinusDI + m_dPlusDI;
                if (!MathHelper.EqualsZero(ldDiff))
                {
                    ldDiff = 100.0 * (Math.Abs(m_dMinusDI - m_dPlusDI) / ldDiff);
                    m_dPrevADX = ((m_dPrevADX * (unPeriods - 1)) + ldDiff) / unPeriods;
                }
            }

            // After OnCalculate, OutputLength equals the input length, so this writes the value
            // for the newest bar.
            _outputSeries[0][OutputLength - 1] = m_dPrevADX;

            _lastLength = _inputLength;
        }
    }   // class AdxPointer
}   // namespace ElteVex.Pointers.Implementation

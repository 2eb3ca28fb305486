/*
 * Computes the parabolic stop-and-reverse line from highs and lows, using an acceleration step and
 * its ceiling as parameters. While long, the stop trails below price and closes in on the extreme
 * point by the acceleration factor, which grows by one step each time a new extreme is set; while
 * short, this is mirrored above price. When the low touches a long stop, or the high touches a
 * short one, the direction flips and the stop jumps to the old extreme point. OnCalculate seeds
 * the direction from a minus-DM pointer and runs the whole series, while OnCalculateLast applies
 * one bar.
 */
using System;

namespace ElteVex.Pointers.Implementation
{
    internal class SarPointer : PointerBase
    {
        /// <summary>
        /// 1 means long and 0 means short.
        /// </summary>
        private int _unIsLong;
        private double _dNewHigh;
        /// <summary>
        /// Each ...Last field copies its working field as it stood before the last bar was applied,
        /// so a revised last bar can be replayed from there.
        /// </summary>
        private double _dNewHighLast;
        private double _dNewLow;
        private double _dNewLowLast;
        private double _dPrevHigh;
        private double _dPrevHighLast;
        private double _dPrevLow;
        private double _dPrevLowLast;
        private double _daf;
        private double _dafLast;
        private double _dep;
        private double _depLast;
        private double _dSar;
        private double _dSarLast;
        private int _unIsLongLast;
        private double[] _dMinusDM;
        private int _unLengthMinusDM;
        /// <summary>
        /// A MINUS_DM pointer built during OnCalculate, used only to pick the starting direction.
        /// </summary>
        private PointerBase _pMinusDM;


        public SarPointer(PointerDescription pointerDescription)
            : base(pointerDescription)
        {
        }

        protected override void OnCalculate()
        {
            Param pUnAf = _description.Params[0];
            Param pUnMax = _description.Params[1];
            int outIdx = _description.InputStartIndex;
            int today = 0;
            var max = _inputSeries.Max;
            var min = _inputSeries.Min;

            _dMinusDM = new double[_inputLength];

            // When the step exceeds the ceiling, both the working factor and the step parameter
            // itself are lowered to the ceiling, so the description keeps the changed value.
            _daf = pUnAf.Value;
            if (_daf > pUnMax.Value)
            {
                _daf = pUnMax.Value;
                pUnAf.Value = pUnMax.Value;
            }

            // Creates a MINUS_DM pointer with its period parameter set to 1 and feeds it the same
            // input series; it throws if the pointer fails to initialize.
            PointerDescription pointerDescription =
         PointerFactory.CreateDescription(PointerType.PointerTypeValue.MINUS_DM);

            pointerDescription.ChangeParamValue(0, 1);
            _pMinusDM = PointerFactory.CreatePointer(PointerType.PointerTypeValue.MINUS_DM, pointerDescription);
 

            if (! _pMinusDM.Init(new InputSeries { Open = _inputSeries.Open,
                Close = _inputSeries.Close,
                Min = _inputSeries.Min,
                Max = _inputSeries.Max,
                Volume = _inputSeries.Volume,
                Lop = _inputSeries.Lop}))
            {
                throw new ArgumentException("MINUS_DM.Init failede");
            }

            _pMinusDM.Calculate(1);

            var minusEnv = _pMinusDM.OutputSeries(0);
            // One value from the helper's output becomes _dMinusDM[0]. If the helper produced no
            // output, this pointer outputs nothing either.
            _dMinusDM[0] = minusEnv[(int)_pMinusDM.OutputFirstIndex - 1];
            _unLengthMinusDM = _pMinusDM.OutputLength;
            if (_unLengthMinusDM == 0)
            {
                OutputLength = 0;
                return;
            }

            // A positive minus DM, meaning a low that dropped more than the high rose, starts the
            // series short; otherwise it starts long.
            if (_dMinusDM[0] > 0)
            {
                _unIsLong = 0;
            }
            else
            {
                _unIsLong = 1;
            }

            today = 1;
            _dNewHigh = max[today - 1];
            _dNewLow = min[today - 1];

            // Seeding: a long start takes bar 1's high as the extreme point and bar 0's low as the
            // stop, while a short start takes bar 1's low and bar 0's high.
            if (_unIsLong == 1)
            {
                _dep = max[today];
                _dSar = _dNewLow;
            }
            else
            {
                _dep = min[today];
                _dSar = _dNewHigh;
            }

            _dNewHigh = max[today];
            _dNewLow = min[today];

            while (today < _inputLength )
            {
                // On the first pass, both the previous and new values come from bar 1, because
                // they were set that way just above.
                _dPrevLow = _dNewLow;
                _dPrevHigh = _dNewHigh;
                _dNewHigh = max[today];
                _dNewLow = min[today];
                today++;
                if (_unIsLong == 1)
                {
                    // DM is negative
                    if (_dNewLow <= _dSar) /* penetration has occurred */
                    {
                        // Reversal to short: the stop becomes the old extreme high, raised if
                        // needed to at least the last two highs. It is output before the factor
                        // resets to one step and the new low becomes the extreme point.
                        _unIsLong = 0;
                        _dSar = _dep;
                        if (_dSar < _dPrevHigh)
                            _dSar = _dPrevHigh;
                        if (_dSar < _dNewHigh)
                            _dSar = _dNewHigh;
                        _outputSeries[0][outIdx] = _dSar;
                        outIdx++;
                        _daf = pUnAf.Value;
                        _dep = _dNewLow;
                        // The stop for the next bar is advanced toward the new extreme, then kept
                        // at or above the last two highs, since a short stop sits above price.
                        _dSar = _dSar + (_daf * (_dep - _dSar));

                        if (_dSar < _dPrevHigh)
                            _dSar = _dPrevHigh;
                        if  (_dSar < _dNewHigh)
                            _dSar = _dNewHigh;
                    }
                    else
                    {
                        _outputSeries[0][outIdx] = _dSar;
                        outIdx++;
                        // A new high extends the extreme point and adds one step to the factor, up
                        // to the ceiling. With step 0.02 and ceiling 0.2, the factor runs 0.02,
                        // 0.04 and so on, and stops at 0.2.
                        if (_dNewHigh > _dep)
                        {
                            _dep = _dNewHigh;
                            _daf = _daf + pUnAf.Value;
                            if (_daf > pUnMax.Value)
                                _daf = pUnMax.Value;
                        }
                        // Example: stop 10, extreme 12 and factor 0.02 give 10 + 0.02 * 2 = 10.04.
                        // A previous low of 10.02 then caps it at 10.02, because a long stop may
                        // not rise above the last two lows.
                        _dSar = _dSar + (_daf * (_dep - _dSar));
                        if (_dSar > _dPrevLow)
                            _dSar = _dPrevLow;
                        if (_dSar > _dNewLow)
                            _dSar = _dNewLow;
                    }
                }
                else
                {
                    // The short side mirrors this: a high at or above the stop flips to long, with
                    // the stop set to the old extreme low and lowered to at most the last two
                    // lows.
                    if (_dNewHigh >= _dSar) /* penetration has occurred */
                    {
                        _unIsLong = 1; /* Long */
                        _dSar = _dep;
                        if (_dSar > _dPrevLow)
                            _dSar = _dPrevLow;
                        if (_dSar > _dNewLow)
                            _dSar = _dNewLow;
                        _outputSeries[0][outIdx] = _dSar;
                        outIdx++;
                        _daf = pUnAf.Value;
                        _dep = _dNewHigh;
                        _dSar = _dSar + (_daf * (_dep - _dSar));

                        if (_dSar > _dPrevLow)
                            _dSar = _dPrevLow;
                        if  (_dSar > _dNewLow)
                            _dSar = _dNewLow;
                    }
                    else
                    {
                        _outputSeries[0][outIdx] = _dSar;
                        outIdx++;
                        if (_dNewLow < _dep)
                        {
                            _dep = _dNewLow;
                            _daf = _daf + pUnAf.Value;
                            if (_daf > pUnMax.Value)
                                _daf = pUnMax.Value;
                        }
                        // The short stop moves down toward the extreme low and is held at or above
                        // the last two highs.
                        _dSar = _dSar + (_daf * (_dep - _dSar));
                        if (_dSar < _dPrevHigh)
                            _dSar = _dPrevHigh;
                        if (_dSar < _dNewHigh)
                            _dSar = _dNewHigh;
                    }
                }

                // today has already been incremented, so this fires after bar _inputLength-2 is
                // processed and saves the state from before the last bar.
                if (today == _inputLength - 1)
                {
                    _dNewHighLast = _dNewHigh;
                    _dNewLowLast = _dNewLow;

                    _dPrevHighLast = _dPrevHigh;
                    _dPrevLowLast = _dPrevLow;

                    _dafLast = _daf;
                    _depLast = _dep;
                    _dSarLast = _dSar;
                    _unIsLongLast = _unIsLong;
                }
            }

            // outIdx is the slot after the last written output. Its difference from _inputLength
            // is passed as the leading offset, and OutputLength and _lastLength both end equal to
            // _inputLength.
            int unLookbackTotal = outIdx;
            int unWarmUpPeriod = _inputLength - outIdx;
            MoveOutput(0, unWarmUpPeriod);

            OutputLength = unLookbackTotal + unWarmUpPeriod;

            _lastLength = OutputLength;

            // The array is needed only during this pass.
            _dMinusDM = null;
        }

        protected override void OnCalculateLast()
        {
            double paf = _description.Params[0].Value;
            double pmax = _description.Params[1].Value;
            int startIdx = _inputLength;
            var max = _inputSeries.Max;
            var min = _inputSeries.Min;

            if (OutputLength == 0)
            {
                Calculate(_inputLength);
                return;
            }

            // Same length means the last bar was revised: it restores the saved state and steps
            // OutputLength back so the last output is rewritten.
            if (_inputLength == _lastLength)
            {
                _dNewHigh = _dNewHighLast;
                _dNewLow = _dNewLowLast;

                _dPrevHigh = _dPrevHighLast;
                _dPrevLow = _dPrevLowLast;

                _daf = _dafLast;
                _dep = _depLast;
                _dSar = _dSarLast;
                _unIsLong = _unIsLongLast;

                int i = OutputLength - 1;

                OutputLength = i;
            }
            else
            {
                // A new bar arrived: the current state, which includes the previous last bar,
                // becomes the snapshot that a later revision of this new bar restores.
                _dNewHighLast = _dNewHigh;
                _dNewLowLast = _dNewLow;

                _dPrevHighLast = _dPrevHigh;
                _dPrevLowLast = _dPrevLow;

                _dafLast = _daf;
                _depLast = _dep;
                _dSarLast = _dSar;
                _unIsLongLast = _unIsLong;

                _lastLength = _inputLength;
            }

            // Runs one step of the same long/short logic as the full pass for the bar at
            // _inputLength-1; every branch writes one output at OutputLength and increments it.
            _dPrevLow = _dNewLow;
            _dPrevHigh = _dNewHigh;
            _dNewHigh = max[_inputLength - 1];
            _dNewLow = min[_inputLength - 1];

            if (_unIsLong == 1)
            {
                // DM is negative
                if (_dNewLow <= _dSar) /* penetration has occurred */
                {
                    _unIsLong = 0;
                    _dSar = _dep;
                    if (_dSar < _dPrevHigh)
                        _dSar = _dPrevHigh;
                    if (_dSar < _dNewHigh)
                        _dSar = _dNewHigh;
                    _outputSeries[0][OutputLength] = _dSar;
                    OutputLength++;
                    _daf = paf;
                    _dep = _dNewLow;
                    _dSar = _dSar + (_daf * (_dep - _dSar));

                    if (_dSar < _dPrevHigh)
                        _dSar = _dPrevHigh;
                    if  (_dSar < _dNewHigh)
                        _dSar = _dNewHigh;
                }
                else
                {
                    _outputSeries[0][OutputLength] = _dSar;
                    OutputLength++;
                    if (_dNewHigh > _dep)
                    {
                        _dep = _dNewHigh;
                        _daf = _daf + paf;
                        if (_daf > pmax)
                            _daf = pmax;
                    }
                    _dSar = _dSar + (_daf * (_dep - _dSar));
                    if (_dSar > _dPrevLow)
                        _dSar = _dPrevLow;
                    if  (_dSar > _dNewLow)
                        _dSar = _dNewLow;
                }
            }
            else
            {
                if (_dNewHigh >= _dSar) /* penetration has occurred */
                {
                    _unIsLong = 1; /* Long */
                    _dSar = _dep;
                    if (_dSar > _dPrevLow)
                        _dSar = _dPrevLow;
                    if (_dSar > _dNewLow)
                        _dSar = _dNewLow;
                    _outputSeries[0][OutputLength] = _dSar;
                    OutputLength++;
                    _daf = paf;
                    _dep = _dNewHigh;
                    _dSar = _dSar + (_daf * (_dep - _dSar));

                    if (_dSar > _dPrevLow)
                        _dSar = _dPrevLow;
                    if (_dSar > _dNewLow)
                        _dSar = _dNewLow;
                }
                else
                {
                    _outputSeries[0][OutputLength] = _dSar;
                    OutputLength++;
                    if (_dNewLow < _dep)
                    {
                        _dep = _dNewLow;
                        _daf = _daf + paf;
                        if (_daf > pmax)
                            _daf = pmax;
                    }
                    _dSar = _dSar + (_daf * (_dep - _dSar));
                    if (_dSar < _dPrevHigh)
                        _dSar = _dPrevHigh;
                    if (_dSar < _dNewHigh)
                        _dSar = _dNewHigh;
                }
            }
        }

        protected override void Initialize()
        {
            // Resets all state, leaving the direction short and no helper pointer.
            _unIsLong = 0;
            _dNewHigh = 0;
            _dNewHighLast = 0;
            _dNewLow = 0;
            _dNewLowLast = 0;
            _dPrevHigh = 0;
            _dPrevHighLast = 0;
            _dPrevLow = 0;
            _dPrevLowLast = 0;
            _daf = 0;
            _dafLast = 0;
            _dep = 0;
            _depLast = 0;
            _dSar = 0;
            _dSarLast = 0;
            _dMinusDM = null;
            _pMinusDM = null;
        }
    }
}

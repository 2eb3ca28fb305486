/*
 * Stores, per string id, a list of price ranges with a tick size each, and looks up the tick for a
 * value. GetTick takes the first range in insertion order that contains |value|. At a range's
 * lower edge it uses the preceding entry's tick, which is the lower range only when steps were
 * added in ascending order.
 */
using System;
using System.Collections.Generic;

namespace RSQLClient
{
    class StepsQuotes
    {

        public class Step
        {
            public double MinValue;
            public double MaxValue;
            public double Tick;

            /// <summary>
            /// A default step covers [0, +infinity) with tick 0.
            /// </summary>
            public Step()
            {
                this.MinValue = 0; 
                this.MaxValue = double.PositiveInfinity; 
                this.Tick = 0;
            }

            public override string ToString()
            {
                return string.Format("{0} {1} {2}", MinValue, MaxValue, Tick);
            }
        }


        private readonly Dictionary<string, List<Step>> _stepsQuotes = new Dictionary<string, List<Step>>();


        /// <summary>
        /// Appends to the id's list, creating it on first use; duplicates and overlaps are kept,
        /// and the earlier entry wins in GetTick.
        /// </summary>
        public void AddStep(string id, Step step)
        {
            List<Step> steps = null;
            // Próba pobrania listy parametrycznej dla symbolu id
            if(!_stepsQuotes.TryGetValue(id, out steps))
            {
                // Jeżeli w/w nie istnieje to zadeklaruj nowy symbol 
                // dodajac do niego listę zdefiniowanych procedur wyliczania kroku ceny dla id
                steps = new List<Step>(); 
                // Uaktualnij zbiór _stepsQuotes (Dictionary) w ten sposób, ze w wcześniej zadeklarowaną listę wpisz nowy obiekt - step
                _stepsQuotes[id] = steps;
            }
            // Dodaj nowy element Step do wyznaczonej wcześniej listy parametrycznej wyliczenia ceny dla symbolu id
            steps.Add(step);
        }

        /// <summary>
        /// Example with steps [0,10) tick 0.01 and [10,inf) tick 0.05: value 10, sign -1 gives
        /// 0.01; value 10, sign +1 gives 0.05; value -10, sign +1 gives 0.01, since the edge rule
        /// is mirrored for negative values.
        /// </summary>
        public bool GetTick(string id, double value, int sign, out double tick)
        {
            List<Step> steps = null;
            double previousTick = 0;
            tick = 0;
            double absValue = Math.Abs(value);

            if (_stepsQuotes.TryGetValue(id, out steps))
            {
                // Starts as the first entry's own tick, so an edge hit on entry 0 returns that
                // entry's tick.
                previousTick = steps.Count > 0 ? steps[0].Tick : 0;
                for (int i = 0; i < steps.Count; i++)
                {
                    Step step = steps[i];

                    // The range includes MinValue and excludes MaxValue.
                    if (step.MinValue <= absValue && absValue < step.MaxValue)
                    {
                        if (value < 0)
                        {
                            if (sign > 0 && step.MinValue == absValue)
                            {
                                tick = previousTick;
                            }
                            else
                            {
                                tick = step.Tick;
                            }
                        }
                        else
                            if (sign < 0 && step.MinValue == absValue)
                            {
                                tick = previousTick;
                            }
                            else
                            {
                                tick = step.Tick;
                            }

                        return true;
                    }
                    previousTick = step.Tick;
                }
            }

            // With no match, tick is the last entry's tick; for an unknown id or an empty list it
            // stays 0.
            tick = previousTick;

            // Returns true in every case, so the result does not tell whether the id was found.
            return true;
        }

        public void Clear() 
        { 
            _stepsQuotes.Clear(); 
        }
    }
}

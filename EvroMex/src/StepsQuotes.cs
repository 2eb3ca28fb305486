using System;
using System.Collections.Generic;

namespace EvroMex
{
	/// <summary>
	/// Price tick table of one instrument (tags 10567-10569). Each Step covers [MinValue, MaxValue)
	/// of the absolute price; steps come sorted by ascending MinValue.
	/// </summary>
	public class StepsQuotes
	{
		public class Step
		{
			public double MinValue;
			public double MaxValue = double.PositiveInfinity;
			public double Tick;
		}

		private readonly List<Step> _steps = new List<Step>();

		public void AddStep(Step step)
		{
			_steps.Add(step);
		}

		/// <summary>
		/// A price exactly on a range boundary that moves toward zero (sign against the price)
		/// takes the tick of the lower range. Above every range the last tick is used; with no
		/// steps the tick is 0.
		/// </summary>
		public double GetTick(double value, int sign)
		{
			double previousTick = _steps.Count > 0 ? _steps[0].Tick : 0;
			double absValue = Math.Abs(value);
			int towardZero = value < 0 ? 1 : -1;

			foreach (Step step in _steps)
			{
				if (step.MinValue <= absValue && absValue < step.MaxValue)
				{
					return (sign == towardZero && step.MinValue == absValue) ? previousTick : step.Tick;
				}
				previousTick = step.Tick;
			}

			return previousTick;
		}
	}
}

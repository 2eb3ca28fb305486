/*
 * Keeps a tick-size table per symbol and returns the tick that applies to a price, signed by a
 * direction. UpdateStepsInfo replaces a symbol's table from instrument data. GetStep scans that
 * table in order under the same lock and falls back to 0.01 when no range contains the value.
 */
using System.Collections.Generic;
using WasClient.ConnectionModels.Messages.Received.Objects;

namespace WasClient
{
	class WasStepsQuotes
	{
		/// <summary>
		/// Bounds are inclusive. Reversed bounds are clamped so the range collapses to a point: (5,
		/// 3, tick) stores the range 3 to 3.
		/// </summary>
		struct Step
		{
			public readonly double MinValue, MaxValue, StepValue;

			public Step(double minValue, double maxValue, double stepValue)
			{
				MinValue = minValue;
				MaxValue = maxValue;
				if (MinValue > MaxValue)
					MinValue = MaxValue;

				StepValue = stepValue;
			}

			public bool ContainsValue(double currentValue)
			{
				return currentValue >= MinValue && currentValue <= MaxValue;
			}
		}

		readonly Dictionary<ElteVex.Provider.Symbol, List<Step>> _symbolsStepLists = new Dictionary<ElteVex.Provider.Symbol, List<Step>>();
		readonly object _stepSync = new object();

		/// <summary>
		/// The first range containing the value wins, so overlapping ranges resolve to the earlier
		/// entry. The sign only sets the direction: sign -3 gives -tick, and sign 0 gives 0.
		/// </summary>
		public double GetStep(ElteVex.Provider.Symbol symbol, double currentValue, int sign)
		{
			lock (_stepSync)
			{
				List<Step> values;
				if (_symbolsStepLists.TryGetValue(symbol, out values))
				{
					for (int i = 0; i < values.Count; i++)
					{
						if (values[i].ContainsValue(currentValue))
						{
							return values[i].StepValue * System.Math.Sign(sign);
						}
					}
				}
			}
			// Domyślna wartość kroku
			return 0.01 * System.Math.Sign(sign);
		}

		public void UpdateStepsInfo(ElteVex.Provider.Symbol symbol, Instrument instrumentData)
		{
			// A null StepArray leaves the stored table unchanged. Entries missing min, max or tick
			// are dropped, so an array with no valid entry stores an empty list and GetStep
			// returns the default.
			if (instrumentData.StepArray != null)
			{
				var steps = new List<Step>();
				foreach (Instrument.pt_Impl step in instrumentData.StepArray)
				{
					if (step.min != null && step.max != null && step.tick != null)
						steps.Add(new Step(step.min.Value, step.max.Value, step.tick.Value));
				}

				lock (_stepSync)
				{
					// Replaces any steps the symbol already has, so each update stores the latest
					// ranges.
					_symbolsStepLists[symbol] = steps;
				}
			}
		}
	}
}

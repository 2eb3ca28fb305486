using System;
using System.Collections.Generic;
using ElteVex;

namespace EvroMex.MessagesReceived
{
    /// <summary>
    /// Message from information servers. Contains macro calendar for selected country and period.
    /// </summary>
    public class MacroCalendar : NorsavanCalendar
    {
        /// <summary>
        /// The next RPI publication date.
        /// </summary>
        public DateTime? NextPublishDate { get; private set; }
        /// <summary>
        /// Indication of the subject of the RPI publication.
        /// </summary>
        public string Subject { get; private set; }
        /// <summary>
        /// Country of publication. e.g.PL, DE, ...
        /// </summary>
        public string Country { get; private set; }
        /// <summary>
        /// RPI publication impact, on a scale of 1..3.
        /// </summary>
        public int? DataImportance { get; private set; }
        /// <summary>
        /// RPI publication period, e.g.: month, quartal.
        /// </summary>
        public string Period { get; private set; }
        /// <summary>
        /// Indicator publication chart unit.
        /// </summary>
        public string ChartUnit { get; private set; }
        /// <summary>
        /// Type of chart for the indicator publication charts.
        /// </summary>
        public ChartType ChartType { get; private set; }
        /// <summary>
        /// Available publication dates and relevant publication indicator details.
        /// </summary>
        public List<Pointers> MarketPointers { get; private set; }
        /// <summary>
        /// Most recent publication dates and indicator values.
        /// </summary>
        public List<ChartPoint> ChartPoints { get; private set; }
        /// <summary>
        /// Indicates whether there is a group of related indicators for a publication.
        /// </summary>
        public bool? HasIndexGroup { get; private set; }

        Pointers _currentPointers;
        ChartPoint _currentChartPoint;

		/// <summary>
		/// Creates a new message.
		/// </summary>
		public MacroCalendar()
			: base("U25") { }


		/// <summary>
		/// Sets the current value or the message.
		/// </summary>
		/// <param name="code">Tag.</param>
		/// <param name="value">Value.</param>
		protected override bool ParseSpecificField(int code, string value)
		{
			// Common tags are handled by the base first; 10639 is parsed here because the base
			// does not know it.
			if (base.ParseSpecificField(code, value))
				return true;

			// 10688 must precede 10689 and 10697 must precede 10698, or Add fails on a null list.
			switch (code)
			{
				case 10639:
					Subject = value;
					return true;

				case 10647:
					NextPublishDate = FixValueParser.ParseUtcDateTime(value);
					return true;

				case 10649:
					Country = value;
					return true;

				case 10651:
					Period = value;
					return true;

				case 10681:
					DataImportance = Int32.Parse(value);
					return true;

				case 10688:
					MarketPointers = new List<Pointers>();
					return true;

				// Opens a new pointer entry; detail tags that follow go to it through the default
				// branch.
				case 10689:
					_currentPointers = new Pointers(FixValueParser.ParseUtcDateTime(value));
					MarketPointers.Add(_currentPointers);
					return true;

				case 10695:
					ChartUnit = value;
					return true;

				case 10696:
					ChartType = EnumTools.EnumerationType<ChartType, ChartType.ChartTypeValue>.FromString(value);
					return true;

				case 10697:
					ChartPoints = new List<ChartPoint>();
					return true;

				case 10698:
					_currentChartPoint = new ChartPoint(FixValueParser.ParseDate(value));
					ChartPoints.Add(_currentChartPoint);
					return true;

				case 10701:
					HasIndexGroup = FixValueParser.ParseBool(value);
					return true;

				// Unknown tags go to the current pointer first, then to the current chart point,
				// so a tag both accept always lands on the pointer.
				default:
					if (_currentPointers != null && _currentPointers.ParseSpecificField(code, value))
						return true;
					if (_currentChartPoint != null && _currentChartPoint.ParseSpecificField(code, value))
						return true;
					return false;
			}
		}

		/// <summary>
		/// Clears the parse cursors so the finished message holds no stale entry.
		/// </summary>
		internal override void Process()
		{
			_currentPointers = null;
			_currentChartPoint = null;
			MessageProcessor.OnMacroCalendar(this);
		}

		/// <summary>
		/// Replaces the stored fields with those of the newer message; HasIndexGroup is not copied.
		/// The cast throws if message is not a MacroCalendar.
		/// </summary>
		internal override void Update(InformationServicesMessage message)
		{
			base.Update(message);

			var calendar = (MacroCalendar)message;

			Subject = calendar.Subject;
			NextPublishDate = calendar.NextPublishDate;
			Country = calendar.Country;
			Period = calendar.Period;
			DataImportance = calendar.DataImportance;
			ChartType = calendar.ChartType;
			ChartUnit = calendar.ChartUnit;
			// The lists are shared with the newer message, not copied.
			MarketPointers = calendar.MarketPointers;
			ChartPoints = calendar.ChartPoints;
		}

		/// <summary>
		/// Contains actual derivative index value witch can be interesting for client.
		/// </summary>
		public class Pointers
        {
            /// <summary>
            /// Publish date.
            /// </summary>
            public DateTime PublishDate { get; private set; }
            /// <summary>
            /// Index level.
            /// </summary>
            public string IndexActual { get; private set; }
            /// <summary>
            /// Index forecast.
            /// </summary>
            public string IndexForecast { get; private set; }
            /// <summary>
            /// Index value.
            /// </summary>
            public string IndexPrevious { get; private set; }
            /// <summary>
            /// Index previous revision.
            /// </summary>
            public string IndexPreviousRevision { get; private set; }
            /// <summary>
            /// Actual indicator reference.
            /// </summary>
            public int? IndexActualReference { get; private set; }

			internal Pointers(DateTime publisDate)
			{
				PublishDate = publisDate;
			}

			internal bool ParseSpecificField(int code, string value)
			{
				switch (code)
				{
					case 10653:
						IndexActual = value;
						return true;

					case 10655:
						IndexForecast = value;
						return true;

					case 10657:
						IndexPrevious = value;
						return true;

					case 10659:
						IndexPreviousRevision = value;
						return true;
					case 10700:
						IndexActualReference = int.Parse(value);
						return true;

					default:
						return false;
				}
			}
        }

        /// <summary>
        /// Point of chart.
        /// </summary>
        public class ChartPoint
        {
            /// <summary>
            /// Chart date.
            /// </summary>
            public DateTime Date { get; private set; }
            /// <summary>
            /// Chart value.
            /// </summary>
            public float Value { get; private set; }

			internal ChartPoint(DateTime dateTime)
			{
				Date = dateTime;
			}

			internal bool ParseSpecificField(int code, string value)
			{
				switch (code)
				{
					// Also in the parent switch, which handles 10698 first by starting a new
					// point, so this case is reached only from other callers.
					case 10698:
						Date = FixValueParser.ParseDate(value);
						return true;
					case 10699:
						Value = FixValueParser.ParseFloat(value);
						return true;

					default:
						return false;
				}
			}

			public override string ToString()
			{
				return String.Format("X: {0}, Y: {1}", Date, Value);
			}
        }
    }
}

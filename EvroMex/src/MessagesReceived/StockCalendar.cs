using System;
using ElteVex;

namespace EvroMex.MessagesReceived
{
    /// <summary>
    /// Message from information servers. Contains stock calendar for company selected bye client.
    /// </summary>
    public class StockCalendar : NorsavanCalendar
    {
        /// <summary>
        /// Company name.
        /// </summary>
        public string CompanyName { get; private set; }
        /// <summary>
        /// Instrument ticker.
        /// </summary>
        public string Ticker { get; private set; }
        /// <summary>
        /// Information about exchange.
        /// </summary>
        public Market Market { get; private set; }
        /// <summary>
        /// Publication time.
        /// </summary>
        public DateTime? Time { get; private set; }

		/// <summary>
		/// Creates a new message.
		/// </summary>
		public StockCalendar()
			: base("U26") { }


		/// <summary>
		/// Sets the current value or the message.
		/// </summary>
		/// <param name="code">Tag.</param>
		/// <param name="value">Value.</param>
		protected override bool ParseSpecificField(int code, string value)
		{
			// Calendar and information tags are tried first; only the remaining tags reach this
			// switch.
			if (base.ParseSpecificField(code, value))
				return true;

			switch (code)
			{
				case 10661:
					CompanyName = value;
					return true;

				case 10663:
					Ticker = value;
					return true;

				// Market is built from its raw value string.
				case 10665:
					Market = new Market(value);
					return true;

				case 10666:
					Time = FixValueParser.ParseUtcDateTime(value);
					return true;

				default:
					return false;
			}
		}

		internal override void Process()
		{
			MessageProcessor.OnStockCalendar(this);
		}

		/// <summary>
		/// The cast throws if messsage is not a StockCalendar.
		/// </summary>
		internal override void Update(InformationServicesMessage messsage)
		{
			base.Update(messsage);

			var calendar = (StockCalendar)messsage;

			CompanyName = calendar.CompanyName;
			Ticker = calendar.Ticker;
			Market = calendar.Market;
			Time = calendar.Time;
		}
    }
}

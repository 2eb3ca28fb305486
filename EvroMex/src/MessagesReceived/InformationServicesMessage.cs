using ElteVex;

namespace EvroMex.MessagesReceived
{
    /// <summary>
    /// Base class for MarketComment, SessionComment, MacroCalendar and StockCalendar.
    /// </summary>
    public abstract class InformationServicesMessage : Answer
    {
        /// <summary>
        /// Original request Id token.
        /// </summary>        
        internal RequestId UserRequestId { get; private set; }
        /// <summary>
        /// Information about publication.
        /// </summary>        
        public int NorsavanId { get; private set; }
        /// <summary>
        /// Information whether the information message is correctly published.
        /// </summary>        
        public InfoStatus InfoStatus { get; private set; }
        /// <summary>
        /// Last Report Requested flag.
        /// </summary>
        internal bool? LastRptRequested { get; private set; }

		/// <summary>
		/// Creates message.
		/// </summary>
		/// <param name="messageType">Message type.</param>
		public InformationServicesMessage(string messageType)
			: base(messageType)
		{
		}

		/// <summary>
		/// Parses a message.
		/// </summary>
		/// <param name="code">Tag.</param>
		/// <param name="value">Value.</param>
		/// <returns>True if the message is parsed.</returns>
		protected override bool ParseSpecificField(int code, string value)
		{
			// Shared fields of all information messages; subclasses call this first and parse
			// their own tags only when it returns false.
			switch (code)
			{
				case FixDefines.TagLastRptRequested:
					LastRptRequested = FixValueParser.ParseBool(value);
					return true;

				case 923:
                    UserRequestId = new RequestId(value);
					return true;

				case 10634:
					InfoStatus = EnumTools.EnumerationType<InfoStatus, InfoStatus.InfoStatusValue>.FromString(value);
					return true;

				// Only the first 10667 is the publication id; later ones return false so
				// subclasses can read them as attachment ids.
				case 10667:
					if (NorsavanId != 0) return false;
					NorsavanId = int.Parse(value);
					return true;

				default:
					return false;
			}
		}

		/// <summary>
		/// Carries only the status; subclasses copy their own fields after calling this.
		/// </summary>
		internal virtual void Update(InformationServicesMessage message)
		{
			InfoStatus = message.InfoStatus;
		}
    }
}

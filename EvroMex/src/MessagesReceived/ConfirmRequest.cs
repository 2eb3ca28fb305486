using ElteVex;

namespace EvroMex.MessagesReceived
{
    /// <summary>
    /// Received action for BookingCreationRequest.
    /// </summary>
    public class ConfirmRequest : Answer
    {       
        /// <summary>
        /// Original request Id token.
        /// </summary>        
        public RequestId UserRequestId { get; private set; }
        /// <summary>
        /// Kind of received action.
        /// </summary>
        public NorsavanAckType NorsavanAckType { get; private set; }

		/// <summary>
		/// Creates a new message.
		/// </summary>
		public ConfirmRequest()
			: base("U18") 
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
			// Tags not listed here fall through and return false.
			switch (code)
			{
				case 923:
                    UserRequestId = new RequestId(value);
					return true;

				case 10600:
					// The ack kind is read from its wire string through the shared enumeration
					// helper.
					NorsavanAckType = EnumTools.EnumerationType<NorsavanAckType, NorsavanAckType.NorsavanAckTypeValue>.FromString(value);
					return true;

				default:
					return false;
			}
		}

		internal override void Process()
		{
			MessageProcessor.OnConfirmRequest(this);
		}
    }
}

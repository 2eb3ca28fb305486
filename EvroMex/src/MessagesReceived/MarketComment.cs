namespace EvroMex.MessagesReceived
{
    /// <summary>
    /// Message from information servers. Contains market commentary.
    /// </summary>
    public class MarketComment : NorsavanComment
    {
        /// <summary>
        /// Equals true to for SessionComment, false for MarketComment.
        /// </summary>
        public override bool IsSessionComment { get { return false; } }
        /// <summary>
        /// Market or session comment introduction.
        /// </summary>
        public string Introduction { get; private set; }

		/// <summary>
		/// Creates a new message.
		/// </summary>
		public MarketComment()
			: base("U23") { }


		/// <summary>
		/// Sets the current value or the message.
		/// </summary>
		/// <param name="code">Tag.</param>
		/// <param name="value">Value.</param>
		protected override bool ParseSpecificField(int code, string value)
		{
			// Base tags take priority, so 10641 is checked only after the comment fields.
			if (base.ParseSpecificField(code, value))
				return true;

			if (code == 10641)
			{
				Introduction = value;
				return true;
			}

			return false;
		}

		internal override void Process()
		{
			// Base clears the attachment cursor before handing the message on.
			base.Process();

			MessageProcessor.OnMarketComment(this);
		}

		/// <summary>
		/// The cast throws if message is not a MarketComment.
		/// </summary>
		internal override void Update(InformationServicesMessage message)
		{
			base.Update(message);
			Introduction = ((MarketComment)message).Introduction;
		}
    }
}

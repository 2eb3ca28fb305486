namespace EvroMex.CommonBussinesMessages.Message
{
	/// <summary>
	/// Server reject reasons (tag 380 of a business message reject) that the app acts on.
	/// </summary>
	public static class BussinesMessageRejectReason
	{
		public const int SELECTED_WORKING_ACCOUNT_WAS_CLOSED = 12031;
	}
}

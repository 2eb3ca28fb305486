namespace EvroMex
{
	/// <summary>
	/// Failure of a position request; positions themselves arrive as PositionReportEventArgs.
	/// </summary>
	public class StatePositionReportEventArgs : ReceiveMessageEventArgs
	{
		public override bool IsValid
		{
			get
			{
				return false;
			}
		}
	}
}

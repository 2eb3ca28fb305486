/*
 * Event data carrying one received position report.
 */
using System;
using EvroMex.MessagesReceived;

namespace EvroMex
{
	public class PositionReportEventArgs : EventArgs
	{
		public PositionReport PositionReport { get; internal set; }
	}
}

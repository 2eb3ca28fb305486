/*
 * Event data carrying an executed order.
 */
using System;
using EvroMex.MessagesSend;

namespace EvroMex
{
	public class OrderExecutionEventArgs : EventArgs
	{
		public Order Order { get; internal set; }
	}
}

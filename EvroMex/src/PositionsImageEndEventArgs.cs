/*
 * Event data naming the account whose position snapshot has finished arriving.
 */
using System;

namespace EvroMex
{
	public class PositionsImageEndEventArgs : EventArgs
	{
		public string AccountNumber { get; internal set; }
	}
}

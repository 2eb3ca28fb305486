using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace EvroMex
{
	/// <summary>
	/// Status change event arguments; AdditionalInfo is null when the one-argument constructor is
	/// used.
	/// </summary>
	public class TallelioClientStatusEventArgs : EventArgs
	{
		public TallelioClientStatus NorsavanClientStatus { get; private set; }

		public string AdditionalInfo { get; private set; }

		[DebuggerStepThrough]
		internal TallelioClientStatusEventArgs(TallelioClientStatus norsavanClientStatus)
		{
			NorsavanClientStatus = norsavanClientStatus;
		}

		[DebuggerStepThrough]
		internal TallelioClientStatusEventArgs(TallelioClientStatus norsavanClientStatus, string aditionalInfo)
		{
			NorsavanClientStatus = norsavanClientStatus;
			AdditionalInfo = aditionalInfo;
		}
	}
}

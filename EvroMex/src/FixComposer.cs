/*
 * Holds one shared message sequence counter; every read of NextMessagesgSequenceNumber increments
 * it under a lock, and a reset sets it back to zero.
 */
using System.Runtime.CompilerServices;

namespace EvroMex
{
	internal class FixComposer
	{
		private int _messagesgSequenceNumber;

		private object _fixComposerSynchronization = new object();

		public static FixComposer Instance = new FixComposer();

		internal int NextMessagesgSequenceNumber
		{
			get
			{
				lock (_fixComposerSynchronization)
				{
					int result;
					// Increment and read happen in one locked step, so concurrent callers never
					// get the same number; the first read after a reset returns 1.
					this._messagesgSequenceNumber = (result = this._messagesgSequenceNumber + 1);
					return result;
				}
			}
		}

		private FixComposer()
		{
		}

		internal void ReserMessagesgSequenceNumber()
		{
			lock (_fixComposerSynchronization)
			{
				_messagesgSequenceNumber = 0;
			}
		}
	}
}

/*
 * Lock guards for using blocks: the constructor enters the read or write lock of the given
 * ReaderWriterLockSlim and Dispose exits it, so the lock is released even when the block throws.
 */
using System;
using System.Threading;

namespace ElteVex
{
	public readonly struct ReadLock : IDisposable	
	{
		private readonly ReaderWriterLockSlim _slimLock;

		public ReadLock (ReaderWriterLockSlim slimLock)
		{
			this._slimLock = slimLock;
			this._slimLock.EnterReadLock();
		}

		public void Dispose()
		{
			this._slimLock.ExitReadLock();
		}
	}

	public readonly struct WriteLock : IDisposable
	{
		private readonly ReaderWriterLockSlim _slimLock;

		public WriteLock (ReaderWriterLockSlim slimLock)
		{
			this._slimLock = slimLock;
			this._slimLock.EnterWriteLock();
		}

		public void Dispose()
		{
			this._slimLock.ExitWriteLock();
		}
	}
}

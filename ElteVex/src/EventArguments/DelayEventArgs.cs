/*
 * Event data carrying a delay given in seconds, set once by the constructor and read-only to
 * handlers.
 */
using System;

namespace ElteVex.EventArguments
{
    public class DelayEventArgs : EventArgs
    {
        public int DelayInSecond { get; private set; }

        [System.Diagnostics.DebuggerStepThrough]
        public DelayEventArgs(int delayInSecond)
        {
            DelayInSecond = delayInSecond;
        }
    }
}

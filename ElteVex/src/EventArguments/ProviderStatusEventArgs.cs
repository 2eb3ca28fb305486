/*
 * Event data reporting a new MainServerStatus, optionally with free-text detail; both are fixed at
 * construction.
 */
using ElteVex.Enums;
using System;

namespace ElteVex.EventArguments
{
    public class ProviderStatusEventArgs : EventArgs
    {
        public MainServerStatus Status { get; private set; }

        /// <summary>
        /// Null when the single-argument constructor is used.
        /// </summary>
        public string AdditionalInfo { get; private set; }

        [System.Diagnostics.DebuggerStepThrough]
        public ProviderStatusEventArgs(MainServerStatus newStatus)
        {
            Status = newStatus;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public ProviderStatusEventArgs(MainServerStatus newStatus, string additionalInfo)
        {
            Status = newStatus;
            AdditionalInfo = additionalInfo;
        }
    }
}

/*
 * Event payload for registering a data receiver for a symbol, with flags for active state, history
 * and sync needs.
 */
using System;
using ElteVex.Interfaces;
using ElteVex.Provider;

namespace WasClient.ConnectionEngine.WasProviderEvent
{
    internal class WasProviderRegisterDataReceiverArgs : EventArgs
    {
        public Symbol SymbolData = null!;
        public IDataReceiver Receiver = null!;
        public bool IsActive;
        public bool NeedsHistory;
        public bool NeedsSync;
    }
}

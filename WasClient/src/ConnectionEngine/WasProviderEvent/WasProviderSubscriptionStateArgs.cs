/*
 * Event payload that reports a symbol code's subscription status together with its subscribe
 * parameters.
 */
using System;
using ElteVex.Provider;
using WasClient.ConnectionEngine.Enum;

namespace WasClient.ConnectionEngine.WasProviderEvent
{
    internal class WasProviderSubscriptionStateArgs : EventArgs
    {
        public SubscribeStatus Status;

        public string SymbolCode = string.Empty;
        public SubscribeParams Params;
    }
}

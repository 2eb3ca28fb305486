/*
 * Common base for quote providers. It fixes the provider code at construction and declares the
 * abstract symbol, subscription and statistics operations that each provider implements.
 * Subclasses raise the public events only through the protected Call* methods. A status event
 * updates LastProviderStatus before any handler runs, so a handler that reads it sees the status
 * being reported.
 */
using System;
using System.Collections.Generic;
using ElteVex.Enums;
using ElteVex.EventArguments;
using ElteVex.Interfaces;

namespace ElteVex.Provider
{
    /// <summary>
    /// Base of the quote providers. Subclasses raise their events through the Call* methods;
    /// CallStatusEvent also records the status as LastProviderStatus.
    /// </summary>
    public abstract class ProviderBase : IProvider
    {
        /// <summary>
        /// Message-time handlers receive only the time, with no sender, unlike the
        /// EventHandler-based events.
        /// </summary>
        public delegate void MessageTimeDelegate(DateTime time);

        public event EventHandler<ProviderStatusEventArgs> StatusEventHandler;
        public event EventHandler<DelayEventArgs> DelayEventHandler;
        public event EventHandler<UserMessageEventsArgs> UserMessageEventHandler;
        public event MessageTimeDelegate MessageTimeEventHandler;
        /// <summary>
        /// Raised when the provider has a new symbol list.
        /// </summary>
        public event EventHandler SymbolsEventHandler;

        public AvailableProviders.ProviderCode ProviderCode { get; }

        /// <summary>
        /// Holds the enum's default value until the first CallStatusEvent, and CallStatusEvent is
        /// the only place it changes.
        /// </summary>
        public MainServerStatus LastProviderStatus { get; private set; }

        protected ProviderBase(AvailableProviders.ProviderCode code)
        {
            ProviderCode = code;
        }

        public abstract Symbol FindSymbolByIsinMarket(string isin, Market market);
        public abstract bool IsProvidedMarket(Market market);
        public abstract bool SubscribeSymbol(SubscribeParams subscribeParams);
        public abstract void StopSubscribeSymbol(UnSubscribeParams unSubscribeParams);
        public abstract void SubscribeStatistics(IStatisticsReceiver statisticsReceiver);
        public abstract void StopSubscribeStatistics();
        public abstract void GetAllSubscribedSymbols(List<Symbol> symbols);
        public abstract List<Symbol> GetAllReceivedSymbols();
        public abstract bool GetStepTick(Symbol symbol, double value, int sign, out double tick);

        protected void CallStatusEvent(ProviderStatusEventArgs eventArgs)
        {
            LastProviderStatus = eventArgs.Status;
            // The null-conditional invoke reads the delegate once. Raising with no subscribers
            // does nothing, and a handler that unsubscribes during the raise does not cause a null
            // call.
            StatusEventHandler?.Invoke(this, eventArgs);
        }

        protected void CallDelayEvent(DelayEventArgs eventArgs)
        {
            DelayEventHandler?.Invoke(this, eventArgs);
        }

        protected void CallUserMessageEvent(UserMessageEventsArgs eventArgs)
        {
            UserMessageEventHandler?.Invoke(this, eventArgs);
        }

        protected void CallMessageTimeEvent(DateTime time)
        {
            MessageTimeEventHandler?.Invoke(time);
        }

        protected void CallSymbolsEvent(EventArgs eventArgs)
        {
            SymbolsEventHandler?.Invoke(this, eventArgs);
        }
    }
}

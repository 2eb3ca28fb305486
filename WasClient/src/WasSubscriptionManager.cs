/*
 * Keeps one entry per symbol code and turns subscribe requests into events for the provider
 * connection. A code seen for the first time starts in NeedAssetProp, and its requests are queued.
 * UpdateSymbolInfo later supplies the symbol, moves the entry to Subscribed and replays the queue
 * as receiver registrations, one merged current-state request and one request per history
 * subscription. The resubscribe methods send entries back to NeedAssetProp. Each public method
 * builds its messages under _subscriptionSync and raises events only after releasing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElteVex.Enums;
using ElteVex.Provider;
using WasClient.ConnectionEngine.Enum;
using WasClient.ConnectionEngine.WasProviderEvent;
using WasClient.ConnectionModels.Messages.Received.Objects;

namespace WasClient
{
    internal class WasSubscriptionManager
    {
        private readonly object _subscriptionSync = new object();

        /// <summary>
        /// Keyed by symbol code. AddSubscription creates an entry, and only StopSubscriptions
        /// removes one.
        /// </summary>
        private readonly Dictionary<string, SubscriptionData> _subscriptions = new Dictionary<string, SubscriptionData>();

        public event EventHandler<WasProviderSubscriptionStateArgs> OnSubscriptionState;
        public event EventHandler<WasProviderRegisterDataReceiverArgs> OnDataReceiver;

        /// <summary>
        /// Builds a Subscribed state message for current data with no data receiver attached. The
        /// SubscribeType flags become SubscribeDataTypeAndInterval through an explicit cast.
        /// </summary>
        private WasProviderSubscriptionStateArgs ProcessCurrentStateSubscriptionRequest(Symbol subscribingSymbol, SubscribeType subscriptionType, string symbolCode)
        {
            return new WasProviderSubscriptionStateArgs
            {
                SymbolCode = symbolCode,
                Status = SubscribeStatus.Subscribed,
                Params = new SubscribeParams
                {
                    DataReceiver = null,
                    NeedInfoAboutDataOperation = false,
                    SubscribeDataTypeAndInterval = (SubscribeDataTypeAndInterval) subscriptionType,
                    Symbol = subscribingSymbol
                }
            };
        }

        /// <summary>
        /// Passes the caller's own parameters through unchanged, so the history request keeps its
        /// interval and receiver.
        /// </summary>
        private WasProviderSubscriptionStateArgs ProcessHistorySubscriptionRequest(SubscribeParams subscriptionRequest, string symbolCode)
        {
            return new WasProviderSubscriptionStateArgs
            {
                SymbolCode = symbolCode,
                Status = SubscribeStatus.Subscribed,
                Params = subscriptionRequest
            };
        }

        public void AddSubscription(SubscribeParams subscription, string symbolCode)
        {
            // Both events need a handler before any call, or this throws. The later ?.Invoke calls
            // only cover a handler being removed in the meantime.
            if (OnSubscriptionState == null || OnDataReceiver == null)
            {
                throw new Exception("WasSubscriptionManager nie został poprawnie zainicjalizowany");
            }

            WasProviderRegisterDataReceiverArgs registerDataReceiver = null;
            WasProviderSubscriptionStateArgs subscriptionState = null;
            WasProviderSubscriptionStateArgs requestForCurrentState = null;
            WasProviderSubscriptionStateArgs requestForHistory = null;
            lock (_subscriptionSync)
            {
                SubscriptionData subscriptionData;
                if (_subscriptions.TryGetValue(symbolCode, out subscriptionData))
                {
                    switch (subscriptionData.SubscriptionStatus)
                    {
                        // The symbol's properties are not known yet, so the request is only queued
                        // and is acted on when UpdateSymbolInfo runs.
                        case SubscribeStatus.NeedAssetProp:
                            subscriptionData.CurrentSubscribtionParams.Add(subscription);
                            break;
                        case SubscribeStatus.Subscribed:
                            // A current-state request is sent only for flags not yet merged. With
                            // merged A, asking for A again sends nothing, while asking for B sends
                            // a request and merged becomes A|B.
                            if (!subscription.SubscribeDataTypeAndInterval.SubscribeHistory
                                && CheckSubscrptionTypeFlags(subscriptionData.SubscribeTypeMerged, subscription.SubscribeDataTypeAndInterval.SubscribeType ))
                            {
                                requestForCurrentState = ProcessCurrentStateSubscriptionRequest(subscription.Symbol, subscription.SubscribeDataTypeAndInterval.SubscribeType, symbolCode );
                                subscriptionData.SubscribeTypeMerged |= subscription.SubscribeDataTypeAndInterval.SubscribeType;
                            }

                            if (subscription.SubscribeDataTypeAndInterval.SubscribeHistory)
                            {
                                requestForHistory = ProcessHistorySubscriptionRequest(subscription, symbolCode);
                            }

                            // Each request for a Subscribed symbol registers its receiver at once
                            // with the stored symbol. This request is not added to
                            // CurrentSubscribtionParams.
                            registerDataReceiver = new WasProviderRegisterDataReceiverArgs
                            {
                                IsActive = true,
                                Receiver = subscription.DataReceiver,
                                SymbolData = subscriptionData.SymbolData,
                                NeedsHistory = subscription.SubscribeDataTypeAndInterval.SubscribeHistory,
                                NeedsSync = subscription.SubscribeDataTypeAndInterval.SubscribeRecords,
                            };
                            break;
                    }
                    
                }
                else
                {
                    // First request for this code: the entry starts in NeedAssetProp with the
                    // request queued, and the NeedAssetProp state message below is the only event
                    // raised for it.
                    _subscriptions[symbolCode] = new SubscriptionData
                    {
                        SubscriptionStatus = SubscribeStatus.NeedAssetProp,
                        CurrentSubscribtionParams = new List<SubscribeParams> { subscription }
                    };

                    subscriptionState = new WasProviderSubscriptionStateArgs
                    {
                        SymbolCode = symbolCode,
                        Status = SubscribeStatus.NeedAssetProp
                    };
                }
            }

            // Events go out in a fixed order: state change, receiver registration, current-state
            // request, history request.
            if (subscriptionState != null)
            {
                // Subscribe and update subscription state
                OnSubscriptionState?.Invoke(this, subscriptionState);
            }

            if (registerDataReceiver != null)
            {
                // Register data receiver
                OnDataReceiver?.Invoke(this, registerDataReceiver);
            }

            if (requestForCurrentState != null)
            {
                OnSubscriptionState?.Invoke(this, requestForCurrentState);
            }

            if (requestForHistory != null)
            {
                OnSubscriptionState?.Invoke(this, requestForHistory);
            }
        }

        /// <summary>
        /// Drops the entry without raising any event. A later AddSubscription for the code starts
        /// over from NeedAssetProp.
        /// </summary>
        public void StopSubscriptions(string symbolCode)
        {
            lock (_subscriptionSync)
            {
                _subscriptions.Remove(symbolCode);
            }
        }

        /// <summary>
        /// Resets only Subscribed entries whose code starts with any string in
        /// updatedSymbolsList.source; a code beginning with one listed market string matches.
        /// Entries still waiting in NeedAssetProp are left alone and get no message.
        /// </summary>
        public void ResubscribeSymbols(InstrumentList updatedSymbolsList)
        {
            List<WasProviderSubscriptionStateArgs> subscriptionMessages;
            lock (_subscriptionSync)
            {
                var subscriptionsToCheck = _subscriptions
                    .Where(kvp => updatedSymbolsList.source.Any(market => kvp.Key.StartsWith(market)))
                    .ToArray();
                subscriptionMessages = new List<WasProviderSubscriptionStateArgs>(subscriptionsToCheck.Length);
                foreach (var subscription in subscriptionsToCheck)
                {
                    if (subscription.Value.SubscriptionStatus == SubscribeStatus.Subscribed)
                    {
                        // The queued params are kept, so the next UpdateSymbolInfo registers those
                        // receivers again and re-sends their requests. Clearing the merged flags
                        // lets the current-state request be rebuilt from scratch.
                        subscription.Value.ClearDataOnResubscription();

                        // re-subscribe subscription
                        subscriptionMessages.Add(new WasProviderSubscriptionStateArgs
                        {
                            SymbolCode = subscription.Key,
                            Status = SubscribeStatus.NeedAssetProp
                        });
                    }
                }
            }

            foreach (var message in subscriptionMessages)
            {
                OnSubscriptionState?.Invoke(this, message);
            }
        }

        /// <summary>
        /// Unlike the filtered overload, this resets every entry whatever its status and sends each
        /// one a NeedAssetProp message.
        /// </summary>
        public void ResubscribeSymbols()
        {
            List<WasProviderSubscriptionStateArgs> subscriptionMessages;
            lock (_subscriptionSync)
            {
                subscriptionMessages = new List<WasProviderSubscriptionStateArgs>(_subscriptions.Count);
                foreach (var subscription in _subscriptions)
                {
                    subscription.Value.ClearDataOnResubscription();
                    subscriptionMessages.Add(new WasProviderSubscriptionStateArgs
                    {
                        SymbolCode = subscription.Key,
                        Status = SubscribeStatus.NeedAssetProp
                    });
                }
            }

            foreach (var message in subscriptionMessages)
            {
                OnSubscriptionState?.Invoke(this, message);
            }
        }

        public void UpdateSymbolInfo(string symbolCode, Symbol symbol)
        {
            List<WasProviderRegisterDataReceiverArgs> dataReceiverMessages;
            List<WasProviderSubscriptionStateArgs> subscriptionStateMessages;
            WasProviderSubscriptionStateArgs requestForCurrentState = null;

            lock (_subscriptionSync)
            {
                // Returns without raising events when the code has no entry, for example after
                // StopSubscriptions.
                if (!_subscriptions.ContainsKey(symbolCode))
                {
                    return;
                }

                var subData = _subscriptions[symbolCode];
                subData.SymbolData = symbol;
                // Marks the entry Subscribed, so later AddSubscription calls take the immediate
                // path instead of queuing.
                subData.SubscriptionStatus = SubscribeStatus.Subscribed;
                dataReceiverMessages = new List<WasProviderRegisterDataReceiverArgs>(subData.CurrentSubscribtionParams.Count);
                foreach (var currentSubscribtionParams in subData.CurrentSubscribtionParams)
                {
                    dataReceiverMessages.Add(new WasProviderRegisterDataReceiverArgs
                    {
                        IsActive = true,
                        Receiver = currentSubscribtionParams.DataReceiver,
                        SymbolData = subData.SymbolData,
                        NeedsHistory = currentSubscribtionParams.SubscribeDataTypeAndInterval.SubscribeHistory,
                        NeedsSync = currentSubscribtionParams.SubscribeDataTypeAndInterval.SubscribeRecords,
                    });
                }

                // current state
                {
                    // The non-history types from all queued requests are ORed into one
                    // current-state request: queued A and B plus a history request give one
                    // request for A|B. If only history requests were queued, no current-state
                    // request is sent.
                    SubscribeType subscriptionsMerged = SubscribeType.None;
                    foreach (var subscription in subData.CurrentSubscribtionParams.Where(sub => !sub.SubscribeDataTypeAndInterval.SubscribeHistory))
                    {
                        subscriptionsMerged |= subscription.SubscribeDataTypeAndInterval.SubscribeType;
                    }

                    if (subscriptionsMerged != SubscribeType.None)
                    {
                        requestForCurrentState = ProcessCurrentStateSubscriptionRequest(subData.SymbolData, subscriptionsMerged, symbolCode );
                        subData.SubscribeTypeMerged |= subscriptionsMerged;
                    }
                }

                // history
                {
                    // Each queued history request becomes its own message carrying its own
                    // parameters.
                    SubscribeParams[] historyRequests = subData.CurrentSubscribtionParams.Where(sub => sub.SubscribeDataTypeAndInterval.SubscribeHistory).ToArray();
                    subscriptionStateMessages = new List<WasProviderSubscriptionStateArgs>(historyRequests.Length);
                    foreach (SubscribeParams historyRequest in historyRequests)
                    {
                        subscriptionStateMessages.Add(ProcessHistorySubscriptionRequest(historyRequest, symbolCode));
                    }
                }
            }
            
            // Receivers are registered before the current-state and history requests are raised.
            foreach (var dataReceiverMessage in dataReceiverMessages)
            {
                OnDataReceiver?.Invoke(this, dataReceiverMessage);
            }

            if (requestForCurrentState != null)
            {
                OnSubscriptionState?.Invoke(this, requestForCurrentState);
            }

            foreach (var subscriptionState in subscriptionStateMessages)
            {
                OnSubscriptionState?.Invoke(this, subscriptionState);
            }
        }

        private bool CheckSubscrptionTypeFlags(SubscribeType target, SubscribeType other)
        {
            // True when other carries at least one flag missing from target. With target A and
            // other A|B, the OR gives A|B, which differs from A, so the result is true. With other
            // A, the OR gives A, so the result is false.
            return ((target | other) != target);
        }
        

        // INNER CLASSES
        public class SubscriptionData
        {
            /// <summary>
            /// Null until UpdateSymbolInfo supplies it, after which every receiver registration
            /// carries it.
            /// </summary>
            public Symbol SymbolData;
            public SubscribeStatus SubscriptionStatus;
            /// <summary>
            /// Every request received while the entry was in NeedAssetProp, replayed by
            /// UpdateSymbolInfo. ClearDataOnResubscription does not empty it.
            /// </summary>
            public List<SubscribeParams> CurrentSubscribtionParams;
            /// <summary>
            /// Union of the current-data flags already requested, used to skip repeated
            /// current-state requests.
            /// </summary>
            public SubscribeType SubscribeTypeMerged;

            /// <summary>
            /// Returns the entry to the waiting state without touching SymbolData or the queued
            /// params.
            /// </summary>
            public void ClearDataOnResubscription()
            {
                SubscriptionStatus = SubscribeStatus.NeedAssetProp;
                SubscribeTypeMerged = SubscribeType.None;
            }
        }

    }
}

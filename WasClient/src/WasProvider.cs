/*
 * Connects a market-data provider over a web socket and routes server messages to managers for
 * markets, symbols, subscriptions, history and operations. Connecting starts with a cookie fetch
 * for the current connection entry and then opens the socket; a failed attempt moves to the next
 * entry until the entry list has looped, and only then is the error reported. Once the socket is
 * open, the server is sent an authorization, and its replies drive a fixed chain of requests:
 * Hello asks for the source structure, and the source structure asks for instrument lists.
 * Subscription calls made before the first source structure arrives are queued and replayed then.
 * Socket responses are handled as queued tasks, and settings are shared under a lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.WebSockets;
using ElteVex;
using ElteVex.Enums;
using ElteVex.EventArguments;
using ElteVex.Interfaces;
using ElteVex.Provider;
using static ElteVex.Provider.AvailableProviders;
using WasClient.ConnectionEngine;
using WasClient.ConnectionEngine.Settings;
using WasClient.ConnectionEngine.Enum;
using WasClient.ConnectionEngine.WasProviderEvent;
using WasClient.ConnectionEngine.WasSocketEvent;
using WasClient.ConnectionModels;
using WasClient.ConnectionModels.Messages.Received.Objects;
using WasClient.ConnectionModels.Messages.Received;
using WasClient.ConnectionModels.Messages.Sent;
using WasClient.Interfaces;

namespace WasClient {

	/// <summary>
	/// Settings must be set with SetWasSettings before StartConnectionLoop, because connecting
	/// reads _settings.AuthorizeRest() and the authentication fields without a null check.
	/// </summary>
	public sealed class WasProvider : ProviderBase {

        public List<Symbol> ReceivedSymbols => _symbols.Symbols;

        private readonly WasReceiverManager _receivers;
        
        // querying
        private readonly WasConnectionData _connectionData = new WasConnectionData();
        /// <summary>
        /// Sends and receives the streaming protocol; its status and response events are bound in
        /// the constructor.
        /// </summary>
        private readonly WasSocket _socket = new();
        /// <summary>
        /// Serves history requests over REST; its responses go directly to the receiver manager.
        /// </summary>
        private readonly WasHistory _history = new();
        /// <summary>
        /// Built in the constructor because it needs the receiver manager, which does not exist
        /// when field initializers run.
        /// </summary>
        private readonly WasOperations _operations;
        
        // handling
        private readonly WasMarketManager _markets = new();
        private readonly WasSymbolsManager _symbols = new();
        private readonly WasSubscriptionManager _subscriptions = new();
        private readonly WasStepsQuotes _steps = new();
        private readonly TaskQueue _taskQueue = new();
        /// <summary>
        /// Subscriptions and unsubscriptions requested before the first source structure is parsed
        /// wait here; ProcessQueuedOperations drains them.
        /// </summary>
        private readonly ConcurrentQueue<SubscribeParams> _awaitingSubscriptions = new();
        private readonly ConcurrentQueue<WasProviderRegisterDataReceiverArgs> _awaitingUnubscriptions = new();

        /// <summary>
        /// Set once, by the first source structure message, and never reset, including on
        /// Disconnect.
        /// </summary>
        private bool _sourceStructureInitialized;
        
        // settings & state
        private WasBosSettings _settings;
        /// <summary>
        /// Guards only the _settings reference; each reader copies it under the lock and then uses
        /// the copy outside it.
        /// </summary>
        private readonly object _settingsLock = new();

        /// <summary>
        /// False until a Hello arrives and again after Disconnect; only the Hello that ends an
        /// offline period triggers the source structure request.
        /// </summary>
        private bool _connectedState;
        /// <summary>
        /// Set by the first instrument list, so only that list raises Synced and the symbols event.
        /// </summary>
        private bool _receivedSymbols;
        private readonly string _appVersion;
        private readonly TargetPlatform _appPlatform;

        /// <param name="appVersion">Identyfikator techniczny aplikacji</param>
        /// <param name="targetPlatform">Platforma dla której wysyłane są zapytania</param>
        public WasProvider(string appVersion, TargetPlatform targetPlatform) : base(ProviderCode.Was) {
            _appVersion = appVersion;
            _appPlatform = targetPlatform;
            
            // Field initializers have already run, so _symbols exists here; _receivers must be
            // assigned before the next line, because ReceiverManagerInterface returns it.
            _receivers = new WasReceiverManager(SymbolsManagerInterface);
            _operations = new WasOperations(ReceiverManagerInterface);
            
            // Both socket events only forward their arguments; response parsing is moved onto
            // _taskQueue in ParseSocketResponseEvent.
            _socket.WebSocketStatusEventHandler += (sender, args) => ParseSocketStatusEvent(args);
            _socket.WebSocketResponseEventHandler += (sender, args) => ParseSocketResponseEvent(args);
            _history.WasHistoryResponseEventHandler += (sender, args) => _receivers.ParseHistoryMessage(args);
            _subscriptions.OnSubscriptionState += (sender, args) => ParseSubscriptionStateEvent(args);
            _subscriptions.OnDataReceiver += (sender, args) => ParseDataReceiverEvent(args);
        }

        #region public

        /// <summary>
        /// Wstrzyknięcie zestawu ustawień do połączenia
        /// </summary>
        /// <param name="settings">Prawidłowe Ustawienie połączenia</param>
        public void SetWasSettings(WasBosSettings settings) {
            // Replacing the settings does not change a connection already configured, because
            // ConnectWas took its own copy.
            lock (_settingsLock) {
                _settings = settings;
                if (!_settings.IsTokenReceived) { CallStatusEvent(new ProviderStatusEventArgs(MainServerStatus.ActionNeeded)); }
            }
        }
        
        /// <summary>
        /// Rozpoczęcie nawiązywania połączenia z Was Norsavan
        /// </summary>
        public void StartConnectionLoop() {
            // The random start entry is followed right away by InitializeNextEntry in
            // TryConnectNextEntry, so the first attempt uses the entry after the random one.
            _connectionData.InitializeRandomEntry();
            TryConnectNextEntry();
        }

        /// <summary>
        /// Called again after each cookie or socket failure until _connectionData reports that the
        /// entry list has looped.
        /// </summary>
        private void TryConnectNextEntry() {
            _connectionData.InitializeNextEntry();
            // The socket is configured only when the cookie step returns true; on false,
            // HandleCookieFailure has already either reported the error or started the next entry.
            InitializeConnectionCookie().ContinueWith(task => {
                if (task.Result) {
                    ConnectWas();
                }
            });
        }

        /// <summary>
        /// Returns false on a null result or on any HTTP status other than OK; on OK, it passes the
        /// returned user wasid to the socket as the connection cookie before connecting.
        /// </summary>
        private Task<bool> InitializeConnectionCookie() {
            WasBosSettings currSettings;
            lock (_settingsLock) { currSettings = _settings; }
            return CookieProvider.GetCookie(_connectionData.CookieResource, currSettings.AuthorizeRest()).ContinueWith(task => {
                if (task.Result == null) {
                    HandleCookieFailure(new ProviderStatusEventArgs(MainServerStatus.ServerError, "CookieProvider null"));
                    return false;
                }

                if (task.Result.Item1 != System.Net.HttpStatusCode.OK) {
                    HandleCookieFailure(new ProviderStatusEventArgs(MainServerStatus.ServerError, $"CookieProvider {task.Result.Item1}"));
                    return false;
                }
                _socket.SetConnectionCookie(task.Result.Item2.user.wasid);
                return true;
            });
        }

        /// <summary>
        /// The settings copy taken here is the one captured by the open callback, so the first
        /// authorization uses the settings that were current when the connection was configured.
        /// </summary>
        private void ConnectWas() {
            WasBosSettings currSettings;
            lock (_settingsLock) { currSettings = _settings; }
            CallStatusEvent(new ProviderStatusEventArgs(MainServerStatus.Connecting));
            
            _socket.ConfigureConnection(new Uri(_connectionData.Host), _connectionData.Target,
                () => {
                    // Authorization is sent as soon as the socket opens; the server's AuthInfo
                    // reply then schedules re-sending it.
                    _socket.SendMessage(GenerateAuthenticationMessage(currSettings).GetMessageString());
                }, (failArgs) => {
                    // Connection failures try the next entry until the list has looped; after
                    // that, the failure goes through ParseSocketStatusEvent to become a status
                    // event.
                    if (_connectionData.IsEntryListLooped) { ParseSocketStatusEvent(failArgs); }
                    else { TryConnectNextEntry(); }
                });
            
            // History and operations endpoints come from the same connection entry as the socket,
            // so they change together when the next entry is tried.
            _history.SetupHistory(new Uri(_connectionData.HistoryRestServer), currSettings.AuthorizeRest());
            _operations.SetupOperations(new Uri(_connectionData.OperationsResource), _connectionData.OperationsAuthKey);
        }


        /// <summary>
        ///Natychmiastowy rozłącza z serwerem.
        /// </summary>
        /// <param name="silent">Czy wysłać informację o rozłączeniu</param>
        public void Disconnect(bool silent) {
            // Passing silent=true skips only the Disconnecting status; the socket and history are
            // still closed.
            if (!silent) { CallStatusEvent(new ProviderStatusEventArgs(MainServerStatus.Disconnecting)); }
            _socket.Disconnect();
            _history.DisconnectHistory();
            // Resetting this makes the next Hello behave as a fresh connection and request the
            // source structure again.
            _connectedState = false;
        }
        
        /// <summary>
        /// Wyszukuje symbol wg rynku i isin
        /// </summary>
        /// <param name="isin"></param>
        /// <param name="market">rynek, dla którego przyjmowany jest symbol</param>
        /// <returns>Symbol, lub null w przypadku niepowodzenia</returns>
        public override Symbol FindSymbolByIsinMarket(string isin, Market market) {
            // Looks up by an id made of this provider's code, the market and the ISIN; a miss
            // returns whatever FindBySymbolId returns.
            return _symbols.FindBySymbolId(new SymbolId(ProviderCode, market, isin));
        }

        /// <summary>
        /// Sprawdza czy adapter symboli dostarcza symbole danego rynku
        /// </summary>
        /// <param name="market"></param>
        /// <returns></returns>
        public override bool IsProvidedMarket(Market market) { return _markets.ContainMarket(market); }

        /// <summary>
        /// Tworzy nową subskrypcję symbolu, podmienia istniejącą w przypadku kolizji
        /// </summary>
        /// <param name="subscribeParams">Parametry nowej subskrypcji</param>
        /// <returns>powodzenie</returns>
        public override bool SubscribeSymbol(SubscribeParams subscribeParams){
            // Incomplete parameters are rejected; a queued subscription still returns true, even
            // though it is only added once the source structure arrives.
            if(!subscribeParams.AllDataWereSet) { return false; }
            if (!_sourceStructureInitialized) { _awaitingSubscriptions.Enqueue(subscribeParams); }
            else { _subscriptions.AddSubscription(subscribeParams, WasHelper.ConvertSymbolToWasCode(MarketsManagerInterface, subscribeParams.Symbol));}
            return true;
        }

        /// <summary>
        /// Przerwanie subskrypcji dla danego symbolu i koduje
        /// </summary>
        /// <param name="unSubscribeParams">Parametry przerywanej subskrypcji</param>
        public override void StopSubscribeSymbol(UnSubscribeParams unSubscribeParams) {
            // An unsubscription is expressed as a receiver registration with IsActive false and
            // handled by the same path as other receiver events.
            WasClient.ConnectionEngine.WasProviderEvent.WasProviderRegisterDataReceiverArgs args = new WasClient.ConnectionEngine.WasProviderEvent.WasProviderRegisterDataReceiverArgs {
                IsActive = false,
                Receiver = unSubscribeParams.DataReceiver,
                SymbolData = unSubscribeParams.Symbol
            };
            if (!_sourceStructureInitialized) { _awaitingUnubscriptions.Enqueue(args); }
            else { ParseDataReceiverEvent(args); }
        }

        public override void SubscribeStatistics(IStatisticsReceiver statisticsReceiver)
        {
        }

        public override void StopSubscribeStatistics()
        {
        }
        
        /// <summary>
        /// Dodanie wszystkich symboli subskrybowanych do list
        /// </summary>
        /// <param name="symbols">Lista do której dodane zostaną symbole</param>
        public override void GetAllSubscribedSymbols(List<Symbol> symbols) {
            // Adds to the caller's list without clearing it; codes with no matching symbol are
            // skipped.
            var receivedInstruments = _receivers.GetReceivedInstrumentsList();
            foreach (var code in receivedInstruments) {
                var symbol = _symbols.GetSymbolFromCode(code);
                if (symbol != null) { symbols.Add(symbol); }
            }
        }
        
        public override List<Symbol> GetAllReceivedSymbols() {
            return _symbols.Symbols;
        }
        
        public override bool GetStepTick(Symbol symbol, double value, int sign, out double tick) {
            // A step of 0 is treated as not found, so the method returns false and tick is 0.
            tick = _steps.GetStep(symbol, value, sign);
            return tick != 0;
        }

        internal IReceiverManager ReceiverManagerInterface => _receivers;
        internal ISymbolsManager SymbolsManagerInterface => _symbols;
        internal IMarketManager MarketsManagerInterface => _markets;

        #endregion

        /// <summary>
        /// Runs its body only once; queued unsubscriptions are replayed before queued
        /// subscriptions, so a receiver removed early is handled before any new subscription is
        /// added.
        /// </summary>
        private void ProcessQueuedOperations() {
            if (!_sourceStructureInitialized) {
                _sourceStructureInitialized = true;
                while (_awaitingUnubscriptions.TryDequeue(out var args)) { ParseDataReceiverEvent(args);}
                while (_awaitingSubscriptions.TryDequeue(out var wait)) { _subscriptions.AddSubscription(wait, WasHelper.ConvertSymbolToWasCode(MarketsManagerInterface, wait.Symbol));}
            }
        }

        /// <summary>
        /// Key joins username and password with a colon, e.g. username u and password p give "u:p".
        /// </summary>
        private Authorization GenerateAuthenticationMessage(WasBosSettings settings) {
            return new Authorization {
                key = $"{settings.GetUsername()}:{settings.GetPassword()}", 
                app = TargetPlatformHelper.PlatformToProviderString(_appPlatform), 
                appVersion = _appVersion
            };
        }

        /// <summary>
        /// The data map has a single entry keyed by the symbol's protocol code;
        /// GenerateUnsubscribeMessage uses the same key with the value false.
        /// </summary>
        private Subscribe GenerateSubscribeMessage(SubscribeParams symbolParams, SymbolProperties properties) {
            string symbolCode = WasHelper.ConvertSymbolToWasCode(MarketsManagerInterface, symbolParams.Symbol);
            return new Subscribe {
                data = new Dictionary<string, object> { 
                    { symbolCode, GenerateSubscribeItem(symbolParams, properties, symbolCode) } 
                } 
            };
        }

        private GetInstrumentInfo GenerateInstrumentInfoMessage(string symbolCode) {
            return new GetInstrumentInfo() { id = symbolCode };
        }
        
        private Subscribe GenerateUnsubscribeMessage(string symbolCode) {
            return new Subscribe {
                data = new Dictionary<string, object> {
                    { symbolCode, false }
                }
            };
        }
        
        /// <summary>
        /// Trades uses the receiver manager's last record index for the code when records are
        /// requested; otherwise it is the fixed value -10. Offers comes from the symbol properties.
        /// </summary>
        private Subscribe.SubscribeItem GenerateSubscribeItem(SubscribeParams symbolParams, SymbolProperties properties,
            string symbolCode) {
            return new Subscribe.SubscribeItem {
                data1 = true, 
                data2 = true, 
                data3 = true, 
                status = true, 
                offers = properties.OffersLines, 
                trades = symbolParams.SubscribeDataTypeAndInterval.SubscribeRecords ? _receivers.GetLastRecordIndex(symbolCode) : -10
            };
        }
        
        #region message parser
        
        /// <summary>
        /// None and any other unlisted state raise no status event; the three closing states all
        /// map to Disconnected.
        /// </summary>
        private void ParseSocketStatusEvent(WebSocketStatusEventArgs args) {
            switch (args.State) {
                case WebSocketState.Connecting:
                    CallStatusEvent(new ProviderStatusEventArgs(MainServerStatus.Connecting, args.Info));
                    break;
                case WebSocketState.Open:
                    CallStatusEvent(new ProviderStatusEventArgs(MainServerStatus.Connected, args.Info));
                    break;
                case WebSocketState.CloseSent:
                case WebSocketState.CloseReceived:
                case WebSocketState.Closed:
                    CallStatusEvent(new ProviderStatusEventArgs(MainServerStatus.Disconnected, args.Info));
                    break;
                case WebSocketState.Aborted:
                    CallStatusEvent(new ProviderStatusEventArgs(MainServerStatus.ConnectionError, args.Info));
                    break;
            }
        }

        private void ParseSocketResponseEvent(WebSocketResponseEventArgs args) {
            // Parsing and handling run as queued tasks instead of inside the socket event.
            _taskQueue.Enqueue(() => {
                try {
                    BaseWasMessage parsedMessage = ReceivedMessageParser.ProcessMessageData(args.ReceivedMessage);
                    // Only the listed message types are handled; any other parsed message is
                    // ignored.
                    switch (parsedMessage) {
                        case Error message:
                            ParseErrorMessage(message);
                            break;
                        case AuthInfo message:
                            ParseAuthInfoMessage(message);
                            break;
                        case Hello message:
                            ParseHelloMessage(message);
                            break;
                        case SourceStructure message:
                            ParseSourceStructureMessage(message);
                            break;
                        case St message:
                            ParseStMessage(message);
                            break;
                        case Es message:
                            _markets.OnSessionEnd(message.source);
                            break;
                        case InstrumentList message:
                            ParseInstrumentListMessage(message);
                            break;
                        case InstrumentInfo message:
                            ParseInstrumentInfoMessage(message);
                            break;
                        case WasClient.ConnectionModels.Messages.Received.Data message:
                            DateTime? dataTime = _receivers.ParseDataMessage(message);
                            if (dataTime.HasValue) { CallMessageTimeEvent(dataTime.Value); }
                            break;
                    }
                } 
                catch (Exception) {
                    // ignored
                }
            });
        }

        /// <summary>
        /// Answers the instrument info request sent for NeedAssetProp; the symbol, its properties,
        /// the subscription manager and the tick steps are all updated under one protocol code.
        /// </summary>
        private void ParseInstrumentInfoMessage(InstrumentInfo instrumentInfoMessage) {
            Symbol symbol = WasHelper.GetSymbolFromInstrumentObj(instrumentInfoMessage.instrumentInfo, _markets);
            SymbolProperties properties = WasHelper.GetPropertiesFromInstrumentObj(instrumentInfoMessage.instrumentInfo, _markets);
            // Both parts are required; a missing one throws, and the exception is caught in
            // ParseSocketResponseEvent.
            if (symbol == null || properties == null) { throw new Exception("błąd inicjalizacji wymaganych informacji instrumentu"); }
            string code = WasHelper.ConvertSymbolToWasCode(MarketsManagerInterface, symbol);
            
            _symbols.UpdateSymbolInfo(symbol);
            _symbols.UpdateSymbolProperties(code, properties);
            _subscriptions.UpdateSymbolInfo(code, symbol);
            _steps.UpdateStepsInfo(symbol, instrumentInfoMessage.instrumentInfo);
        }
        
        private void ParseInstrumentListMessage(InstrumentList instrumentListMessage) {
            // The first list adds symbols with the flag false and announces Synced plus the
            // symbols event; later lists, such as those requested on a session start, pass true
            // and announce nothing.
            if (!_receivedSymbols) {
                _receivedSymbols = true;
                _symbols.AddSymbolsFromWasMessage(instrumentListMessage, _markets, false);
                CallStatusEvent(new ProviderStatusEventArgs(MainServerStatus.Synced));
                CallSymbolsEvent(EventArgs.Empty);
            } else {
                _symbols.AddSymbolsFromWasMessage(instrumentListMessage, _markets, true);
            }
            
            // A list naming sources resubscribes by that list; a list with no sources resubscribes
            // without arguments.
            if (instrumentListMessage.source is { Length: > 0 }) { _subscriptions.ResubscribeSymbols(instrumentListMessage); }
            else { _subscriptions.ResubscribeSymbols(); }
        }
        
        private void ParseStMessage(St stMessage) {
            DateTime? startTime = stMessage.GetSessionDate();
            // Acts only when the source and session date are present and OnSessionStart returns
            // true; then receivers get the date, operations restart for a known market, and the
            // source's instrument list is requested again.
            if (stMessage.source != null && startTime != null && _markets.OnSessionStart(stMessage.source, startTime.Value)) {
                ReceiverManagerInterface.SendSessionDateToReceivers(stMessage.source, startTime.Value);
                Market market = _markets.TryGetMarket(stMessage.source);
                if (market != null) { _operations.SubscribeOperationsOnSession(market, startTime.Value); }
                _socket.SendMessage(new GetInstrumentList { source = new[] { stMessage.source } }.GetMessageString());
            }
        }
        
        /// <summary>
        /// Markets must be parsed before the instrument list request and the replay of queued
        /// operations, because both convert symbols to codes through the market manager.
        /// </summary>
        private void ParseSourceStructureMessage(SourceStructure sourceStructureMessage) {
            _markets.ParseSourceStructureMessage(sourceStructureMessage, _receivers);
            var getInstruments = new GetInstrumentList { source = sourceStructureMessage.source };
            _socket.SendMessage(getInstruments.GetMessageString());
            ProcessQueuedOperations();
        }

        private void ParseHelloMessage(Hello helloMessage) {
            // Markets are parsed on every Hello, but the status event and source structure request
            // happen only when coming back from the offline state.
            var sources = _markets.ParseHelloMessage(helloMessage, _receivers, _operations);
            bool wasOfflineState = !_connectedState;
            _connectedState = true;
            if (wasOfflineState) {
                // On a reconnect, symbols already held give Synced at once; otherwise the status
                // is Connected until the first instrument list.
                CallStatusEvent(new ProviderStatusEventArgs(_symbols.HasSymbols ? MainServerStatus.Synced : MainServerStatus.Connected));
                _socket.SendMessage(new GetSourceStructure { source = sources.ToArray() }.GetMessageString());
            }
        }
        
        private void ParseAuthInfoMessage(AuthInfo authinfoMessage) {
            // A reply without a TTL disconnects the socket instead of scheduling re-authorization.
            if (authinfoMessage.authinfo?.ttl == null) {
                _socket.Disconnect();
                return;
            }
            WasBosSettings currSettings;
            lock (_settingsLock) { currSettings = _settings; }
            // Re-authorization is timed at 90% of the TTL, truncated to int, e.g. ttl 3600 gives
            // 3240 and ttl 10.5 gives 9; the settings are read again here, so new credentials take
            // effect on renewal.
            _socket.SendMessageOnTimer(GenerateAuthenticationMessage(currSettings).GetMessageString(), (int)(authinfoMessage.authinfo.ttl.Value * .9));
        }

        /// <summary>
        /// Other statuses are ignored. NeedAssetProp asks the server for instrument info, whose
        /// reply is handled by ParseInstrumentInfoMessage.
        /// </summary>
        private void ParseSubscriptionStateEvent(WasProviderSubscriptionStateArgs args) {
            switch (args.Status) {
                case SubscribeStatus.NeedAssetProp: // request symbol properties
                    _socket.SendMessage(GenerateInstrumentInfoMessage(args.SymbolCode).GetMessageString());
                    break;
                case SubscribeStatus.Subscribed: // request subscription for symbol
                    // A Subscribed event requires parameters and properties already fetched;
                    // either one missing throws.
                    if (args.Params == null) { throw new ArgumentNullException("Params", "Brak parametrów subskrypcji"); }
                    SymbolProperties properties = SymbolsManagerInterface.FindSymbolProperties(args.SymbolCode);
                    if (properties == null) { throw new ArgumentOutOfRangeException("Params", "Próba subskrybowania instrumentu bez pobranych properties"); }
                    
                    // With history requested, no socket subscribe is sent here. The history
                    // request and operations use the market's current time as their end, and both
                    // are skipped when that time is unknown.
                    if (args.Params.SubscribeDataTypeAndInterval != null && args.Params.SubscribeDataTypeAndInterval.SubscribeHistory) {
                        string marketCode = MarketsManagerInterface.GetMarketCode(args.Params.Symbol.Market);
                        DateTime? endTime = MarketsManagerInterface.GetMarketTime(marketCode);
                        if (endTime != null) { 
                            _history.EnqueueHistoryRequest(args.Params, endTime.Value, marketCode);
                            Market market = MarketsManagerInterface.GetMarket(marketCode);
                            _operations.SubscribeOperations(args.Params.Symbol, args.SymbolCode, market, endTime.Value);
                        }
                        
                    } else { 
                        _socket.SendMessage(GenerateSubscribeMessage(args.Params, properties).GetMessageString());
                    }
                    break;
            }
        }

        private void ParseDataReceiverEvent(WasProviderRegisterDataReceiverArgs args) {
            string symbolCode = WasHelper.ConvertSymbolToWasCode(MarketsManagerInterface, args.SymbolData);
            // When the receiver manager returns false, the server is sent an unsubscribe for the
            // code, and the code's subscriptions and operations are stopped.
            if (!_receivers.ParseDataReceiverEvent(args, _markets)) {
                _socket.SendMessage(GenerateUnsubscribeMessage(symbolCode).GetMessageString());
                _subscriptions.StopSubscriptions(symbolCode);
                _operations.UnsubscribeOperations(symbolCode);
            } 
        }

        private void ParseErrorMessage(Error message) {
            // Only codes 2, 12 and 13 are reported, as ServerError with the server's text;
            // messages with no code or with other codes are ignored.
            if (message.code == null) { return; }
            switch (message.code) {
                case 2:
                case 12:
                case 13:
                    CallStatusEvent(new ProviderStatusEventArgs(MainServerStatus.ServerError, message.text));
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Reports the error only once every entry has been tried; before that, it retries with the
        /// next entry without raising a status.
        /// </summary>
        private void HandleCookieFailure(ProviderStatusEventArgs args) {
            if (_connectionData.IsEntryListLooped) { CallStatusEvent(args); } else { TryConnectNextEntry(); }
        }
    }
}

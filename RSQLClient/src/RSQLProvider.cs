/*
 * Implements a market data provider over the RSQL protocol. It asks an IP receiver for the main
 * server address, connects a socket to it and sends authorization. It then dispatches each parsed
 * text message of the current stream, through the ICurrentMessageProcessor handlers, to the
 * per-symbol SymbolData objects in _subscribedSymbol. A second socket to a history server delivers
 * begin/end, body and data-operation packages through IHistoryMessagesProcesor. One lock object
 * guards the symbol manager, the subscription lists, session dates and both statuses. Login
 * completes only when the symbol list is committed (ProcessLB/ProcessLE), which switches status to
 * SymbolListPresent; the main socket sends data only in that state, and resubscription, statistics
 * and the history connection start from there.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.IO;
using System.Text;
using RSQLClient;
using System.Linq;
using RSQLClient.Enums;
using RSQLClient.Interfaces;
using Sitana.Framework.IO;
using ElteVex;
using ElteVex.DataOperations;
using ElteVex.EventArguments;
using ElteVex.Provider;
using ElteVex.Enums;
using ElteVex.Containers;
using ElteVex.Interfaces;
using static ElteVex.Containers.OffersLines;
using ElteVex.Debugging;

namespace RSQLClient {

  /// <summary>
  /// Dostawca danych GIELDOWYCH - implementacja protokołu RSQL
  /// </summary>
  public sealed class RSQLProvider : ProviderBase, ICurrentMessageProcessor, IHistoryMessagesProcesor {

    #region Public definitions

    /// <summary>
    /// Raised from ProcessCA when the alert header reports IsGenerate; the handler gets the
    /// AlertEventGenerate unpacked from the rest of the same binary packet.
    /// </summary>
    public delegate void NewAlert(AlertEventGenerate alert);
    /// <summary>
    /// Raised from ProcessCA when the alert header reports IsCloudInfo; it carries no data, so
    /// listeners have to fetch whatever they need themselves.
    /// </summary>
    public delegate void NewCloudEvent();

    /// <summary>
    /// Invoked with a null-conditional call, so raising it with no subscriber does nothing.
    /// </summary>
    public event NewAlert NewAlertEventHandler;
    public event NewCloudEvent CloudEventHandler;
   
    /// <summary>
    /// Dane autoryzacyjne
    /// </summary>
    public RsqlAuthorizationData AuthorizationData {
      // Null until Connect stores the data, and null again after Disconnect, because
      // ClearCurrentData is called with clearAuthorizationData set only on that path.
      get {
        lock (_rsqlLProviderSynchronization) {
          return _authorizationData;
        }
      }
    }

    /// <summary>
    /// Odczytaj i ustaw informację, czy dostawca powinien próbować nawiązać połączenie
    /// </summary>
    internal bool ShouldConnect {
      get {
        lock (_rsqlLProviderSynchronization) {
          return _shouldConnect;
        }
      }
      // Keeps the IP receiver's flag in step with the provider's own; DenyConnection, by contrast,
      // changes only the local field. Every automatic reconnect path
      // (StartProcedureConnectingTimer, _ipMainServerReceiver_StatusChange, the Disconnected case
      // in _mainServerConnector_OnConnect) checks this flag first.
      set {
        lock (_rsqlLProviderSynchronization) {
          _shouldConnect = value;
          _ipMainServerReceiver.ShouldConnect = value;
        }
      }
    }

    /// <summary>
    /// Odczytaj listę symboli w sprzedaży
    /// </summary>
    public List<Symbol> ReceivedSymbols {
      // The lock covers only fetching the reference from the symbol manager; enumerating the
      // returned list happens outside it, while ProcessLB/ProcessLE may commit a new list.
      get {
        lock (_rsqlLProviderSynchronization) {
          return _symbolsManager.Symbols;
        }
      }
    }

    /// <summary>
    /// Stan połączenia z serwerem danych GIEŁDOWYCH
    /// </summary>
    public MainServerStatus MainStatus {
      // Reads never raise events; ChangeStatusAndNotify is the path that both sets this value and
      // raises the status event.
      get {
        lock (_rsqlLProviderSynchronization) {
          return _mainServerStatus;
        }
      }

      // Assigning here changes the status without notification; InternalDisconnect uses it
      // directly for silent disconnects so that no Disconnected event reaches listeners.
      private set {
        lock (_rsqlLProviderSynchronization) {
          _mainServerStatus = value;
        }
      }
    }

    /// <summary>
    /// Docelowa platforma.
    /// </summary>
    public TargetPlatform TargetPlatform {
      // Fixed in the constructor and sent with the authorization data on every connect.
      get {
        return _targetPlatform;
      }
    }

    /// <summary>
    /// Starts at _cloudAddressBase; ProcessIP replaces it with the address from the server when
    /// that address is a well-formed absolute URI, and a custom cloud IP, when enabled, wins over
    /// both with a trailing slash appended.
    /// </summary>
    public string CloudAddress {
      get;
      private set;
    } = _cloudAddressBase;
    #endregion

    #region private declarations

    /// <summary>
    /// Atrybut synchronizacyjny
    /// </summary>
    private readonly object _rsqlLProviderSynchronization = new object();
    /// <summary>
    /// Holds separate session dates for the GPW market and for the other markets; ProcessST sets
    /// them, and subscriptions, statistics and time notifications read them.
    /// </summary>
    private readonly SessionData _sessionData = new SessionData();

    private readonly TargetPlatform _targetPlatform;

    /// <summary>
    /// Chooses the reconnect policy: with ProstaApp, connection errors are only reported, and no
    /// delayed reconnect is scheduled.
    /// </summary>
    private BrandingVersion _brandingVersion;

    private RsqlAuthorizationData _authorizationData;
    /// <summary>
    /// Volatile because DenyConnection and the property both write it, but every access shown is
    /// also under the lock.
    /// </summary>
    private volatile bool _shouldConnect;

    private readonly MainServerIPReceiver _ipMainServerReceiver;

    private readonly SocketConnector _mainServerConnector;
    private readonly CurrentDataParser _currentDataParser;

    /// <summary>
    /// Refreshed after every completed current message and when the watchdog starts;
    /// CountCurrentMessageDelay measures the gap from this moment to now.
    /// </summary>
    private DateTime _lastReceivedCurrentMessageTime;

    private MainServerStatus _mainServerStatus;

    /// <summary>
    /// Started after a working connection drops (Connected, LoggedInOK or SymbolListPresent); when
    /// it fires, StartProcedureConnecting runs again.
    /// </summary>
    private readonly NomTimer _startProcedureConnectingTimer;
    /// <summary>
    /// Watchdog started on a successful login (ProcessAH); each tick either sends a heartbeat or
    /// restarts the whole connecting procedure.
    /// </summary>
    private readonly NomTimer _checkCurrentConnectionTimer;
    /// <summary>
    /// Armed at the start of every connect attempt and stopped only when the symbol list is
    /// committed; if it fires first, both the IP receiver and the main socket are disconnected.
    /// </summary>
    private readonly NomTimer _logonTimer;
    /// <summary>
    /// Started on each successful main connection; after 5000 ms it removes the leftover History
    /// folder from isolated storage.
    /// </summary>
    private readonly NomTimer _deleteOldFilesTimer;
    /// <summary>
    /// Delayed reconnect (5000 ms) used after connection errors when the branding is not ProstaApp
    /// and ShouldConnect is set.
    /// </summary>
    private readonly NomTimer _connectAfterDisconnect;

    /// <summary>
    /// Recorded only on non-silent disconnects and on dropped connections; ReSubscribeData compares
    /// it with now to decide whether lost transactions are requested immediately. Null before the
    /// first such event.
    /// </summary>
    private DateTime? _disconnectTime;
    /// <summary>
    /// Subscriptions requested before any symbol was received; SubscribeAwaitingSymbols retries
    /// them after each commit of the symbol list and keeps the ones that still fail.
    /// </summary>
    private readonly List<SubscribeParams> _awaitingSubscribtions = new List<SubscribeParams>();

    /// <summary>
    /// At most one statistics receiver; SubscribeStatistics replaces it, and every statistics
    /// handler does nothing while it is null.
    /// </summary>
    private IStatisticsReceiver _statisticsReceiver;

    /// <summary>
    /// One SymbolData per subscribed instrument; current-message handlers find the target by short
    /// name and market, and history handlers find it by the identifier in field 1.
    /// </summary>
    private readonly List<SymbolData> _subscribedSymbol = new List<SymbolData>();

    private readonly SymbolsManager _symbolsManager = new SymbolsManager();
    /// <summary>
    /// Tick-size tables filled from KN messages and keyed by the step id stored in each symbol's
    /// properties; a GPW session message (ProcessST) empties them.
    /// </summary>
    private readonly StepsQuotes _stepsQuotes = new StepsQuotes();

    /// <summary>
    /// Static, so every instance shares it; each constructor overwrites it with its own appId
    /// stripped of hyphens.
    /// </summary>
    internal static string AppId;

    /// <summary>
    /// Scratch split buffer reused by every current-message handler; each handler splits its own
    /// message into it first, so its contents are valid only until the next handler call.
    /// </summary>
    private readonly StringBuilderArray _currentMessageParts = new StringBuilderArray(256);
    /// <summary>
    /// Separate split buffer for history begin/end packages, so that history parsing does not
    /// overwrite the fields of a current message.
    /// </summary>
    private readonly StringBuilderArray _historyMessageParts = new StringBuilderArray(10);
    /// <summary>
    /// Receives the raw bytes of a begin/end package, one char per byte, before splitting.
    /// </summary>
    private readonly StringBuilder _historyMessage = new StringBuilder();
    private readonly string _historyStartLabel = "START";
    private readonly string _historyEndLabel = "END";
    /// <summary>
    /// Third label recognised in field 3 of a begin/end package; for it ProcessHistoryStart and
    /// ProcessHistoryEnd run back to back, so the symbol still gets a start and a commit with no
    /// body in between.
    /// </summary>
    private readonly string _noDataLabel = "Brak danych.";
    /// <summary>
    /// Symbols announced by OC messages that still need a data-operation subscription on the
    /// history server; a non-empty list alone is enough for CanConnectToHistoryServer to allow a
    /// history connection.
    /// </summary>
    private List<Symbol> _symbolsToSubscribeHistoryDataOperations = new List<Symbol>();

    /// <summary>
    /// Target for HY records: set by ProcessHS to the matched symbol (or null), and reset by
    /// ProcessHE when the block ends.
    /// </summary>
    private SymbolData _symbolForSynchronization;

    /// <summary>
    /// Minimum field count for a begin/end package to be processed at all; the label sits in field
    /// 3, the state in field 4 and the version in field 5.
    /// </summary>
    private const int _beginEndHistoryFieldsCount = 6;
    /// <summary>
    /// One field more than the plain minimum: field 6, read by
    /// UpdateHistoryOperationVersionForSymbol, exists only when the count reaches 7.
    /// </summary>
    private const int _beginEndHistoryFieldsCountEx = 7;
    private SocketConnector _historyServerConnector;
    private HistoryDataParser _historyDataParser;
    /// <summary>
    /// Symbol whose history body is currently arriving; set on START, cleared on END, on a negative
    /// state or by ClearHistoryData. Body packages that arrive while it is null are dropped.
    /// </summary>
    private SymbolData _currentProcessingHistory;
    private NomTimer _checkHistoryConnectionTimer;
    /// <summary>
    /// One-shot timer started when no symbol subscribes history any more; when it fires,
    /// DisconnectHistoryServer closes the history socket, and SubscribeHistoryIfNeed stops it again
    /// when history is requested.
    /// </summary>
    private NomTimer _historyServerDisconnectTimer;
    private DateTime _lastReceivedHistoryMessageTime;
    private HistoryServerStatus _historyServerStatus;

    /// <summary>
    /// Fallback cloud address, used until ProcessIP receives a valid one.
    /// </summary>
    private static readonly string _cloudAddressBase = "https://cloud.example/rest/";
    /// <summary>
    /// Layout of S2 statistics messages: each block has 24 fields, 4 symbols of 6 fields, and
    /// blocks are counted from LastElementIndx. For example, block 1, symbol 2, element 3 gives 12
    /// + 24 + 12 + 3 = 51.
    /// </summary>
    private static readonly int SymbolBlockElementsCount = 24;
    private static readonly int SymbolElementsCount = 6;
    private static readonly int LastElementIndx = 12;
    #endregion

    #region Construction

    /// <summary>
    /// Konstruktor - rozpoczyna proces połączenia się z optymalnym serwerem danych GIEŁDOWYCH
    /// </summary>
    /// <param name="targetPlatform"></param>
    /// <param name="appId"></param>
    public RSQLProvider(TargetPlatform targetPlatform,string appId)
      : base(AvailableProviders.ProviderCode.GpwRSQL) {
      // Stored once; the connectors, timers and parsers below are also created only here, so none
      // of them is ever null after construction.
      _targetPlatform = targetPlatform;
      // Default branding until Connect supplies the real one.
      _brandingVersion = BrandingVersion.ProstaTradingNet;
      // Hyphens are removed, so "ab-cd-ef" becomes "abcdef"; a null appId makes Replace throw a
      // NullReferenceException before any other setup.
      AppId = appId.Replace("-","");
      // The parser calls back into this object's ICurrentMessageProcessor methods for each message
      // it completes.
      _currentDataParser = new CurrentDataParser(this);
      _ipMainServerReceiver = new MainServerIPReceiver();
      // The IP answer arrives through _ipMainServerReceiver_ReceiveIP, which starts the socket
      // connection; status changes of the lookup go through _ipMainServerReceiver_StatusChange.
      _ipMainServerReceiver.IPEventHandler += _ipMainServerReceiver_ReceiveIP;
      _ipMainServerReceiver.StatusEventHandler += _ipMainServerReceiver_StatusChange;

      _mainServerConnector = new SocketConnector(false);
      _mainServerConnector.ConnectEventHandler += _mainServerConnector_OnConnect;
      // Bytes read from the main socket are handed straight to the parser's buffer; message
      // handling then happens in the parser's working thread started on connect.
      _mainServerConnector.ReceiveEventHandler += _currentDataParser.AddMessage;

      _startProcedureConnectingTimer = new NomTimer(Defines.IntervalConnectedToServer);
      _startProcedureConnectingTimer.Callback += _startProcedureConnectingTimer_Elapsed;

      // AutoRise is set only on this timer and on the history watchdog; this callback alternates
      // between reporting the delay and sending heartbeats.
      _checkCurrentConnectionTimer = new NomTimer(Defines.IntervalCheckingConnection) {
        AutoRise = true
      };
      _checkCurrentConnectionTimer.Callback += _checkCurrentConnectionTimer_Elapsed;

      _logonTimer = new NomTimer(Defines.IntervalLogon);
      _logonTimer.Callback += _logonTimer_Callback;

      _deleteOldFilesTimer = new NomTimer(5000);
      _deleteOldFilesTimer.Callback += _deleteOldFilesTimer_Callback;

      _connectAfterDisconnect = new NomTimer(5000);
      _connectAfterDisconnect.Callback += _connectAfterDisconnect_Callback;

      // Must run in the constructor: InternalDisconnect, which Connect reaches through
      // StartProcedureConnecting, calls methods on _historyServerConnector and _historyDataParser.
      InitHistoryData();
    }

    #endregion

    #region Public methods

    /// <summary>
    /// Entry point for connecting. Branding and credentials are stored under the lock before
    /// ShouldConnect is raised, so the authorization sent on connect already sees them; calling it
    /// again restarts the procedure from a silent teardown.
    /// </summary>
    public void Connect(BrandingVersion brandingVersion, RsqlAuthorizationData authorizationData) {
      // Null credentials are rejected before any state changes.
      if (authorizationData == null) {
        throw new ArgumentException("authorizationData");
      }

      lock (_rsqlLProviderSynchronization) {
        _brandingVersion = brandingVersion;
        _authorizationData = authorizationData;
      }

      ShouldConnect = true;
      StartProcedureConnecting();
    }

    /// <summary>
    /// rozpoczyna procedurę łączenia
    /// </summary>
    private void StartProcedureConnecting() {
      // Tears down any previous connection without raising events and without dropping the
      // credentials, so reconnect timers and repeated Connect calls always start from empty
      // buffers and stopped threads.
      InternalSilentDisconnect();
      // A pending delayed reconnect is cancelled so it cannot start a second procedure on top of
      // this one.
      _connectAfterDisconnect.Stop();
      // Started before the IP request so that the whole chain up to the symbol list commit runs
      // under the logon timeout.
      _logonTimer.Start();
      // The answer comes back asynchronously through IPEventHandler or StatusEventHandler.
      _ipMainServerReceiver.GetIP();
    }

    /// <summary>
    /// User-initiated disconnect: blocks reconnection, clears the credentials, records
    /// _disconnectTime and raises a Disconnected status event.
    /// </summary>
    public void Disconnect() {
      ShouldConnect = false;
      InternalDisconnect(false, true);
    }

    /// <summary>
    /// Like Disconnect, but keeps the credentials, does not record _disconnectTime and sets the
    /// status without notification.
    /// </summary>
    public void SilentDisconnect() {
      ShouldConnect = false;
      InternalDisconnect(true, false);
    }

    private void InternalSilentDisconnect() {
      InternalDisconnect(true, false);
    }

    /// <summary>
    /// Zrywa połączenie z serwerem
    /// </summary>
    private void InternalDisconnect(bool silentDisconnect, bool clearAuthorizationData) {
      // The whole teardown sits in one try block; an exception in any step skips the remaining
      // steps, including the status change.
      try {
        // The threads and timers are stopped before the sockets close, so no timer is left to
        // restart connecting or send a heartbeat in the middle of the teardown.
        StopCurrentThreadsAndTimers(silentDisconnect);
        StopHistoryThreadsAndTimers(silentDisconnect);

        if (silentDisconnect) {
          _ipMainServerReceiver.SilentDisconnect();
          _mainServerConnector.SilentDisconnect();
          _historyServerConnector.SilentDisconnect();
        } else {
          _ipMainServerReceiver.Disconnect();
          _mainServerConnector.Disconnect();
          _historyServerConnector.Disconnect();
        }

        // Cleared after the sockets close, so no newly received bytes refill the parser buffers
        // that are being emptied.
        ClearCurrentData(silentDisconnect, clearAuthorizationData);
        ClearHistoryData();
        
        // The check avoids a second Disconnected event when the status already says so.
        if (MainStatus != MainServerStatus.Disconnected) {
          if (silentDisconnect) {
            MainStatus = MainServerStatus.Disconnected;
          } else {
            ChangeStatusAndNotify(MainServerStatus.Disconnected);
          }
        }

        // The history status is reset silently in both modes; there is no public notification for
        // it.
        HistoryStatus = HistoryServerStatus.Disconnected;
      }
      catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Shared by teardown and by dropped connections. Only a non-silent clear records the
    /// disconnect time, so a silent reconnect keeps the time of the real drop for ReSubscribeData.
    /// </summary>
    private void ClearCurrentData(bool silentDisconnect, bool clearAuthorizationData) {
      lock (_rsqlLProviderSynchronization) {
        if (clearAuthorizationData) {
          _authorizationData = null;
        }
        if (!silentDisconnect) {
          _disconnectTime = DateTime.Now;
        }
        _currentDataParser.ClearBuffers();
        // Clears the stored address, so the next attempt has to go through the IP lookup again.
        _mainServerConnector.ClearIPAndPort();
      }
    }

    /// <summary>
    /// Second step of connecting: the received IP and the fixed main port are set, status becomes
    /// Connecting, and the outcome arrives in _mainServerConnector_OnConnect.
    /// </summary>
    private void _ipMainServerReceiver_ReceiveIP(object sender, IPEventArgs eventArgs) {
      _mainServerConnector.ServerIp = eventArgs.IP;
      _mainServerConnector.Port = Defines.MainServerPort;
      ChangeStatusAndNotify(MainServerStatus.Connecting);
      _mainServerConnector.Connect();
    }

    /// <summary>
    /// The status is passed on in both branches; only non-ProstaApp builds also schedule a delayed
    /// retry, and only after a ConnectionError while connecting is still wanted.
    /// </summary>
    private void _ipMainServerReceiver_StatusChange(object sender, ProviderStatusEventArgs eventArgs)
    {
      if (_brandingVersion == BrandingVersion.ProstaApp) {
        ChangeStatusAndNotify(eventArgs.Status);
      } else {
        ChangeStatusAndNotify(eventArgs.Status);
        if (ShouldConnect && eventArgs.Status == MainServerStatus.ConnectionError) {
          StartConnectAfterDisconnectTimer();
        }
      }
    }
    
    /// <summary>
    /// Handles both outcomes of the main socket: success starts the session, and a failure or drop
    /// is classified by the status held before the event.
    /// </summary>
    private void _mainServerConnector_OnConnect(object sender, ConnectionEventArgs eventHandler) {
      try
      {
        if (eventHandler.IsConnected) {
          // Connected is reported before anything is sent, so listeners see this status before the
          // login answer.
          ChangeStatusAndNotify(MainServerStatus.Connected);
          // The parser thread must be running before the server starts answering the
          // authorization.
          _currentDataParser.StartWorkingThread();
          _deleteOldFilesTimer.Start();
          lock (_rsqlLProviderSynchronization) {
            // A previously received symbol list id is sent ahead of the credentials whenever one
            // is stored; blank ids are skipped.
            if (!string.IsNullOrWhiteSpace(_symbolsManager.ReceivedSymbolsListId)) {
              _mainServerConnector.SendData(SendMessageHelper.FormatSymbolListIdMessage(_symbolsManager.ReceivedSymbolsListId));
            }

            // Credentials are formatted for the target platform and branding; the server's answer
            // is handled in ProcessAH.
            _mainServerConnector.SendData(_authorizationData.GetAuthorizationData(_targetPlatform, _brandingVersion));
          }
        } else {
          // Lost or failed connection: parser and timers stop and the buffers are cleared, with
          // _disconnectTime recorded.
          StopCurrentThreadsAndTimers(false);
          ClearCurrentData(false, false);
          // A session that had reached Connected or later gets a Disconnected event and a
          // scheduled restart; an error after a used session is left as is with no retry; any
          // other status (such as Connecting) becomes ConnectionError or Disconnected depending on
          // whether the connector reported an error.
          switch(MainStatus) {
            case MainServerStatus.Connected:
            case MainServerStatus.LoggedInOK:
            case MainServerStatus.SymbolListPresent:
              ChangeStatusAndNotify(MainServerStatus.Disconnected);
              StartProcedureConnectingTimer();
              break;
            case MainServerStatus.Disconnected:
              // A drop while already Disconnected is turned into an error for ProstaApp, or into a
              // delayed reconnect for the other brandings when ShouldConnect is still set.
              if(_brandingVersion == BrandingVersion.ProstaApp) {
                ChangeStatusAndNotify(MainServerStatus.ConnectionError);
              } else {
                if(ShouldConnect) {
                  StartConnectAfterDisconnectTimer();
                }
              }
              break;
            case MainServerStatus.UsedSessionError:
              break;
            default:
              if (eventHandler.ConnectionError != null) {
                ChangeStatusAndNotify(MainServerStatus.ConnectionError);
              } else {
                ChangeStatusAndNotify(MainServerStatus.Disconnected);
              }
              break;
          }
        }
      }
      catch (Exception)
      {
        //ignored
      }
    }

    /// <summary>
    /// Convenience overload for status changes that carry no message text.
    /// </summary>
    private void ChangeStatusAndNotify(MainServerStatus newStatus) {
      ChangeStatusAndNotify(new ProviderStatusEventArgs(newStatus));
    }

    /// <summary>
    /// Zmiana stanu połączenia z notyfikacją
    /// </summary>
    /// <param name="statusArgs"></param>
    private void ChangeStatusAndNotify(ProviderStatusEventArgs statusArgs) {
      // The status is stored before the event is raised, so handlers that read MainStatus see the
      // new value.
      MainStatus = statusArgs.Status;
      CallStatusEvent(statusArgs);
    }

    /// <summary>
    /// Zdarzenie zatrzymania licznika przypadającego na ponowne połączenie się z serwerem
    /// </summary>
    /// <param name="sender">Obiekt nadający zdarzenie</param>
    /// <param name="event">Parametry zdarzenia</param>
    private void _startProcedureConnectingTimer_Elapsed(object sender, EventArgs @event) {
      // One-shot reconnect: it runs the full procedure, starting with a silent teardown.
      StartProcedureConnecting();
    }

    private void _checkCurrentConnectionTimer_Elapsed(object sender, EventArgs e) {
      try {
        // The delay is truncated to whole seconds, so 12.9 s is reported and compared as 12.
        int delay = (int)CountCurrentMessageDelay();
        CallDelayEvent(new DelayEventArgs(delay));
        // Silence longer than the limit restarts the connection; otherwise a heartbeat goes out,
        // which SendCurrentData sends only in the SymbolListPresent state.
        if (delay > Defines.MaxIntervalBetweenReceiveMessage) {
          StartProcedureConnecting();
        } else {
          SendCurrentData(SendMessageHelper.FormatHeartBeatMessage());
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Linear search returning the first SymbolData that contains the symbol, or null; it takes the
    /// lock itself, unlike the string-based lookups below.
    /// </summary>
    private SymbolData FindSymbolData(Symbol symbol) {
      lock (_rsqlLProviderSynchronization) {
        for (var x = 0; x < _subscribedSymbol.Count; x++) {
          if (_subscribedSymbol[x].Contains(symbol)) {
            return _subscribedSymbol[x];
          }
        }
      }
      return null;
    }

    public Symbol FindSymbolByIsin(string isin) {
      lock (_rsqlLProviderSynchronization) {
        return _symbolsManager.FindByIsin(isin);
      }
    }

    public SymbolProperties FindSymbolProperties(Symbol symbol) {
      lock (_rsqlLProviderSynchronization) {
        return _symbolsManager.FindProperties(symbol);
      }
    }

    /// <summary>
    /// Builds the full identifier from this provider's code, the market and the ISIN, so a symbol
    /// listed on several markets is resolved per market.
    /// </summary>
    public override Symbol FindSymbolByIsinMarket(string isin, Market market) {
      lock (_rsqlLProviderSynchronization) {
        return _symbolsManager.FindBySymbolId(new SymbolId(ProviderCode, market, isin));
      }
     }

    /// <summary>
    /// True only for markets that appear in the currently held symbol list.
    /// </summary>
    public override bool IsProvidedMarket(Market market) {
      lock(_rsqlLProviderSynchronization) {
        return _symbolsManager.Markets.Contains(market);
      }
    }
    /// <summary>
    /// Subskrybuje podanego symbolu
    /// </summary>
    /// <param name="subscribeParams"></param>
    /// <returns></returns>
    public override bool SubscribeSymbol(SubscribeParams subscribeParams) {
      lock (_rsqlLProviderSynchronization) {
        if(!subscribeParams.CanSubscribe()) {
          return false;
        }
        if (_symbolsManager.SymbolsCount == 0) {
          _awaitingSubscribtions.Add(subscribeParams);
          return true;
        }
      }
      // Called outside the lock, because the internal path takes and releases it several times and
      // calls into the receiver.
      return SubscribeSymbolInternal(subscribeParams);
    }

    /// <summary>
    /// Invalid parameters throw here, outside the try block, so the caller sees the exception.
    /// </summary>
    public override void StopSubscribeSymbol(UnSubscribeParams unSubscribeParams) {
      if(unSubscribeParams == null || !unSubscribeParams.AllDataWereSet) {
        throw new ArgumentException("unSubscribeParams");
      }

      try {
        lock(_rsqlLProviderSynchronization) {
          // Every queued request from the same receiver is dropped, not only the one for this
          // symbol.
          _awaitingSubscribtions.RemoveAll(subParams => subParams.DataReceiver == unSubscribeParams.DataReceiver);
          for(var x = 0; x < _subscribedSymbol.Count; x++) {
            if(_subscribedSymbol[x].Contains(unSubscribeParams.Symbol)) {
              byte[] dataToSend;
              // StopSubscribe decides whether the SymbolData has no subscribers left; only then is
              // the history handler detached and the entry removed. The unsubscribe bytes are sent
              // in both cases, and null or empty output is ignored by SendCurrentData.
              if (_subscribedSymbol[x].StopSubscribe(unSubscribeParams, out dataToSend))
              {
                _subscribedSymbol[x].SubscribeHistoryEventHandler -= symbolData_SubscribeHistoryEventHandler;
                _subscribedSymbol.RemoveAt(x);
              }
              SendCurrentData(dataToSend);
              // Only the first SymbolData that contains the symbol is handled.
              break;
            }
          }
        }
      } catch(Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Replaces the statistics receiver: the old subscription is stopped on the server, then the
    /// new receiver is subscribed; a null receiver leaves nothing subscribed.
    /// </summary>
    public override void SubscribeStatistics(IStatisticsReceiver statisticsReceiver) {
      lock(_rsqlLProviderSynchronization) {
        StopSubscribeStatistics();
        _statisticsReceiver = statisticsReceiver;
        SubscribeStatistics();
      }
    }

    /// <summary>
    /// Sends the stop messages for both statistics kinds but keeps _statisticsReceiver, so later
    /// statistics messages still reach it.
    /// </summary>
    public override void StopSubscribeStatistics() {
      lock (_rsqlLProviderSynchronization)  {
        if (_statisticsReceiver != null) {
          byte[] dataToSend = SendMessageHelper.FormatStopSubscribeFullStatistics();
          SendCurrentData(dataToSend);
          dataToSend = SendMessageHelper.FormatStopSubscribeCutStatistics();
          SendCurrentData(dataToSend);
        }
      }
    }

    /// <summary>
    /// Appends to the caller's list and skips symbols already in it, so the same list can collect
    /// symbols from several providers.
    /// </summary>
    public override void GetAllSubscribedSymbols(List<Symbol> symbols) {
      lock (_rsqlLProviderSynchronization) {
        for (var x = 0; x < _subscribedSymbol.Count; x++) {
          var symbolData = _subscribedSymbol[x];
          if (!symbols.Contains(symbolData.Symbol)) {
            symbols.Add(symbolData.Symbol);
          }
        }
      }
    }

    public override List<Symbol> GetAllReceivedSymbols() {
      lock (_rsqlLProviderSynchronization) {
        return _symbolsManager.Symbols;
      }
    }

    /// <summary>
    /// Returns false with tick 0 when the symbol has no properties; otherwise the result and the
    /// tick come from the step table named in the symbol's properties.
    /// </summary>
    public override bool GetStepTick(Symbol symbol, double value, int sign, out double tick) {
      lock (_rsqlLProviderSynchronization) {
        var symbolProperties = _symbolsManager.FindProperties(symbol);
        if(symbolProperties != null) {
          if (!_stepsQuotes.GetTick(symbolProperties.StepQuotesId, value, sign, out tick)) {
            return false;
          }
          return true;
        }
        tick = 0.0;
        return false;
      }
    }

    /// <summary>
    /// Runs after each symbol list commit. Requests that still fail, for example because their ISIN
    /// is absent from the new list, are kept for the next commit; the nested lock taken by
    /// SubscribeSymbolInternal is allowed because the lock is re-entrant.
    /// </summary>
    private void SubscribeAwaitingSymbols() {
      lock (_rsqlLProviderSynchronization) {
        var subscribtionsLeft = new List<SubscribeParams>();
        for (var x = 0; x < _awaitingSubscribtions.Count; x++) {
          var subParams = _awaitingSubscribtions[x];
          if (!SubscribeSymbolInternal(subParams)) {
            subscribtionsLeft.Add(subParams);
          }
        }
        _awaitingSubscribtions.Clear();
        _awaitingSubscribtions.AddRange(subscribtionsLeft);
      }
    }

    /// <summary>
    /// Shared by direct and queued subscriptions. The symbol must be known by ISIN and have
    /// properties; otherwise the result is false and a queued request stays queued.
    /// </summary>
    private bool SubscribeSymbolInternal(SubscribeParams subscribeParams) {
      if (subscribeParams == null || !subscribeParams.AllDataWereSet) {
        throw new ArgumentException("subscribeParams");
      }

      try {
        // The ISIN check runs without the lock, while the properties lookup below takes it.
        if (_symbolsManager.FindByIsin(subscribeParams.Symbol.Isin) != null) {
          SymbolProperties properties;
          lock (_rsqlLProviderSynchronization) {
            properties = _symbolsManager.FindProperties(subscribeParams.Symbol);
          }
          if(properties != null) {
            // The order matters: the SymbolData is found or created first, the receiver gets the
            // symbol properties before any data, then current and history subscriptions go out.
            var currentSymbolData = FindSymbolData(subscribeParams.Symbol);
            currentSymbolData = CreateSymbolDataIfNeed(subscribeParams, properties, currentSymbolData);
            SendSymbolAssetProperties(subscribeParams.Symbol, subscribeParams.DataReceiver);
            SubscribeCurrentDataIfNeed(subscribeParams, currentSymbolData);
            SubscribeHistoryIfNeed(subscribeParams, currentSymbolData);
            return true;
          }
        }
      } catch (Exception) {
        //ignored
      }
      return false;
    }

    /// <summary>
    /// History is needed for history data itself and also when the receiver wants information about
    /// data operations.
    /// </summary>
    private void SubscribeHistoryIfNeed(SubscribeParams subscribeParams, SymbolData symbolData) {
      if (subscribeParams.SubscribeDataTypeAndInterval.SubscribeHistory || subscribeParams.NeedInfoAboutDataOperation) {
        List<byte> dataToSend = null;
        lock (_rsqlLProviderSynchronization) {
          dataToSend = symbolData.SubscribeHistory(subscribeParams);
        }
        // An empty result means nothing new to request. Otherwise the pending idle disconnect is
        // cancelled and the bytes are sent, or, with no connection yet, a connection is started;
        // ReSubScribeHistory then sends the subscriptions of every symbol once it connects.
        if (dataToSend.Count > 0) {
          StopHistoryServerDisconnectTimer();
          if (_historyServerConnector.IsConnected) {
            _historyServerConnector.SendData(dataToSend.ToArray());
          } else {
            ConnectToHistoryServerIfCan();
          }
        }
      } 
    }

    /// <summary>
    /// Uses the GPW session date for GPW symbols and the other date otherwise; the bytes are
    /// dropped by SendCurrentData unless the status is SymbolListPresent.
    /// </summary>
    private void SubscribeCurrentDataIfNeed(SubscribeParams subscribeParams, SymbolData symbolData) {
      if (subscribeParams.SubscribeDataTypeAndInterval.SubscribeCurrent) {
        byte[] dataToSend = null;
        var sessionDate = GetSessionDate(subscribeParams.Symbol.IsOnMarket(SymbolsTools.GPWMarket));
        lock (_rsqlLProviderSynchronization) {
          dataToSend = symbolData.SubscribeCurrent(subscribeParams, sessionDate);
        }
        SendCurrentData(dataToSend);
      }
    }

    /// <summary>
    /// Creates a SymbolData only when none exists; with no known session date it starts from the
    /// current local time.
    /// </summary>
    private SymbolData CreateSymbolDataIfNeed(SubscribeParams subscribeParams, SymbolProperties properties, SymbolData symbolData) {
      if (symbolData == null) {
        var instrument = subscribeParams.Symbol;
        var instrumentProperties = properties; 
        var sessionDate = GetSessionDate(subscribeParams.Symbol.IsOnMarket(SymbolsTools.GPWMarket));
        symbolData = new SymbolData(instrument, instrumentProperties, sessionDate ?? DateTime.Now );
        // The handler is detached in StopSubscribeSymbol when the entry is removed.
        symbolData.SubscribeHistoryEventHandler += symbolData_SubscribeHistoryEventHandler;
        lock (_rsqlLProviderSynchronization) {
          _subscribedSymbol.Add(symbolData);
        }
      }
      return symbolData;
    }

    /// <summary>
    /// Pushes the symbol properties to the receiver; nothing is sent when the symbol has none.
    /// </summary>
    private void SendSymbolAssetProperties(Symbol symbol, IDataReceiver receiver) {
      SymbolProperties assetData;
      lock (_rsqlLProviderSynchronization) {
        assetData = _symbolsManager.FindProperties(symbol);
      }
      if(assetData != null) {
        receiver.OnSymbolProperties(symbol, assetData);
      }
    }

    private DateTime? GetSessionDate(bool gpw) {
      lock(_rsqlLProviderSynchronization) {
        return _sessionData.GetSessionDate(gpw);
      }
    }

    /// <summary>
    /// Callers hold the lock; the receiver gets the GPW session date before the two subscribe
    /// messages, which are sent only in the SymbolListPresent state.
    /// </summary>
    private void SubscribeStatistics() {
      if(_statisticsReceiver != null) {
        var sessionDate = _sessionData.GetSessionDate(true);
        if(sessionDate != null) {
          _statisticsReceiver.OnSessionChanged((DateTime)sessionDate);
        }
        var sendData = SendMessageHelper.FormatSubscribeFullStatistics();
        SendCurrentData(sendData);
        sendData = SendMessageHelper.FormatSubscribeCutStatistics();
        SendCurrentData(sendData);
      }
    }

    /// <summary>
    /// No locking inside; every caller holds the lock. The match is on short name and market, so
    /// the same short name on two markets gives two distinct entries.
    /// </summary>
    private bool GetSymbolData(string shortName, Market market, out SymbolData symbolData) {
      symbolData = null;
      for (var x = 0; x < _subscribedSymbol.Count; x++) {
        if (_subscribedSymbol[x].ContainsSymbol(shortName, market)) {
          symbolData = _subscribedSymbol[x];
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// No locking inside; callers in the history path hold the lock and pass field 1 of the history
    /// package.
    /// </summary>
    private SymbolData FindSymbolData(string isin) {
      for (var x = 0; x < _subscribedSymbol.Count; x++) {
        if (_subscribedSymbol[x].ContainsSymbol(isin)) {
          return _subscribedSymbol[x];
        }
      }
      return null;
    }

    /// <summary>
    /// Like the overload above, but also reports whether the match is on GPW; isOnGpw stays null
    /// when nothing matches, which callers use to skip the time notification.
    /// </summary>
    private bool GetSymbolData(string shortName, Market market, out SymbolData symbolData, ref bool? isOnGpw) {
      symbolData = null;
      for(var x = 0; x < _subscribedSymbol.Count; x++) {
        if(_subscribedSymbol[x].ContainsSymbol(shortName, market)) {
          symbolData = _subscribedSymbol[x];
          isOnGpw = symbolData.IsOnGPW();
          return true;
        }
      }
      return false;
    }

    private void StopCurrentThreadsAndTimers(bool stopAsSoonAssPossible) {
      _currentDataParser.StopWorkingThread(stopAsSoonAssPossible);
      StopCurrentTimers();
    }
    /// <summary>
    /// Metoda, która zwraca różnicę czasu (w sekundach) ostatniego otrzymanego komunikatu oraz aktualnego czasu
    /// </summary>
    /// <returns></returns>
    private double CountCurrentMessageDelay() {
      // Absolute seconds, so a clock moved backwards still yields a positive delay: a last message
      // 3 s in the future gives 3.
      lock (_rsqlLProviderSynchronization) {
        TimeSpan delay = DateTime.Now - _lastReceivedCurrentMessageTime;
        return Math.Abs(delay.TotalSeconds);
      }
    }

    /// <summary>
    /// Zakazuje nawiązywania połączenia z serwerem
    /// </summary>
    public void DenyConnection() {
      // Only the local flag is cleared; the IP receiver's own flag is left unchanged, unlike the
      // ShouldConnect setter.
      lock (_rsqlLProviderSynchronization) {
        _shouldConnect = false;
      }
    }

    /// <summary>
    /// Zdarzenie przekroczenia limitu czasu oczekiwania na komunikat ALLOW, po otrzymaniu IP serwera
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void _logonTimer_Callback(object sender, EventArgs e) {
      // Logon timeout: both connections are closed without clearing buffers or stopping the
      // parser; a later drop event on the main socket then does that cleanup.
      _ipMainServerReceiver.Disconnect();
      _mainServerConnector.Disconnect();
      if (MainStatus != MainServerStatus.Disconnected) {
        ChangeStatusAndNotify(MainServerStatus.Disconnected);
      }
    }
    #endregion

    #region Private methods

    /// <summary>
    /// Rozpoczyna zatrzymywacz odpowiedzialny naponowne połączenie się z serwerem
    /// </summary>
    private void StartProcedureConnectingTimer() {
      // A disconnect requested meanwhile (ShouldConnect false) prevents the restart.
      if (ShouldConnect) {
        _startProcedureConnectingTimer.Start();
      }
    }

    /// <summary>
    /// Rozpoczyna zatrzymywacz skutkujący sprawdzeniem czasu ostatniego komunikatu
    /// </summary>
    private void StartCheckMessagesReceivingTimer() {
      // The timestamp is refreshed first so the first watchdog tick does not measure the silence
      // from a previous session.
      SetTimeRreceiveCurrentMessage();
      _checkCurrentConnectionTimer.Start();
    }
    
    /// <summary>
    /// Zatrzymuje wszystkie zatrzymywacze połączenia z danym serwerem
    /// </summary>
    private void StopCurrentTimers() {
      // Stops every main-connection timer, including the delayed reconnect, so none fires after a
      // teardown.
      _startProcedureConnectingTimer.Stop();
      _checkCurrentConnectionTimer.Stop();
      _logonTimer.Stop();
      _deleteOldFilesTimer.Stop();
      _connectAfterDisconnect.Stop();
    }

    #region send message

    public bool LoginToCloud(string cloudId) {
      // Permitted after login or after the symbol list arrived, but SendCurrentData sends only in
      // SymbolListPresent, so in LoggedInOK this returns false.
      if (MainStatus == MainServerStatus.LoggedInOK || MainStatus == MainServerStatus.SymbolListPresent ) {
        byte[] dataToSend;
        bool sendOk;
        lock(_rsqlLProviderSynchronization) {
          dataToSend = SendMessageHelper.FormatCloudLogin(cloudId);
          sendOk = SendCurrentData(dataToSend);
        }
        return sendOk;
      }
      return false;
    }

    /// <summary>
    /// Wysyłanie danych
    /// </summary>
    /// <param name="dataToSend">dane do wysłania</param>
    /// <returns>true - gdy wysłanie zakończono powodzeniem, w przeciwnym przypadku false</returns>
    private bool SendCurrentData(byte[] dataToSend) {
      // Short-circuits: null, empty, any status other than SymbolListPresent, or a failed socket
      // send all give false without an exception.
      return (dataToSend != null) && (dataToSend.Length != 0)
              && MainStatus.Equals(MainServerStatus.SymbolListPresent)
              && _mainServerConnector.SendData(dataToSend);
    }
    #endregion

    private void StartConnectAfterDisconnectTimer() {
      // Delayed reconnect; the callback runs the full procedure, which itself stops this timer.
      _connectAfterDisconnect.Start();
    }
    private void _connectAfterDisconnect_Callback(object sender, EventArgs e) {
      StartProcedureConnecting();
    }

    private void _deleteOldFilesTimer_Callback(object sender, EventArgs e) {
      DeleteOldVersionHistoryFiles();
    }

    /// <summary>
    /// kasuje katalog History pozostały z poprzedniej wersji
    /// </summary>
    private void DeleteOldVersionHistoryFiles() {
      // Relative folder in isolated storage; every file found in it is deleted first so the
      // directory can be removed, and nothing happens when the folder is absent.
      string historyFolder = "History";
      using (var isolatedStorageManager = new IsolatedStorageManager()) {
        if (isolatedStorageManager.DirectoryExists(historyFolder)) {
          string path = Path.Combine(historyFolder, "*");
          var allFiles = isolatedStorageManager.GetFileNames(path);
          for (int i = 0; i < allFiles.Length; i++) {
            isolatedStorageManager.DeleteFile(Path.Combine(historyFolder, allFiles[i]));
          }
          isolatedStorageManager.DeleteDirectory(historyFolder);
        }
      }
    }

    #region ICurrentMessageProcessor

    /// <summary>
    /// Adds one symbol definition from the received list. At least 24 fields are required; field
    /// 24, when present, gives the session decimal places, otherwise the price quotation sign value
    /// is reused. The symbol is only stored here and becomes visible after ProcessLB or ProcessLE
    /// commits the list.
    /// </summary>
    void ICurrentMessageProcessor.Process0L(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 24) {
          //0 message type
          string shortName = _currentMessageParts[1].ToString();
          //2 isin
          var longName = _currentMessageParts[4].ToString();
          var market = new Market(_currentMessageParts[5].ToString());
          int roundSwitch = StringBuilderParsers.ParseInt32(_currentMessageParts[7], 0, 1);
          int roundMethod = StringBuilderParsers.ParseInt32(_currentMessageParts[8], 0, 1);

          int priceQuotationsSign = StringBuilderParsers.ParseInt32(_currentMessageParts[11], 0, -1);
          int sessionDecimalPlaces = _currentMessageParts.Count >= 25 ? StringBuilderParsers.ParseInt32(_currentMessageParts[24], 0, -1) : priceQuotationsSign;

          // An empty ISIN field gives a null ISIN, so such symbols cannot be found by ISIN and
          // cannot be subscribed through SubscribeSymbolInternal.
          var isin = ReceivedMessageHelper.FieldIsEmpty(_currentMessageParts[2]) ? null : _currentMessageParts[2].ToString();

          var symbolInfo = new Symbol(ProviderCode, shortName, longName, market, isin);
          var assetDataInfo = new SymbolProperties(
            GroupDistributor.FindGroup(roundSwitch, roundMethod).RecordSeries,
            Welralin.CommonUi.DataObjects.Currency.FromCurrencyString(_currentMessageParts[10].ToString()),
            SymbolProperties.ParseTradingUnit(_currentMessageParts[20].ToString()),
            _currentMessageParts[22].ToString(),
            _currentMessageParts[3].ToString(),
            StringBuilderParsers.ParseInt32(_currentMessageParts[23], 0, -1),
            sessionDecimalPlaces, priceQuotationsSign, 5,
            ElteVex.MarketSegment.FromString(_currentMessageParts[21].ToString()),
            AssetCategory.FromString(_currentMessageParts[14].ToString()),
            StringBuilderParsers.ParseDouble(_currentMessageParts[13], 0, -1));

          lock (_rsqlLProviderSynchronization) {
            _symbolsManager.AddNewSymbol(symbolInfo, assetDataInfo);
          }

        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Login answer. Field 1 equal to LoggedStatus starts the watchdog and reports LoggedInOK; any
    /// other value reports UsedSessionError with the text from field 2.
    /// </summary>
    void ICurrentMessageProcessor.ProcessAH(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 3 && _currentMessageParts[1].Length != 0 && _currentMessageParts[3].Length == 8) {
          if ((StringBuilderParsers.ParseInt32(_currentMessageParts[1], 0, -1)) == Defines.LoggedStatus) {
            StartCheckMessagesReceivingTimer();
            ChangeStatusAndNotify(new ProviderStatusEventArgs(MainServerStatus.LoggedInOK));
          } else {
            var separators = new string[] { "##" };
            // Parts separated by "##" are joined with single spaces, so "first##second" becomes
            // "first second".
            var errorMsg = _currentMessageParts[2].ToString().Split(separators, StringSplitOptions.None);
            if (errorMsg.Length > 0) {
              var errorBuilder = new StringBuilder();
              for (int i = 0; i < errorMsg.Length; i++) {
                if (i > 0) {
                  errorBuilder.Append(" ");
                }
                errorBuilder.Append(errorMsg[i]);
              }
              // UsedSessionError stops automatic reconnection: the drop handler leaves this status
              // alone.
              ChangeStatusAndNotify(new ProviderStatusEventArgs(MainServerStatus.UsedSessionError, errorBuilder.ToString()));
            } else {
              ChangeStatusAndNotify(new ProviderStatusEventArgs(MainServerStatus.UsedSessionError));
            }
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Binary alert packet: the first byte is skipped and the header read from the rest decides
    /// between an alert and a cloud notice.
    /// </summary>
    void ICurrentMessageProcessor.ProcessCA(byte[] bytes, int dataLength) {
      try {
        using (var memoryStream = new MemoryStream(bytes, 1, dataLength - 1)) {
          using (var binaryReader = new BinaryReader(memoryStream)) {
            var alertBaseData = new AlertEventBase(binaryReader);
            if (alertBaseData.IsGenerate) {
              var alertData = new AlertEventGenerate();
              alertData.UnpackData(binaryReader);
              NewAlertEventHandler?.Invoke(alertData);
            } else if (alertBaseData.IsCloudInfo) {
              CloudEventHandler?.Invoke();
            }
          }
        }
      }
      catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Full snapshot for one symbol; at least 28 fields are required. The date is set only when
    /// both the date (4) and time (3) fields are filled.
    /// </summary>
    void ICurrentMessageProcessor.ProcessCS(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 28) {
          //snapshot
          DateTime? dateTime = null;
          var transactionDate = _currentMessageParts[4];
          var transactionTime = _currentMessageParts[3];
          if (!ReceivedMessageHelper.FieldIsEmpty(transactionDate) && !ReceivedMessageHelper.FieldIsEmpty(transactionTime)) {
            dateTime = ReceivedMessageHelper.ParseDateTime(transactionDate, transactionTime);
          }
          var changeParams = new ReceivedMessagesParams.CSParams {
            ShortName = _currentMessageParts[1].ToString(),
            Market = new Market(_currentMessageParts[20].ToString()), 
            DateTime = dateTime,
            Value = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[5]),
            Volume = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[6]),
            TotalVolume = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[7]),
            TurnOver = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[8]),
            Lop = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[9]),
            DailyOpen = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[10]),
            DailyClose = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[19]),
            Reference = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[11]),
            DailyMax = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[12]),
            DailyMin = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[13]),
            Tko = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[14]),
            LimitMax = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[15]),
            LimitMin = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[16]),
            SettlementsValue = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[17]),
            Two = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[22]),
            SymbolStatus = SymbolStatusHelper.TranslateStatus(_currentMessageParts[23].ToString()),
            TkoPriority = ReceivedMessageHelper.ParseBool(_currentMessageParts[21]),
            InheritStatusFromParentGroup = ReceivedMessageHelper.ParseBool(_currentMessageParts[24]),
            DynamicMax = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[25]),
            DynamicMin = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[26]),
            TransactionsCount = StringBuilderParsers.ParseInt32(_currentMessageParts[27], 0, -1)
          };
          bool? isOnGpw = null;
          // The update is applied under the lock; the time event is raised after the lock is
          // released.
          lock (_rsqlLProviderSynchronization) {
            SymbolData symbolData;
            if (GetSymbolData(changeParams.ShortName, changeParams.Market, out symbolData, ref isOnGpw)) {
              symbolData.OnMessageCS(ref changeParams);
            }
          }
          // The message time is reported only for a subscribed symbol with a parsed date and a
          // filled time field.
          if(isOnGpw != null) {
            if(dateTime != null) {
              if (ReceivedMessageHelper.TimeIsSet(_currentMessageParts[3])) {
                NotifyMessageTimeChanged((DateTime)dateTime, (bool)isOnGpw);
              }
            }
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// The market from field 1 is passed to every subscribed symbol, which decides for itself
    /// whether it applies.
    /// </summary>
    void ICurrentMessageProcessor.ProcessES(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 2) {
          lock (_rsqlLProviderSynchronization) {
            for (int index = 0; index < _subscribedSymbol.Count; index++) {
              _subscribedSymbol[index].OnMessageES(new Market(_currentMessageParts[1].ToString()));
            }
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Ends a block of HY records for the symbol named in fields 1 and 2.
    /// </summary>
    void ICurrentMessageProcessor.ProcessHE(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 3) {
          var snapshot = new ReceivedMessagesParams.HEParams {
            ShortName = _currentMessageParts[1].ToString(),
            Market = new Market(_currentMessageParts[2].ToString())
          };
          lock (_rsqlLProviderSynchronization) {
            SymbolData symbolData;
            if (GetSymbolData(snapshot.ShortName, snapshot.Market, out symbolData)) {
              symbolData.OnMessageHE(ref snapshot);
            }
          }
        }
      } catch (Exception) {
        //ignored
      }
      // Reset after the try block, so the HY target is cleared even when parsing fails.
      _symbolForSynchronization = null;
    }

    /// <summary>
    /// Starts a block of HY records; field 2 is the record count.
    /// </summary>
    void ICurrentMessageProcessor.ProcessHS(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 4) {
          var snapshot = new ReceivedMessagesParams.HSParams {
            ShortName = _currentMessageParts[1].ToString(),
            Market = new Market(_currentMessageParts[3].ToString()),
            RecordsCount = StringBuilderParsers.ParseInt32(_currentMessageParts[2], 0, -1)
          };
          lock (_rsqlLProviderSynchronization) {
            SymbolData symbolData;
            if (GetSymbolData(snapshot.ShortName, snapshot.Market, out symbolData)) {
              symbolData.OnMessageHS(ref snapshot);
            }
            // Set even when no symbol matched; the following HY records then have no target.
            _symbolForSynchronization = symbolData;
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Records between HS and HE carry no symbol name and go to _symbolForSynchronization; when it
    /// is null the call throws and the catch drops the record.
    /// </summary>
    void ICurrentMessageProcessor.ProcessHY(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 9) {
          var changeParams = new ReceivedMessagesParams.HYParams {
            DateTime = ReceivedMessageHelper.ParseDateTime(_currentMessageParts[4], _currentMessageParts[3]),
            TransactionNumber = StringBuilderParsers.ParseInt32(_currentMessageParts[2], 0, -1),
            Value = ReceivedMessageHelper.ParseDouble(_currentMessageParts[5]),
            Volume = ReceivedMessageHelper.ParseDouble(_currentMessageParts[6]),
            Lop = ReceivedMessageHelper.ParseDouble(_currentMessageParts[7])
          };
          lock (_rsqlLProviderSynchronization) {
            _symbolForSynchronization.OnMessageHY(ref changeParams);
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Server addresses sent after login: field 1 is the history server IP and field 4 the cloud
    /// address. The history socket is closed silently first, so the next
    /// ConnectToHistoryServerIfCan uses the new IP.
    /// </summary>
    void ICurrentMessageProcessor.ProcessIP(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 5) {
          lock (_rsqlLProviderSynchronization) {
            _historyServerConnector.SilentDisconnect();
            _historyServerConnector.ServerIp = _currentMessageParts[1].ToString();
            // A configured custom history IP replaces the received one.
            if (CustomServerIPHandler.Instance.UseCustomHistoryServerIP) {
              _historyServerConnector.ServerIp = CustomServerIPHandler.Instance.HistoryServerIP;
            }
            var chmuraAddress = _currentMessageParts[4].ToString();
            // The received cloud address is accepted only as an absolute, well-formed URI;
            // otherwise the fallback is restored.
            bool DelseReceived = Uri.IsWellFormedUriString(chmuraAddress, UriKind.Absolute);
            CloudAddress = DelseReceived ? chmuraAddress : _cloudAddressBase;
          if (CustomServerIPHandler.Instance.UseCustomCloudServerIP) {
            CloudAddress = CustomServerIPHandler.Instance.CloudServerIP + "/";
          }
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Adds one tick range to the step table named in field 1; "N" as the upper bound means no
    /// limit. For example min 100, max "N", tick 0.1 covers every value from 100 upwards.
    /// </summary>
    void ICurrentMessageProcessor.ProcessKN(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 5) {
          var quoteStep = new StepsQuotes.Step {
            MinValue = ReceivedMessageHelper.ParseDouble(_currentMessageParts[2]),
            MaxValue = _currentMessageParts[3].ToString() == "N" ? double.PositiveInfinity : ReceivedMessageHelper.ParseDouble(_currentMessageParts[3]),
            Tick = ReceivedMessageHelper.ParseDouble(_currentMessageParts[4])
          };
          lock (_rsqlLProviderSynchronization) {
            _stepsQuotes.AddStep(_currentMessageParts[1].ToString(), quoteStep);
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Server text message with an optional numeric code. A leading comma is removed, and the text
    /// is split on "##" with empty parts dropped; a numeric last part becomes the error number and
    /// is left out of the text. ",Session##closed##12" gives "Session closed" and 12; with no
    /// number, 0 is used.
    /// </summary>
    void ICurrentMessageProcessor.ProcessKO(StringBuilder textMessage) {
      try {
        var textWithNumericError = textMessage.ToString();
        if(String.IsNullOrWhiteSpace(textWithNumericError)) {
          return;
        }
        if(textWithNumericError[0] == ',') {
          textWithNumericError = textWithNumericError.Remove(0, 1);
        }
        var textAndNumericError = textWithNumericError.Split(new string[] { "##" }, StringSplitOptions.RemoveEmptyEntries);
        if(textAndNumericError != null && textAndNumericError.Length > 0) {
          var textBuilder = new StringBuilder();
          int errorNumber = 0;
          var textPartsCount = textAndNumericError.Length;
          if(Int32.TryParse(textAndNumericError[textPartsCount - 1], out errorNumber)) {
            --textPartsCount;
          }

          for (int i = 0; i < textPartsCount; i++) {
            if(textBuilder.Length > 0) {
              textBuilder.Append(" ");
            }
            textBuilder.Append(textAndNumericError[i]);
          }

          var errorMessage = textBuilder.ToString();

          if(errorMessage.Length > 0) {
            // One specific phrase, matched without regard to case, also switches the status to
            // UsedSession before the message is forwarded.
            if(errorMessage.IndexOf("Zostałeś wylogowany", StringComparison.OrdinalIgnoreCase) != -1) {
              ChangeStatusAndNotify(MainServerStatus.UsedSession);
            }
            CallUserMessageEvent(new UserMessageEventsArgs(errorMessage, errorNumber));
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Finishes login: the symbol list is committed, the logon timeout is stopped and
    /// SymbolListPresent is announced. The resubscription and history-connect tasks take the same
    /// lock, so they wait until this block exits and then see the committed list.
    /// </summary>
    private void ProcessCommitAssetList(bool deleteOldSymbolsList) {
      try {
        lock(_rsqlLProviderSynchronization) {
          _symbolsManager.CommitAsset(deleteOldSymbolsList);
          _logonTimer.Stop();
          ChangeStatusAndNotify(MainServerStatus.SymbolListPresent);
          TaskHelper.HandleTaskExceptionIfOccurr(Task.Factory.StartNew(ReSubscribeData));
          TaskHelper.HandleTaskExceptionIfOccurr(Task.Factory.StartNew(ConnectToHistoryServerIfCan));
        }
        // Listeners hear about the new list and the queued subscriptions are retried only after
        // the lock is released.
        CallSymbolsEvent(EventArgs.Empty);
        SubscribeAwaitingSymbols();
      } catch (Exception) {
        //ignored
      }
    }

    void ICurrentMessageProcessor.ProcessLB(StringBuilder message) {
      // Commits the list while keeping previously held symbols.
      ProcessCommitAssetList(false);
    }

    void ICurrentMessageProcessor.ProcessLE(StringBuilder message) {
      try {
        lock(_rsqlLProviderSynchronization) {
          // The received list id is committed first; a failure there is swallowed, and the commit
          // below still runs, replacing the old list.
          _symbolsManager.CommidReceivedSymbolsList();
        }
      } catch (Exception) {
      }
      ProcessCommitAssetList(true);
    }

    /// <summary>
    /// Single-field update routed to the symbol matched by short name (1) and market (3).
    /// </summary>
    void ICurrentMessageProcessor.ProcessLO(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 4) {
          var changeParams = new ReceivedMessagesParams.LOParams { ShortName = _currentMessageParts[1].ToString(),
                                                                  Market = new Market(_currentMessageParts[3].ToString()),
                                                                  Lop = StringBuilderParsers.ParseDouble(_currentMessageParts[2], 0, -1)
                                                                };
          lock (_rsqlLProviderSynchronization) {
            SymbolData symbolData;
            if (GetSymbolData(changeParams.ShortName, changeParams.Market, out symbolData)) {
              symbolData.OnMessageLO(ref changeParams);
            }
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Announces a new symbol list: field 1 is passed as the count and field 2 as the list id;
    /// missing fields fall back to an empty id and 0.
    /// </summary>
    void ICurrentMessageProcessor.ProcessLS(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        lock(_rsqlLProviderSynchronization) {
          if(_currentMessageParts.Count > 2) {
            _symbolsManager.Prepare(
                StringBuilderParsers.ParseInt32(_currentMessageParts[1], 0, -1),
                _currentMessageParts[2].ToString()
              );
          } else if(_currentMessageParts.Count > 1) {
            _symbolsManager.Prepare(
                StringBuilderParsers.ParseInt32(_currentMessageParts[1], 0, -1),
                String.Empty
              );
          } else {
            _symbolsManager.Prepare(0, String.Empty);
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// The date comes from field 3 and the time from field 2; the message time is reported only
    /// when field 3 is filled and the symbol is subscribed.
    /// </summary>
    void ICurrentMessageProcessor.ProcessM8(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 7) {
          var changeParams = new ReceivedMessagesParams.M8Params
          {
            ShortName = _currentMessageParts[1].ToString(),
            Market = new Market(_currentMessageParts[5].ToString()),
            DateTime = ReceivedMessageHelper.ParseDateTime(_currentMessageParts[3], _currentMessageParts[2]),
            Tko = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[4]),
            Two = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[6])
          };
          bool? isOnGpw = null;
          lock (_rsqlLProviderSynchronization) {
            SymbolData symbolData;
            if(GetSymbolData(changeParams.ShortName, changeParams.Market, out symbolData, ref isOnGpw)) {
              symbolData.OnMessageM8(ref changeParams);
            }
          }

          if(isOnGpw != null) {
            if(ReceivedMessageHelper.TimeIsSet(_currentMessageParts[3])) {
              NotifyMessageTimeChanged(changeParams.DateTime, (bool)isOnGpw);
            }
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Price-limit update; fields 2 and 3 and then 5 and 6 hold the two pairs of values, and the
    /// market is in field 4.
    /// </summary>
    void ICurrentMessageProcessor.ProcessMI(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 7) {
          var changeParams = new ReceivedMessagesParams.MIParams
          {
            ShortName = _currentMessageParts[1].ToString(),
            Market = new Market(_currentMessageParts[4].ToString()),
            LimitMax = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[2]),
            LimitMin = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[3]),
            DynamicMax = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[5]),
            DynamicMin = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[6])
          };
          lock (_rsqlLProviderSynchronization) {
            SymbolData symbolData;
            if (GetSymbolData(changeParams.ShortName, changeParams.Market, out symbolData)) {
              symbolData.OnMessageMI(ref changeParams);
            }
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// These fields use StringBuilderParsers directly rather than the ReceivedMessageHelper
    /// conversions used by CS and MI.
    /// </summary>
    void ICurrentMessageProcessor.ProcessMM(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 7) {
          var changeParams = new ReceivedMessagesParams.MMParams
          {
            ShortName = _currentMessageParts[1].ToString(),
            Market = new Market(_currentMessageParts[6].ToString()),
            DailyMax = StringBuilderParsers.ParseDouble(_currentMessageParts[2], 0, -1),
            DailyMin = StringBuilderParsers.ParseDouble(_currentMessageParts[3], 0, -1),
            Settlement = StringBuilderParsers.ParseDouble(_currentMessageParts[4], 0, -1),
            Reference = StringBuilderParsers.ParseDouble(_currentMessageParts[5], 0, -1)
          };
          lock (_rsqlLProviderSynchronization) {
            SymbolData symbolData;
            if (GetSymbolData(changeParams.ShortName, changeParams.Market, out symbolData)) {
              symbolData.OnMessageMM(ref changeParams);
            }
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    void ICurrentMessageProcessor.ProcessO2(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 11) {
          var changeParams = new ReceivedMessagesParams.O2Params
          {
            ShortName = _currentMessageParts[1].ToString(),
            Market = new Market(_currentMessageParts[8].ToString()),
            DailyOpen = ReceivedMessageHelper.ParseDouble(_currentMessageParts[4]),
            DailyMax = ReceivedMessageHelper.ParseDouble(_currentMessageParts[5]),
            DailyMin = ReceivedMessageHelper.ParseDouble(_currentMessageParts[6]),
            DailyClose = ReceivedMessageHelper.ParseDouble(_currentMessageParts[7]),
            TotalVolume = ReceivedMessageHelper.ParseDouble(_currentMessageParts[9]),
            TurnOver = ReceivedMessageHelper.ParseDouble(_currentMessageParts[10])
          };
          // Parsed before the lock so the time event can be raised after it is released.
          var transactionTime = ReceivedMessageHelper.ParseDateTime(_currentMessageParts[3], _currentMessageParts[2]);
          bool? isOnGpw = null;
          lock (_rsqlLProviderSynchronization) {
            SymbolData symbolData;
            if(GetSymbolData(changeParams.ShortName, changeParams.Market, out symbolData, ref isOnGpw)) {
              symbolData.OnMessageO2(ref changeParams);
            }
          }
          if(isOnGpw != null) {
            if(ReceivedMessageHelper.TimeIsSet(_currentMessageParts[3])) {
              NotifyMessageTimeChanged(transactionTime, (bool)isOnGpw);
            }
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Marks a symbol, found by short name, for a data-operation subscription; it is added once
    /// only, then the whole pending list is tried.
    /// </summary>
    void ICurrentMessageProcessor.ProcessOC(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if(_currentMessageParts.Count >= 5) {
          var changeParams = new ReceivedMessagesParams.OCParams()
          {
            SymbolShortName = _currentMessageParts[1].ToString(),
            Market = _currentMessageParts[3].ToString(),
            Isin = _currentMessageParts[2].ToString(),
            HistoryOperationsVersionId = StringBuilderParsers.ParseInt32(_currentMessageParts[4], 0, -1)
          };
          lock(_rsqlLProviderSynchronization) {
            var symbol = _symbolsManager.FindbyShortName(changeParams.SymbolShortName);
            if(symbol != null && !_symbolsToSubscribeHistoryDataOperations.Exists(s => s == symbol)) {
              _symbolsToSubscribeHistoryDataOperations.Add(symbol);
            }
          }
          SubscribeDataOperationForAllSymbols();
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Single-field update routed by short name (1) and market (3).
    /// </summary>
    void ICurrentMessageProcessor.ProcessOD(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 4) {
          var changeParams = new ReceivedMessagesParams.ODParams
          {
            ShortName = _currentMessageParts[1].ToString(),
            Market = new Market(_currentMessageParts[3].ToString()),
            Reference = ReceivedMessageHelper.ParseDouble(_currentMessageParts[2])
          };
          lock (_rsqlLProviderSynchronization) {
            SymbolData symbolData;
            if (GetSymbolData(changeParams.ShortName, changeParams.Market, out symbolData)) {
              symbolData.OnMessageOD(ref changeParams);
            }
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// One order-book line: field 1 is the line index, field 2 the short name, and fields 3–8 the
    /// quantities, prices and counts of both sides.
    /// </summary>
    void ICurrentMessageProcessor.ProcessOF(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 11) {
          var changeParams = new ReceivedMessagesParams.OFParams
          {
            ShortName = _currentMessageParts[2].ToString(),
            Market = new Market(_currentMessageParts[10].ToString()),
            OffersLine = StringBuilderParsers.ParseInt32(_currentMessageParts[1], 0, -1),
            Line = new Line
            {
              Buy = ReceivedMessageHelper.ParseDouble(_currentMessageParts[4]),
              Sell = ReceivedMessageHelper.ParseDouble(_currentMessageParts[6]),
              QBuy = ReceivedMessageHelper.ParseDouble(_currentMessageParts[3]),
              QSell = ReceivedMessageHelper.ParseDouble(_currentMessageParts[5]),
              NBuy = ReceivedMessageHelper.ParseDouble(_currentMessageParts[7]),
              NSell = ReceivedMessageHelper.ParseDouble(_currentMessageParts[8])
            }
          };
          bool? isOnGpw = null;
          lock (_rsqlLProviderSynchronization) {
            SymbolData symbolData;
            if (GetSymbolData(changeParams.ShortName, changeParams.Market, out symbolData, ref isOnGpw)) {
              symbolData.OnMessageOF(ref changeParams);
            }
          }

          if (isOnGpw != null) {
            // Only field 9 carries a time here, parsed as a time of day; NotifyMessageTimeChanged
            // then attaches the session date.
            if (ReceivedMessageHelper.TimeIsSet(_currentMessageParts[9])) {
              var transactionTime = ReceivedMessageHelper.ParseTime(_currentMessageParts[9].ToString());
              NotifyMessageTimeChanged(transactionTime, (bool)isOnGpw);
            }
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    void ICurrentMessageProcessor.ProcessS2(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        // Symbol blocks start at field 14, after the count (1) and three statistics groups of four
        // fields (2–13).
        int statusCorrectionByte = 14;
        if (_currentMessageParts.Count < statusCorrectionByte) {
          return;
        }
        int assetsBlockSize = StringBuilderParsers.ParseInt32(_currentMessageParts[1], 0, -1);
        // The message must be long enough for every declared block: with 2 blocks, 14 + 2 × 24 =
        // 62 fields, and the highest index read is GetElementIndex(1, 3, 7) = 61.
        if(_currentMessageParts.Count < statusCorrectionByte + assetsBlockSize * SymbolBlockElementsCount) {
          return;
        }
        var blockStatisticsData = new SessionStatistics.ChangeData(
          StringBuilderParsers.ParseInt32(_currentMessageParts[2], 0, -1),
          ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[3]),
          ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[4]), 
          StringBuilderParsers.ParseInt32(_currentMessageParts[5], 0, -1)
          );
        var transactionStatisticsData = new SessionStatistics.ChangeData(
          StringBuilderParsers.ParseInt32(_currentMessageParts[6], 0, -1),
          ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[7]),
          ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[8]),
          StringBuilderParsers.ParseInt32(_currentMessageParts[9], 0, -1)
          );
        var turnoverStatisticsData = new SessionStatistics.ChangeData(
          StringBuilderParsers.ParseInt32(_currentMessageParts[10], 0, -1),
          ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[11]),
          ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[12]),
          StringBuilderParsers.ParseInt32(_currentMessageParts[13], 0, -1)
          );
        var statisticsData = new SessionStatistics(blockStatisticsData, transactionStatisticsData, turnoverStatisticsData);

        if (assetsBlockSize > 0) {
          // Each block holds four symbols in fixed roles, in the order trend, ascendant,
          // descendant, neutral.
          for (int i = 0; i < assetsBlockSize; i++) {
            AddAssetFromBlock(statisticsData, i, 0, SessionStatistics.SymbolStatisticType.Trend);
            AddAssetFromBlock(statisticsData, i, 1, SessionStatistics.SymbolStatisticType.Ascendant);
            AddAssetFromBlock(statisticsData, i, 2, SessionStatistics.SymbolStatisticType.Descendant);
            AddAssetFromBlock(statisticsData, i, 3, SessionStatistics.SymbolStatisticType.Neutral);
          }
        }

        // The statistics are built even with no receiver; they are delivered only if one is set.
        lock(_rsqlLProviderSynchronization) {
          if(_statisticsReceiver != null) {
            _statisticsReceiver.OnStatistics(statisticsData);
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Status change for a market group; every subscribed symbol receives it and decides whether it
    /// belongs to the group.
    /// </summary>
    void ICurrentMessageProcessor.ProcessSG(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 4) {
          var changeParams = new ReceivedMessagesParams.SGParams
          {
            MarketGroup = _currentMessageParts[1].ToString(), 
            Status = SymbolStatusHelper.TranslateStatus(_currentMessageParts[3].ToString())
          };

          lock(_rsqlLProviderSynchronization) {
            for (var i = 0; i < _subscribedSymbol.Count; i++) {
              _subscribedSymbol[i].OnMessageSG(ref changeParams);
            }
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Only field 5, the index value, is used; it is dropped when no statistics receiver is set.
    /// </summary>
    void ICurrentMessageProcessor.ProcessSS(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 6) {
          var indexValue = StringBuilderParsers.ParseDouble(_currentMessageParts[5], 0, -1);
          lock(_rsqlLProviderSynchronization) {
            if(_statisticsReceiver != null) {
              _statisticsReceiver.OnIndexChange(indexValue);
            }
          }
        }
      } catch (Exception) {
        //ignore it
      }
    }

    /// <summary>
    /// Session date for one market side. When SetDate reports a change, symbols on the same side
    /// get the new date and GPW statistics listeners are told; otherwise those symbols' data is
    /// cleared with ClearData(false).
    /// </summary>
    void ICurrentMessageProcessor.ProcessST(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 3) {
          var sessionDate = ReceivedMessageHelper.ParseDateTime(_currentMessageParts[2], null);
          var market = new Market(_currentMessageParts[1].ToString());
          var isFromGpwMarket = SymbolsTools.IsFromGpw(market);
          lock(_rsqlLProviderSynchronization) {
            if(_sessionData.SetDate(sessionDate, isFromGpwMarket)) {
              _subscribedSymbol.ForEach(item =>  { 
                if(item.IsOnGPW() == isFromGpwMarket) {
                  item.SetSessionDate(sessionDate); 
                }});
              if ((_statisticsReceiver != null) && isFromGpwMarket) {
                _statisticsReceiver.OnSessionChanged(sessionDate);
              }
            } else {
              _subscribedSymbol.ForEach(item => { 
                if (item.IsOnGPW() == isFromGpwMarket) {
                  item.ClearData(false);
                }});
            }
            // Any GPW session message empties the tick tables, so GetStepTick returns false until
            // new KN messages arrive.
            if(isFromGpwMarket) {
              _stepsQuotes.Clear();
            }
          }
        }
      } catch (Exception) {
      }
    }

    /// <summary>
    /// Status update for one symbol; field 5 tells whether the status is inherited from the parent
    /// group.
    /// </summary>
    void ICurrentMessageProcessor.ProcessSW(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 6) {
          var changeParams = new ReceivedMessagesParams.SWParams
          {
            ShortName = _currentMessageParts[1].ToString(),
            Market = new Market(_currentMessageParts[3].ToString()),
            Status = SymbolStatusHelper.TranslateStatus(_currentMessageParts[4].ToString()),
            InheritStatusFromParentGroup = ReceivedMessageHelper.ParseBool(_currentMessageParts[5])
          };
          lock(_rsqlLProviderSynchronization) {
            SymbolData symbolData = null;
            if (GetSymbolData(changeParams.ShortName, changeParams.Market, out symbolData)) {
              symbolData.OnMessageSW(ref changeParams);
            }
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Unlike CS and M8, the time is reported whenever the symbol is subscribed, without checking
    /// that the time field is filled.
    /// </summary>
    void ICurrentMessageProcessor.ProcessTI(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 10) {
          var changeParams = new ReceivedMessagesParams.TIParams
          {
            ShortName = _currentMessageParts[1].ToString(),
            Market = new Market(_currentMessageParts[8].ToString()), 
            DateTime = ReceivedMessageHelper.ParseDateTime(_currentMessageParts[3], _currentMessageParts[2]),
            Tko = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[5]),
            TotalVolume = ReceivedMessageHelper.ParseDouble(_currentMessageParts[6]),
            TurnOver = ReceivedMessageHelper.ParseDouble(_currentMessageParts[7]),
            Two = ReceivedMessageHelper.ConvertFieldToDouble(_currentMessageParts[9])
          };
          bool? isOnGpw = null;
          lock (_rsqlLProviderSynchronization) {
            SymbolData symbolData;
            if (GetSymbolData(changeParams.ShortName, changeParams.Market, out symbolData, ref isOnGpw)) {
              symbolData.OnMessageTI(ref changeParams);
            }
          }

          if (isOnGpw != null) {
            NotifyMessageTimeChanged((DateTime)changeParams.DateTime, (bool)isOnGpw);
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// The reported time is the later of the transaction time and the time in field 12.
    /// </summary>
    void ICurrentMessageProcessor.ProcessT2(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 14) {
          var changeParams = new ReceivedMessagesParams.T2Params
          {
            ShortName = _currentMessageParts[1].ToString(),
            Market = new Market(_currentMessageParts[13].ToString()),
            DateTime = ReceivedMessageHelper.ParseDateTime(_currentMessageParts[3], _currentMessageParts[2]),
            Value = ReceivedMessageHelper.ParseDouble(_currentMessageParts[5]),
            Volume = ReceivedMessageHelper.ParseDouble(_currentMessageParts[6]),
            DailyMax = ReceivedMessageHelper.ParseDouble(_currentMessageParts[7]),
            DailyMin = ReceivedMessageHelper.ParseDouble(_currentMessageParts[8]),
            TotalVolume = ReceivedMessageHelper.ParseDouble(_currentMessageParts[9]),
            TurnOver = ReceivedMessageHelper.ParseDouble(_currentMessageParts[10]),
            DailyOpen = ReceivedMessageHelper.ParseDouble(_currentMessageParts[11]),
            TransactionNumber = StringBuilderParsers.ParseInt32(_currentMessageParts[4], 0, -1)
          };
          bool? isOnGpw = null;
          lock (_rsqlLProviderSynchronization) {
            SymbolData symbolData;
            if (GetSymbolData(changeParams.ShortName, changeParams.Market, out symbolData, ref isOnGpw)) {
              symbolData.OnMessageT2(ref changeParams);
            }
          }
          if (isOnGpw != null) {
            NotifyTransationTimeChanged(ref changeParams.DateTime, _currentMessageParts[12], (bool)isOnGpw);
          }
        }
      } catch (Exception) {
        //ignore it
      }
    }

    /// <summary>
    /// Same layout as T2 with an extra value in field 7, so the market moves to field 13 and the
    /// optional later time to field 14.
    /// </summary>
    void ICurrentMessageProcessor.ProcessT3(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);

        if (_currentMessageParts.Count >= 14) {
          var changeParams = new ReceivedMessagesParams.T3Params
          {
            ShortName = _currentMessageParts[1].ToString(),
            Market = new Market(_currentMessageParts[13].ToString()),
            DateTime = ReceivedMessageHelper.ParseDateTime(_currentMessageParts[3], _currentMessageParts[2]),
            Value = ReceivedMessageHelper.ParseDouble(_currentMessageParts[5]),
            Volume = ReceivedMessageHelper.ParseDouble(_currentMessageParts[6]),
            Lop = ReceivedMessageHelper.ParseDouble(_currentMessageParts[7]),
            TotalVolume = ReceivedMessageHelper.ParseDouble(_currentMessageParts[8]),
            TurnOver = ReceivedMessageHelper.ParseDouble(_currentMessageParts[9]),
            DailyMax = ReceivedMessageHelper.ParseDouble(_currentMessageParts[10]),
            DailyMin = ReceivedMessageHelper.ParseDouble(_currentMessageParts[11]),
            DailyOpen = ReceivedMessageHelper.ParseDouble(_currentMessageParts[12]),
            TransactionNumber = StringBuilderParsers.ParseInt32(_currentMessageParts[4], 0, -1)
          };
          bool? isOnGpw = null;
          lock (_rsqlLProviderSynchronization) {
            SymbolData symbolData;
            if (GetSymbolData(changeParams.ShortName, changeParams.Market, out symbolData, ref isOnGpw)) {
              symbolData.OnMessageT3(ref changeParams);
            }
          }
          if (isOnGpw != null) {
            // The extra time field is used only when more than 15 fields arrived.
            if (_currentMessageParts.Count > 15) {
              NotifyTransationTimeChanged(ref changeParams.DateTime, _currentMessageParts[14], (bool)isOnGpw);
            }
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// The time in field 3 is parsed without a date; when the session date for the symbol's market
    /// is known, the date part is replaced with it, keeping hours, minutes and seconds.
    /// </summary>
    void ICurrentMessageProcessor.ProcessTR(StringBuilder message) {
      try {
        _currentMessageParts.Split(message);
        if (_currentMessageParts.Count >= 7) {
          var changeParams = new ReceivedMessagesParams.TRParams
          {
            ShortName = _currentMessageParts[1].ToString(),
            Market = new Market(_currentMessageParts[6].ToString()),
            RecordType = StringBuilderParsers.ParseInt32(_currentMessageParts[2], 0, -1),
            DateTime = ReceivedMessageHelper.ParseTime(_currentMessageParts[3]),
            Value = ReceivedMessageHelper.ParseDouble(_currentMessageParts[4]),
            Volume = ReceivedMessageHelper.ParseDouble(_currentMessageParts[5])
          };
          lock (_rsqlLProviderSynchronization) {
            SymbolData symbolData;
            if (GetSymbolData(changeParams.ShortName, changeParams.Market, out symbolData)) {
              var sessionDate = SymbolsTools.IsFromGpw(changeParams.Market) ? _sessionData.GpwSessionDate : _sessionData.WorldSessionDate;
              if(sessionDate != null) {
              // For example 10:15:30 becomes 10:15:30 on the session day; any fraction of a second
              // is dropped.
              changeParams.DateTime = new DateTime(((DateTime)sessionDate).Year, ((DateTime)sessionDate).Month, ((DateTime)sessionDate).Day, changeParams.DateTime.Hour, changeParams.DateTime.Minute, changeParams.DateTime.Second);
              }
              symbolData.OnMessageTR(ref changeParams);
            }
          }
        }
      } catch (Exception) {
      }
    }

    void ICurrentMessageProcessor.ProcessMessageCompleted() {
      // Every completed current message refreshes the watchdog timestamp, whatever its type.
      SetTimeRreceiveCurrentMessage();
    }

    #endregion

    /// <summary>
    /// Ustawia czas ostaniego otrzymanego komunikatu
    /// </summary>
    private void SetTimeRreceiveCurrentMessage() {
      lock (_rsqlLProviderSynchronization) {
        _lastReceivedCurrentMessageTime = DateTime.Now;
      }
    }

    
    /// <summary>
    /// Runs on a task after each symbol list commit. Lost transactions are requested immediately
    /// only when the last recorded disconnect is fresher than SubscribeLostTransactionMinutes; with
    /// no recorded disconnect they are not.
    /// </summary>
    private void ReSubscribeData() {
      try {
        lock (_rsqlLProviderSynchronization) {
          bool immediately = false;
          if(_disconnectTime != null) {
            var lostTime = DateTime.Now - (DateTime)_disconnectTime;
            if(lostTime.TotalMinutes < Defines.SubscribeLostTransactionMinutes) {
              immediately = true;
            }
          }
          var dataToSend = new List<byte>();
          // Subscriptions whose ISIN is absent from the new symbol list are dropped without
          // notifying their receivers.
          _subscribedSymbol.RemoveAll(p => !_symbolsManager.Symbols.Any(x => x.Isin == p.Symbol.Isin));
          for(int i = 0; i < _subscribedSymbol.Count; i++) {
            dataToSend.AddRange(_subscribedSymbol[i].ReSubscribe(immediately));
          }
          // All resubscriptions go out as one concatenated send, followed by the statistics
          // subscription.
          SendCurrentData(dataToSend.ToArray());
          SubscribeStatistics();
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Reports the later of two times: transaction 10:00:05 with a last-time field of 10:00:07
    /// reports 10:00:07; an empty field reports the transaction time.
    /// </summary>
    private void NotifyTransationTimeChanged(ref DateTime transactionTime, StringBuilder lastTimeField, bool gpw) {
      if (ReceivedMessageHelper.TimeIsSet(lastTimeField)) {
        var lastTime = ReceivedMessageHelper.ParseTime(lastTimeField);
        if (lastTime > transactionTime) {
          NotifyMessageTimeChanged(lastTime, gpw);
        } else {
          NotifyMessageTimeChanged(transactionTime, gpw);
        }
      } else {
        NotifyMessageTimeChanged(transactionTime, gpw);
      }
    }

    /// <summary>
    /// The session date is read under the lock, but the event is raised outside it; with no session
    /// date known, the time is passed on unchanged.
    /// </summary>
    private void NotifyMessageTimeChanged(DateTime time, bool gpw) {
      DateTime? sessionDate;
      lock (_rsqlLProviderSynchronization) {
        sessionDate = _sessionData.GetSessionDate(gpw);
      }
      if (sessionDate != null) {
        time = time.UpdateDate((DateTime)sessionDate);
      }
      CallMessageTimeEvent(time);
    }

    /// <summary>
    /// Reads one symbol's statistics from an S2 block using GetElementIndex; element 5 is not read.
    /// A short name unknown to the symbol manager is skipped.
    /// </summary>
    private void AddAssetFromBlock(SessionStatistics sessionStatistics, int blockIndex, int symbolIndxInBlock, SessionStatistics.SymbolStatisticType symbolStatisticType) {
      Symbol symbol;
      var shortNameIndx = GetElementIndex(blockIndex, symbolIndxInBlock, 2);
      var shortName = _currentMessageParts[shortNameIndx].ToString();
      lock (_rsqlLProviderSynchronization) {
        symbol = _symbolsManager.FindbyShortName(shortName);
      }
      if(symbol != null) {
        var symbolStatistics = new SymbolStatistics(symbol,
                                          ReceivedMessageHelper.ParseDouble(_currentMessageParts[GetElementIndex(blockIndex, symbolIndxInBlock, 3)]),
                                          ReceivedMessageHelper.ParseDouble(_currentMessageParts[GetElementIndex(blockIndex, symbolIndxInBlock, 4)]),
                                          StringBuilderParsers.ParseInt32(_currentMessageParts[GetElementIndex(blockIndex, symbolIndxInBlock, 6)], 0, -1),
                                          ReceivedMessageHelper.ParseDouble(_currentMessageParts[GetElementIndex(blockIndex, symbolIndxInBlock, 7)]));
        sessionStatistics.AddSymbolsStatistics(symbolStatistics, symbolStatisticType);
      }
    }

    #endregion

    #region Komunikacja z serwerem historii

    /// <summary>
    /// Field index inside an S2 message: block 0, symbol 0, element 2 gives 12 + 0 + 0 + 2 = 14,
    /// the first symbol field.
    /// </summary>
    public static int GetElementIndex(int blockIndx, int symbolIndxInBlock, int elementIndxInSymbol) {
      return LastElementIndx + blockIndx * SymbolBlockElementsCount + symbolIndxInBlock * SymbolElementsCount + elementIndxInSymbol;
    }

    /// <summary>
    /// Changed without events; CanConnectToHistoryServer and the drop handler are its only readers.
    /// </summary>
    private HistoryServerStatus HistoryStatus {
      get {
        lock(_rsqlLProviderSynchronization) {
          return _historyServerStatus;
        }
      }
      set {
        lock(_rsqlLProviderSynchronization) {
          _historyServerStatus = value;
        }
      }
    }

    /// <summary>
    /// The history port is fixed here, while the IP arrives later through ProcessIP.
    /// </summary>
    private void InitHistoryData() {
      _historyDataParser = new HistoryDataParser(this);
      _historyServerConnector = new SocketConnector(false) {
        Port = Defines.HistoryServerPort
      };
      _historyServerConnector.ConnectEventHandler += _historyServerConnector_OnConnect;
      // Received history bytes go to the history parser, which calls back into the
      // IHistoryMessagesProcesor methods.
      _historyServerConnector.ReceiveEventHandler += _historyDataParser.AddMessage;
      _checkHistoryConnectionTimer = new NomTimer(Defines.IntervalCheckingConnection) {
        AutoRise = true
      };
      _checkHistoryConnectionTimer.Callback += _checkHistoryConnectionTimer_Callback;
      // AutoRise is off here: the timer is restarted whenever history subscriptions run out.
      _historyServerDisconnectTimer = new NomTimer(Defines.IntervalDisconnectHistoryServer) { AutoRise = false };
      _historyServerDisconnectTimer.Callback += _historyServerDisconnectTimer_Callback;
    }

    /// <summary>
    /// Marks every symbol's history as not ordered and forgets the symbol in progress, so that a
    /// resubscription requests history again.
    /// </summary>
    private void ClearHistoryData() {
      lock(_rsqlLProviderSynchronization) {
        _historyDataParser.ClearBuffers();
        MarkHistoryDataAsNoOrder();
      }
    }

    private void StopHistoryThreadsAndTimers(bool stopAsSoonAssPossible) {
      _historyDataParser.StopWorkingThread(stopAsSoonAssPossible);
      _checkHistoryConnectionTimer.Stop();
      _historyServerDisconnectTimer.Stop();
    }

    private void MarkHistoryDataAsNoOrder() {
      lock (_rsqlLProviderSynchronization) {
        for (int i = 0; i < _subscribedSymbol.Count; i++) {
          _subscribedSymbol[i].MarkHistoryDataAsNoOrder();
        }
        _currentProcessingHistory = null;
      }
    }

    /// <summary>
    /// Obsługuje nawiązanie połączenia z serwerem historii
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="eventHandler"></param>
    void _historyServerConnector_OnConnect(object sender, ConnectionEventArgs eventHandler) {
      try {
        if (eventHandler.IsConnected) {
          HistoryStatus = HistoryServerStatus.Connected;
          ClearHistoryData();
          _historyDataParser.StartWorkingThread();
          SetTimeRreceiveHistoryMessage();
          _checkHistoryConnectionTimer.Start();
          ReSubScribeHistory();
          SubscribeDataOperationForAllSymbols();
        } else {
          StopHistoryThreadsAndTimers(false);
          ClearHistoryData();
          // A failed attempt (Connecting) becomes ConnectionError with no retry; a drop of a
          // working connection becomes Disconnected with an immediate retry on a task; any other
          // drop just becomes Disconnected.
          switch (HistoryStatus) {
            case HistoryServerStatus.Connecting:
              HistoryStatus = HistoryServerStatus.ConnectionError;
              break;
            case HistoryServerStatus.Connected:
              HistoryStatus = HistoryServerStatus.Disconnected;
              TaskHelper.HandleTaskExceptionIfOccurr(Task.Factory.StartNew(() => ConnectToHistoryServerIfCan()));
              break;
            default:
              HistoryStatus = HistoryServerStatus.Disconnected;
              break;
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// True when data operations are pending or any symbol subscribes history;
    /// CanConnectToHistoryServer requires one of these.
    /// </summary>
    private bool IsSubscribeHistoryOrDataOperation() {
      lock(_rsqlLProviderSynchronization) {
        if(_symbolsToSubscribeHistoryDataOperations.Count > 0) {
          return true;
        }
        for(var i = 0; i < _subscribedSymbol.Count; i++) {
          if(_subscribedSymbol[i].IsSubscribedHistory) {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// Ignores pending data operations; used to decide whether the history socket may be closed
    /// after idling.
    /// </summary>
    private bool IsSubscribeHistory() {
      lock (_rsqlLProviderSynchronization) {
        for (int i = 0; i < _subscribedSymbol.Count; i++) {
          if (_subscribedSymbol[i].IsSubscribedHistory) {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// All conditions must hold: connecting is wanted, the symbol list is present, the history
    /// socket is neither connecting nor connected, and there is work to do.
    /// </summary>
    private bool CanConnectToHistoryServer() {
      lock(_rsqlLProviderSynchronization) {
        if(ShouldConnect && MainStatus == MainServerStatus.SymbolListPresent) {
          if(HistoryStatus == HistoryServerStatus.Disconnected || HistoryStatus == HistoryServerStatus.ConnectionError) {
            if(IsSubscribeHistoryOrDataOperation()) {
              return true;
            }
          }
        }
      }
      return false;
    }

    /// <summary>
    /// The check and the switch to Connecting happen under one lock, so concurrent callers cannot
    /// both pass; the socket call itself runs outside the lock.
    /// </summary>
    private void ConnectToHistoryServerIfCan() {
      lock(_rsqlLProviderSynchronization) {
        if(CanConnectToHistoryServer()) {
          HistoryStatus = HistoryServerStatus.Connecting;
        } else {
          return;
        }
      }
      _historyServerConnector.Connect();
    }

    /// <summary>
    /// Zbiera dane na zlecenie zapisu do historii dla danego symbolu na serwerze historii
    /// </summary>
    /// <param name="dataToSend"></param>
    void symbolData_SubscribeHistoryEventHandler(byte[] dataToSend) {
      TaskHelper.HandleTaskExceptionIfOccurr(Task.Factory.StartNew(()=>
      {
        if (dataToSend != null) {
          if (_historyServerConnector.IsConnected) {
            _historyServerConnector.SendData(dataToSend);
          }
        } else if(!IsSubscribeHistory()) {
          StartHistoryServerDisconnectTimer();
        }
      }));
      
    }

    void IHistoryMessagesProcesor.ProcessMessageCompleted() {
      SetTimeRreceiveHistoryMessage();
    }

    /// <summary>
    /// Begin or end of a history block. The bytes are widened one byte per char, the package is
    /// split, and field 3 selects START, END or the no-data label; any other label throws and is
    /// dropped by the catch.
    /// </summary>
    void IHistoryMessagesProcesor.ProcessHistoryBeginEnd(byte[] data, int dataSize) {
      try {
        _historyMessage.Clear();
        for (int i = 0; i < dataSize; i++) {
          _historyMessage.Append((char)data[i]);
        }

        _historyMessageParts.Split(_historyMessage);
        if (_historyMessageParts.Count >= _beginEndHistoryFieldsCount) {
          var label = _historyMessageParts[3].ToString();
          if (_historyStartLabel.Equals(label)) {
            // The operation version is updated before the body starts, so a changed version can
            // trigger a data-operation subscription.
            UpdateHistoryOperationVersionForSymbol();
            ProcessHistoryStart();
          } else if (_historyEndLabel.Equals(label)) {
            ProcessHistoryEnd();
          } else if (_noDataLabel.Equals(label)) {
            ProcessHistoryStart();
            ProcessHistoryEnd();
          } else {
            throw new InvalidOperationException("Przetwarzanie nieprzewidzianej paczki historii");
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// A body chunk is applied only while a symbol is prepared and processing; chunks with no
    /// active START are discarded.
    /// </summary>
    void IHistoryMessagesProcesor.ProcessHistoryBody(byte[] data, int dataSize) {
      try {
        lock (_rsqlLProviderSynchronization) {
          if (_currentProcessingHistory != null && _currentProcessingHistory.IsPrepared() && _currentProcessingHistory.IsHistoryProcessing()) {
            _currentProcessingHistory.ProcessHistoryData(data);
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Data-operation package: an optional leading comma, then ISIN, date, time, version and XML,
    /// separated by commas. ",X1,d,t,5,&lt;xml&gt;" gives ISIN "X1", version 5 and the XML text;
    /// version 0 is ignored, and a version that is not a number throws inside the try.
    /// </summary>
    void IHistoryMessagesProcesor.OnMessageOP(string message) {
      try {
        lock (_rsqlLProviderSynchronization) {
          var index = 0;
          var indexB = message.IndexOf(",", index);
          if (indexB == -1) {
            return;
          }

          if (indexB == 0) {
            index = indexB + 1;
            indexB = message.IndexOf(",", index);
          }
          var isin = message.Substring(index, indexB - index);

          index = indexB + 1; //	Data	  RRRRMMDD
          indexB = message.IndexOf(",", index);
          if (indexB == -1) {
            return;
          }

          index = indexB + 1; //	Czas	  HH:MM:SS
          indexB = message.IndexOf(",", index);
          if (indexB == -1) {
            return;
          }

          index = indexB + 1;
          indexB = message.IndexOf(",", index);
          if (indexB == -1) {
            return;
          }

          // The XML is everything after the fifth separator, so commas inside it are kept.
          var operationVersion = int.Parse(message.Substring(index, indexB - index));
          if (operationVersion == 0) {
            return;
          }

          index = indexB + 1;
          var xmlText = message.Substring(index, message.Length - index);

          var dataOperations = new DataOperations();
          if (!dataOperations.Parse(xmlText)) {
            return;
          }

          // A second lock on the same object is allowed because the lock is re-entrant.
          lock (_rsqlLProviderSynchronization) {
            Symbol symbol = _symbolsManager.FindByIsin(isin);
            if(symbol != null) {
              var properties = _symbolsManager.FindProperties(symbol);
              // A known symbol without properties throws, and the catch drops the package.
              if(properties == null) {
                throw new Exception(String.Format("Brak properties dla symbolu {0}", symbol));
              }
              // The version from the parsed XML, not the one in the header, is stored; the
              // symbol's data is updated only if it is subscribed.
              properties.UpdateHistoryOperationVersion(dataOperations.Version);
              var symbolData = FindSymbolData(isin);
              if(symbolData != null) {
                symbolData.OnMessageOP(dataOperations);
              }
            }
          }
        }
      } catch(Exception) {
        //ignored
      }
    }

    /// <summary>
    /// Field 6 is passed as the new operation version; when the properties report a change, data
    /// operations are requested for the symbol outside the lock.
    /// </summary>
    private void UpdateHistoryOperationVersionForSymbol() {
      if(_historyMessageParts.Count >= _beginEndHistoryFieldsCountEx) {
        int date = StringBuilderParsers.ParseInt32(_historyMessageParts[6], 0, -1);
        string isin = _historyMessageParts[1].ToString();
        bool subscribeDataOperations = false;
        Symbol symbol = null;
        lock (_rsqlLProviderSynchronization) {
          symbol = _symbolsManager.FindByIsin(isin);
          if(symbol != null) {
            var properties = _symbolsManager.FindProperties(symbol);
            if(properties == null) {
              throw new Exception(String.Format("Brak properties dla symbolu {0}", symbol));
            }
            if (properties.UpdateHistoryOperationVersion(date)) {
              subscribeDataOperations = true;
            }
          }
        }
        if(subscribeDataOperations) {
          SubscribeDataOperationForSymbol(symbol);
        }
      }
    }

    private void ProcessHistoryStart() {
      // A negative state in field 4 means no body follows, so the symbol in progress is cleared.
      var state = StringBuilderParsers.ParseInt32(_historyMessageParts[4], 0, -1);
      if(state >= 0) {
        string shortName = _historyMessageParts[1].ToString();
        lock (_rsqlLProviderSynchronization) {
          var symbolData = FindSymbolData(shortName);
          if (symbolData != null) {
            var date = ReceivedMessageHelper.ParseHistoryDate(_historyMessageParts[2]);
            int version = StringBuilderParsers.ParseInt32(_historyMessageParts[5], 0, -1);
            // The symbol becomes the target of the following body packages, prepared with the date
            // (2), version (5) and state.
            _currentProcessingHistory = symbolData;
            _currentProcessingHistory.PrepareHistoryObj(date, version, state);
          }
        }
      } else {
        lock(_rsqlLProviderSynchronization) {
          _currentProcessingHistory = null;
        }
      }
    }

    private void ProcessHistoryEnd() {
      string shortName = _historyMessageParts[1].ToString();
      lock (_rsqlLProviderSynchronization) {
        var symbolData = FindSymbolData(shortName);
        // Commits only when END names the symbol that the last START opened; a mismatched END
        // leaves the processing state untouched.
        if (symbolData!=null && symbolData == _currentProcessingHistory) {
          var date = ReceivedMessageHelper.ParseHistoryDate(_historyMessageParts[2]);
          int version = StringBuilderParsers.ParseInt32(_historyMessageParts[5], 0, -1);
          _currentProcessingHistory.CommitHistory(date, version);
          _currentProcessingHistory = null;
        }
      }
    }

    private void SetTimeRreceiveHistoryMessage() {
      lock (_rsqlLProviderSynchronization) {
        _lastReceivedHistoryMessageTime = DateTime.Now;
      }
    }

    /// <summary>
    /// Same measure as for the main socket: absolute seconds since the last history message.
    /// </summary>
    private double CountHistoryMessageDelay() {
      lock (_rsqlLProviderSynchronization) {
        var delay = DateTime.Now - _lastReceivedHistoryMessageTime;
        return Math.Abs(delay.TotalSeconds);
      }
    }

    void _checkHistoryConnectionTimer_Callback(object sender, EventArgs e) {
      try {
        // A silent history socket is closed and reopened only if CanConnectToHistoryServer agrees;
        // otherwise a heartbeat goes out while connected.
        if (CountHistoryMessageDelay() > Defines.MaxIntervalBetweenReceiveMessage) {
          DisconnectHistoryServer();
          ConnectToHistoryServerIfCan();
        } else {
          if(_historyServerConnector.IsConnected) {
            _historyServerConnector.SendData(SendMessageHelper.FormatHeartBeatMessage());
          }
        }
      } catch (Exception) {
        //ignored
      }
    }

    private void DisconnectHistoryServer() {
      // Threads stop as soon as possible before the socket closes; HistoryStatus is not changed
      // here.
      StopHistoryThreadsAndTimers(true);
      _historyServerConnector.Disconnect();
      ClearHistoryData();
    }

    void _historyServerDisconnectTimer_Callback(object sender, EventArgs e) {
      DisconnectHistoryServer();
    }

    private void StartHistoryServerDisconnectTimer() {
      if(_historyServerDisconnectTimer != null) {
        _historyServerDisconnectTimer.Start();
      }
    }

    private void StopHistoryServerDisconnectTimer() {
      if(_historyServerDisconnectTimer != null) {
        _historyServerDisconnectTimer.Stop();
      }
    }

    /// <summary>
    /// Runs on a task under the lock. The loop stops as soon as the socket is no longer connected,
    /// and the remaining symbols are covered by the next connect.
    /// </summary>
    private void ReSubScribeHistory() {
      TaskHelper.HandleTaskExceptionIfOccurr(Task.Factory.StartNew(() => {
        lock(_rsqlLProviderSynchronization) {
          for(var i = 0; i < _subscribedSymbol.Count; i++) {
            if(!_historyServerConnector.IsConnected) {
              return;
            }
            var symbolData = _subscribedSymbol[i];
            if (symbolData.AreSubscribedDataOperations) {
              // Passing null asks the symbol for its current data-operation check; a null result
              // means nothing to send.
              byte[] data = symbolData.CheckHistoryOperation(null);
              if (data != null) {
                _historyServerConnector.SendData(data);
              }
            }
            if (symbolData.IsSubscribedHistory) {
              byte[] dataToSend = symbolData.PrepareSubscribtionhistoryData();
              _historyServerConnector.SendData(dataToSend);
            }
          }
        }
      }));
    }

    /// <summary>
    /// True only when the request was sent; otherwise a connection attempt is started and false
    /// keeps the symbol pending.
    /// </summary>
    private bool SubscribeDataOperationForSymbol(Symbol symbol) {
      if(_historyServerConnector.IsConnected) {
        _historyServerConnector.SendData(SendMessageHelper.FormatSubscribeOperation(symbol));
        return true;
      }
      ConnectToHistoryServerIfCan();
      return false;
    }

    private void SubscribeDataOperationForAllSymbols() {
      var count = 0;
      lock (_rsqlLProviderSynchronization) {
        count = _symbolsToSubscribeHistoryDataOperations.Count;
      }
      if(count > 0 ) {
        // The list is cleared only when every symbol was sent. All stops at the first false, so
        // the later symbols are not attempted until the next call, for example from the history
        // connect handler.
        TaskHelper.HandleTaskExceptionIfOccurr(Task.Run(() => {
          lock(_rsqlLProviderSynchronization) {
            if (_symbolsToSubscribeHistoryDataOperations.All(symbol => SubscribeDataOperationForSymbol(symbol))) {
              _symbolsToSubscribeHistoryDataOperations.Clear();
            }
          }
        }));
      }
    }

    #endregion
  }
}

/*
 * Runs one client session with a server: it connects through a connector, logs on with
 * authorization data, queues outgoing requests and routes parsed incoming messages either back to
 * the request that asked for them or out through events. A request passes through SendRequest into
 * _requestsToSend. When the connector reports its buffer as sent, the request moves to
 * _sentRequests if it needs confirmation. Replies arriving through the IFixMessageProcessor
 * callbacks are matched to requests by request id, order id or sequence number. Status moves
 * through Connecting, Logging and LogOn, or into an error state; a connection drop leads to a
 * reconnect, a demo registration retry or an error status, depending on the status at that moment.
 * A 60 s logon timer and a 10 s heartbeat timer guard the session, and all shared lists and flags
 * sit behind one lock object.
 */
using System;
using System.Collections.Generic;
using System.Text;
using EvroMex.MessagesSend;
using EvroMex.MessagesReceived;
using System.Threading.Tasks;
using ElteVex;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.StaticHelpers;

namespace EvroMex
{
	/// <summary>
	/// Receives parser callbacks through IFixMessageProcessor and owns the connector, parser and
	/// timers, which Dispose releases.
	/// </summary>
	public sealed class TallelioClient : IFixMessageProcessor, IDisposable
	{
		/// <summary>
		/// The single lock for status, flags, caches and both request lists. ProcessRequest holds
		/// it while invoking request callbacks, so those callbacks run under it too.
		/// </summary>
		readonly object _tallelioClientSynchronization = new object();
		private readonly TargetPlatform _targetPlatform;
		/// <summary>
		/// Its connect, receive and send events are wired in the constructor. Connect results come
		/// back through _norsavanConnector_OnConnect.
		/// </summary>
		private readonly TallelioConnector _norsavanConnector = new TallelioConnector();
		private readonly TallelioDataParser _dataParser;

		private bool _disposed = false;
		/// <summary>
		/// Started before each connection attempt and stopped by OnLogOn. If it elapses first,
		/// _logonTimer_Elpase closes the connector.
		/// </summary>
		NomTimer _logonTimer;
		/// <summary>
		/// Heartbeat timer, started only after a successful logon. Each tick sends a HeartBeat and
		/// checks how long the server has been silent.
		/// </summary>
		NomTimer _messagesTimer;
		TallelioClientStatus _status;
		/// <summary>
		/// Base64 of the UTF-8 bytes of Logon.HashData. It is kept after HashData is nulled on
		/// logon so that VerifyAccount can still compare against it.
		/// </summary>
		private string _savedPasswordForBiometricAuthentication;

		public event EventHandler<TallelioClientStatusEventArgs> StatusChangedHandler;
		/// <summary>
		/// Raised instead of StatusChangedHandler while _notifyAboutStatusChange is false, which is
		/// the case from a silent disconnect until ShouldConnect is set true again.
		/// </summary>
		public event EventHandler<TallelioClientStatusEventArgs> StatusChangedHandlerInSilentMode;
		public event EventHandler<NewsEventArgs> OutlookNewsHandler;
		public event EventHandler<NewsEventArgs> WelcomeNewsHandler;
		public event EventHandler ProtocolError;
		public event EventHandler<PositionReportEventArgs> PositionReportHandler;
		public event EventHandler<PositionsImageEndEventArgs> ImageEndForPositionHandler;
		public event EventHandler<OrderExecutionEventArgs> OrderExecutionHandler;
		public event EventHandler<OrderExecutionReport> TransExecutionHandler;
		public event EventHandler<OrderExecutionEventArgs> OrderHistoryUpdateHandler;
		public event EventHandler<CreditInfoResponse> CreditInfoHandler;
		public event EventHandler<NotoficationEventArgs> NotificationHandler;
		public event EventHandler YoutubePlayListIdsChangedHandler;
		public event EventHandler PapImageHandler;
		public event EventHandler NorsavanConfigHandler;

		private LogonData _logonData;

		public NorsavanConfig ConfigData { get; private set; }

		private AuthorizationBase _autorizationData;
		private DemoLogon _autorizationDemo;
		/// <summary>
		/// Set when a demo session's connection drops during Logging, so that the next connection
		/// sends the demo registration instead of the logon. Cleared when that registration attempt
		/// also fails or when data is cleared with clearRegisterInfo.
		/// </summary>
		private bool _needRegisterDemo;
		/// <summary>
		/// Whether reconnects are wanted. ConnectIfCan, SetMessageTime and the heartbeat timeout
		/// check all read it.
		/// </summary>
		private bool _shouldConnect;
		/// <summary>
		/// Moved forward by SetMessageTime on heartbeats, completed messages and logon.
		/// CountMessageDelay measures against it, and its default DateTime.MinValue yields a huge
		/// delay before any message arrives.
		/// </summary>
		private DateTime _lastReceivedMessageTime;

		/// <summary>
		/// Chooses which of the two status events ChangeStatusAndNotify raises. Silent disconnects
		/// clear it and setting ShouldConnect to true restores it.
		/// </summary>
		private bool _notifyAboutStatusChange = true;

		/// <summary>
		/// Requests queued but not yet reported as sent by the connector. ProcessRequest searches
		/// this list after _sentRequests.
		/// </summary>
		List<Request> _requestsToSend = new List<Request>();
		/// <summary>
		/// Requests whose buffers were sent and that need confirmation, kept until a reply, a
		/// timeout or a disconnect removes them.
		/// </summary>
		List<Request> _sentRequests = new List<Request>();
		/// <summary>
		/// Order cache keyed by NormetorOrderId and filled from unsolicited execution reports and
		/// AddReceivedOrder. ClearSomeData empties it on every connect and disconnect.
		/// </summary>
		List<Order> _receivedOrders = new List<Order>();
		List<PositionReport> _positionReports = new List<PositionReport>();
		/// <summary>
		/// Stays false until the outlook ImageEnd news arrives. Until then outlook news are only
		/// buffered and NotifyAndUpdateOrder raises no execution events.
		/// </summary>
		private bool _receivedOutlookImage;

		/// <summary>
		/// Set by OnOrderHistoryHandler once an order history request reports. While true, every
		/// execution report is also passed to OrderHistoryUpdateHandler; each new history request
		/// and ClearSomeData reset it.
		/// </summary>
		private bool _canUpdateOrderHistory;
		List<News> _outlookNews = new List<News>();
		List<News> _welcomeNews = new List<News>();
		List<string> _youtubePlayListIds;
		List<NotificationStatus> _notoficationStatuses;
		InformationServicesManager _informationServicesManager = new InformationServicesManager();

		/// <summary>
		/// The getter hands out a copy, or a new empty list when the stored list is null or empty,
		/// so callers never share the internal list.
		/// </summary>
		public List<string> YoutubePlayListIds
		{
			private set { lock (_tallelioClientSynchronization) { _youtubePlayListIds = value; } }
			get
			{
				lock (_tallelioClientSynchronization)
				{
					if (null != _youtubePlayListIds && _youtubePlayListIds.Count > 0)
					{
						return new List<string>(_youtubePlayListIds);
					}
				}
				return new List<string>();
			}
		}

		public TallelioClientStatus Status
		{
			private set  { lock (_tallelioClientSynchronization) { _status = value; } }
			get { lock (_tallelioClientSynchronization) { return _status; } }
		}

		/// <summary>
		/// False only for the five listed disconnected or error states. Connecting, Logging and
		/// LogOn all report true, so requests can be queued before logon completes.
		/// </summary>
		public bool CanProcessRequest
		{
			get
			{
				switch (Status)
				{
					case TallelioClientStatus.Disconnected:
					case TallelioClientStatus.ConnectionError:
					case TallelioClientStatus.LogOut:
					case TallelioClientStatus.LogOnError:
					case TallelioClientStatus.RegistrationError:
						return false;

					default:
						return true;
				}
			}
		}

		/// <summary>
		/// Write-only. It changes the connector's ServerIp, which only takes effect on the next
		/// connection attempt.
		/// </summary>
		public string HostAddress
		{
			set { _norsavanConnector.ServerIp = value; }
		}

		public LogonData LogonData
		{
			private set { lock (_tallelioClientSynchronization) { _logonData = value; } }
			get { lock (_tallelioClientSynchronization) { return _logonData; } }
		}

		/// <summary>
		/// Returns a snapshot copy taken under the lock.
		/// </summary>
		public List<News> ReceivedWelcomeNews { get { lock (_tallelioClientSynchronization) { return new List<News>(_welcomeNews); } } }

		/// <summary>
		/// Setting true also switches status reporting back to StatusChangedHandler, undoing the
		/// mute left by a silent disconnect.
		/// </summary>
		private bool ShouldConnect
		{
			get { lock (_tallelioClientSynchronization) { return _shouldConnect; } }
			set
			{
				lock (_tallelioClientSynchronization)
				{
					_shouldConnect = value;
					if (_shouldConnect)
					{
						_notifyAboutStatusChange = true;
					}
				}
			}
		}

		/// <summary>
		/// The getter returns a copy, or an empty list when nothing has been received yet.
		/// </summary>
		public List<NotificationStatus> NotoficationStatuses
		{
			set { lock (_tallelioClientSynchronization) { _notoficationStatuses = value; } }
			get 
			{
				lock (_tallelioClientSynchronization) 
				{
					if (_notoficationStatuses != null)
					{
						return new List<NotificationStatus>(_notoficationStatuses); 
					}

					return new List<NotificationStatus>();
				}
			}
		}

		/// <summary>
		/// Throws ArgumentException for a null or whitespace appId before anything is wired. It
		/// assigns AppId and MessageProcessor on the Request type itself, so the most recently
		/// constructed client becomes the processor that all requests refer to.
		/// </summary>
		public TallelioClient(string appId, TargetPlatform targetPlatform)
		{
			if (string.IsNullOrWhiteSpace(appId))
			{
				throw new ArgumentException("appId");
			}

			Request.AppId = appId;
			Request.MessageProcessor = this;
			_targetPlatform = targetPlatform;

			// The parser receives this client in its constructor. The parse error event is
			// forwarded as ProtocolError.
			_dataParser = new TallelioDataParser(this);
			_dataParser.ParseDataError += _dataParser_OnParseDataError;

			_norsavanConnector.ConnectEventHandler += _norsavanConnector_OnConnect;
			// Received bytes go straight to the parser's queue. No parsing happens on the
			// connector's thread here.
			_norsavanConnector.ReceiveEventHandler += _dataParser.AddMessage;
			_norsavanConnector.SendEventHandler += _norsavanConnector_OnSendRequest;
			_logonTimer = new NomTimer(60000);
			_logonTimer.Callback += _logonTimer_Elpase;
			// 10000 ms with AutoRise set, so the heartbeat repeats. The logon timer above is 60000
			// ms and is started per attempt.
			_messagesTimer = new NomTimer(10000);
			_messagesTimer.Callback += _messagesTimer_Elpase;
			_messagesTimer.AutoRise = true;
		}

		/// <summary>
		/// First silently disconnects any current session, muting status events and keeping
		/// authorization data. It then starts the logon timer, records whether the data is a demo
		/// logon and connects; Connect setting ShouldConnect restores normal notifications.
		/// </summary>
		public void ConnectToBrokerageAccount(AuthorizationBase autorizationData)
		{
			InternalSilentDisconnect();
			_logonTimer.Start();

			var autorizationDemo = autorizationData as DemoLogon;
			if (null != autorizationDemo)
			{
				lock (_tallelioClientSynchronization)
				{
					_autorizationDemo = autorizationDemo;
				}
			}
			else
			{
				lock (_tallelioClientSynchronization)
				{
					_autorizationDemo = null;
				}
			}

			Connect(autorizationData);
		}

		/// <summary>
		/// Reconnects with the last stored authorization data and does nothing if none is stored.
		/// Disconnect clears that data, but SilentDisconnect keeps it.
		/// </summary>
		public void ConnectToLastKnowConfiguration()
		{
			AuthorizationBase authorizationData;
			lock (_tallelioClientSynchronization)
			{
				authorizationData = _autorizationData;
			}

			if (null != authorizationData)
			{
				ConnectToBrokerageAccount(authorizationData);
			}
		}

		/// <summary>
		/// Only a Logon with non-empty HashData updates the saved value. Demo or other
		/// authorization types leave it unchanged.
		/// </summary>
		private void SetSecurityPasswordFromLogData(AuthorizationBase data)
		{
			if (data is Logon logon && !String.IsNullOrEmpty(logon.HashData))
			{
				_savedPasswordForBiometricAuthentication = Convert.ToBase64String(Encoding.UTF8.GetBytes(logon.HashData)); 
			}
		}

		/// <summary>
		/// ShouldConnect is set first so that the Connecting status is reported normally.
		/// Validation can throw before the status changes, and the connector's result arrives later
		/// in _norsavanConnector_OnConnect.
		/// </summary>
		private void Connect(AuthorizationBase autorizationData)
		{
			ShouldConnect = true;
			lock (_tallelioClientSynchronization)
			{
				_autorizationData = autorizationData;
				SetSecurityPasswordFromLogData(_autorizationData);
			}

			// Throws ArgumentException when no data is stored, or whatever Validate throws, before
			// the status becomes Connecting and before the connector is asked to connect.
			ValidateAuthorizationData();
			ChangeStatusAndNotify(TallelioClientStatus.Connecting);

			_norsavanConnector.Connect();
		}

		/// <summary>
		/// Full disconnect: status changes are reported normally and the stored authorization data
		/// is cleared, so ConnectToLastKnowConfiguration does nothing afterwards.
		/// </summary>
		public void Disconnect()
		{
			ShouldConnect = false;
			InternalDisconnect(false, true);
		}

		/// <summary>
		/// Keeps authorization data, asks the server to keep the logon through KeepLogon, and
		/// reports status only through the silent-mode event.
		/// </summary>
		public void SilentDisconnect()
		{
			ShouldConnect = false;
			InternalDisconnect(true, false);
		}

		/// <summary>
		/// Returns true only when a saved hash exists, the hash of a new Logon built from the
		/// arguments equals the decoded saved value, and Login matches the stored user ignoring
		/// case. With nothing saved, as in a demo session or before the first logon, it returns
		/// false.
		/// </summary>
		public bool VerifyAccount(string Login, string Password)
		{
			if (!String.IsNullOrEmpty(_savedPasswordForBiometricAuthentication))
			{
				var loginData = _autorizationData as Logon;
				var newLogin = new Logon(Login, Password);
				var rawPassword = Encoding.UTF8.GetString(Convert.FromBase64String(_savedPasswordForBiometricAuthentication));
				if (string.Equals(newLogin.HashData, rawPassword, StringComparison.InvariantCulture))
				{
					return string.Equals(Login, loginData?.User, StringComparison.InvariantCultureIgnoreCase);
				}
				return false;
			}

			return false;
		}

		private void InternalSilentDisconnect()
		{
			InternalDisconnect(true, false);
		}

		/// <summary>
		/// When connected, it sends a LogoutRequest and then polls SentEverything every 500 ms for
		/// up to 6 rounds, so the socket is closed after about 3000 ms at most, or as soon as
		/// everything is sent.
		/// </summary>
		private void DelayDisconnection(bool silentDisconnect)
		{
			if (_norsavanConnector.IsConnected)
			{
				_norsavanConnector.SendData(new LogoutRequest { KeepLogon = silentDisconnect });
				var waitCount = 0;
				do
				{
					Task.Delay(500).Wait();
					if (_norsavanConnector.SentEverything)
					{
						break;
					}
					waitCount++;
				}
				while (waitCount < 6);
			}
		}

		/// <summary>
		/// Order: mute if silent, stop the parser thread and timers, send logout and wait, close
		/// the connector, clear caches, then report Disconnected once. Any exception along the way
		/// is swallowed, so callers never see a failure.
		/// </summary>
		private void InternalDisconnect(bool silentDisconnect, bool clearAuthorizationData = true)
		{
			try
			{
				if (silentDisconnect)
				{
					lock (_tallelioClientSynchronization)
					{
						// Muting happens before anything else so that the Disconnected status and
						// any connector callbacks during the close go to the silent-mode event.
						_notifyAboutStatusChange = false;
					}
				}
				StopTimersAndThreads();
				DelayDisconnection(silentDisconnect);

				if (silentDisconnect)
				{
					_norsavanConnector.SilentDisconnect();
				}
				else
				{
					_norsavanConnector.Disconnect();
				}

				ClearSomeData(clearAuthorizationData);
				if (Status != TallelioClientStatus.Disconnected)
				{
					ChangeStatusAndNotify(TallelioClientStatus.Disconnected);
				}
			}
			catch (Exception)
			{
			}
		}

		private void ValidateAuthorizationData()
		{
			if (null == _autorizationData)
			{
				throw new ArgumentException("autorizationData");
			}

			_autorizationData.Validate();
		}

		/// <summary>
		/// Cached data is cleared on every connect result, success or failure. On success the
		/// parser thread starts, status becomes Logging and either the demo registration or the
		/// logon is sent. On failure the status at that moment decides the follow-up.
		/// </summary>
		private void _norsavanConnector_OnConnect(object sender, ConnectionEventArgs eventArgs)
		{
			ClearSomeData(false);

			if (eventArgs.IsConnected)
			{
				_dataParser.StartWorkingThread();
				ChangeStatusAndNotify(TallelioClientStatus.Logging);

				// _needRegisterDemo is only set by the failure branch below. The first attempt for
				// a demo account therefore sends the demo logon data itself.
				if (_autorizationDemo != null && _needRegisterDemo)
				{
					_autorizationDemo.UpdateTargetPlatform(_targetPlatform);
					Send(_autorizationDemo.DemoRegisration);
				}
				else
				{
					_autorizationData.UpdateTargetPlatform(_targetPlatform);
					Send(_autorizationData);
				}
			}
			else
			{
				// Stops the parser thread and both timers before deciding how to react to the
				// drop.
				StopTimersAndThreads();

				string additionalInfo = string.Empty;
				if (null != eventArgs.ConnectionError && !string.IsNullOrWhiteSpace(eventArgs.ConnectionError.Message))
				{
					additionalInfo = eventArgs.ConnectionError.Message;
				}

				lock (_tallelioClientSynchronization)
				{
					// Example: a demo logon dropped during Logging sets _needRegisterDemo,
					// restarts the logon timer and reconnects after 1.5 s sending the
					// registration. If that connection also drops during Logging, the flag is
					// cleared and RegistrationError is reported.
					switch (Status)
					{
						case TallelioClientStatus.Disconnected:
						{
							// Reached, for instance, when a reconnect started after a LogOn drop
							// fails, since that path reported Disconnected first. Every sent
							// request is told of the connection error before ConnectionError is
							// reported.
							OnConnectionError();
							ChangeStatusAndNotify(TallelioClientStatus.ConnectionError);
							return;
						}

						case TallelioClientStatus.Logging:
						{
							if (null != _autorizationDemo)
							{
								if (_needRegisterDemo)
								{
									OnDisconnectClearData(true);
									ChangeStatusAndNotify(TallelioClientStatus.RegistrationError);
								}
								else
								{
									_needRegisterDemo = true;
									OnDisconnectClearData(false);
									_logonTimer.Start();
									ConnectIfCan();
								}
							}
							else
							{
								// A non-demo drop during Logging is treated as a rejected logon.
								// No reconnect is attempted.
								OnDisconnectClearData(true);
								ChangeStatusAndNotify(TallelioClientStatus.LogOnError);
							}

							return;
						}

						case TallelioClientStatus.LogOn:
						{
							// An established session dropped: report Disconnected, then reconnect
							// after 1.5 s if ShouldConnect still holds.
							OnDisconnectClearData(true);
							ChangeStatusAndNotify(TallelioClientStatus.Disconnected);
							ConnectIfCan();
							return;
						}

						default:
						{
							break;
						}
					}
				}

				// Every other status, such as Connecting, clears the data and ends in
				// ConnectionError without reconnecting.
				OnDisconnectClearData(true);
				ChangeStatusAndNotify(TallelioClientStatus.ConnectionError);
			}
		}

		/// <summary>
		/// Reconnects on a background task after a 1500 ms delay without changing the status;
		/// nothing happens if ShouldConnect is false.
		/// </summary>
		private void ConnectIfCan()
		{
			if (ShouldConnect)
			{
				TaskHelper.HandleTaskExceptionIfOccurr(Task.Factory.StartNew(() =>
				{
					Task.Delay(1500).Wait();
					_norsavanConnector.Connect();
				}));
			}
		}

		private void OnConnectionError()
		{
			lock (_tallelioClientSynchronization)
			{
				for (int i = 0; i < _sentRequests.Count; i++)
				{
					_sentRequests[i].OnConnectionError();
				}
			}
		}

		/// <summary>
		/// Each sent request gets OnDisconnect, then those with CanRemoveAfterDisconnection are
		/// dropped. The rest stay in _sentRequests until ProcessSentMessages requeues or discards
		/// them after the next order image end.
		/// </summary>
		private void OnDisconnectClearData(bool clearRegisterInfo)
		{
			lock (_tallelioClientSynchronization)
			{
				if (clearRegisterInfo)
				{
					_needRegisterDemo = false;
				}

				ClearSomeData(false);

				for (int i = 0; i < _sentRequests.Count; i++)
				{
					_sentRequests[i].OnDisconnect();
				}

				_sentRequests.RemoveAll(request => request.CanRemoveAfterDisconnection);
			}
		}

		/// <summary>
		/// Resets the parser and the FixComposer sequence number so the next session numbers its
		/// messages from scratch, and empties all caches. The two request lists are left untouched.
		/// </summary>
		private void  ClearSomeData(bool clearAuthorizationData)
		{
			lock (_tallelioClientSynchronization)
			{
				if (clearAuthorizationData)
				{
					_autorizationData = null;
					_autorizationDemo = null;
				}

				_dataParser.ClearParser();
				FixComposer.Instance.ReserMessagesgSequenceNumber();

				_receivedOrders.Clear();
				_positionReports.Clear();
				_receivedOutlookImage = false;
				_canUpdateOrderHistory = false;
				_outlookNews.Clear();
				_welcomeNews.Clear();
				_informationServicesManager.Clear();
			}
		}

		private void StopTimersAndThreads()
		{
			_dataParser.StopWorkingThread();
			_logonTimer.Stop();
			_messagesTimer.Stop();
		}

		/// <summary>
		/// Logon did not complete within 60 s: close the connector and report Disconnected unless
		/// that is already the status.
		/// </summary>
		private void _logonTimer_Elpase(object sender, EventArgs eventArgs)
		{
			_norsavanConnector.Disconnect();

			if (Status != TallelioClientStatus.Disconnected)
			{
				ChangeStatusAndNotify(TallelioClientStatus.Disconnected);
			}
		}

		/// <summary>
		/// Guarded by _disposed, so repeated calls do nothing. It stops reconnects first, then
		/// disposes the connector, parser and timers; no logout request is sent.
		/// </summary>
		public void Dispose()
		{
			if (!_disposed)
			{
				ShouldConnect = false;

				if (null != _norsavanConnector)
				{
					_norsavanConnector.Dispose();
				}

				if (null != _dataParser)
				{
					_dataParser.Dispose();
				}
				if (null != _logonTimer)
				{
					_logonTimer.Dispose();
				}
				if (null != _messagesTimer)
				{
					_messagesTimer.Dispose();
				}
				_disposed = true;
			}
		}

		/// <summary>
		/// Sets the status under the lock, then raises exactly one of the two status events on the
		/// calling thread, chosen by _notifyAboutStatusChange.
		/// </summary>
		private void ChangeStatusAndNotify(TallelioClientStatus status, string additionalInfo = null)
		{
			Status = status;
			if (_notifyAboutStatusChange)
			{
				StatusChangedHandler?.Invoke(this, new TallelioClientStatusEventArgs(status, additionalInfo));
			}
			else
			{
				StatusChangedHandlerInSilentMode?.Invoke(this, new TallelioClientStatusEventArgs(status, additionalInfo));
			}
		}

		/// <summary>
		/// Every tick sends a HeartBeat. Example: if 31 s have passed since the last received
		/// message, 31 &gt; 30, so the connector is closed on a background task and the
		/// connection-drop handling takes over.
		/// </summary>
		private void _messagesTimer_Elpase(object sender, EventArgs eventArgs)
		{
			Send(new HeartBeat());
			if (ShouldConnect)
			{
				lock (_tallelioClientSynchronization)
				{
					if (CountMessageDelay() > 30)
					{
						TaskHelper.HandleTaskExceptionIfOccurr(Task.Factory.StartNew(() => { _norsavanConnector.Disconnect(); }));
					}
				}
			}
		}

		/// <summary>
		/// Only moves the timestamp while ShouldConnect is true, so after a disconnect the last
		/// value stays frozen.
		/// </summary>
		private void SetMessageTime()
		{
			if (ShouldConnect)
			{
				lock (_tallelioClientSynchronization)
				{
					_lastReceivedMessageTime = DateTime.Now;
				}
			}
		}

		public bool HasActiveOrdersForFuture(string accountNumber)
		{
			lock (_tallelioClientSynchronization)
			{
				// True when any cached order reports IsActiveFuture for the account.
				return null != _receivedOrders.Find(item => item.IsActiveFuture(accountNumber));
			}
		}

		/// <summary>
		/// Returns null rather than an empty list when the cache is empty. Otherwise it returns a
		/// new filtered list, which may be empty.
		/// </summary>
		public List<Order> GetActiveOrdesForAccount(string accountNumber, bool toToday)
		{
			lock (_tallelioClientSynchronization)
			{
				if (_receivedOrders.Count > 0)
				{
					return _receivedOrders.FindAll(item => item.IsActive(accountNumber, toToday));
				}
			}

			return null;
		}

		/// <summary>
		/// Same contract as GetActiveOrdesForAccount: null for an empty cache, otherwise a new list
		/// that may be empty.
		/// </summary>
		public List<Order> GetArchiveOrdesForAccount(string accountNumber)
		{
			lock (_tallelioClientSynchronization)
			{
				if (_receivedOrders.Count > 0)
				{
					return _receivedOrders.FindAll(item => item.IsArchive(accountNumber));
				}
			}

			return null;
		}

		/// <summary>
		/// Sent directly on a background task without entering _requestsToSend, so it is never
		/// tracked, matched or resent after reconnect.
		/// </summary>
		public void PositionRequest(PositionRequest positionRequest)
		{
			TaskHelper.HandleTaskExceptionIfOccurr(Task.Factory.StartNew(() =>
			{
				Send(positionRequest);
			}));
		}

		public void OrderCalculate(OrderCalculate orderCalculate)
		{
			SendRequest(orderCalculate);
		}

		public void NewOrder(Order order)
		{
			SendRequest(order);
		}

		public void OrderCancel(OrderCancel orderCancel)
		{
			SendRequest(orderCancel);
		}

		public void OrderChange(OrderChange orderChange)
		{
			SendRequest(orderChange);
		}

		public void AskTransfer(TransferDataRequest transferDataRequest)
		{
			SendRequest(transferDataRequest);
		}

		public void DoTransfer(TransferSet transferSet)
		{
			SendRequest(transferSet);
		}

		/// <summary>
		/// Clears the history flag and subscribes to the request's history event before queueing.
		/// The flag turns true again only when this request reports.
		/// </summary>
		public void SendOrderHistory(OrderHistory orderHistory)
		{
			lock (_tallelioClientSynchronization)
			{
				_canUpdateOrderHistory = false;
			}
			orderHistory.OrderHistoryHandler += OnOrderHistoryHandler;
			SendRequest(orderHistory);
		}

		public void SendTransHistoryRequest(TransHistoryRequest transactionHistory)
		{
			SendRequest(transactionHistory);
		}

		/// <summary>
		/// Like SendOrderHistory, but sent directly without being queued again. Replies are matched
		/// through whatever registration the earlier SendRequest of the same object left in the
		/// lists.
		/// </summary>
		public void GetMoreOrderHistory(OrderHistory orderHistory)
		{
			lock (_tallelioClientSynchronization)
			{
				_canUpdateOrderHistory = false;
			}
			orderHistory.OrderHistoryHandler += OnOrderHistoryHandler;
			TaskHelper.HandleTaskExceptionIfOccurr(Task.Factory.StartNew(() =>
			{
				Send(orderHistory);
			}));
		}

		/// <summary>
		/// Sent directly like GetMoreOrderHistory, without being queued again.
		/// </summary>
		public void GetMoreTransHistoryRequest(TransHistoryRequest transHistory)
		{
            TaskHelper.HandleTaskExceptionIfOccurr(Task.Factory.StartNew(() =>
            {
                Send(transHistory);
            }));
		}

		public void OrderFinancialHistory(FinancialHistoryRequest financialHistoryRequest)
		{
			SendRequest(financialHistoryRequest);
		}

		public void CreditInfo(CreditInfoRequest creditInfoRequest)
		{
			SendRequest(creditInfoRequest);
		}

		/// <summary>
		/// Stops the response timer and removes the request from both lists, so later replies no
		/// longer reach it. CreditInfoHandler is still raised for them.
		/// </summary>
		public void CreditInfoRemove(CreditInfoRequest creditInfoRequest)
		{
			lock (_tallelioClientSynchronization)
			{
				creditInfoRequest.StopResponseTimer();
				_requestsToSend.Remove(creditInfoRequest);
				_sentRequests.Remove(creditInfoRequest);
			}
		}

		public void CreditAdmission(CreditAdmission creditAdmission)
		{
			SendRequest(creditAdmission);
		}

		public void CreditPay(CreditPay creditPay)
		{
			SendRequest(creditPay);
		}

		public void SendNews(NewsRequest news)
		{
			SendRequest(news);
		}

		public void SendNorsavanApp(NorsavanApp norsavanApp)
		{
			SendRequest(norsavanApp);
		}

		public void SendNorsavanAppRequest(NorsavanAppRequest norsavanAppRequest)
		{
			SendRequest(norsavanAppRequest);
		}

        public void NewsHistory(NewsHistoryRequest newsHistory)
        {
            SendRequest(newsHistory);
        }

		public void GetSecInfo(SecInfoRequest secInfoRequest)
		{
			SendRequest(secInfoRequest);
		}

		public void NewOrderDDM(OrderMultileg ddmOrder)
		{
			SendRequest(ddmOrder);
		}

		public void NotoficationsStatus(NotoficationsStatusRequest request)
		{
			SendRequest(request);
		}

		/// <summary>
		/// A null or empty list sends nothing.
		/// </summary>
		public void ChangeNotoficationSettings(List<NotificationStatus> notificationSettingsToChange)
		{
			if (notificationSettingsToChange != null && notificationSettingsToChange.Count > 0)
			{
				SendRequest(new NotoficationChangeRequest() { NotoficationStatuses = notificationSettingsToChange });
			}
		}

		#region IFixMessageProcessor Members
		/// <summary>
		/// Stops the logon timer whichever way the logon ends. On success it stores the data, swaps
		/// the hash for the session token, reports LogOn, asks for notification statuses and starts
		/// the heartbeat. On failure it reports LogOnError with the server's error text.
		/// </summary>
		void IFixMessageProcessor.OnLogOn(LogonData logonData)
		{
			_logonTimer.Stop();

			if (logonData.IsLogon)
			{
				LogonData = logonData;
				// The hash is saved for VerifyAccount before being nulled. Later reconnects then
				// send the stored Logon carrying only the session token.
				ClearPasswordAndUpdateActiveSessionToken(logonData);

				ChangeStatusAndNotify(TallelioClientStatus.LogOn);
				SetMessageTime();

				NotoficationsStatus(new NotoficationsStatusRequest());
				
				_messagesTimer.Start();
			}
			else
			{
				ClearPasswordAndActiveSessionToken();
				LogonData = null;

				ChangeStatusAndNotify(TallelioClientStatus.LogOnError, logonData.LogonError);
			}
			
		}

		void IFixMessageProcessor.OnLogOut(Logout logout)
		{
			ClearPasswordAndActiveSessionToken();
			ChangeStatusAndNotify(TallelioClientStatus.LogOut, logout.LogoutReason);
		}

		/// <summary>
		/// Skipped for demo sessions. Otherwise the stored data is cast to Logon, so any other
		/// non-demo authorization type would fail here.
		/// </summary>
		private void ClearPasswordAndUpdateActiveSessionToken(LogonData logonData)
		{
			if (_autorizationDemo == null)
			{
				SetSecurityPasswordFromLogData(_autorizationData);
				var logon = (Logon)_autorizationData;
				logon.HashData = null;
				logon.ActiveSessionToken = logonData.ActiveSessionToken;
			}
		}

		/// <summary>
		/// Same as the method above, but clears the session token as well, so a later reconnect
		/// carries neither hash nor token.
		/// </summary>
		private void ClearPasswordAndActiveSessionToken()
		{
			if (_autorizationDemo == null)
			{
				SetSecurityPasswordFromLogData(_autorizationData);
				Logon logon = (Logon)_autorizationData;
				logon.HashData = null;
				logon.ActiveSessionToken = null;
			}
		}

		/// <summary>
		/// Answers the server's test request with a heartbeat that echoes its id.
		/// </summary>
		void IFixMessageProcessor.OnTestRequest(MessagesReceived.TestRequest testRequest)
		{
			Send(new HeartBeat { TestRequestId = testRequest.TestReqId });
		}

		void IFixMessageProcessor.OnHB(HB hb)
		{
			SetMessageTime();
		}

		/// <summary>
		/// Only positive sequence numbers are matched, against each request's MessageSequenceNumber
		/// in both lists.
		/// </summary>
		void IFixMessageProcessor.OnRejectMessage(MessageReject messageReject)
		{
			try
			{
				if (messageReject.RefusetSequenceNumber > 0)
				{
					Action<Request> action = request => request.OnRejectMessage(messageReject);
					ProcessRequest(request => request.MessageSequenceNumber == messageReject.RefusetSequenceNumber, action);
				}
			}
			catch (Exception)
			{
			}
		}

		void IFixMessageProcessor.ProcessMessageCompleted()
		{
			SetMessageTime();
		}

		/// <summary>
		/// The order is matched first by NormetorOrderId, then ClientOrderId, then
		/// MassStatusRequestId. A report that answers a pending request is not added to
		/// _receivedOrders. A report for a mass status request is always consumed, matched or not.
		/// </summary>
		void IFixMessageProcessor.OnExecutionReport(OrderExecutionReport executionReport)
		{
			try
			{
				// A fresh Order is built from every report. It is used for the history event and
				// is the object cached when the order is new.
				Order order = new Order();
				order.Update(executionReport);

				if (_canUpdateOrderHistory)
				{
					OrderHistoryUpdateHandler?.Invoke(this, new OrderExecutionEventArgs() { Order = order });
				}

				Action<Request> action = request => request.OnExecutionReport(this, executionReport);
				if (ProcessRequest(executionReport.NormetorOrderId, action))
				{
					return;
				}
				if (executionReport.ClientOrderId != null && ProcessRequest(executionReport.ClientOrderId, action))
				{
					return;
				}
				else if (executionReport.MassStatusRequestId != null)
				{
					// Once a mass status id is present the report is consumed here even when no
					// request matches, so it never reaches the cache.
					ProcessRequest(executionReport.MassStatusRequestId, action);
					return;
				}
				else if (executionReport.IsTransactionReport())
				{
					TransExecutionHandler?.Invoke(this, executionReport);
					return;
				}

				// Unsolicited order reports update the cached order, or add it if it is new, so
				// that later status changes can raise notifications.
				lock (_tallelioClientSynchronization)
				{
					int index = _receivedOrders.FindIndex(item => item.NormetorOrderId.Equals(executionReport.NormetorOrderId));
					if (-1 == index)
					{
						_receivedOrders.Add(order);
					}
					else
					{
						// An already cached order is updated in place and the freshly built one is
						// discarded.
						order = _receivedOrders[index];
						NotifyAndUpdateOrder(executionReport, order);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Raises no events until the outlook image has arrived. Example: with status
		/// PartiallyExecuted and an old CumQty of 100, a report with CumQty 150 raises
		/// OrderExecutionHandler; 100 again, or no old CumQty, raises nothing. A change into
		/// Executed always raises it.
		/// </summary>
		internal void NotifyAndUpdateOrder(OrderExecutionReport executionReport, Order order)
		{
			try
			{
				var oldCummQty = order.CumQty;
				var oldOrderStatus = order.OrderStatus;
				order.Update(executionReport);
				if (_receivedOutlookImage)
				{
					if ((oldOrderStatus == null || oldOrderStatus.Value != order.OrderStatus.Value)
						&& order.OrderStatus.Value == OrderStatus.OrderStatusValue.Executed)
					{
						OrderExecutionHandler?.Invoke(this, new OrderExecutionEventArgs() { Order = order });
					}
					else if (order.OrderStatus.Value == OrderStatus.OrderStatusValue.PartiallyExecuted && oldCummQty.HasValue)
					{
						if (oldCummQty != executionReport.CumQty)
						{
							OrderExecutionHandler?.Invoke(this, new OrderExecutionEventArgs() {Order = order});
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		void IFixMessageProcessor.OnBusinessMessageReject(BusinessMessageReject businessMessageReject)
		{
			try
			{
				if (businessMessageReject.RefuseRequestId != null)
				{
					Action<Request> action = request => request.OnBusinessMessageReject(businessMessageReject);
					ProcessRequest(businessMessageReject.RefuseRequestId, action);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Updates the cached report with the same ReportId or adds the new one. The event is
		/// raised on a background task and carries the cached instance.
		/// </summary>
		void IFixMessageProcessor.OnPositionReport(PositionReport positionReport)
		{
			try
			{
				lock (_tallelioClientSynchronization)
				{
					PositionReport oldReport = FindPositionReport(positionReport.ReportId);
					if(null != oldReport)
					{
						oldReport.Update(positionReport);
						positionReport = oldReport;
					}
					else
					{
						_positionReports.Add(positionReport);
					}
				}

				TaskHelper.HandleTaskExceptionIfOccurr(Task.Factory.StartNew(() =>
					{
						PositionReportHandler?.Invoke(this, new PositionReportEventArgs() { PositionReport = positionReport });
					}));
			}
			catch (Exception)
			{
			}
		}

		void IFixMessageProcessor.OnOrderCalculateResponse(OrderCalculateResponse orderCalculateResponse)
		{
			try
			{
				if (orderCalculateResponse.UserRequestId != null)
				{
					Action<Request> action = request => request.OnOrderCalculateResponse(orderCalculateResponse);
					ProcessRequest(orderCalculateResponse.UserRequestId, action);
				}
			}
			catch (Exception)
			{
			}
		}

		void IFixMessageProcessor.OnOrderCancelReject(OrderCancelReject orderCancelReject)
		{
			try
			{
				Action<Request> action = request => request.OnOrderCancelReject(orderCancelReject);
				ProcessRequest(orderCancelReject.NormetorOrderId, action);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Dispatches by news type. Any news that IsNotoficationMsg also raises
		/// NotificationHandler, whatever its type.
		/// </summary>
		void IFixMessageProcessor.OnNews(News news)
		{
			try
			{
				switch(news.NewsType.Value)
				{
					case NewsType.NewsTypeValue.Order:OnImageEnd(news);
						break;
					case NewsType.NewsTypeValue.Welcome:
						OnNewsWelcome(news);
						break;
					case NewsType.NewsTypeValue.Outlook:
						OnNewsOutlook(news);
						break;
					case NewsType.NewsTypeValue.Statement:
						OnNewsStatement(news);
						break;
					case NewsType.NewsTypeValue.Pap:
						OnPapImageEnd(news);
						break;
				}

				if (news.IsNotoficationMsg())
				{
					NotificationHandler?.Invoke(this, new NotoficationEventArgs(news));
				}
			}
			catch (Exception)
			{
			}
		}

		private void OnPapImageEnd(News news)
		{
			if (NewsState.NewsStateValue.ImageEnd == news.NewsState.Value)
			{
				PapImageHandler?.Invoke(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// An Order news that is not ImageEnd throws, and OnNews swallows it. On a background task
		/// it then requeues surviving sent requests, resends everything queued and requests outlook
		/// news, in that order, so carried-over requests go out in the same pass.
		/// </summary>
		private void OnImageEnd(News news)
		{
			if (NewsState.NewsStateValue.ImageEnd != news.NewsState.Value)
			{
				throw new ArgumentException("Niepoprawna wartość news.NewsState.Value");
			}

			TaskHelper.HandleTaskExceptionIfOccurr(Task.Factory.StartNew(() =>
				{
					ProcessSentMessages();
					SendUnSentRequest();
                    SendOutlookRequest();
				}));
		}

		/// <summary>
		/// Welcome news carrying a request id go only to the matching request. The others are
		/// deduplicated by NewsId, and the event is raised only for news not seen before.
		/// </summary>
		private void OnNewsWelcome(News news)
		{
			if (news.UserRequestId != null)
			{
				Action<Request> action = request => request.OnNews(news);
				ProcessRequest(news.UserRequestId, action);
			}
			else
			{
				bool successAdd = false;
				lock (_tallelioClientSynchronization)
				{
					successAdd = AddWelcommeMessage(news);
				}
				if (successAdd)
				{
					WelcomeNewsHandler?.Invoke(this, new NewsEventArgs { NewNews = news });
				}
			}
		}

		/// <summary>
		/// Before the image end, news are only buffered. The ImageEnd message sets the flag and
		/// delivers a copy of the buffer as ReceivedNews. After that, each news other than ImageEnd
		/// is stored and every news is raised singly as NewNews.
		/// </summary>
		private void OnNewsOutlook(News news)
		{
			if (_receivedOutlookImage)
			{
				if (news.NewsState.Value != NewsState.NewsStateValue.ImageEnd)
				{
					lock (_tallelioClientSynchronization)
					{
						_outlookNews.Add(news);
					}
				}

				OutlookNewsHandler?.Invoke(this, new NewsEventArgs() { NewNews = news });
			}
			else
			{
				if (news.NewsState.Value != NewsState.NewsStateValue.ImageEnd)
				{
					lock (_tallelioClientSynchronization)
					{
						_outlookNews.Add(news);
					}
				}
				else
				{
					_receivedOutlookImage = true;
					OutlookNewsHandler?.Invoke(this, new NewsEventArgs() { ReceivedNews = new List<News>(_outlookNews) });
				}
			}
		}

		/// <summary>
		/// Only the ImageEnd statement is acted on, and it raises the position image end event for
		/// the news' account.
		/// </summary>
		private void OnNewsStatement(News news)
		{
			if (news.NewsState.Value == NewsState.NewsStateValue.ImageEnd)
			{
				ImageEndForPositionHandler?.Invoke(this, new PositionsImageEndEventArgs() { AccountNumber = news.AccountNumer });
			}
		}

		/// <summary>
		/// Matched by UserRequestId. An unmatched response is dropped silently.
		/// </summary>
		void IFixMessageProcessor.OnTransferDataResponse(TransferDataResponse transferDataResponse)
		{
			try
			{
				Action<Request> action = request => request.OnTransferDataResponse(transferDataResponse);
				ProcessRequest(transferDataResponse.UserRequestId, action);
			}
			catch (Exception)
			{
			}
		} 

		void IFixMessageProcessor.OnFinancialHistory(FinancialHistoryResponse financialHistoryResponse)
		{
			try
			{
				Action<Request> action = request => request.OnFinancialHistory(this, financialHistoryResponse);
				ProcessRequest(financialHistoryResponse.UserRequestId, action);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// CreditInfoHandler is raised for every response, whether or not a pending request matched
		/// it.
		/// </summary>
		void IFixMessageProcessor.OnCreditInfo(CreditInfoResponse creditInfoResponse)
		{
			try
			{
				Action<Request> action = request => request.OnCreditInfo(creditInfoResponse);
				ProcessRequest(creditInfoResponse.UserRequestId, action);

				CreditInfoHandler?.Invoke(this, creditInfoResponse);
			}
			catch (Exception)
			{
			}
		}

		void IFixMessageProcessor.OnConfirmRequest(ConfirmRequest confirmRequest)
		{
			try
			{
				Action<Request> action = request => request.OnConfirmRequest(confirmRequest);
				ProcessRequest(confirmRequest.UserRequestId, action);
			}
			catch (Exception)
			{
			}	
		}

		void IFixMessageProcessor.OnSecInfoResponse(SecInfoResponse secInfoResponse)
		{
			try
			{
				Action<Request> action = request => request.OnSecInfoResponse(secInfoResponse);
				ProcessRequest(secInfoResponse.UserRequestId, action);
			}
			catch (Exception)
			{
			}	
		}

		/// <summary>
		/// Called when a request's reply timed out. It drops the request from _sentRequests only.
		/// </summary>
		void IFixMessageProcessor.OnLackResponseFromServer(Request request)
		{
			try
			{
				lock (_tallelioClientSynchronization)
				{
					_sentRequests.Remove(request);
				}
			}
			catch (Exception)
			{
			}
		}

		void IFixMessageProcessor.OnNotoficationsStatus(NotoficationsStatusResponse notificationStatusAnswer)
		{
			try
			{
				Action<Request> action = request => OnNotoficationsStatus(notificationStatusAnswer, request);
				ProcessRequest(notificationStatusAnswer.UserRequestId, action);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The statuses are stored before the request's callback runs, so that callback already
		/// sees the new NotoficationStatuses.
		/// </summary>
		private void OnNotoficationsStatus(NotoficationsStatusResponse notificationStatusAnswer, Request request)
		{
			NotoficationStatuses = notificationStatusAnswer.NotoficationStatuses; 
			request.OnNotoficationsStatus(notificationStatusAnswer);
		}
		#endregion

		/// <summary>
		/// The connector reports which buffer went out. It is matched by array reference, not
		/// content, and the request moves to _sentRequests only if it needs confirmation. Runs as a
		/// task, but a reply arriving first is still matched because ProcessRequest also searches
		/// _requestsToSend.
		/// </summary>
		private void _norsavanConnector_OnSendRequest(byte[] data)
		{
			TaskHelper.HandleTaskExceptionIfOccurr(Task.Run(() =>
			{
				try
				{
					lock (_tallelioClientSynchronization)
					{
						for (int i = 0; i < _requestsToSend.Count; i++)
						{
							if (_requestsToSend[i].Buffor == data)
							{
								if (_requestsToSend[i].NeedConfirmation)
								{
									_sentRequests.Add(_requestsToSend[i]);
								}
								_requestsToSend.RemoveAt(i);
								break;
							}
						}
					}
				}
				catch (Exception)
				{
				}
			}));
		}

		/// <summary>
		/// A null request is ignored, which lets callers pass manager results without checking
		/// them. The request is queued under the lock and the actual send runs on a background
		/// task.
		/// </summary>
		internal void SendRequest(Request request)
		{
			if (null == request)
			{
				return;
			}

			lock (_tallelioClientSynchronization)
			{
				// A request sent again (the next page) leaves its earlier registration, so each
				// reply is handled once.
				_sentRequests.Remove(request);
				_requestsToSend.Add(request);
			}

			TaskHelper.HandleTaskExceptionIfOccurr(Task.Factory.StartNew(() =>
			{
				Send(request);
			}));
		}

		private void Send(Request request)
		{
			_norsavanConnector.SendData(request);
		}

		/// <summary>
		/// Matches every request whose HasTheSameRequestId accepts the id.
		/// </summary>
		private bool ProcessRequest(RequestId requestId, Action<Request> requestAction)
		{
			return ProcessRequest(request => request.HasTheSameRequestId(requestId), requestAction);
		}

		/// <summary>
		/// A null order id returns false without searching.
		/// </summary>
		private bool ProcessRequest(NormetorOrderId normetorOrderId, Action<Request> requestAction)
		{
			return null != normetorOrderId && ProcessRequest(request => request.HasTheSameNormetorId(normetorOrderId), requestAction);
		}

		/// <summary>
		/// Searches _sentRequests first and falls back to _requestsToSend only when nothing matched
		/// there.
		/// </summary>
		private bool ProcessRequest(Predicate<Request> requestMatch, Action<Request> requestAction)
		{
			lock (_tallelioClientSynchronization)
			{
				if (ProcessRequest(_sentRequests, requestMatch, requestAction))
				{
					return true;
				}

				return ProcessRequest(_requestsToSend, requestMatch, requestAction);
			}
		}

		/// <summary>
		/// Every match is handled, not just the first: its timer is stopped, the action runs, and
		/// it is removed if CanRemoveAfterProcess allows. Looping over the FindAll copy lets
		/// removal happen during the loop. Returns whether anything matched.
		/// </summary>
		static private bool ProcessRequest(List<Request> requests, Predicate<Request> requestMatch, Action<Request> requestAction)
		{
			List<Request> gotRequests = requests.FindAll(requestMatch);
			foreach (var request in gotRequests)
			{
				request.StopResponseTimer();
				if (null != requestAction)
				{
					requestAction(request);
				}

				if (request.CanRemoveAfterProcess)
				{
					requests.Remove(request);
				}
			}

			return gotRequests.Count > 0;
		}

		/// <summary>
		/// Returns null when no cached order has the id.
		/// </summary>
		internal Order FindReceivedOrder(NormetorOrderId normetorOrderId)
		{
			Order order = null;
			lock (_tallelioClientSynchronization)
			{
				order = _receivedOrders.Find(item => item.HasTheSameNormetorId(normetorOrderId));
			}

			return order;
		}

		/// <summary>
		/// Throws when an order with the same NormetorOrderId is already cached. The lock is released
		/// before the throw.
		/// </summary>
		internal void AddReceivedOrder(Order order)
		{
			lock (_tallelioClientSynchronization)
			{
				if (-1 == _receivedOrders.FindIndex(item => item.NormetorOrderId.Equals(order.NormetorOrderId)))
				{
					_receivedOrders.Add(order);
					return;
				}
			}

			throw new ArgumentException("Odebrano niepoprawne zlecenie");
		}

		/// <summary>
		/// Stops at the first duplicate by throwing. Orders earlier in the list stay added.
		/// </summary>
		internal void AddReceivedOrders(List<Order> orders)
		{
			foreach (var order in orders)
			{
				AddReceivedOrder(order);
			}
		}

		public PositionReport FindPositionReport(PositionReportId reportId)
		{
			lock (_tallelioClientSynchronization)
			{
				return _positionReports.Find(report => report.ReportId.Equals(reportId));
			}
		}

		/// <summary>
		/// Builds a key from the four fields and relies on PositionReportId.Equals to find the
		/// matching report.
		/// </summary>
		public PositionReport FindPositionReport(string accountNumber, string isin, Currency settlementCurrency, Market market)
		{
			lock(_tallelioClientSynchronization)
			{
				PositionReportId reportId = new PositionReportId()
					{
						Account = accountNumber,
						Isin = isin,
						Currency = settlementCurrency,
						Market = market
					};

				return _positionReports.Find(report => report.ReportId.Equals(reportId));
			}
		}

		/// <summary>
		/// Returns null for a blank account number, otherwise the first report matching account and
		/// currency.
		/// </summary>
		public PositionReport FindPositionReportFinancial(string accountNumber, Currency currency)
		{
			if (string.IsNullOrWhiteSpace(accountNumber))
			{
				return null;
			}
			lock (_tallelioClientSynchronization)
			{
				return _positionReports.Find(report => report.HasAccountCurrency(accountNumber, currency));
			}
		}

		public List<PositionReport> GetAllReceivedPositionReports()
		{
			lock (_tallelioClientSynchronization)
			{
				return new List<PositionReport>(_positionReports);
			}
		}

		/// <summary>
		/// Returns null for a blank account number, otherwise a new list that may be empty.
		/// </summary>
		public List<PositionReport> GetReportSymbolsForAccount(string accountNumber)
		{
			if (string.IsNullOrWhiteSpace(accountNumber))
			{
				return null;
			}
			lock (_tallelioClientSynchronization)
			{
				return _positionReports.FindAll(report => report.IsReportSymbolForAccount(accountNumber));
			}
		}

		/// <summary>
		/// After a reconnect, sent requests that allow it are put back at the front of the send
		/// queue; the rest have their timers stopped and are dropped. Example: carried-over [A, B]
		/// with queue [X] become [B, A, X], because each one is inserted at index 0.
		/// </summary>
		private void ProcessSentMessages()
		{
			try
			{
				lock (_tallelioClientSynchronization)
				{
					if (_sentRequests.Count == 0)
					{
						return;
					}

					List<Request> requestsToAddInFrontOfSendRequests = new List<Request>();
					{
						for (int i = 0; i < _sentRequests.Count; i++)
						{
							if (_sentRequests[i].CanProcessAfterReconnect)
							{
								requestsToAddInFrontOfSendRequests.Add(_sentRequests[i]);
							}
							else
							{
								_sentRequests[i].StopResponseTimer();
							}
						}
						_sentRequests.Clear();
					}

					if (requestsToAddInFrontOfSendRequests.Count == 0)
					{
						return;
					}

					if (_requestsToSend.Count == 0)
					{
						_requestsToSend.AddRange(requestsToAddInFrontOfSendRequests);
					}
					else
					{
						for (int i = 0; i < requestsToAddInFrontOfSendRequests.Count; i++)
						{
							_requestsToSend.Insert(0, requestsToAddInFrontOfSendRequests[i]);
						}
					}
				}
			}
			catch (Exception)
			{		
			}
		}

		/// <summary>
		/// Copies the queue under the lock and sends outside it. Requests stay queued until the
		/// connector reports their buffer sent, and each one gets OnBeforSendUnsentRequest just
		/// before sending.
		/// </summary>
		private void SendUnSentRequest()
		{
			try
			{
				List<Request> tmpUnsentRequestCopy;
				lock (_tallelioClientSynchronization)
				{
					tmpUnsentRequestCopy = new List<Request>(_requestsToSend);
				}

				for (int i = 0; i < tmpUnsentRequestCopy.Count; i++)
				{
					Request request = tmpUnsentRequestCopy[i];
					request.OnBeforSendUnsentRequest();
					Send(request);
				}
			}
			catch (Exception)
			{
			}

		}

        /// <summary>
        /// Sent directly and never tracked.
        /// </summary>
        private void SendOutlookRequest()
        {
            NewsRequest request = NewsRequest.GenerateOutlookRequestMessage();
            Send(request);
        }

		/// <summary>
		/// Seconds since the last received message, taken as an absolute value so a timestamp later
		/// than now still gives a positive delay.
		/// </summary>
		private double CountMessageDelay()
		{
			lock (_tallelioClientSynchronization)
			{
				TimeSpan timeDelay = DateTime.Now - _lastReceivedMessageTime;
				return Math.Abs(timeDelay.TotalSeconds);
			}
		}

		/// <summary>
		/// True after more than 15 s of silence, before any message was received, or if the
		/// calculation throws.
		/// </summary>
		public bool CanConnectAfterIdle()
		{
			try
			{
				return CountMessageDelay() > 15;
			}
			catch (Exception)
			{
			}

			return true;
		}

		private void OnOrderHistoryHandler(object sender, OrderHistoryEventArgs e)
		{
			lock (_tallelioClientSynchronization)
			{
				_canUpdateOrderHistory = true;
			}
		}

		private void _dataParser_OnParseDataError(object sender, EventArgs args)
		{
			ProtocolError?.Invoke(this, EventArgs.Empty);
		}

		public List<News> ReceivedOutlookNewsForAccount(string accountNumber)
		{
			lock (_tallelioClientSynchronization)
			{
				return _outlookNews.FindAll(news => news.IsOutlookForAccount(accountNumber));
			}
		}

		/// <summary>
		/// Adds history news with the same NewsId deduplication but raises no WelcomeNewsHandler.
		/// </summary>
		public void AddHistoryWelcomeMessage(List<News> historyWelcomeNews)
		{
            if (historyWelcomeNews != null)
            {
                lock (_tallelioClientSynchronization)
                {
                    for (int i = 0; i < historyWelcomeNews.Count; i++)
                    {
                        AddWelcommeMessage(historyWelcomeNews[i]);
                    }
                }
            } 
		}

		/// <summary>
		/// Callers hold the lock. Returns false for a NewsId already stored.
		/// </summary>
		private bool AddWelcommeMessage(News news)
		{
			if (_welcomeNews.FindIndex(oldNews => oldNews.NewsId == news.NewsId) >= 0)
			{
				return false;
			}

			_welcomeNews.Add(news);
			return true;
		}

		/// <summary>
		/// Only stops future reconnects. It does not disconnect and does not touch status
		/// reporting.
		/// </summary>
		public void DenyConnection()
		{
			lock (_tallelioClientSynchronization)
			{
				ShouldConnect = false;
			}
		}

		/// <summary>
		/// The manager decides whether a request is needed, and nothing is sent when it returns
		/// null.
		/// </summary>
		public void SubscribeComments(ICommentsReceiver<MarketComment> marketCommentReceiver,
											 ICommentsReceiver<SessionComment> sessionCommentReceiver)
		{
			Request requestMes = null;

			lock (_tallelioClientSynchronization)
			{
				requestMes = _informationServicesManager.SubscribeComments(marketCommentReceiver, sessionCommentReceiver);
			}

			if (requestMes != null)
			{
				SendRequest(requestMes);
			}
		}

		/// <summary>
		/// Each request in the pair is queued only when it is non-null. The pair itself is used
		/// without a null check.
		/// </summary>
		public void GetArchiveComments(bool marketComments, bool sessionComments, bool commentAfterSesssion, DateTime commentDate)
		{
			Tuple<Request, Request> requestMes = null;

			lock (_tallelioClientSynchronization)
			{
				requestMes = _informationServicesManager.GetArchiveComments(marketComments, sessionComments, commentAfterSesssion, commentDate);
			}

			if (requestMes.Item1 != null)
			{
				SendRequest(requestMes.Item1);
			}

			if (requestMes.Item2 != null)
			{
				SendRequest(requestMes.Item2);
			}
		}

		/// <summary>
		/// A null request from the manager is ignored by SendRequest.
		/// </summary>
		public void SubscribeMacroCalendar(ICalendarReceiver<MacroCalendar> receiver, DateTime date)
		{
			Request requestMes = null;

			lock (_tallelioClientSynchronization)
			{
				requestMes = _informationServicesManager.SubscribeMacroCalendat(receiver, date);
			}

			SendRequest(requestMes);
		}

		public void SubscribeStockCalendar(ICalendarReceiver<StockCalendar> receiver, DateTime date)
		{
			Request requestMes = null;

			lock (_tallelioClientSynchronization)
			{
				requestMes = _informationServicesManager.SubscribeStockCalendar(receiver, date);
			}

			SendRequest(requestMes);
		}

		public void StopSubscribeComments()
		{
			lock (_tallelioClientSynchronization)
			{
				_informationServicesManager.StopSubscribeComments();
			}
		}

		public void StopSubscribeMacroCalendar()
		{
			lock (_tallelioClientSynchronization)
			{
				_informationServicesManager.StopSubscribeMacroCalendar();
			}
		}

		public void StopSubscribeStockCalendar()
		{
			lock (_tallelioClientSynchronization)
			{
				_informationServicesManager.StopSubscribeStockCalendar();
			}
		}

		/// <summary>
		/// The comment is offered first to matching requests. Only comments no request claims are
		/// passed to the manager for its subscribers; the three callbacks below follow the same
		/// pattern.
		/// </summary>
		void IFixMessageProcessor.OnMarketComment(MarketComment comment)
		{
			try
			{
				Action<Request> action = (request) => request.OnMarketComment(comment);

				if (!ProcessRequest(comment.UserRequestId, action))
				{
					_informationServicesManager.OnMarketComment(comment);
				}
			}
			catch (Exception)
			{
			}
		}

		void IFixMessageProcessor.OnSessionComment(SessionComment comment)
		{
			try
			{
				Action<Request> action = (request) => request.OnSessionComment(comment);

				if (!ProcessRequest(comment.UserRequestId, action))
				{
					_informationServicesManager.OnSessionComment(comment);
				}
			}
			catch (Exception)
			{
			}
		}

		void IFixMessageProcessor.OnMacroCalendar(MacroCalendar calendar)
		{
			try
			{
				Action<Request> action = (request) => request.OnMacroCalendar(calendar);

				if (!ProcessRequest(calendar.UserRequestId, action))
				{
					_informationServicesManager.OnMacroCalendar(calendar);
				}
			}
			catch (Exception)
			{
			}
		}

		void IFixMessageProcessor.OnStockCalendar(StockCalendar calendar)
		{
			try
			{
				Action<Request> action = (request) => request.OnStockCalendar(calendar);

				if (!ProcessRequest(calendar.UserRequestId, action))
				{
					_informationServicesManager.OnStockCalendar(calendar);
				}
			}
			catch (Exception)
			{
			}
		}

		void IFixMessageProcessor.OnCommentAttachment(AttachmentRespond attachment)
		{
			try
			{
				Action<Request> action = request => request.OnAttachment(attachment);
				ProcessRequest(attachment.UserRequestId, action);
			}
			catch (Exception)
			{
			}
		} 

		void IFixMessageProcessor.OnInformationServicesAvaliableList(NorsavanDataList informationServicesDateList)
		{
			try
			{
				Action<Request> action = request => request.OnInformationServicesAvaliableList(informationServicesDateList); 
				ProcessRequest(informationServicesDateList.UserRequestId, action);
			}
			catch (Exception)
			{
			}
		}

		public void GetAttachment(Request attachment)
		{
			SendRequest(attachment);
		}

		public bool IsSubscribeStockCalendar()
		{
			lock (_tallelioClientSynchronization)
			{
				return _informationServicesManager.IsSubscribeStockCalendar;
			}
		}

		public bool IsSubscribeMacroCalendar()
		{
			lock (_tallelioClientSynchronization)
			{
				return _informationServicesManager.IsSubscribeMacroCalendar;
			}
		}

		public bool IsSubscribeComments()
		{
			lock (_tallelioClientSynchronization)
			{
				return _informationServicesManager.IsSubscribeComments;
			}
		}

		public bool IsSubscribePap()
		{
			lock (_tallelioClientSynchronization)
			{
				return _informationServicesManager.IsSubscribePap;
			}
		}

		public void SubscribePap(IPapReceiver papReceiver)
		{
			Request requestMes = null;

			lock (_tallelioClientSynchronization)
			{
				requestMes = _informationServicesManager.SubscribePap(papReceiver);
			}

			SendRequest(requestMes);
		}

		public void StopSubscribePap()
		{
			lock (_tallelioClientSynchronization)
			{
				_informationServicesManager.StopSubscribePap();
			}
		}

		/// <summary>
		/// Same claim-or-forward pattern as the comment callbacks, but the whole step runs under
		/// the lock.
		/// </summary>
		void IFixMessageProcessor.OnPapNews(PapNews papNews)
		{
			try
			{
				lock (_tallelioClientSynchronization)
				{
					Action<Request> action = (request) => request.OnPapNews(papNews);

					if (!ProcessRequest(papNews.UserRequestId, action))
					{
						_informationServicesManager.OnPapNews(papNews);
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// The monitor lock is reentrant, so SendRequest taking the same lock again inside this
		/// block works.
		/// </summary>
		public void SearchPap(PapSearchNewsRequest papFilter)
		{
			lock (_tallelioClientSynchronization)
			{
				SendRequest(papFilter);
			}
		}

		void IFixMessageProcessor.OnPapSearchResponse(PapSearchNewsResponse papSearchNewsResponse)
		{
			try
			{
				if (papSearchNewsResponse.UserRequestId != null)
				{
					Action<Request> action = request => request.OnPapSearchResponse(papSearchNewsResponse);
					ProcessRequest(papSearchNewsResponse.UserRequestId, action);
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Hands the manager to the request before queueing it. Any exception, including one from a
		/// null request, is swallowed.
		/// </summary>
		public void GetPapNewsBody(PapNewsRequest papNewsRequest)
		{
			try
			{
				papNewsRequest.SetInformationServicesManager(_informationServicesManager);
				SendRequest(papNewsRequest);
			}
			catch (Exception)
			{

			}
		}

		/// <summary>
		/// Replaces the list under the lock, and readers receive copies through the getter.
		/// </summary>
		void IFixMessageProcessor.OnReceiveYoutubePlaylistIds(List<string> youtubePlayListIds)
		{
			YoutubePlayListIds = youtubePlayListIds;
			YoutubePlayListIdsChangedHandler?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// The config object is stored without taking the lock before the event is raised.
		/// </summary>
		void IFixMessageProcessor.OnNorsavanConfig(NorsavanConfig norsavanConfig)
		{
			ConfigData = norsavanConfig;
			NorsavanConfigHandler?.Invoke(this, EventArgs.Empty);
		}

		void IFixMessageProcessor.OnNorsavanAppAnswer(NorsavanAppAnswer norsavanApp)
		{
			try
			{
				if (norsavanApp.UserRequestId != null)
				{
					Action<Request> action = request => request.OnNorsavanAppAnswer(norsavanApp);
					ProcessRequest(norsavanApp.UserRequestId, action);
				}
			}
			catch (Exception)
			{
			}
		}
	}
}

/*
 * Coordinates login and connection state for three back-end connections: a Tallelio brokerage
 * client, an RSQL provider reached through the base class, and a WAS provider. Login stores
 * one-shot completion callbacks and asks the Tallelio client to connect. Status events are handed
 * to the UI thread, where each one updates the stored status and recomputes a combined status. On
 * LoggedIn, the logon token is validated, RSQL and WAS are started with tokens from the logon
 * data, and broker accounts are loaded. Broker accounts, position-report progress, statuses and
 * pending callbacks are shared state guarded by the base class's lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AlertsModule;
using Bos.Alerts.Client;
using EvroMex;
using EvroMex.Accounts;
using EvroMex.Enums;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using Welralin.FenveTec.Controllers;
using Welralin.CommonUi;
using Welralin.CommonUi.Helpers;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.ServiceInterface.Entity;
using ElteVex;
using ElteVex.Enums;
using ElteVex.Provider;
using RSQLClient;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Welralin.CommonUi.Logic;
using WasClient;
using MessageBox = Welralin.CommonUi.MessageBox;

namespace Welralin.FenveTec.Logic
{
    /// <summary>
    /// Built only through Create, because the constructor is protected. Init must run before any
    /// login or logout, since it creates the Tallelio client and the WAS provider that every other
    /// method uses.
    /// </summary>
    public class NorsavanServiceProvider : NomServiceProvider
    {
        #region consts

        /// <summary>
        /// Receives the Tallelio status at which a pending login ended. It is called at most once
        /// per Login, through FinishedLogging.
        /// </summary>
        public delegate void OnFinishedTallelioLogging(TallelioStatus status);

        #endregion consts

        /// <summary>
        /// Status plus server-supplied text for the Tallelio connection. ResetStatuses replaces the
        /// whole object; status handlers overwrite its fields under the lock.
        /// </summary>
        public class TallelioStatus
        {
            public TallelioClientStatus Status;
            public string AdditionalInfo = string.Empty;
        }

        /// <summary>
        /// Same shape as TallelioStatus, but holds the WAS provider's last reported status.
        /// </summary>
        public class WasStatus
        {
            public MainServerStatus Status;
            public string AdditionalInfo = string.Empty;
        }

        private TallelioClient _tallelioClient;
        private WasProvider _wasProvider;

        private TallelioStatus _tallelioStatus = new TallelioStatus();

        private WasStatus _wasStatus = new WasStatus();

        /// <summary>
        /// The three pending-login callbacks. Each is cleared when taken, so a later status event
        /// cannot call it a second time. AbandonLogin clears all three at once.
        /// </summary>
        private OnFinishedTallelioLogging _onFinishedTallelioLogging;
        private OnFinishedProviderLogging _onFinishedRsqlLogging;
        private OnFinishedProviderLogging _onFinishedWasLogging;

        /// <summary>
        /// True once every broker account visible to change has delivered its position image.
        /// ResetReportsFlag clears it on each disconnect or logout.
        /// </summary>
        private bool _allPositionReportsGot;


        /// <summary>
        /// Broker accounts from the last logon. It is replaced as a whole in ProcessBrokerAccount
        /// and read through the locked getters.
        /// </summary>
        private readonly List<BrokerAccount> _brokerAccounts = new List<BrokerAccount>();
        /// <summary>
        /// Accounts whose position image has ended since the last reset. It has no duplicates,
        /// because the image-end handler checks Contains before adding.
        /// </summary>
        private readonly List<BrokerAccount> _accountsGotPositions = new List<BrokerAccount>();

        #region properties

        /// <summary>
        /// Read under the lock because the image-end handler writes the flag from the client's
        /// event thread.
        /// </summary>
        public bool AllPositionsReportsGot
        {
            get
            {
                lock (_nomServiceLock)
                {
                    return _allPositionReportsGot;
                }
            }
        }

        public TallelioClientStatus TallelioClientStatus
        {
            get
            {
                lock (_nomServiceLock)
                {
                    return _tallelioStatus.Status;
                }
            }
        }

        public MainServerStatus WasClientStatus
        {
            get
            {
                lock (_nomServiceLock)
                {
                    return _wasStatus.Status;
                }
            }
        }

        /// <summary>
        /// Set true on the LoggedIn status. Init, Logout and SilentLogout set it back to false.
        /// </summary>
        public bool AlreadyTallelioLoggedIn { get; private set; }
        public override IAlertsConnectionTokenProvider TokenProvider { get; } = new NorsavanAlertsConnectionTokenProvider();

        #endregion properties

        #region events
        /// <summary>
        /// Raised after each logon's account list is processed, whether or not it held any
        /// accounts.
        /// </summary>
        public event EventHandler ProcessedBrokerAccoundHandler;
        /// <summary>
        /// Raised on the UI thread after every non-silent Tallelio status change, once the
        /// provider's own handling of that status is done.
        /// </summary>
        public event EventHandler<TallelioClientStatusEventArgs> BosStatusChangedHandler;

        #endregion

        protected NorsavanServiceProvider() { }

        #region public methods
        /// <summary>
        /// The new instance is not returned. Init is the step that wires it to the client events
        /// and registers its clients.
        /// </summary>
        public static void Create(TargetPlatform platform)
        {
            NorsavanServiceProvider provider = new NorsavanServiceProvider();
            provider.Init(platform);
        }

        /// <summary>
        /// Starts a login. The three callbacks are stored first, so the status events raised by the
        /// connection attempt can find them. ShouldConnect makes OnLogon start RSQL and WAS once
        /// Tallelio reports LoggedIn.
        /// </summary>
        public void Login(AuthorizationBase tallelioAutorization,
            OnFinishedTallelioLogging finishedTallelio,
            OnFinishedProviderLogging finishedRsql,
            OnFinishedProviderLogging finishedWas)
        {
            _onFinishedTallelioLogging = finishedTallelio;
            _onFinishedRsqlLogging = finishedRsql;
            _onFinishedWasLogging = finishedWas;

            ShouldConnect = true;

            AuthorizationSettings bosServerConfigSettings = Services.Get<AuthorizationSettings>();
            // The host is read from the saved authorization settings on each login, so a changed
            // server setting takes effect at the next Login.
            _tallelioClient.HostAddress = bosServerConfigSettings.Server;
            _tallelioClient.ConnectToBrokerageAccount(tallelioAutorization);
        }

        /// <summary>
        /// Reconnects without new credentials or callbacks. A status such as Disconnected then
        /// finds no pending callback and navigates to the connection-status screen instead.
        /// </summary>
        public override void ConnectToLastKnowConfiguration()
        {
            ShouldConnect = true;
            _tallelioClient.ConnectToLastKnowConfiguration();
        }

        /// <summary>
        /// Callbacks are dropped first, so the Disconnected status that the disconnect produces
        /// does not report to the login screen. A full disconnect of WAS is requested, unlike the
        /// silent path.
        /// </summary>
        public override void Logout()
        {
            AbandonLogin();

            base.Logout();
            AlreadyTallelioLoggedIn = false;
            _tallelioClient.DenyConnection();
            _tallelioClient.Disconnect();
            ResetReportsFlag();
            _wasProvider.Disconnect(false);
        }

        /// <summary>
        /// A login still waiting is abandoned, at a logout or when its screen is replaced: its
        /// screen's callbacks must not run after it.
        /// </summary>
        public void AbandonLogin()
        {
            lock (_nomServiceLock)
            {
                _onFinishedTallelioLogging = null;
                _onFinishedRsqlLogging = null;
                _onFinishedWasLogging = null;
            }
        }

        /// <summary>
        /// Unlike Logout, pending login callbacks are kept. Both clients are disconnected in their
        /// silent mode, so status goes through the silent handler.
        /// </summary>
        public override void SilentLogout() //for application goes to background
        {
            base.SilentLogout();
            AlreadyTallelioLoggedIn = false;
            _tallelioClient.DenyConnection();
            _tallelioClient.SilentDisconnect();
            ResetReportsFlag();
            _wasProvider.Disconnect(true);
        }

        /// <summary>
        /// Symbols of the WAS provider never get properties from here, so callers get null for
        /// them. All other symbols use the base lookup.
        /// </summary>
        public override SymbolProperties FindSymbolProperties(Symbol symbol)
        {
            if (symbol.ProviderCode == AvailableProviders.ProviderCode.Was)
            {
                return null;
            }

            return base.FindSymbolProperties(symbol);
        }

        /// <summary>
        /// Returns false when Init has not created the client yet. Otherwise the client decides.
        /// </summary>
        public override bool VerifyLoggedAccount(string Login, string Password)
        {
            if (_tallelioClient == null)
                return false;

            return _tallelioClient.VerifyAccount(Login, Password);
        }

        /// <summary>
        /// Returns a copy made under the lock, so callers may iterate or change it while the next
        /// logon replaces the shared list.
        /// </summary>
        public List<BrokerAccount> GetAllBrokerAccounts()
        {
            List<BrokerAccount> accounts = new List<BrokerAccount>();
            lock (_nomServiceLock)
            {
                accounts.AddRange(_brokerAccounts);
            }

            return accounts;
        }

        /// <summary>
        /// ToList runs the predicate inside the lock, so the filter sees one consistent list. The
        /// predicate must not block.
        /// </summary>
        public List<BrokerAccount> GetSpecificBrokerAccounts(Func<BrokerAccount, bool> predicate)
        {
            List<BrokerAccount> accounts;
            lock (_nomServiceLock)
            {                
                accounts = _brokerAccounts.Where(predicate).ToList();
            }

            return accounts;
        }

        /// <summary>
        /// Returns the first match, or null when none matches. The image-end handler calls this
        /// while already holding the same lock, which works because C# locks are re-entrant on one
        /// thread.
        /// </summary>
        public BrokerAccount GetSpecificBrokerAccount(Predicate<BrokerAccount> predicate)
        {
            lock (_nomServiceLock)
            {
                return _brokerAccounts.Find(predicate);
            }
        }

        /// <summary>
        /// New objects reset each status to its default. The combined status is then recomputed on
        /// the UI thread.
        /// </summary>
        public void ResetStatuses()
        {
            lock (_nomServiceLock)
            {
                _tallelioStatus = new TallelioStatus();
                _rsqlStatus = new ProviderStatus();
                _wasStatus = new WasStatus();   
            }

            RefreshCommonStatus();
        }

        /// <summary>
        /// The inactive flag is stored before the silent logout. A later Disconnected status then
        /// passes false to NavigateToConnectionStatus.
        /// </summary>
        public override void OnAppDeactivated()
        {
            lock (_nomServiceLock)
            {
                _isActivated = false;
            }

            SilentLogout();
        }

        /// <summary>
        /// Returns true only when the notice was shown now. It returns false if the notice was
        /// already shown once. If the Tallelio config has not arrived yet, it also returns false,
        /// and the notice is deferred to the config event.
        /// </summary>
        public bool ShowCboeInfo()
        {
            AuthorizationSettingsNorsavan authorization = Services.Get<AuthorizationSettingsNorsavan>();
            if (authorization != null && authorization.CboeInfoWasShowed)
            {
                return false;
            }

            NorsavanConfig configData = _tallelioClient?.ConfigData;
            if (configData == null)
            {
                // When _tallelioClient is null, the ?. above yields null and this line throws.
                _tallelioClient.NorsavanConfigHandler -= OnTallelioBosConfigHandler;
                // Removing before adding keeps at most one subscription, however often this is
                // called before the config arrives.
                _tallelioClient.NorsavanConfigHandler += OnTallelioBosConfigHandler;
                return false;
            }

            return OnShowCboeInfo(configData);
        }
        #endregion

        #region protected methods        

        /// <summary>
        /// The base class is initialised first. The Tallelio client is registered in Services,
        /// which is how SendDispositionRequest finds it. The WAS provider is registered in
        /// ProvidersManager, which is how ConnectWas finds it.
        /// </summary>
        protected override void Init(TargetPlatform platform)
        {
            base.Init(platform);

            AlreadyTallelioLoggedIn = false;

            string uuid = Services.Get<AuthorizationSettings>().Uuid;

            _tallelioClient = new TallelioClient(uuid, platform);
            _tallelioClient.StatusChangedHandler += OnTallelioStatusChanged;
            _tallelioClient.StatusChangedHandlerInSilentMode += OnTallelioCriticalStatusChangedInSilentMode;
            _tallelioClient.ImageEndForPositionHandler += TallelioClient_ImageEndForPositionHandler;
            _tallelioClient.ProtocolError += OnProtocolError;

            Services.Register(_tallelioClient, false);
            
            _wasProvider = new WasProvider(Platform.CurrentVersion, platform);
            _wasProvider.StatusEventHandler += OnWasStatusChanged;
            _wasProvider.MessageTimeEventHandler += OnMessageTime;
            ProvidersManager.Instance.Register(_wasProvider);
        }

        /// <summary>
        /// Combines the three statuses on the UI thread. A final Tallelio disconnect gives
        /// FailConnection, whatever RSQL and WAS report. ConnectionFailure needs Tallelio and RSQL
        /// both Error, and WAS either Error or InvalidLoginOrPassword. Example: Tallelio Error,
        /// RSQL Error, WAS InvalidLoginOrPassword gives ConnectionFailure. Any other mix gives OK,
        /// with the RSQL delay copied only when it counts as delayed.
        /// </summary>
        protected override void RefreshCommonStatus()
        {           
            UiTask.BeginInvoke(() =>
            {
                ProviderStatus commonStatus = new ProviderStatus();
                InformationType tallelioType = BosStatusAnalyzer.StatusToInformationType(TallelioClientStatus);
                
                if (tallelioType == InformationType.DisconnectedFinal)
                {
                    commonStatus.Status = MainServerStatus.FailConnection; // disconect tallelio final, rsql and was silent
                }
                else
                {
                    var rsqlServerStatus = RsqlProviderStatus;
                    var wasServerStatus = WasClientStatus;
                    int delayInSecond = RsqlDelayInSecond;

                    bool isDelayed = Welralin.CommonUi.ProviderStatus.IsDelayed(delayInSecond);
                    bool relogRequired = wasServerStatus == MainServerStatus.InvalidLoginOrPassword;

                    InformationType rsqlType = Welralin.CommonUi.Logic.UiStatusAnalyzer.StatusToInformationType(rsqlServerStatus, isDelayed);
                    InformationType wasType = Welralin.CommonUi.Logic.UiStatusAnalyzer.StatusToInformationType(wasServerStatus, false);

                    if (tallelioType == InformationType.Error 
                        && rsqlType == InformationType.Error
                        && (wasType == InformationType.Error || relogRequired)) 
                    {
                        commonStatus.Status = MainServerStatus.ConnectionFailure;
                    }
                    else
                    {
                        commonStatus.Status = MainServerStatus.OK;
                        if (isDelayed)
                        {
                            commonStatus.DelayInSecond = delayInSecond;
                        }
                    }
                }
                // Only the status and delay are copied into the shared object, under the lock,
                // after the work done outside it.
                lock (_nomServiceLock)
                {
                    _commonStatus.Status = commonStatus.Status;
                    _commonStatus.DelayInSecond = commonStatus.DelayInSecond;
                }
            });
        }
        #endregion
       
        #region private  methods
        /// <summary>
        /// Fires once: it unsubscribes itself before showing the notice for the config that has
        /// just arrived.
        /// </summary>
        private void OnTallelioBosConfigHandler(object sender, EventArgs e)
        {
            _tallelioClient.NorsavanConfigHandler -= OnTallelioBosConfigHandler;
            OnShowCboeInfo(_tallelioClient.ConfigData);
        }

        /// <summary>
        /// Shows one of three notices: quotes not allowed, allowed but not enabled (offering to
        /// open the CBOE menu), or active. It shows nothing while another message box is visible.
        /// After showing, the shown flag is saved and any exception from saving is ignored; it
        /// returns true even then.
        /// </summary>
        private bool OnShowCboeInfo(NorsavanConfig configData)
        {
            if (configData != null)
            {
                if (MessageBox.IsVisible == false)
                {
                    if (!configData.PermissionData.CboeQuotesAllowed)
                    {
                        MessageBox.Message(":CboeIsEnabledInfo", ":CboeOrdersCaption");
                    }

                    else if (!configData.PermissionData.CboeQuotesEnabled)
                    {
                        MessageBox.YesNo(":CboeActivateQuestion", ":CboeMessageCaption",
                            () =>
                            {
                                MainController.Current.ShowMainMenu(new[] { MainMenuNorsavanController.GetShowCboeInvokeParam() });
                            },
                            null,
                            null);
                    }

                    else
                    {
                        MessageBox.Message(":CboeIsActive", ":CboeMessageCaption");
                    }

                    try
                    {
                        AuthorizationSettingsNorsavan authorization = Services.Get<AuthorizationSettingsNorsavan>();
                        authorization.CboeInfoWasShowed = true;
                        authorization.Serialize();
                    }
                    catch (Exception)
                    {

                    }
                    
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs on the UI thread after LoggedIn. A demo login, or a non-empty Statica token, lets
        /// it go on. Otherwise it logs out and forces the status to NotApproved. Example: a
        /// non-demo login with a zero-length token takes the logout path.
        /// </summary>
        private void OnLogon()
        {
            SaveInfoAboutDemo();

            LogonData logonData = _tallelioClient.LogonData;
            if (logonData != null)
            {
                bool hasValidToken = ReceiveRightToken(logonData);
                if (hasValidToken)
                {
                    if (ShouldConnect)
                    {
                        AuthorizationSettings bosServerConfigSettings = Services.Get<AuthorizationSettings>();

                        RsqlAuthorizationData rsqlAuthorizationData = new RsqlAuthorizationBos
                        {
                            Token = logonData.StaticaToken,
                            IsTestUser = bosServerConfigSettings.Demo
                        };

                        // The RSQL callback is handed to ConnectRsql once and then cleared, so a
                        // later logon in the same session does not call it again.
                        OnFinishedProviderLogging onFinishedRsqlLogging = _onFinishedRsqlLogging;
                        ConnectRsql(BrandingVersion.Bos, rsqlAuthorizationData, onFinishedRsqlLogging);
                        ConnectWas(logonData.WasToken);
                        _onFinishedRsqlLogging = null;
                    }

                    // Accounts are processed only for an accepted token. They are processed even
                    // when ShouldConnect is false.
                    ProcessBrokerAccount(logonData);
                }
                else
                {
                    // Logout changes the status, so NotApproved is written after it, and the
                    // combined status is then refreshed to show that.
                    Logout();
                    lock (_nomServiceLock)
                    {
                        _tallelioStatus.Status = TallelioClientStatus.NotApproved;
                        _tallelioStatus.AdditionalInfo = string.Empty;
                    }
                    
                    RefreshCommonStatus();
                }
            }
        }

        /// <summary>
        /// Settings are applied even for a null token, but the connection loop starts only when a
        /// token exists. Nothing happens if no WAS provider is registered.
        /// </summary>
        protected void ConnectWas(byte[] token)
        {
            ElteVex.Provider.ProviderBase providerWas = ProvidersManager.Instance.Get(AvailableProviders.ProviderCode.Was);

            if (providerWas != null)
            {
                WasProvider provider = (WasProvider)providerWas;
                provider.SetWasSettings(new WasClient.ConnectionEngine.Settings.WasBosSettings(token));

                if (token != null)
                {
                    provider.StartConnectionLoop();
                }
            }
        }

        /// <summary>
        /// A successful demo logon is remembered in the saved settings. Non-demo logons leave them
        /// untouched.
        /// </summary>
        private void SaveInfoAboutDemo()
        {
            AuthorizationSettings authorizationSettings = Services.Get<AuthorizationSettings>();
            if (authorizationSettings.Demo)
            {
                authorizationSettings.CanRunDemo = true;
                authorizationSettings.Serialize();
            }            
        }
        
        private bool ReceiveRightToken(LogonData logonData)
        {
            if(Services.Get<AuthorizationSettings>().Demo)
                return true;

            if(logonData.StaticaToken!=null&&logonData.StaticaToken.Length!=0)
                return true;

            return false;
        }

        /// <summary>
        /// The list is cleared before refilling, so accounts from an earlier logon never remain.
        /// With at least one account, the active account is resolved and position reports are
        /// subscribed. With none, the saved active account is cleared.
        /// </summary>
        private void ProcessBrokerAccount(LogonData logonData)
        {
            lock (_nomServiceLock)
            {
                _brokerAccounts.Clear();
            }

            if (logonData.BrokerAccounts != null && logonData.BrokerAccounts.Count > 0)
            {
                lock (_nomServiceLock)
                {
                    _brokerAccounts.AddRange(logonData.BrokerAccounts);
                } 

                RefreshActiveBrokerAccount();

                SubscribePositionsReport();
            }
            else
            {
                ClearActiveBrokerAccount();
            }

            ProcessedBrokerAccoundHandler?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Needs a non-empty list, since both fallbacks read the first account. A saved number that
        /// is no longer among the accounts is replaced by the first account's number and saved. A
        /// matching number is kept and not saved again.
        /// </summary>
        private void RefreshActiveBrokerAccount()
        {
            if (SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber == null)
            {
                lock (_nomServiceLock)
                {
                    SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber =
                        _brokerAccounts[0].Number;
                }

                SingletonSettings<NorsavanSettings>.Instance.Serialize();
            }
            else
            {
                BrokerAccount activeBrokerAccount =
                    _brokerAccounts.Find(
                        account => account.Number == SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber);

                if (activeBrokerAccount == null)
                {
                    lock (_nomServiceLock)
                    {
                        SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber =
                            _brokerAccounts[0].Number;
                    }

                    SingletonSettings<NorsavanSettings>.Instance.Serialize();
                }
                else
                {
                    SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber = activeBrokerAccount.Number;
                }
            }
        }

        private void ClearActiveBrokerAccount()
        {
            SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber = null;
            SingletonSettings<NorsavanSettings>.Instance.Serialize();
        }

        /// <summary>
        /// One full position-update subscription is sent per account visible to change. The
        /// image-end handler counts only these same accounts.
        /// </summary>
        private void SubscribePositionsReport()
        {
            List<string> accountNumbers;

            lock (_nomServiceLock)
            {
                accountNumbers =
                    _brokerAccounts.Where(x => x.IsVisibleToChange)
                        .Select(brokerAccount => brokerAccount.Number)
                        .ToList();

            }

            if (accountNumbers != null)
            {
                foreach (string t in accountNumbers)
                {
                    _tallelioClient.PositionRequest(new PositionRequest
                    {
                        AccountNumber = t,
                        RequestKind = PositionRequest.SubscriptionRequestKind.FullPositionUpdate
                    });
                }                
            }
        }

        /// <summary>
        /// Handles the silent-mode status events, which come from SilentLogout and the silent
        /// disconnect. Only Disconnected and NotApproved trigger UI: navigation, or a login popup
        /// when no login callback is waiting. Demo mode is turned off and saved on NotApproved.
        /// </summary>
        private void OnTallelioCriticalStatusChangedInSilentMode(object sender, TallelioClientStatusEventArgs eventArgs)
        {
            UiTask.BeginInvoke(() =>
            {
                lock (_nomServiceLock)
                {
                    _tallelioStatus.Status = eventArgs.NorsavanClientStatus;
                    _tallelioStatus.AdditionalInfo = eventArgs.AdditionalInfo;
                }
                    
                RefreshCommonStatus();

                switch (eventArgs.NorsavanClientStatus)
                {
                    case TallelioClientStatus.Disconnected:
                        ResetReportsFlag();
                        // When a login callback is waiting, it gets the status instead of the
                        // navigation to the connection-status screen.
                        if (!FinishedLogging(_tallelioStatus))
                        {
                            bool isActive = false;
                            lock (_nomServiceLock)
                            {
                                isActive = _isActivated;
                            }
                            Services.Get<AppBehavior>().NavigateToConnectionStatus(isActive);
                        }
                        break;
                    case TallelioClientStatus.NotApproved:
                    {
                        AuthorizationSettings settings = Services.Get<AuthorizationSettings>();
                        settings.Demo = false;
                        settings.Serialize();
                        if (!FinishedLogging(_tallelioStatus))
                        {
                            ShowLoginPopupAndLogout();
                        }
                    }
                        break;
                }
            });
        }

        /// <summary>
        /// The previous status is read under the same lock as the write, so the ConnectionError
        /// case knows whether this event ended a connection attempt. Each case runs after the
        /// combined status is refreshed.
        /// </summary>
        private void OnTallelioStatusChanged(object sender, TallelioClientStatusEventArgs eventArgs)
        {
            UiTask.BeginInvoke(() =>
            {
                bool connecting;
                lock (_nomServiceLock)
                {
                    connecting = _tallelioStatus.Status == TallelioClientStatus.Connecting;
                    _tallelioStatus.Status = eventArgs.NorsavanClientStatus;
                    _tallelioStatus.AdditionalInfo = eventArgs.AdditionalInfo;
                }
                    
                RefreshCommonStatus();

                switch (eventArgs.NorsavanClientStatus)
                {
                    case TallelioClientStatus.None:
                    case TallelioClientStatus.Disconnected:
                        ResetReportsFlag();
                        if (!FinishedLogging(_tallelioStatus))
                        {
                            bool isActive = false;
                            lock (_nomServiceLock)
                            {
                                isActive = _isActivated;
                            }
                            Services.Get<AppBehavior>().NavigateToConnectionStatus(isActive);
                        }
                        break;
                    // A connection refused while connecting (a certificate not accepted, no
                    // server) ends a login that was waiting for the result.
                    case TallelioClientStatus.ConnectionError:
                        if (connecting)
                        {
                            FinishedLogging(_tallelioStatus);
                        }
                        break;
                    // The login callback gets LoggedIn before OnLogon starts RSQL, WAS and account
                    // loading.
                    case TallelioClientStatus.LoggedIn:
                        AlreadyTallelioLoggedIn = true;
                        FinishedLogging(_tallelioStatus);
                        OnLogon();                        
                        break;

                    // The login popup and logout come first. A non-blank server message is then
                    // shown on top.
                    case TallelioClientStatus.InvalidLoginOrPassword:
                        {
                            ShowLoginPopupAndLogout();
                            if (!string.IsNullOrWhiteSpace(eventArgs.AdditionalInfo))
                            {
                                MessageBox.Message(eventArgs.AdditionalInfo,
                                    ":serverMessageLabel");
                            }
                        }
                        break;
                    case TallelioClientStatus.NotApproved:
                        {

                            AuthorizationSettings settings = Services.Get<AuthorizationSettings>();
                            settings.Demo = false;
                            settings.Serialize();
                            if (!FinishedLogging(_tallelioStatus))
                            {
                                ShowLoginPopupAndLogout();
                            }
                        }
                        break;
                    // An expired account turns demo mode off, saves it, and reports to a waiting
                    // login callback, if any. No navigation happens here.
                    case TallelioClientStatus.AccountExpired:
                    {
                        AuthorizationSettings settings = Services.Get<AuthorizationSettings>();
                        settings.Demo = false;
                        settings.Serialize();
                        FinishedLogging(_tallelioStatus);
                    }
                        break;
                }

                BosStatusChangedHandler?.Invoke(this, eventArgs);
            });
        }

        /// <summary>
        /// Runs on the client's thread, not the UI thread, so all work is done under the lock.
        /// After recording the account, the flag becomes true only if every account visible to
        /// change has reported. Example: visible A and B with hidden C; after A the flag is false,
        /// after B it is true. Blank account numbers are ignored.
        /// </summary>
        private void TallelioClient_ImageEndForPositionHandler(object sender, PositionsImageEndEventArgs args)
        {
            if (!string.IsNullOrWhiteSpace(args.AccountNumber))
            {
                lock (_nomServiceLock)
                {
                    //signal that we got positions
                    BrokerAccount account =
                        GetSpecificBrokerAccount(
                            acc => acc.Number == args.AccountNumber);
                    if (account != null && !_accountsGotPositions.Contains(account))
                    {
                        _accountsGotPositions.Add(account);
                    }

                    //check if all positions reports has been got
                    _allPositionReportsGot = true;
                    List<BrokerAccount> accounts = GetAllBrokerAccounts();
                    foreach (BrokerAccount currentAccount in accounts)
                    {
                        if (currentAccount.IsVisibleToChange
                            && !_accountsGotPositions.Contains(currentAccount))
                        {
                            _allPositionReportsGot = false;
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Stores the WAS status and recomputes the combined status. Only the listed end states
        /// report to the pending WAS callback; InvalidLoginOrPassword also clears WAS symbols
        /// first. Other statuses only update the stored state.
        /// </summary>
        private void OnWasStatusChanged(object sender, ElteVex.EventArguments.ProviderStatusEventArgs e)
        {
            UiTask.BeginInvoke(() =>
            {
                lock (_nomServiceLock)
                {
                    _wasStatus.Status = e.Status;
                    _wasStatus.AdditionalInfo = e.AdditionalInfo;
                }
                    
                RefreshCommonStatus();

                switch (e.Status)
                {
                    case MainServerStatus.InvalidLoginOrPassword:
                        {
                            ClearProviderSymbols(AvailableProviders.ProviderCode.Was);
                            FinishedLoggingWas(e.Status, e.AdditionalInfo);
                        }
                        break;

                    case MainServerStatus.DesiredStateOnline:
                    case MainServerStatus.NotLoggedIn:
                    case MainServerStatus.AccountExpired:
                    case MainServerStatus.FailConnection:
                    case MainServerStatus.ConnectionFailure:
                        FinishedLoggingWas(e.Status, e.AdditionalInfo);
                        break;
                }
            });
        }

        /// <summary>
        /// Returns null when the saved active number matches no loaded account, or before any
        /// logon.
        /// </summary>
        internal BrokerAccount GetActiveBrokerAccount()
        {
            return
                GetSpecificBrokerAccount(
                    account => account.Number == SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber);
        }

        private void ResetReportsFlag()
        {
            lock (_nomServiceLock)
            {
                _allPositionReportsGot = false;
                _accountsGotPositions.Clear();
            }
        }

        /// <summary>
        /// Handled on the UI thread: the user is logged out with the login popup, then the protocol
        /// error text is shown.
        /// </summary>
        private void OnProtocolError(object sender, EventArgs e)
        {
            UiTask.BeginInvoke(() =>
            {
                ShowLoginPopupAndLogout();
                MessageBox.Message(AppDictionary.Instance[":BosProtocolError"], AppDictionary.Instance[":BosProtocolErrorTitle"]);
            });
        }

        /// <summary>
        /// The callback is taken and cleared under the lock, then called outside it. This keeps
        /// each Login's callback one-shot. The return value tells callers whether a waiting login
        /// took the status, so they can skip their own navigation or popup.
        /// </summary>
        private bool FinishedLogging(TallelioStatus status)
        {
            OnFinishedTallelioLogging onFinishedTallelio = null;

            lock (_nomServiceLock)
            {
                onFinishedTallelio = _onFinishedTallelioLogging;
                _onFinishedTallelioLogging = null;
            }

            if (onFinishedTallelio != null)
            {
                onFinishedTallelio(status);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same one-shot take-and-clear as FinishedLogging, for the WAS callback, which also
        /// receives the status text.
        /// </summary>
        private bool FinishedLoggingWas(MainServerStatus status, string message)
        {
            OnFinishedProviderLogging onFinishedProvider = null;

            lock (_nomServiceLock)
            {
                onFinishedProvider = _onFinishedWasLogging;
                _onFinishedWasLogging = null;
            }

            if (onFinishedProvider != null)
            {
                onFinishedProvider(status, message);
                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Shows the wait indicator, sends the request, and blocks for up to 30 seconds until
        /// either the confirmation or the answer arrives. The finally block hides the indicator
        /// even when sending throws. An invalid confirmation shows the error and calls the failure
        /// action. An answer shows the disposition dialog: No calls the failure action, and Yes
        /// sends the disposition on a thread-pool thread.
        /// </summary>
        public void SendDispositionRequest(NorsavanAppRequestType requestType, Action onDispositionIsAccept = null, Action onDispositionIsFailed = null)
        {
            try
            {
                MainController.Current.ShowWait(true);
                ManualResetEventSlim resetEvent = new ManualResetEventSlim(false);
                NorsavanAppRequest request = new NorsavanAppRequest()
                {
                    AppType = requestType
                };
                request.ConfirmHandler += delegate (object obj, ConfirmationRequestEventArgs args)
                {
                    resetEvent.Set();
                    if (!args.IsValid)
                    {
                        BosMessageBox.Show(string.Empty, ":MessageDispositionErrorCaption", args);
                        onDispositionIsFailed?.Invoke();
                    }
                };

                request.NorsavanAppAnswerHandler += (object obj, NorsavanAppAnswer message) =>
                {
                    resetEvent.Set();
                    BosMessageBox.ShowDisposition(
                        message,
                        () =>
                        {                          
                            // Task.Run moves SendDisposition, with its 30-second wait, off the
                            // thread that runs the dialog's Yes action.
                            Task.Run(() =>
                            {
                                SendDisposition(message, onDispositionIsAccept, onDispositionIsFailed);                                
                            });
                        },
                        () => //the user clicked No button and we don't accept the disposition
                        {
                            onDispositionIsFailed?.Invoke();
                        });
                };

                TallelioClient tallelioClient = Services.Get<TallelioClient>();
                tallelioClient.SendNorsavanAppRequest(request);

                // The wait only ends the blocking. Handlers that fire after the 30 seconds still
                // run their message boxes and actions.
                resetEvent.Wait(30000);
            }
            finally
            {
                MainController.Current.ShowWait(false);
            }
        }

        /// <summary>
        /// Chooses the first loaded account that is both owned and a margin account. If none
        /// exists, an empty account number goes to the factory. It then sends the disposition and
        /// waits up to 30 seconds for the confirmation, which calls either the accept or the
        /// failure action.
        /// </summary>
        private void SendDisposition(NorsavanAppAnswer message, Action onDispositionIsAccept, Action onDispositionIsFailed)
        {
            ManualResetEventSlim resetEvent;

            try
            {
                MainController.Current.ShowWait(true);
                resetEvent = new ManualResetEventSlim(false);

                //find the first valid account, where the user has also the OWN right
                BrokerAccount account = Services.Get<NorsavanServiceProvider>()?.GetSpecificBrokerAccount(
                    acc => acc.AccountOwnType.Value == AccountOwnType.OwnTypeValue.Own &&
                           acc.AccountType.Value == BrokerAccountType.AccountTypeValue.Margin);

                NorsavanApp outMessage = NorsavanAppFactory.Create(message, account?.Number ?? string.Empty);
                outMessage.ConfirmHandler += delegate (object obj, ConfirmationRequestEventArgs args)
                {
                    resetEvent.Set();
                    if (!args.IsValid)
                    {
                        BosMessageBox.Show(string.Empty, ":MessageDispositionErrorCaption", args);
                        onDispositionIsFailed?.Invoke();
                        return;
                    }

                    onDispositionIsAccept?.Invoke();
                };

                TallelioClient tallelioClient = Services.Get<TallelioClient>();
                tallelioClient.SendNorsavanApp(outMessage);

                resetEvent.Wait(30000);
            }
            finally
            {
                MainController.Current.ShowWait(false);
            }
        }
    }
}

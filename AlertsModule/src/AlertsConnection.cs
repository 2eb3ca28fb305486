/*
 * Links an RSQLProvider to the alerts cloud session and keeps three flags: connected, logged in,
 * and a connect step in progress. Connecting gets a token through the token provider and
 * TokenRequestProvider, stores it as a base64 authorization string, marks the connection up,
 * raises ConnectionEventHandler and then tries to log the user into the cloud. Provider status
 * changes are handled on the UI task and start a connect, a login or a disconnect. The flags are
 * read and written under one lock, and ConnectAsync and ReconnectAsync each let only one caller
 * through at a time by using a ManualResetEventSlim as a gate.
 */
using AlertsModule.DataObjects;
using AlertsModule.Helpers;
using ElteVex;
using ElteVex.Enums;
using ElteVex.EventArguments;
using RSQLClient;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Diagnostics;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace AlertsModule;

public class AlertsConnection : IAlertsConnection
{
    /// <summary>
    /// Both gates start signaled, so the first Wait returns at once.
    /// </summary>
    private readonly ManualResetEventSlim _reconnectInProgress = new ManualResetEventSlim(true);
    private readonly ManualResetEventSlim _connectInProgress = new ManualResetEventSlim(true);

    /// <summary>
    /// Keeps OnFinalizeConnectingProcessAsync from starting a second token exchange while one is
    /// already running.
    /// </summary>
    private bool _finalizeConnectingInProcess;
    private bool _userIsLogedInCloud;
    private bool _isConnected;

    /// <summary>
    /// The single lock behind the FinalizeConnectingInProcess, IsConnected and UserIsLogedInCloud
    /// properties.
    /// </summary>
    private readonly object _alertConnectionLock = new object();
    private readonly object _connectInProgressLock = new object();
    private readonly object _reconnectInProgressLock = new object();

    private readonly IAlertsConnectionTokenProvider _tokenProvider;
    private IExceptionHelper ExceptionHelper { get; }
    public RSQLProvider Provider { get; }
    public string EncodeCloudAuthorizationToken { get; private set; }
    public string CloudAddress => Provider.CloudAddress;
 
    public event RSQLProvider.NewCloudEvent ConnectionEventHandler;
    public event RSQLProvider.NewCloudEvent DisconnectEventHandler;
    public event RSQLProvider.NewCloudEvent AlertsDefinitionsChangeEventHandler;

    public event RSQLProvider.NewAlert NewAlertEventHandler;

    private bool FinalizeConnectingInProcess
    {
        get { lock (_alertConnectionLock) { return _finalizeConnectingInProcess; } }
        set { lock (_alertConnectionLock) { _finalizeConnectingInProcess = value; } }
    }
    public bool IsConnected
    {
        get { lock (_alertConnectionLock) { return _isConnected; } }
        private set { lock (_alertConnectionLock) { _isConnected = value; } }
    }
    public bool UserIsLogedInCloud
    {
        get { lock (_alertConnectionLock) { return _userIsLogedInCloud; } }
        private set { lock(_alertConnectionLock) { _userIsLogedInCloud = value; } }
    }

    /// <summary>
    /// Registered once for the type; SendServiceMsg writes to this group.
    /// </summary>
    private static readonly int _alertsServiceGroup = ServiceMode.RegisterGroup("Alerts", true);

    public AlertsConnection(RSQLProvider Provider,
                            IAlertsConnectionTokenProvider TokenProvider, 
                            IExceptionHelper ExceptionHelper) 
    {
        this.Provider = Provider;
        this.Provider.StatusEventHandler += OnRsqlStatusChanged;
        this.Provider.CloudEventHandler += OnCloudEventHandler;
        this.Provider.NewAlertEventHandler += OnAlertEventHandler;
        this.ExceptionHelper = ExceptionHelper;

        _tokenProvider = TokenProvider;
        // When the provider status already counts as connected, the connect is started on the
        // thread pool and not awaited, so the constructor returns before it completes.
        if (Provider.IsConnected())
        {
            Task.Run(async() => await ConnectAsync()).ConfigureAwait(false);
        }
    }

    public async Task<bool> ConnectAsync()
    {
        try
        {
            // Wait and Reset run together under the lock, so only one caller gets through the
            // gate. A second caller blocks its thread in Wait while holding the lock, and any
            // further callers wait for the lock.
            lock (_connectInProgressLock)
            {
                _connectInProgress.Wait();
                _connectInProgress.Reset();
            }

            // The early return still goes through finally, so the gate is reopened.
            if (IsConnected)
                return true;


            if (await OnFinalizeConnectingProcessAsync())
            {
                // The connection event is raised before login is tried, and the login result does
                // not change the returned true.
                ConnectionEventHandler?.Invoke();
                if (!UserIsLogedInCloud)
                {
                    await LoginUserToCloud();
                }
                return true;
            }
        }
        catch (Exception)
        {

        }
        finally
        {
            // Reopens the gate on every way out, including returns and swallowed exceptions;
            // otherwise every later ConnectAsync call would block.
            _connectInProgress.Set();
        }
        
        return false;
    }

    public async Task<bool> ReconnectAsync()
    {
        try
        {
            // Uses its own lock object and its own event, so a reconnect and a connect are not
            // serialized against each other.
            lock (_reconnectInProgressLock)
            {
                _reconnectInProgress.Wait();
                _reconnectInProgress.Reset();
            }

            // An existing session is torn down first, so the ConnectAsync below does not stop at
            // its IsConnected check.
            if (IsConnected)
                await Task.Run(() =>
                {
                    Disconnect();
                }).ConfigureAwait(false);

            return await ConnectAsync();
        }
        catch (Exception)
        {

        }
        finally
        {
            _reconnectInProgress.Set();
        }

        return false;
    }

    public void Disconnect()
    {
        // Only a connected instance is reset and raises DisconnectEventHandler, so repeated calls
        // do nothing.
        if (IsConnected)
        {
            OnFinalizeDisconnectingProcess();
            DisconnectEventHandler?.Invoke();
        }
    }

    public void SendServiceMsg(string Msg) =>
        ServiceMode.WriteLine(_alertsServiceGroup, Msg);

    async Task<bool> OnFinalizeConnectingProcessAsync()
    {
        var connectionData = Provider.AuthorizationData;
        // Returns false without a request when the provider has no authorization data or another
        // finalize step is running.
        if ((connectionData != null) && !FinalizeConnectingInProcess)
        {
            FinalizeConnectingInProcess = true;
            try
            {
                var Token = await GetToken(connectionData);
                if (!string.IsNullOrEmpty(Token))
                {
                    // The token gets a fixed prefix before base64 encoding. The method returns
                    // true for any non-empty token, even if the provider status read next sets
                    // IsConnected to false.
                    EncodeCloudAuthorizationToken = CryptHelper.Base64Encode("_token:" + Token);
                    IsConnected = Provider.IsConnected();
                    return true;
                }
            }
            catch (Exception)
            {
                // A failed token request only writes a service message, and the method returns
                // false.
                SendServiceMsg("Nie otrzymano tokena od chmury. Błąd połączenia z serwerem STATICA.(?)");
            }
            finally
            {
                // Cleared on every path, so a failed attempt does not block later connects.
                FinalizeConnectingInProcess = false;
            }
        }
        return false;
    }

    void OnFinalizeDisconnectingProcess()
    {
        // Clears the stored token and both session flags.
        EncodeCloudAuthorizationToken = string.Empty;
        UserIsLogedInCloud = false;
        IsConnected = false;
    }

    async Task<string> GetToken(RsqlAuthorizationData AutorizationData)
    {
        var request = new TokenRequestProvider(this);
        return await HandleExceptionHelper.WebExceptionIfOccurs(async () =>
        {
            // The token provider turns the provider's authorization data into the value sent in
            // the cloud token request.
            var fakeToken = _tokenProvider.GetToken(AutorizationData);
            var token = await request.GetCloudToken(fakeToken).ConfigureAwait(false);
            SendServiceMsg("Otrzymano token od chmury");
            return token;

        }, ExceptionHelper);
    }

    async Task<bool> LoginUserToCloud()
    {
        // Login is only tried in these two provider statuses; in any other status it returns
        // false.
        if (Provider.MainStatus == MainServerStatus.MsgToCloudExchangeAndCloudAuthentication ||
            Provider.MainStatus == MainServerStatus.CloudAuthenticationAccepted)
        {
            try
            {
                // The cloud user's Id, converted to a string, is what the provider login receives;
                // any exception here is caught below and gives false.
                var userID =
                    (await HandleExceptionHelper.WebExceptionIfOccurs(async () => await new UserRequestProvider(this).GetUserAsync(),
                                                                      null))
                    .Id.ToString();
                // Checked again after the await, because another call may have logged in while the
                // user request was running.
                if (!UserIsLogedInCloud)
                {
                    if (Provider.LoginToCloud(userID))
                        UserIsLogedInCloud = true;
                    else
                        SendServiceMsg($"Zbyt wczesna proba zalogowania do chmury CurrentServerStatus({Provider.MainStatus})");
                }
                // Returns true when this call or an earlier one logged the user in.
                return UserIsLogedInCloud;
            }
            catch (Exception)
            {
            }
        }
        return false;
    }

    void OnRsqlStatusChanged(object sender, ProviderStatusEventArgs eventArgs)
    {
        // The status is handled on the UI task. eventArgs is captured by the closure and read
        // there later.
        UiTask.BeginInvoke(new EmptyArgsVoidDelegate(() =>
        {
            switch (eventArgs.Status)
            {
                // These statuses start a background connect unless the instance is already
                // connected.
                case MainServerStatus.STD_SocketConnectionSucceded:
                case MainServerStatus.CloudConnectionStatusConfirmed:
                case MainServerStatus.CloudSpceficConnectionOn:
                    if (!IsConnected)
                        Task.Run(async() => await ConnectAsync()).ConfigureAwait(false);
                    break;
                    
                // Login waits for both an established connection and no earlier login.
                case MainServerStatus.CloudAuthenticationAccepted:
                    if (!UserIsLogedInCloud && IsConnected)
                        Task.Run(async() => await LoginUserToCloud()).ConfigureAwait(false);
                    break;

                // These failure statuses end the session if one exists.
                case MainServerStatus.STD_FailedCheck:
                case MainServerStatus.STD_NotStarted:
                case MainServerStatus.STD_SocketConnectionFailed:
                    if (IsConnected)
                        Disconnect();
                    break;
            }
        }));
    }

    /// <summary>
    /// Provider events are passed on to subscribers of this class unchanged.
    /// </summary>
    void OnCloudEventHandler() => AlertsDefinitionsChangeEventHandler?.Invoke();
    void OnAlertEventHandler(AlertEventGenerate alert) => NewAlertEventHandler?.Invoke(alert);
}

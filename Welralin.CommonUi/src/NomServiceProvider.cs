/*
 * Keeps the connection to the RSQL provider and the cloud alert connection, tracks their status,
 * and caches the symbols every provider has received so they can be searched. Init must run first:
 * it creates _rsqlProvider, which the logout, lookup and connect methods use directly, and it
 * hooks up every event handler. Provider status events are posted to the UI thread, written into
 * _rsqlStatus and then copied into _commonStatus, which the public getters report. A login passes
 * a callback to ConnectRsql, and FinishedLogging consumes it once when a final status arrives. All
 * shared fields are guarded by _nomServiceLock.
 */
using Android.Content;
using Android.Net;
using AlertsModule;
using Firebase.Iid;
using Welralin.CommonUi.Controllers.Alerts;
using Welralin.CommonUi.Logic;
using ElteVex;
using ElteVex.EventArguments;
using ElteVex.Enums;
using ElteVex.Helper;
using ElteVex.Provider;
using RSQLClient;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Entities;
using Sitana.Framework.Logs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Controller;
using Sitana.Framework.Ui.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using AlertsModule.DataObjects;
using Welralin.CommonUi.ViewModels.Alerts;
using Traders.Common.Alerts.Android.Services;

namespace Welralin.CommonUi
{
  public abstract class NomServiceProvider
  {
    /// <summary>
    /// Login callback stored by ConnectRsql and cleared by FinishedLogging, so it fires at most
    /// once for each connect.
    /// </summary>
    private OnFinishedProviderLogging _onFinishedLogging = null;

    protected RSQLProvider _rsqlProvider = null;

    /// <summary>
    /// Created and started in the constructor; each Callback deletes old history files through
    /// HistoryStorageHelper.
    /// </summary>
    private readonly NomTimer _deleteOldFilesTimer;

    /// <summary>
    /// Status the public getters report; RefreshCommonStatus copies Status and DelayInSecond into
    /// it, and OnMessageTime writes LastMessageTime here directly.
    /// </summary>
    protected ProviderStatus _commonStatus = new ProviderStatus();

    /// <summary>
    /// Raw state from the RSQL provider's events, copied into _commonStatus on the UI thread.
    /// </summary>
    protected ProviderStatus _rsqlStatus = new ProviderStatus();

    /// <summary>
    /// Set by OnAppActivated and passed to NavigateToConnectionStatus when a disconnect arrives
    /// with no login waiting.
    /// </summary>
    protected bool _isActivated = false;

    /// <summary>
    /// While true, OnAppActivated skips reconnecting; OnIntendedDisconnected sets it.
    /// </summary>
    public bool IntendedDisconnected = false;

    /// <summary>
    /// One SymbolInfo per received symbol from every provider; OnProviderReceivedSymbols replaces
    /// one provider's share at a time.
    /// </summary>
    private readonly List<SymbolInfo> _symbols = new List<SymbolInfo>();

    protected readonly object _nomServiceLock = new object();

    public abstract IAlertsConnectionTokenProvider TokenProvider { get; }

    public abstract void ConnectToLastKnowConfiguration();

    public abstract void OnAppDeactivated();

    protected NomServiceProvider()
    {
      _deleteOldFilesTimer = new NomTimer(5_000);
      _deleteOldFilesTimer.Callback += DeleteOldFilesTimer_Callback;
      _deleteOldFilesTimer.Start();
    }

    public event EventHandler<ProviderStatusEventArgs> RsqlStatusEventHandler;

    public event EventHandler ShowLoginPopupHandler;

    private void DeleteOldFilesTimer_Callback(object sender, EventArgs e)
    {
      HistoryStorageHelper.GarbageCollectHistoryFiles();
    }

    /// <summary>
    /// Needs Init to have run, since _rsqlProvider is null until then.
    /// </summary>
    public virtual void Logout()
    {
      InternalCommonActionOnLogout();
      _rsqlProvider.DenyConnection();
      _rsqlProvider.Disconnect();
    }

    /// <summary>
    /// Same as Logout, but uses the silent disconnect and also closes the cloud alert connection.
    /// </summary>
    public virtual void SilentLogout()
    {
      InternalCommonActionOnLogout();
      _rsqlProvider.DenyConnection();
      _rsqlProvider.SilentDisconnect();
      Singleton<CloudService>.Instance.AlertManager.Connection.Disconnect();
    }

    public void OnIntendedDisconnected()
    {
      IntendedDisconnected = true;
    }

    public void ShowLoginPopupAndLogout()
    {
      // The handler and Logout run later on the UI thread, while the login popup is requested
      // straight away on the calling thread.
      UiTask.BeginInvoke(() =>
      {
        ShowLoginPopupHandler?.Invoke(this, EventArgs.Empty);
        Logout();
      });
      ModalPopupController.Current?.Show("[BRAND]/[VERSION]/Views/Login/Popup");
    }

    protected bool ShouldConnect { get; set; }

    public void InitActivationHandlers()
    {
      AppMain.Current.AppActivated += OnAppActivated;
      AppMain.Current.AppDeactivated += OnAppDeactivated;
    }

    /// <summary>
    /// Exceptions from reconnecting or the startup action are caught and dropped so activation
    /// never throws.
    /// </summary>
    public void OnAppActivated()
    {
      try
      {
        lock (_nomServiceLock)
        {
          _isActivated = true;
        }

        // After fill in login and password and click `login` button application scheme is changed to another scheme,
        // so android will call `onStart` on last activity which can override verification status on login verification status.
        if (MainController.Current.IsOpenedLoginScreen.Value || IntendedDisconnected)
        {
          return;
        }
        ConnectToLastKnowConfiguration();
        Services.Get<AppBehavior>().RunStartupAction();
      }
      catch (Exception)
      {
      }
    }

    public virtual SymbolProperties FindSymbolProperties(Symbol symbol)
    {
      return _rsqlProvider.FindSymbolProperties(symbol);
    }

    /// <summary>
    /// The RSQL provider is the one registered under ProviderCode.Unknown, so only its symbols are
    /// searched; null or empty input returns null.
    /// </summary>
    public Symbol FindAlertSymbolByIsin(string isin)
    {
      if (!string.IsNullOrEmpty(isin))
      {
        var provider = (RSQLProvider)ProvidersManager.Instance.Get(AvailableProviders.ProviderCode.Unknown);

        return provider?.FindSymbolByIsin(isin);
      }

      return null;
    }

    public Symbol FindSymbolByMarketIsin(Market market, string isin)
    {
      if (market != null && market.IsValid && !string.IsNullOrEmpty(isin))
      {
        var provider = ProvidersManager.Instance.GetByMarket(market);

        return provider?.FindSymbolByIsinMarket(isin, market);
      }

      return null;
    }

    /// <summary>
    /// Appends matches to the caller's list without clearing it, sorted by ShortName, and returns
    /// true only if something was added. Example: "ab" becomes "AB" and matches a symbol named
    /// "ABC"; findOnlyFromRsql keeps only symbols with ProviderCode.Unknown.
    /// </summary>
    public bool FindSymbols_BeginWith(string text, bool findOnlyFromRsql, List<Symbol> symbols)
    {
      if (string.IsNullOrEmpty(text) || _symbols == null)
      {
        return false;
      }
      int countOfBegin = symbols.Count;

      var upperText = text.ToUpperInvariant();
      lock (_nomServiceLock)
      {
        symbols.AddRange(_symbols.Where(item => (!findOnlyFromRsql || item.Symbol.ProviderCode == AvailableProviders.ProviderCode.Unknown) && CheckIfSymbolStartsWith(item, upperText)).Select(x => x.Symbol).OrderBy(y => y.ShortName).ToList());
      }
      return !(countOfBegin == symbols.Count);
    }

    /// <summary>
    /// Leaves out symbols that start with the text, so calling this after FindSymbols_BeginWith on
    /// the same list adds the other matches after the prefix matches, with no duplicates.
    /// </summary>
    public bool FindSymbols_Contains(string text, bool findOnlyFromRsql, List<Symbol> symbols)
    {
      if (string.IsNullOrEmpty(text) || _symbols == null)
      {
        return false;
      }
      var countOfContains = symbols.Count;

      var upperText = text.ToUpperInvariant();
      lock (_nomServiceLock)
      {
        symbols.AddRange(_symbols.Where(item => (!findOnlyFromRsql || item.Symbol.ProviderCode == AvailableProviders.ProviderCode.Unknown) && CheckIfSymbolContains(item, upperText) && !CheckIfSymbolStartsWith(item, upperText)).Select(x => x.Symbol).OrderBy(y => y.ShortName).ToList());
      }
      return !(countOfContains == symbols.Count);
    }

    /// <summary>
    /// Both values must match the stored settings exactly, with case taken into account.
    /// </summary>
    public virtual bool VerifyLoggedAccount(string Login, string Password)
    {
      var settings = Services.Get<AuthorizationSettings>();
      return string.Equals(Password, settings.Password, StringComparison.InvariantCulture) && string.Equals(Login, settings.UserName, StringComparison.InvariantCulture);
    }

    /// <summary>
    /// Builds the provider from the stored Uuid, wires its events, registers it with
    /// ProvidersManager, then registers this object in Services under its own type and base types.
    /// </summary>
    protected virtual void Init(TargetPlatform platform)
    {
      var authSetting = Services.Get<AuthorizationSettings>();
      var uuid = authSetting.Uuid;

      _rsqlProvider = new RSQLProvider(platform, uuid);

      _rsqlProvider.StatusEventHandler += OnRsqlStatusChanged;
      _rsqlProvider.DelayEventHandler += OnDelayedMessage;
      _rsqlProvider.MessageTimeEventHandler += OnMessageTime;
      _rsqlProvider.UserMessageEventHandler += OnUserMessage;
      ProvidersManager.Instance.Register(_rsqlProvider);
      ProvidersManager.Instance.ProviderReceivedSymbols += OnProviderReceivedSymbols;

      Services.Register(this);

      Singleton<CloudService>.Instance.AlertManager.Connection.ConnectionEventHandler += Connection_ConnectionEventHandlerAsync;
      Singleton<CloudService>.Instance.AlertManager.Connection.DisconnectEventHandler += Connection_DisconnectEventHandler;
      Singleton<CloudService>.Instance.AlertManager.Connection.NewAlertEventHandler += Connection_NewAlertEventHandler;
    }

    protected virtual void OnAuthorizationFaild(ProviderStatusEventArgs eventArgs)
    {
      FinishedLogging(eventArgs.Status, eventArgs.AdditionalInfo);
    }

    /// <summary>
    /// The callback is stored before Connect so that a status event raised during the connect finds
    /// it.
    /// </summary>
    protected void ConnectRsql(BrandingVersion branding, RsqlAuthorizationData data, OnFinishedProviderLogging onFinishedLogging)
    {
      lock (_nomServiceLock)
      {
        _onFinishedLogging = onFinishedLogging;
      }

      _rsqlProvider.Connect(branding, data);
    }

    /// <summary>
    /// Takes and clears the callback under the lock, then calls it outside the lock; returns false
    /// when no login was waiting.
    /// </summary>
    protected bool FinishedLogging(MainServerStatus status, string message)
    {
      OnFinishedProviderLogging finishedLogging;
      lock (_nomServiceLock)
      {
        finishedLogging = _onFinishedLogging;
        _onFinishedLogging = null;
      }

      if (finishedLogging != null)
      {
        finishedLogging(status, message);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Posted to the UI thread; LastMessageTime is left alone because OnMessageTime writes it into
    /// _commonStatus itself.
    /// </summary>
    protected virtual void RefreshCommonStatus()
    {
      UiTask.BeginInvoke(() =>
      {
        lock (_nomServiceLock)
        {
          _commonStatus.Status = _rsqlStatus.Status;
          _commonStatus.DelayInSecond = _rsqlStatus.DelayInSecond;
        }
      });
    }

    public MainServerStatus RsqlProviderStatus
    {
      get
      {
        lock (_nomServiceLock)
        {
          return _rsqlStatus.Status;
        }
      }
    }

    /// <summary>
    /// Only Disconnecting, Disconnected and ConnectionRefused count; ConnectionLost and
    /// ConnectionError return false.
    /// </summary>
    public bool IsRsqlDisconected
    {
      get
      {
        var status = RsqlProviderStatus;
        if (status == MainServerStatus.Disconnecting ||
            status == MainServerStatus.Disconnected ||
            status == MainServerStatus.ConnectionRefused)
        {
          return true;
        }
        return false;
      }
    }

    public int RsqlDelayInSecond
    {
      get
      {
        lock (_nomServiceLock)
        {
          return _rsqlStatus.DelayInSecond;
        }
      }
    }

    public MainServerStatus ProviderStatus
    {
      get
      {
        lock (_nomServiceLock)
        {
          return _commonStatus.Status;
        }
      }
    }

    public int DelayInSecond
    {
      get
      {
        lock (_nomServiceLock)
        {
          return _commonStatus.DelayInSecond;
        }
      }
    }
    public DateTime? LastMessageTime
    {
      get
      {
        lock (_nomServiceLock)
        {
          return _commonStatus.LastMessageTime;
        }
      }
    }

    protected void ClearProviderSymbols(AvailableProviders.ProviderCode providerCode)
    {
      lock (_nomServiceLock)
      {
        if (_symbols.Count > 0)
        {
          _symbols.RemoveAll(item => item.Symbol.ProviderCode == providerCode);
        }
      }
    }

    /// <summary>
    /// Is symbol starting with text
    /// </summary>
    /// <param name="symbol">Symbol.</param>
    /// <param name="token">Token</param>
    public bool CheckIfSymbolStartsWith(SymbolInfo symbol, string token)
    {
      // Token is expected upper case, since SymbolInfo stores both names upper case.
      return (symbol.ShortName.StartsWith(token) || symbol.LongName.StartsWith(token));
    }

    public bool CheckIfSymbolContains(SymbolInfo symbol, string token)
    {
      return (symbol.ShortName.Contains(token) || symbol.LongName.Contains(token));
    }

    private void InternalCommonActionOnLogout()
    {
      ShouldConnect = false;
    }

    /// <summary>
    /// The status update and the handling of each case run on the UI thread; other statuses only
    /// update the status.
    /// </summary>
    private void OnRsqlStatusChanged(object sender, ProviderStatusEventArgs eventArgs)
    {
      UiTask.BeginInvoke(() =>
      {
        lock (_nomServiceLock)
        {
          _rsqlStatus.Status = eventArgs.Status;
        }
        switch (eventArgs.Status)
        {
          case MainServerStatus.ConnectionRefused:
            OnAuthorizationFaild(eventArgs);
            break;

          // A connection that fails (a wrong address, no server) ends a waiting login as a
          // failed connection.
          case MainServerStatus.ConnectionError:
            FinishedLogging(MainServerStatus.CONNECTING_TO_SERVICE_FAIL, null);
            break;

          // Running on the last configuration resets the delay to 0 and ends a waiting login with
          // that status.
          case MainServerStatus.RunLastConfig:
            lock (_nomServiceLock)
            {
              _rsqlStatus.DelayInSecond = 0;
            }
            FinishedLogging(eventArgs.Status, null);
            break;

          case MainServerStatus.Disconnected:
          case MainServerStatus.Disconnecting:
            // With no login waiting, the disconnect leads to the connection status screen instead.
            if (!FinishedLogging(eventArgs.Status, null))
            {
              bool isActivated;
              lock (_nomServiceLock)
              {
                isActivated = _isActivated;
              }
              Services.Get<AppBehavior>().NavigateToConnectionStatus(isActivated);
            }
            break;
        }
        RefreshCommonStatus();
      });
      // Raised immediately on the caller's thread, so listeners may run before the queued status
      // update.
      RsqlStatusEventHandler?.Invoke(this, eventArgs);
    }

    /// <summary>
    /// Marks the cloud as available, then registers the device token with it.
    /// </summary>
    private async void Connection_ConnectionEventHandlerAsync()
    {
      Singleton<CloudService>.Instance.IsAvailable.Value = true;
      await Singleton<CloudService>.Instance.RegisterTokenInCloudAsync();
    }

    /// <summary>
    /// Shows a message only when the alert is known, asks for a specific message, has an ISIN, and
    /// both its RSQL symbol and properties are found; otherwise nothing happens.
    /// </summary>
    private void Connection_NewAlertEventHandler(AlertEventGenerate alert)
    {
      AlertDefinitionData alertDefinitionData = Singleton<CloudService>.Instance.GetAlerts().Find(a => a.Id.Value == (int)alert.AlertUID);
      if (alertDefinitionData != null)
      {
        if (alertDefinitionData.Notifications.HasFlag(NotificationFlag.SpecificMessage))
        {
          if (alertDefinitionData.Isin != null)
          {
            SymbolProperties alertSymbol = null;
            Symbol symbol = this.FindAlertSymbolByIsin(alertDefinitionData.Isin);
            if (symbol != null)
            {
              alertSymbol = this._rsqlProvider.FindSymbolProperties(symbol);
            }
            if (alertSymbol != null)
            {
              AlertEventMessageBox.Message(alertDefinitionData, alert, symbol, alertSymbol);
            }
          }
        }
      }
    }

    private void Connection_DisconnectEventHandler()
    {
      Singleton<CloudService>.Instance.IsAvailable.Value = false;
    }

    /// <summary>
    /// Removes the provider's earlier symbols before adding the new ones, so a repeated delivery
    /// replaces the old list instead of duplicating it.
    /// </summary>
    private void OnProviderReceivedSymbols(ProviderBase provider)
    {
      List<Symbol> symbols = provider.GetAllReceivedSymbols();
      lock (_nomServiceLock)
      {
        if (_symbols.Count > 0)
        {
          _symbols.RemoveAll(item => item.Symbol.ProviderCode == provider.ProviderCode);
        }
        _symbols.AddRange(symbols.Select(x => new SymbolInfo(x)));
      }
    }

    /// <summary>
    /// Keeps only the latest time: with 10:05 stored, a later 10:03 is ignored and 10:07 replaces
    /// it.
    /// </summary>
    protected void OnMessageTime(DateTime time)
    {
      lock (_nomServiceLock)
      {
        if (!_commonStatus.LastMessageTime.HasValue || _commonStatus.LastMessageTime < time)
        {
          _commonStatus.LastMessageTime = time;
        }
      }
    }

    /// <summary>
    /// The delay is stored now, while the copy into _commonStatus is queued to the UI thread.
    /// </summary>
    private void OnDelayedMessage(object sender, DelayEventArgs eventArgs)
    {
      lock (_nomServiceLock)
      {
        _rsqlStatus.DelayInSecond = eventArgs.DelayInSecond;
        RefreshCommonStatus();
      }
    }

    /// <summary>
    /// Message id 0 is shown every time and never stored; any other id is shown only if it differs
    /// from the stored LastMessageId, then saved. Example: with 7 stored, a second message 7 is
    /// skipped.
    /// </summary>
    private void OnUserMessage(object sender, UserMessageEventsArgs eventArgs)
    {
      UiTask.BeginInvoke(() =>
      {
        var lastMessageId = eventArgs.MessageId;

        if (lastMessageId == 0 || SingletonSettings<CommonSettings>.Instance.LastMessageId != lastMessageId)
        {
          if (!string.IsNullOrWhiteSpace(eventArgs.Text))
          {
            string forceLogoutMessage = "Zostałeś wylogowany";
            // Text containing this fixed phrase forces a logout and the login popup, and the
            // message is still shown after that.
            if (eventArgs.Text.Contains(forceLogoutMessage))
            {
              OnIntendedDisconnected();
              ShowLoginPopupAndLogout();
            }
          }

          MessageBox.Message(eventArgs.Text, AppDictionary.Instance[":ServerMessageTitle"]);

          if (lastMessageId != 0)
          {
            SingletonSettings<CommonSettings>.Instance.LastMessageId = lastMessageId;
            SingletonSettings<CommonSettings>.Instance.Serialize();
          }
        }
      });
    }

    public delegate void OnFinishedProviderLogging(MainServerStatus status, string additionalInfo);
  }
}

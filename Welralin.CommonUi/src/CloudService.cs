/*
 * Singleton that fronts an AlertsManager for the cloud alerts service: it fetches the user
 * profile, caches the alert definitions and registers the device's push token. The constructor
 * wires the manager to the default data provider, the token provider of NomServiceProvider and an
 * exception helper built on this instance's AlertExceptionMessageProvider. The cached definitions
 * and the push token are each guarded by their own lock. A token change after the first assignment
 * triggers a background registration, while the first assignment only stores the value.
 */
using AlertsModule;
using AlertsModule.DataObjects;
using AlertsModule.DataObjects.Extension;
using AlertsModule.Factories.Abstract;
using AlertsModule.Helpers;
using ElteVex.Provider;
using RSQLClient;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Welralin.CommonUi
{
    public class CloudService : Singleton<CloudService>
    {
        private readonly object _alertsDefinitionsSynchronization = new object();
        private readonly object _pushTokenSynchronization = new object();
        private List<AlertDefinitionData> _alertsDefinions = new List<AlertDefinitionData>();
        private string _pushToken = null;

        /// <summary>
        /// The lock protects only the read of the list reference; callers must not enumerate the
        /// returned list while LoadAlertsDefinitionsAsync may clear it.
        /// </summary>
        List<AlertDefinitionData> AlertsDefinitions
        {
            get
            {
                lock(_alertsDefinitionsSynchronization)
                {
                    return _alertsDefinions;
                }
            }
        }

        public readonly SharedValue<bool> IsAvailable = new SharedValue<bool>();
        public AlertExceptionMessageProvider ExceptionProvider { get; } = null;
        public AlertsManager AlertManager { get; } = null;

        public OsPlatform Platform { get; set; }
        public string PushToken
        {
            get
            {
                lock(_pushTokenSynchronization)
                {
                    return _pushToken;
                }
            }
            // The first assignment, made while no token is stored, only records it; later
            // different values trigger a cloud registration. Because RegisterTokenInCloud reads
            // PushToken on another thread, that read waits until this setter releases the lock.
            set
            {
                lock(_pushTokenSynchronization)
                {
                    if(_pushToken==null)
                    {
                        _pushToken = value;
                        return;
                    }

                    if(_pushToken!=value)
                    {
                        _pushToken = value;
                        RegisterTokenInCloud();
                    }
                }
            }
        }
        public CloudService()
        {
            ExceptionProvider = new AlertExceptionMessageProvider();
            AlertManager = new AlertsManager((RSQLProvider)ProvidersManager.Instance.Get(default(AvailableProviders.ProviderCode)), Services.Get<NomServiceProvider>().TokenProvider, new AlertExceptionHelper(ExceptionProvider));
        }

        /// <summary>
        /// Connects first when no connection exists, then copies the server's user data into a
        /// fresh model; any failure marks the service unavailable, shows a communication error and
        /// returns null.
        /// </summary>
        public async Task<CloudUserModel> GetProfileAsync()
        {
            try
            {
                if (!AlertManager.Connection.IsConnected)
                {
                    AlertManager.Connection.SendServiceMsg($"Cloud GetProfile without token");
                    await AlertManager.Connection.ConnectAsync();
                }
                else
                {
                    AlertManager.Connection.SendServiceMsg($"Cloud GetProfile with token");
                }

                var profile = new CloudUserModel();
                var userData = await AlertManager.GetUserAsync();
                profile.CopyFrom(userData);

                return profile;
            }
            catch (Exception)
            {
                IsAvailable.Value = false;
                ExceptionProvider?.SendErrorMessage($"{AppDictionary.Instance[":CloudServiceNoConnServerError"]}{" "}{AppDictionary.Instance[":CloudServiceCommunicationError"]}");
            }

            return null;
        }

        /// <summary>
        /// Returns true only when connected and the server returns a non-null list; otherwise,
        /// including on any exception, the cache is left unchanged and false is returned.
        /// </summary>
        public async Task<bool> LoadAlertsDefinitionsAsync()
        {
            if (AlertManager.Connection.IsConnected)
            {
                try
                {
                    var response = await AlertManager.GetAlertsAsync();
                    if (response != null)
                    {
                        lock (_alertsDefinitionsSynchronization)
                        {
                            // The old list is emptied in place before the reference is replaced,
                            // so anyone still holding the previous reference sees it empty.
                            _alertsDefinions.Clear();
                            _alertsDefinions = response.ToList();
                        }

                        AlertManager.Connection.SendServiceMsg($"Cloud service otrzymał {response.Count()} definicji alertów ");
                        return true;
                    }
                }
                catch (Exception)
                {
                }
            }

            return false;
        }

        public List<AlertDefinitionData> GetAlerts()
        {
            lock (_alertsDefinitionsSynchronization)
            {

                // Returns a new list, so callers can enumerate it without holding the lock;
                // definitions whose Status2 equals 2 are left out.
                return AlertsDefinitions.Where(a => a.Status2 != 2).ToList();
            }
        }

        /// <summary>
        /// Fire-and-forget: the task is not awaited, and failures are swallowed inside
        /// RegisterTokenInCloudAsync, so callers get no result or error.
        /// </summary>
        public void RegisterTokenInCloud()
        {
            if(!String.IsNullOrEmpty(PushToken))
            {
                Task.Run(async () =>
                {
                    await RegisterTokenInCloudAsync();
                }).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Sends the token with the platform, app id, device id and device name; nothing is sent
        /// for a null or empty token, and any exception from the call is discarded.
        /// </summary>
        public async Task RegisterTokenInCloudAsync()
        {
            if (!String.IsNullOrEmpty(PushToken))
            {
                try
                {
                    TokenData tokenData = new TokenData()
                    {
                        Token = PushToken,
                        Platform = Platform,
                        Appversion = Services.Get<Logic.AppBehavior>().AppId,
                        Devicetoken = Sitana.Framework.Platform.UniqueDeviceId,
                        Name = Sitana.Framework.Platform.DeviceName
                    };

                    await AlertManager.RegisterMobileWithToken(tokenData);
                }
                catch (Exception)
                {

                }
            }
        }
    }
}

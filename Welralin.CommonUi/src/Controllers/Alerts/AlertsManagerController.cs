/*
 * Maintains two bound lists for the alerts panel: defined alerts loaded through the cloud service,
 * and generated alert events fetched from the alert manager, plus counts, empty-list flags and a
 * wait indicator for the view. OnViewAdded subscribes to connection, definition-change, new-event,
 * availability and settings events and starts a reload; OnViewRemoved detaches the same handlers.
 * A reload runs on a background task. It loads definitions, merges them into DefinedAlerts, then
 * fetches up to 100 events and rebuilds GeneratedAlerts from the definitions it can match. When
 * loading fails, a delay invoker can retry and report a connection problem. Background tasks and
 * UI handlers share both lists, so every change to them is made under _collectionAlertsSync.
 */
using System;
using System.Threading.Tasks;
using AlertsModule.DataObjects;
using AlertsModule.DataObjects.Extension;
using AlertsModule.Factories;
using ElteVex;
using RSQLClient;
using RSQLClient.Logging;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Diagnostics;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.Panels;
using System.Collections.Generic;
using System.Linq;

namespace Welralin.CommonUi.Controllers.Alerts
{
    public class AlertsManagerController : UiController, AlertManagerElementData.IAlertChangedProcessor
    {


        /// <summary>
        /// True whenever any tab other than 0 is selected; SelectedTab_ValueChanged keeps it in
        /// step, and Update uses it for the empty-list flags.
        /// </summary>
        public readonly SharedValue<bool> GeneratedTab = new SharedValue<bool>();

        public readonly SharedValue<bool> DefinedAlertsEmpty = new SharedValue<bool>();
        public readonly SharedValue<bool> GeneratedAlertsEmpty = new SharedValue<bool>();
        public readonly SharedValue<bool> IsDemo = new SharedValue<bool>();

        public readonly SharedString AllDefinedCount = new SharedString();
        public readonly SharedString TodayGenerated = new SharedString();
        public SharedValue<bool> WaitForResponseVisible = new SharedValue<bool>();
        public SharedValue<int> SelectedTab = new SharedValue<int>();
        public ItemsList<AlertManagerAlertDefinitionElementData> DefinedAlerts = new ItemsList<AlertManagerAlertDefinitionElementData>();
        public ItemsList<AlertManagerAlertEventElementData> GeneratedAlerts = new ItemsList<AlertManagerAlertEventElementData>();
        /// <summary>
        /// Maximum number of generated events requested per reload, fetched from offset 0.
        /// </summary>
        private const int ALERT_LIMIT = 100;
        private UiListBox _DefinedAlertslistBox = null;
        /// <summary>
        /// Countdown consumed by Update; when it reaches zero or below it is set back to 15 and
        /// SetUnread runs on every generated row.
        /// </summary>
        private double _refreshTime = 0;
        /// <summary>
        /// Counter behind TodayGenerated, incremented for each generated row added and rebuilt from
        /// zero by UpdateTodayStatus().
        /// </summary>
        private int _todayAlerts = 0;
        private AlertsManagerDelayInvoker _disconnectDelayInvoker = new AlertsManagerDelayInvoker();
        /// <summary>
        /// False from each (re)connect until FillGeneratedAlerts completes, which keeps both
        /// empty-list flags off while loading.
        /// </summary>
        private bool _alertsLoaded = false;

        /// <summary>
        /// Guards both lists, because new events and reloads change them from Task.Run threads
        /// while UI handlers read them.
        /// </summary>
        readonly object _collectionAlertsSync = new object();
        /// <summary>
        /// Cleared on the first report, so the connection-problem message is sent at most once per
        /// controller.
        /// </summary>
        bool _showErrorMsg = true;
        /// <summary>
        /// Makes the next Update reread the demo flag; true at start and set again whenever cloud
        /// availability changes.
        /// </summary>
        bool _refreshDemo = true;
        public AlertsManagerController()
        {

            // The delay invoker receives the reload action, 10000, the error callback and 60000.
            // Start arms it after a failed load, and Reset is called after a successful load or a
            // reconnect.
            _disconnectDelayInvoker.Init(() => ReloadAlertsFromServer(true), 10000, OnReloadAlertsError, 60000);

            RegisterElementsInParent = false;
        }



        public void OnViewAdded()
        {

            Singleton<CloudService>.Instance.AlertManager.Connection.NewAlertEventHandler += AlertsManagerController_NewAlertEventHandlerAsync;
            Singleton<CloudService>.Instance.AlertManager.Connection.ConnectionEventHandler += IsConnecting_ValueChanged;
            Singleton<CloudService>.Instance.AlertManager.Connection.AlertsDefinitionsChangeEventHandler +=
                new RSQLProvider.NewCloudEvent(Connection_AlertsDefinitionsChangeEventHandler);

            Singleton<CloudService>.Instance.IsAvailable.ValueChanged += IsAvailable_ValueChanged;
            Sitana.Framework.Settings.SingletonSettings<CommonSettings>.Instance.LongNamesChanged += CommonSettings_LongNamesChanged;
            Sitana.Framework.Settings.SingletonSettings<CommonSettings>.Instance.ThemeChanged += Instance_ThemeChanged;

            SelectedTab.ValueChanged += SelectedTab_ValueChanged;


            // Initial load; a failure may arm the retry timer only if the connection is already
            // up.
            ReloadAlertsFromServer(Singleton<CloudService>.Instance.AlertManager.Connection.IsConnected);
        }

        public void OnViewRemoved()
        {

            Singleton<CloudService>.Instance.AlertManager.Connection.NewAlertEventHandler -= AlertsManagerController_NewAlertEventHandlerAsync;
            Singleton<CloudService>.Instance.AlertManager.Connection.ConnectionEventHandler -= IsConnecting_ValueChanged;
            // Removing a newly created delegate works because delegate equality compares target
            // and method, so this detaches the one added in OnViewAdded.
            Singleton<CloudService>.Instance.AlertManager.Connection.AlertsDefinitionsChangeEventHandler -=
                new RSQLProvider.NewCloudEvent(Connection_AlertsDefinitionsChangeEventHandler);

            Singleton<CloudService>.Instance.IsAvailable.ValueChanged -= IsAvailable_ValueChanged;

            Sitana.Framework.Settings.SingletonSettings<CommonSettings>.Instance.LongNamesChanged -= CommonSettings_LongNamesChanged;
            Sitana.Framework.Settings.SingletonSettings<CommonSettings>.Instance.ThemeChanged -= Instance_ThemeChanged;
            SelectedTab.ValueChanged -= SelectedTab_ValueChanged;
        }

        public void RegisterDefinedAlertsView(UiListBox listBox)
        {
            _DefinedAlertslistBox = listBox;
        }



        public void NewDefinedAlert()
        {
            // Creating, editing and recreating need a live alert-manager connection; without one
            // the request is ignored.
            if (IsConnected())
            {
                MainController.Current.CloseFullScreen();
                ShowEditController(null); //null cos wtedy nowy alert
            }
        }

        public void OnModifyAlert(AlertManagerElementData data)
        {
            // Only editable rows are handled. IsAboutToUpdate stays set on the row until
            // Instance_ModificationCancelledEvent clears it for a cancelled edit.
            if (data.CanEdit.Value)
                           if (IsConnected())
            {
                MainController.Current.CloseFullScreen();

                AlertDefinitionData modifiedAlert = (data as AlertManagerAlertDefinitionElementData).AlertData;
                data.IsAboutToUpdate.Value = true;
                ShowEditController(new AlertDefinitionModel(modifiedAlert));
            }
        }

        private void ShowEditController(AlertDefinitionModel ALertData)
        {

            // The editor opens on the same side as the alerts panel. It can return null, in which
            // case no cancel handler is attached.
            AlertEditController alertEditController = AlertEditController.Show(SinglePanelContent<AlertsManagerController, AlertsManagerContent>.Current.DispositionSide, null, ALertData);
            if (alertEditController != null)
            {
                alertEditController.ModificationCancelledEvent += Instance_ModificationCancelledEvent;
            }
        }

        public void OnRecreateAlert(AlertManagerElementData data)
        {
            if (data != null)
                if (IsConnected())
                {
                    AlertDefinitionData templatecreateAlert = (data as AlertManagerAlertDefinitionElementData).AlertData;
                    MainController.Current.CloseFullScreen();
                    // Unlike OnModifyAlert, the existing definition is passed through
                    // AlertDefinitionDataFactory.ForCreate before the editor opens.
                    ShowEditController(new AlertDefinitionModel(AlertDefinitionDataFactory.ForCreate(templatecreateAlert)));
                }
        }

        public async void OnDeleteAlert(AlertManagerElementData data)
        {

            try
            {
                if (IsConnected())
                {
                    // The row is marked before the await. A definition row deletes by its own Id,
                    // while an event row deletes by IdAlert, the id of the definition it came
                    // from.
                    data.IsAboutToRemove.Value = true;
                    if (data is AlertManagerAlertDefinitionElementData)
                        await Singleton<CloudService>.Instance.AlertManager.DeleteAlertAsync((data as AlertManagerAlertDefinitionElementData).AlertData.Id.Value);
                    else
                        await Singleton<CloudService>.Instance.AlertManager.DeleteAlertAsync((data as AlertManagerAlertEventElementData).EventData.IdAlert);

                }
            }
            catch (Exception)
            {

            }
        }

        public void ShowDefinedTab()
        {
            // Tab 0 lists defined alerts and tab 1 the history; setting the value triggers
            // SelectedTab_ValueChanged.
            SelectedTab.Value = 0;
        }

        public void ShowHistoryTab()
        {
            SelectedTab.Value = 1;
        }

        private bool IsConnected()
        {
            return Singleton<CloudService>.Instance.AlertManager.Connection.IsConnected;
        }

        private void Instance_ThemeChanged()
        {
            // Rows are refreshed under the lock because a background reload may be changing the
            // lists at the same time.
            lock (_collectionAlertsSync)
            {
                GeneratedAlerts.ForEach(x => x.UpdateColor());
                DefinedAlerts.ForEach(x => x.UpdateColor());
            }
        }

        private void CommonSettings_LongNamesChanged()
        {
            lock (_collectionAlertsSync)
            {
                GeneratedAlerts.ForEach(x => x.UpdateSymbolName());
                DefinedAlerts.ForEach(x => x.UpdateSymbolName());
            }
        }

        public void OnViewResized()
        {

        }

        public void AlertChanged(AlertManagerElementData data)
        {
            // Only a clicked definition row is handled. It switches to tab 0, finds the list entry
            // with the same Id, scrolls it into view and expands it. If no entry matches, nothing
            // scrolls.
            if (data.IsClicked.Value)
                if (data is AlertManagerAlertDefinitionElementData)
                {

                    AlertManagerAlertDefinitionElementData defAlert = data as AlertManagerAlertDefinitionElementData;
                    SelectedTab.Value = 0;
                    AlertManagerAlertDefinitionElementData searchedDefAlert = null;

                    lock (_collectionAlertsSync)
                    {
                        searchedDefAlert = DefinedAlerts.Find(d => d.AlertData.Id == defAlert.AlertData.Id);
                    }

                    if (searchedDefAlert != null)
                    {
                        _DefinedAlertslistBox.Show(searchedDefAlert, 0);
                        searchedDefAlert.Expanded.Value = true;
                    }
                }
        }

        public void AlertExpanded(AlertManagerElementData data)
        {
            // Collapses every other definition row so only data stays expanded, reading each entry
            // under the lock, then keeps data visible in the registered list box.
            for (int i = 0; i < DefinedAlerts.Count; i++)
            {
                AlertManagerAlertDefinitionElementData currentElement;

                lock (_collectionAlertsSync)
                {
                    currentElement = DefinedAlerts[i];
                }

                if (currentElement != data)
                    currentElement.Expanded.Value = false;
            }
            _DefinedAlertslistBox.LockVisible(data, 0.5);
        }

        protected override void OnViewAttached()
        {

        }

        private void ShowWaitForResponse()
        {
            WaitForResponseVisible.Value = true;
        }

        private void HideWaitForResponse()
        {
            WaitForResponseVisible.Value = false;
        }

        private DateTime FromOADate(double dateTime)
        {
            // Alert times arrive as OLE Automation day numbers, where the fraction is the time of
            // day (0.5 is noon). FromOADate gives an unspecified kind, which ToLocalTime treats as
            // UTC.
            return DateTime.FromOADate(dateTime).ToLocalTime();
        }

        protected override void Update(float time)
        {
            base.Update(time);
            _refreshTime -= time;

            // The demo flag is reread once after start or an availability change, and on every
            // Update while disconnected.
            if (_refreshDemo || !Singleton<CloudService>.Instance.AlertManager.Connection.IsConnected)
            {
                IsDemo.Value = Services.Get<AuthorizationSettings>().Demo;
                _refreshDemo = false;
            }

            // Empty flags show only for the current tab, only after a load has finished, and never
            // in demo mode. For example, zero defined alerts on tab 0 after loading gives
            // DefinedAlertsEmpty true and GeneratedAlertsEmpty false.
            if (!IsDemo.Value)
            {
                DefinedAlertsEmpty.Value = (DefinedAlerts.Count == 0) && (!GeneratedTab.Value) && _alertsLoaded;
                GeneratedAlertsEmpty.Value = (GeneratedAlerts.Count == 0) && (GeneratedTab.Value) && _alertsLoaded;
            }
            else
            {
                DefinedAlertsEmpty.Value = false;
                GeneratedAlertsEmpty.Value = false;
            }

            if (_refreshTime <= 0)
            {
                _refreshTime = 15;
                lock (_collectionAlertsSync)
                {
                    for (int i = 0; i < GeneratedAlerts.Count; i++)
                    {
                        GeneratedAlerts[i].SetUnread();
                    }
                }
            }
        }

        private void IsConnecting_ValueChanged()
        {

            // Only the change to connected triggers work. Clearing _alertsLoaded hides the empty
            // banners until the new load fills the lists, the delay invoker is reset, and the
            // reload may arm it again.
            if (Singleton<CloudService>.Instance.AlertManager.Connection.IsConnected)
            {
                _alertsLoaded = false;
                _disconnectDelayInvoker.Reset();
                ReloadAlertsFromServer(true);

            }
        }

        private void Connection_AlertsDefinitionsChangeEventHandler()
        {

            if (!Singleton<CloudService>.Instance.AlertManager.Connection.IsConnected)
            {
                return;
            }

            ReloadAlertsFromServer(true);
        }

        private async void AlertsManagerController_NewAlertEventHandlerAsync(AlertEventGenerate alert)
        {
            // The event is converted and merged on a Task.Run thread under the lock; as an async
            // void handler it returns nothing to the event source.
            await Task.Run(() =>
            {
                // Maps the incoming event: ids and transaction number are cast to int, side 'B'
                // becomes Buy and any other side Sell, and both times go through FromOADate.
                var alertEvent = new AlertEventData
                {
                    Id = (int)alert.EventUID,
                    IdAlert = (int)alert.AlertUID,
                    DateReciveFromServer = FromOADate(alert.DtDateTime),
                    DateSource = FromOADate(alert.DtSourceTime),
                    Side = alert.Side == 'B' ? StartfromSide.Buy : StartfromSide.Sell,
                    Value = (double)alert.Value,
                    NumberSourceTransaction = (int)alert.TransactionNumber
                };

                lock (_collectionAlertsSync)
                {
                    UpdateGeneratedAlert(alertEvent);
                    Sort(false);
                }
            });
        }

        private void UpdateTodayStatus()
        {
            // Recounts from zero over every generated row. The trailing null call adds nothing but
            // publishes the total, so three rows give "3", and an empty list still sets "0".
            _todayAlerts = 0;
            GeneratedAlerts.ForEach(x => UpdateTodayStatus(x, true));
            UpdateTodayStatus((AlertManagerElementData)null, true);
        }

        /// <summary>
        /// A non-null row increments the counter; when now is true the counter is also written to
        /// TodayGenerated, so a null row only publishes it.
        /// </summary>
        private void UpdateTodayStatus(AlertManagerElementData newAlert, bool now = true)
        {
            if (newAlert != null)
                _todayAlerts++;
            if (now)
                TodayGenerated.StringValue = _todayAlerts.ToString();
        }

        private void FillGeneratedAlerts(List<AlertEventData> generatedAlerts)
        {
            lock (_collectionAlertsSync)
            {
                // Rebuilds from scratch: a null list leaves GeneratedAlerts empty. Only events
                // whose definition is already in DefinedAlerts survive, so definitions must be
                // prepared first.
                GeneratedAlerts.Clear();
                if (generatedAlerts != null)
                    foreach (AlertEventData alert in generatedAlerts)
                        UpdateGeneratedAlert(alert);

                Sort(false);
                UpdateTodayStatus();
                // Set inside the lock after the rows and count are final; from then on Update may
                // show the empty-list flags.
                _alertsLoaded = true;
            }
        }

        private void IsAvailable_ValueChanged(bool newValue)
        {
            _refreshDemo = true;
        }

        private void SelectedTab_ValueChanged(int newValue)
        {
            // Any tab other than 0 counts as the generated tab, e.g. 1 gives true.
            GeneratedTab.Value = newValue != 0;
        }

        private void UpdateGeneratedAlert(AlertEventData alert)
        {
            // An event is matched by its own Id against existing rows and by IdAlert to its
            // definition; if no definition is loaded, the event is dropped.
            var searchedGenAlert = GeneratedAlerts.Find(d => d.EventData.Id == alert.Id);
            var definedAlert = DefinedAlerts.Find(d => d.AlertData.Id == alert.IdAlert);
            if (definedAlert != null)
            {
                if (searchedGenAlert == null)
                {
                    // A new row is cloned from the definition row with the event and counted
                    // toward TodayGenerated. An existing row only gets a refreshed name, event
                    // data and values, and is not counted again.
                    var modelToAdd = definedAlert.Clone(alert, this);
                    GeneratedAlerts.Add(modelToAdd);
                    UpdateTodayStatus(modelToAdd);
                }
                else
                {
                    searchedGenAlert.Name.StringValue = definedAlert.Name.StringValue;
                    searchedGenAlert.EventData = alert;
                    searchedGenAlert.UpdateValues();
                }
            }
        }

        private void ReloadAlertsFromServer(bool CanStartTimer = true)
        {
            // The reload runs on a thread-pool task, so callers return at once; each step that
            // touches the lists takes the lock itself.
            Task.Run(async () =>
            {
                ShowWaitForResponse();
                // On success the delay invoker is reset, a service message is sent and both lists
                // are rebuilt. On failure the timer is armed only if CanStartTimer, and the wait
                // indicator is hidden here because FillDefinedAlertsAsync is not reached.
                if (await Singleton<CloudService>.Instance.LoadAlertsDefinitionsAsync())
                {
                    _disconnectDelayInvoker.Reset();
                    Singleton<CloudService>.Instance.AlertManager.Connection.SendServiceMsg("Instance_AlertsReceivedEvent");
                    await FillDefinedAlertsAsync();
                }
                else
                {
                    if (CanStartTimer)
                        _disconnectDelayInvoker.Start();
                    HideWaitForResponse();
                }
            });
        }

        private void OnReloadAlertsError()
        {

            // The message is sent only on the first call; later calls send nothing.
            if (_showErrorMsg)
            {
                _showErrorMsg = false;
                Singleton<CloudService>.Instance.ExceptionProvider.SendErrorMessage(AppDictionary.Instance[":AlertsManagerConnectionProblem"]);
            }
        }

        private async Task FillDefinedAlertsAsync()
        {

            try
            {
                ShowWaitForResponse();
                // Definitions are merged before events are fetched, because UpdateGeneratedAlert
                // drops any event whose definition is not in DefinedAlerts.
                PrepareDefinedAlerts();
                // When disconnected, the today count is republished from the current rows, and the
                // event fetch still follows.
                if (!Singleton<CloudService>.Instance.AlertManager.Connection.IsConnected)
                {
                    lock (_collectionAlertsSync)
                    {
                        UpdateTodayStatus();
                    }
                }
                var List = await Singleton<CloudService>.Instance.AlertManager.GetAlertEventsAsync(ALERT_LIMIT, 0);

                // A null result becomes a null list, which FillGeneratedAlerts treats as no
                // events.
                FillGeneratedAlerts(List?.ToList());
            }
            finally
            {
                // The indicator is hidden even if a step throws; the exception then ends the
                // Task.Run started by ReloadAlertsFromServer.
                HideWaitForResponse();
            }
        }

        private void PrepareDefinedAlerts()
        {
            lock (_collectionAlertsSync)
            {
                // Merges rather than replaces. Existing rows keep their object and take the new
                // data, unknown ids are appended, and rows whose id is no longer returned are
                // removed afterwards.
                var alerts = Singleton<CloudService>.Instance.GetAlerts();
                if (alerts == null)
                    Singleton<CloudService>.Instance.AlertManager.Connection.SendServiceMsg("Defined alerts is null");
                if (alerts != null)
                {
                    Singleton<CloudService>.Instance.AlertManager.Connection.SendServiceMsg($"Defined alerts returned count: {alerts.Count}");
                    foreach (AlertDefinitionData alert in alerts)
                    {
                        var data = DefinedAlerts.Find(d => d.AlertData.Id == alert.Id);

                        if (data == null)
                        {
                            AlertManagerAlertDefinitionElementData newAlert = new AlertManagerAlertDefinitionElementData(alert, this);
                            DefinedAlerts.Add(newAlert);
                        }
                        else
                        {
                            data.AlertData = alert;
                            data.UpdateValues();

                            // Generated rows whose AlertData Id matches the updated definition
                            // take its new name.
                            GeneratedAlerts.ForEach(generated =>
                            {
                                if (generated.AlertData.Id == data.AlertData.Id)
                                {
                                    generated.Name.StringValue = data.Name.StringValue;
                                }
                            });
                        }
                    }
                }
                //remove
                if (alerts == null)
                {
                    // A null result from GetAlerts empties the list, so AllDefinedCount becomes
                    // "0".
                    DefinedAlerts.Clear();
                }
                else
                {
                    AlertManagerAlertDefinitionElementData alertToRemove = null;
                    // Find returns only the first match, so each pass removes one stale row and
                    // searches again. For example, two stale rows take three passes, and the last
                    // pass finds none.
                    do
                    {
                        alertToRemove = DefinedAlerts.Find(data => data != null && !alerts.Exists(x => x.Id == data.AlertData.Id));
                        if (alertToRemove != null)
                            DefinedAlerts.Remove(alertToRemove);
                    } while (alertToRemove != null);
                }

                // Sorting and the count update stay inside the lock, so readers never see the list
                // half-merged.
                Sort(true);
                AllDefinedCount.StringValue = DefinedAlerts.Count.ToString();
            }
        }

        private void Sort(bool definedAlerts)
        {
            if (definedAlerts)
            {
                DefinedAlerts.Sort(Compare);
            }
            else
            {
                GeneratedAlerts.Sort(Compare);
            }
        }

        /// <summary>
        /// Null entries sort after everything else, and two nulls compare as 1; otherwise the order
        /// is the elements' own Compare.
        /// </summary>
        internal static int Compare(AlertManagerElementData v1, AlertManagerElementData v2)
        {
            if (v1 == null)
                return 1;

            if (v2 == null)
                return -1;

            return v1.Compare(v2);
        }

        private void Instance_ModificationCancelledEvent(int? alertId)
        {
            // A null id clears nothing; otherwise the first definition row with that Id has its
            // update mark removed.
            if (alertId.HasValue)
            {
                var model = DefinedAlerts.Find(a => a.AlertData.Id == alertId);
                if (model != null)
                    model.IsAboutToUpdate.Value = false;
            }
        }

        private void AlertManager_DeleteAlertHandler(int Arg)
        {
            var model = DefinedAlerts.Find(d => d.IsAboutToRemove.Value);

            if (model != null)
            {
                model.IsAboutToRemove.Value = false;
            }
        }
    }
}

using EvroMex;
using ElteVex;
using ElteVex.Enums;
using Welralin.CommonUi;
using Welralin.CommonUi.Logic;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Welralin.FenveTec.Logic;
using System;
using Sitana.Framework.Ui.Controllers;
using System.Threading.Tasks;

namespace Welralin.FenveTec.Controllers
{
	/// <summary>
	///		Controller for view about connection status with servers.
	/// </summary>
	public class ConnectionStatusController : ModalPageController
	{
        /// <summary>
        ///     Nom services provider.
        /// </summary>
        private readonly NomServiceProvider _nomServicesProvider;

        /// <summary>
        ///     BOS service provider.
        /// </summary>
        private readonly NorsavanServiceProvider _bosServiceProvider;

        /// <summary>
        ///     Timer for refresh RSQL status.
        /// </summary>
        private readonly NomTimer _rsqlStatusTimer;

        /// <summary>
        /// Status of RSQL provider.
        /// </summary>
        public SharedString RsqlStatus = new SharedString();

        /// <summary>
        /// Status of BOS client.
        /// </summary>
        public SharedString BosStatus = new SharedString();

        /// <summary>
        /// Status of WAS.
        /// </summary>
        public SharedString WasStatus = new SharedString();

		        /// <summary>
        /// True if isOpened
        /// </summary>
        public static bool IsOpened = false;

		/// <summary>
        /// Shared value determining if close button should be visible.
        /// </summary>
        public SharedValue<bool> ShowClose = new SharedValue<bool>();

        /// <summary>
        ///     Shared value determining if we should show icon for RSQL with 
        ///     mode - OK (status online).
        /// </summary>
        public SharedValue<bool> ShowRsqlInfoGreen = new SharedValue<bool>();

        /// <summary>
        ///     Shared value determining if we should show icon for RSQL with 
        ///     mode - Transition 1 (connect/disconnect - connecting).
        /// </summary>
        public SharedValue<bool> ShowRsqlInfoYellow = new SharedValue<bool>();

        /// <summary>
        ///     Shared value determining if we should show icon for RSQL with 
        ///     mode - Offline (status offline/connecting).
        /// </summary>
        public SharedValue<bool> ShowRsqlInfoRed = new SharedValue<bool>();

        /// <summary>
        ///     Shared value determining if we should show icon for BOS with 
        ///     mode - OK (status online - logged).
        /// </summary>
        public SharedValue<bool> ShowBosInfoGreen = new SharedValue<bool>();

        /// <summary>
        ///     Shared value determining if we should show icon for BOS with 
        ///     mode - Transition 1 (connecting/handshake/...).
        /// </summary>
        public SharedValue<bool> ShowBosInfoYellow = new SharedValue<bool>();

        /// <summary>
        ///     Shared value determining if we should show icon for BOS with 
        ///     mode - Offline.
        /// </summary>
        public SharedValue<bool> ShowBosInfoRed = new SharedValue<bool>();

        /// <summary>
        ///     Shared value determining if we should show icon for WAS with 
        ///     mode - OK (status online).
        /// </summary>
        public SharedValue<bool> ShowWasInfoGreen = new SharedValue<bool>();

        /// <summary>
        ///     Shared value determining if we should show icon for WAS with 
        ///     mode - Transition 1 (connect/disconnect - connecting).
        /// </summary>
        public SharedValue<bool> ShowWasInfoYellow = new SharedValue<bool>();

        /// <summary>
        ///     Shared value determining if we should show icon for WAS with 
        ///     mode - Offline (status offline/connecting).
        /// </summary>
        public SharedValue<bool> ShowWasInfoRed = new SharedValue<bool>();

        /// <summary>
        ///     Shared value determining if we should show icon for WAS with 
        ///     mode - Intended disconnected.
        /// </summary>
        public SharedValue<bool> ShowWasInfoGray = new SharedValue<bool>();


        /// <summary>
        ///     Shared value determining if we should enable button connect.
        /// </summary>
        public SharedValue<bool> EnableConnect = new SharedValue<bool>();


        /// <summary>
        ///		Constructor.
        /// </summary>
        public ConnectionStatusController()
		{
            // Exclusive mode is entered here and left only in OnViewRemoved, so every construction
            // of this controller must be paired with a removal or the main controller stays
            // exclusive.
            MainController.Current.EnterExclusiveMode();
            IsOpened = true;

            // Ticks every 1000 ms; AutoRise keeps it firing repeatedly until OnViewRemoved clears
            // it.
            _rsqlStatusTimer = new NomTimer(1000);
            _rsqlStatusTimer.AutoRise = true;

            // The market-data link raises no change event here, so its status is polled by this
            // timer, while the broker link pushes changes through BosStatusChangedHandler.
            _rsqlStatusTimer.Callback += _rsqlStatusTimer_Callback;
            _nomServicesProvider = Services.Get<NomServiceProvider>();
            _bosServiceProvider = Services.Get<NorsavanServiceProvider>();
            // This subscription holds a reference to the controller from the provider;
            // OnViewRemoved must run to drop it.
            _bosServiceProvider.BosStatusChangedHandler +=Bos_StatusChangedHandler;
        }

		/// <summary>
		///		Method is called when view was attached to the controller. 
		///	    This method is designed for application specific code.
		/// </summary>
		protected override void OnViewAttached()
		{
			base.OnViewAttached();
            
            // Statuses are read once right away below, so the screen is filled before the first
            // tick a second later.
            _rsqlStatusTimer.Start();
            var delayInSecond = _nomServicesProvider.RsqlDelayInSecond;

            // The market-data and web-service statuses both use the market-data delay, so both
            // show the same delayed state.
            RsqlStatus.StringValue = UiStatusAnalyzer.StatusToString(_nomServicesProvider.RsqlProviderStatus, delayInSecond);
            BosStatus.StringValue = BosStatusAnalyzer.StatusToString(_bosServiceProvider.TallelioClientStatus);
            WasStatus.StringValue = UiStatusAnalyzer.StatusToString(_bosServiceProvider.WasClientStatus, delayInSecond);
            UpdateVisibilityRsqlIcon(_nomServicesProvider.RsqlProviderStatus,
                ProviderStatus.IsDelayed(delayInSecond));
            UpdateVisibilityBosIcon(_bosServiceProvider.TallelioClientStatus);
            UpdateVisibilityWasIcon(_bosServiceProvider.WasClientStatus,
                ProviderStatus.IsDelayed(delayInSecond));

            // Re-enabled on each attach, because OnConnect disables it and closes the screen.
            EnableConnect.Value = true;

            // The close button is shown only while both market data and the broker link are up, so
            // the user cannot leave this screen while either is down.
            UpdateVisibilityButtons(_nomServicesProvider.RsqlProviderStatus, _bosServiceProvider.TallelioClientStatus);
		}

        /// <summary>
        ///  Method is called when view was causea to remove. 
        /// </summary>
        public void OnViewRemoved()
        {
            // Order matters less than completeness: the timer, exclusive mode and the status
            // subscription must all be released here.
            IsOpened = false;
            _rsqlStatusTimer.AutoRise = false;
            _rsqlStatusTimer.Stop();
            MainController.Current.LeaveExclusiveMode();
            _bosServiceProvider.BosStatusChangedHandler -= Bos_StatusChangedHandler;
        }

        /// <summary>
        ///     In this callback methos we are waiting for next signal 
        ///     about change of status from RSLQ.
        /// </summary>
        /// <param name="">sender</param>
        /// <param name="">e</param>
        private void _rsqlStatusTimer_Callback(object sender, EventArgs e)
        {
            // The timer fires off the UI thread; shared values are updated only inside
            // UiTask.BeginInvoke.
            Sitana.Framework.UiTask.BeginInvoke(() =>
            {
                var status = _nomServicesProvider.RsqlProviderStatus;
                var delayInSecond = _nomServicesProvider.RsqlDelayInSecond;
                RsqlStatus.StringValue = UiStatusAnalyzer.StatusToString(status, delayInSecond);
                UpdateVisibilityRsqlIcon(status, ProviderStatus.IsDelayed(delayInSecond));
                UpdateVisibilityButtons(status, _bosServiceProvider.TallelioClientStatus);
                var wasStatus = _bosServiceProvider.WasClientStatus;
                WasStatus.StringValue = UiStatusAnalyzer.StatusToString(wasStatus, delayInSecond);
                UpdateVisibilityWasIcon(wasStatus, ProviderStatus.IsDelayed(delayInSecond));
            });
        }

        /// <summary>
        ///     In this callback methos we are waiting for next signal 
        ///     about change of status from BOS client.
        /// </summary>
        /// <param name="">sender</param>
        /// <param name="TallelioClientStatusEventArgs">args</param>
        private void Bos_StatusChangedHandler(object sender,TallelioClientStatusEventArgs args)
        {
            // The broker status event may arrive on any thread, so the UI update is marshalled;
            // args is captured, so the status shown is the one from this event, not a fresh read.
            Sitana.Framework.UiTask.BeginInvoke(() =>
            {
                BosStatus.StringValue = BosStatusAnalyzer.StatusToString(args.NorsavanClientStatus);

                UpdateVisibilityBosIcon(args.NorsavanClientStatus);
                UpdateVisibilityButtons(_nomServicesProvider.RsqlProviderStatus, args.NorsavanClientStatus);
            });
        }

        /// <summary>
        ///     Determine if close button should be visible.
        ///  </summary>
        /// <param ElteVex.Enums.MainServerStatus="">rsqlStatus</param>
        /// <param EvroMex.TallelioClientStatus="">bosStatus</param>
        private void UpdateVisibilityButtons(MainServerStatus rsqlStatus, TallelioClientStatus bosStatus)
        {
            // True only when market data is available and the broker client is Logged; any other
            // pair hides the close button.
            ShowClose.Value = rsqlStatus == MainServerStatus.MarketInformationAvailable &&
                              bosStatus == TallelioClientStatus.Logged;
        }

        /// <summary>
        ///     Update visibility for icon by status of RSQL.
        /// </summary>
        /// <param ElteVex.Enums.MainServerStatus="">status</param>
        /// <param bool="">isDelayed</param>
        private void UpdateVisibilityRsqlIcon(MainServerStatus status, bool isDelayed)
        {
            // At most one of the three flags is true; if the status maps to another information
            // type all three icons are hidden.
            var informationTypeStatus = UiStatusAnalyzer.StatusToInformationType(status, isDelayed);
            ShowRsqlInfoGreen.Value = informationTypeStatus == InformationType.Ok;
            ShowRsqlInfoYellow.Value = informationTypeStatus == InformationType.Warning;
            ShowRsqlInfoRed.Value = informationTypeStatus == InformationType.Error;
        }

        /// <summary>
        ///     Update visibility for icon by status of WAS.
        /// </summary>
        /// <param ElteVex.Enums.MainServerStatus="">status</param>
        /// <param bool="">isDelayed</param>
        private void UpdateVisibilityWasIcon(MainServerStatus status, bool isDelayed)
        {
            // An intended disconnect shows only the gray icon and skips the delay-based mapping.
            if (status == MainServerStatus.PluginDisconnected)
            {
                ShowWasInfoGreen.Value = false;
                ShowWasInfoYellow.Value = false;
                ShowWasInfoRed.Value = false;
                ShowWasInfoGray.Value = true;
            }
            else
            {
                var informationTypeStatus = UiStatusAnalyzer.StatusToInformationType(status, isDelayed);
                ShowWasInfoGreen.Value = informationTypeStatus == InformationType.Ok;
                ShowWasInfoYellow.Value = informationTypeStatus == InformationType.Warning;
                ShowWasInfoRed.Value = informationTypeStatus == InformationType.Error;
                ShowWasInfoGray.Value = false;
            }
        }

        /// <summary>
        ///     Update visibility for icon by status of BOS.
        /// </summary>
        /// <param EvroMex.TallelioClientStatus="">status</param>
        private void UpdateVisibilityBosIcon(TallelioClientStatus status)
        {
            var informationTypeStatus = BosStatusAnalyzer.StatusToInformationType(status);
            ShowBosInfoGreen.Value = informationTypeStatus == InformationType.Ok;
            ShowBosInfoYellow.Value = informationTypeStatus == InformationType.Warning;
            ShowBosInfoRed.Value = informationTypeStatus == InformationType.Error;
        }

        /// <summary>
        ///   Method called from logout button, logout and shows popup.
        /// </summary>
		public void OnLogout()
        {
            // Closing first means OnViewRemoved releases exclusive mode before the login popup is
            // shown.
            Close();
            Services.Get<NomServiceProvider>().OnIntendedDisconnected();
            UiTask.BeginInvoke(() =>
            {
                _bosServiceProvider.ShowLoginPopupAndLogout();
            });
        }

        /// <summary>
        ///   Method called from connect button, logout and connect.
        /// </summary>
        public void OnConnect()
        {
            // Blocks a second tap while the reconnect runs in the background.
            EnableConnect.Value = false;
            // Logout, reset and reconnect run on a worker thread so the 300 ms wait does not block
            // the UI; the screen closes without waiting for them.
            Task.Factory.StartNew(() =>
            {
                _bosServiceProvider.SilentLogout();
                _bosServiceProvider.ResetStatuses();

                // Give to subscribers time to public off stop disconnect.
                Task.Delay(300).Wait();
                // Runs only after the logout and reset above and the pause, on the same worker
                // thread.
                _bosServiceProvider.ConnectToLastKnowConfiguration();
                
            });
            Close();
        }

        protected override bool OnBack()
        {
            // Back is always consumed, but closes the screen only when both links are up, matching
            // the close button.
            if (ShowClose.Value)
                Close();
            return true;
        }

    }
}

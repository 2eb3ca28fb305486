/*
 * Adapts the shared application behaviour to one brokerage by overriding AppBehavior flags,
 * resource loading, start-up steps and trading hooks. The constructor sets up settings, registers
 * types and a global width. InitApplication registers the BRAND folder that every "[BRAND]/..."
 * path later depends on. OnAppStart wires notifications and then shows the login popup. Order
 * toolbar buttons appear only when an account with statement rights matches the instrument's
 * market segment, and GetMyInstruments builds its list from client position reports on those same
 * accounts. Notifications coming from the TallelioClient service are mapped by category to
 * notification classes and pushed to NotificationsCenter.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using EvroMex;
using EvroMex.Accounts;
using EvroMex.Filters;
using EvroMex.MessagesReceived;
using ElteVex;
using ElteVex.Enums;
using ElteVex.Provider;
using Welralin.FenveTec.Controllers;
using Welralin.FenveTec.Controllers.Content;
using Welralin.FenveTec.DataObject;
using Welralin.FenveTec.Logic.YouTube;
using Welralin.FenveTec.Notifications;
using Welralin.FenveTec.Views;
using Welralin.CommonUi;
using Welralin.CommonUi.Controllers.Content;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.Views;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Json;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Content;
using WasClient;
using Welralin.CommonUi.DataObjects;
using Welralin.FenveTec.Controllers.OneClickTradeProvider;

namespace Welralin.FenveTec.Logic
{
    /// <summary>
    /// The brokerage-specific application behaviour: branding, buy and sell entry points,
    /// notifications and the client's own instruments.
    /// </summary>
    public class NorsavanBehavior : AppBehavior
    {
        public override bool EnableBuySell => true;

        /// <summary>
        /// The close button for fullscreen charts is shown only when IsTablet is true.
        /// </summary>
        public override bool ShowFullscreenChartCloseButton => IsTablet;
        public override bool ChartToolbarSeparatorForFullscreen => true;

        public override bool EnableReturnFromDisposition => true;

        public override bool AlwaysShowOffersPanel => false;

        public override bool ShowTabsMenuInToolbar => true;

        /// <summary>
        /// Reads the Demo flag from the authorization settings service on every access, so a change
        /// of session is reflected without recreating this object.
        /// </summary>
        public override bool DisableAssetManagement => Services.Get<AuthorizationSettingsNorsavan>().Demo;

        public override bool CloudAvailable => true;

        public override string HelpUrl => "http://broker.example/narzedzia/mobile/";

        /// <summary>
        /// Alert event type help points at the same page as general help.
        /// </summary>
        public override string HelpAlertEventTypeUrl => HelpUrl;

        public override bool AlertEmailEnabled => false;

        public override bool CloudShowID => false;

        /// <summary>
        /// Two inputs choose among four identifiers: whether the "dev" symbol is defined and
        /// whether IsTablet is true.
        /// </summary>
        public override string AppId
        {
            get
            {
                if (DefinedSymbols.HasSymbol("dev"))
                {
                    if (!IsTablet)
                        return "bossaMobileDev";
                    else
                        return "bossaMobilePlusDev";
                }
                else
                {
                    if (!IsTablet)
                        return "bossaMobile";
                    else
                        return "bossaMobilePlus";
                }
            }
        }

        public override string Theme
        {
            get
            {
                // Any theme number other than 1 or 2, including 0, yields an empty suffix, which
                // gives the default look.
                switch (SingletonSettings<CommonSettings>.Instance.Theme)
                {
                    case 1:
                        return "-Blue";
                    case 2:
                        return "-White";
                    default:
                        return String.Empty;
                }
            }
        }

        public NorsavanBehavior(bool tablet) : base(tablet)
        {
            // "dev" is always defined here, so AppId always takes its development branch.
            DefinedSymbols.Define("dev");

            // This Init call runs in the constructor, ahead of any later read of the authorization
            // settings service such as DisableAssetManagement.
            AuthorizationSettingsNorsavan.Init();
            TableItemBos.Register();
            // Registers NorsavanEmptyController as the controller type used for empty content.
            EmptyContent.RegisterControllerType(typeof(NorsavanEmptyController));

            // Publishes the HTML container width as a global variable: stretched on tablets,
            // otherwise a Length built from 0.0 and 2.0 as given.
            Singleton<GlobalVariables>.Instance.SetValue("PapHtmlContainerWidth",
                IsTablet ? Length.Stretch : new Length(0.0, 2.0));
        }

        /// <summary>
        /// The "[BRAND]" paths here resolve through the special folder that InitApplication
        /// registers, so they work only after it has run.
        /// </summary>
        public override void LoadResources()
        {
            Texture2D tex = ContentLoader.Current.Load<Texture2D>("[BRAND]/Ui/Flags");
            // The using declaration keeps the CSV stream open for the UiFlag.Init call and
            // disposes of it when the method ends.
            using var stream = ContentLoader.Current.Open("[BRAND]/Ui/Flags.csv");
            // Passes the flag atlas texture together with its CSV index. The two numbers are
            // handed to UiFlag as they stand.
            UiFlag.Init(tex, stream, 61, 31);

            // Sets the increase, decrease and correction icons with their matching colours from
            // the colour manager; the two 0.5f values are passed through unchanged.
            UiMacroCalendarRow.Init("[BRAND]/Ui/MacroCalendarIncrease", "[BRAND]/Ui/MacroCalendarDecrease", "[BRAND]/Ui/MacroCalendarCorrection", ColorsManager.Instance[":IndexActualIncreaseColor"], ColorsManager.Instance[":IndexActualDecreaseColor"], ColorsManager.Instance[":IndexActualNeutralColor"], 0.5f, 0.5f);
        }

        /// <summary>
        /// Overridden with an empty body, so nothing is done at this step for this brand.
        /// </summary>
        protected override void SetYoutubePlayer()
        {
        }

        protected override void InitApplication()
        {
            // Base initialisation runs first, and the folder is registered after it.
            base.InitApplication();

            // Registers the "BRAND" folder used by every "[BRAND]/..." content path in this class.
            ContentLoader.Current.AddSpecialFolder("BRAND", "Norsavan");
        }

        public override void OnAppStart()
        {
            // Notifications are wired before the login popup is shown and before the base start-up
            // logic runs.
            InitNotifications();
            ModalPopupController.Current.Show("[BRAND]/[VERSION]/Views/Login/Popup");
            base.OnAppStart();
        }


        /// <summary>
        /// Startup type "5" opens the orders content on its Outlook page; every other type is
        /// handed to the base handling.
        /// </summary>
        protected override void RunStartupAction(Dictionary<string, string> parameters)
        {
            // The indexer throws when "type" is absent from the startup parameters.
            if (parameters["type"] == "5")
            {
                // The navigation is queued through UiTask.BeginInvoke and is not run inline.
                UiTask.BeginInvoke(() => { OrdersContent.Show(OrdersContent.ContentIndex.Outlook); });
            }
            else
            {
                base.RunStartupAction(parameters);
            }
        }

        /// <summary>
        /// Buy and Sell both open the order form from the Up side and differ only in the order
        /// side; the offer index is passed along unchanged.
        /// </summary>
        public override void Buy(Symbol symbol, int offer)
        {
            MakeOrderController.Show(UiDispositionAndContent.Side.Up, symbol, OrderSide.SideValue.Buy, offer);
        }

        public override void Sell(Symbol symbol, int offer)
        {
            MakeOrderController.Show(UiDispositionAndContent.Side.Up, symbol, OrderSide.SideValue.Sell, offer);
        }

        /// <summary>
        /// The popup opens only when activated, when it is not already open and while the login
        /// screen is not showing, so it is not stacked on top of login or opened twice.
        /// </summary>
        public override void NavigateToConnectionStatus(bool isActivated)
        {
            if (isActivated && !ConnectionStatusController.IsOpened && !MainController.Current.IsOpenedLoginScreen.Value)
            {
                ModalPopupController.Current.Show("[BRAND]/Views/ConnectionStatus");
            }
        }

        /// <summary>
        /// The caller receives the binding as an IDisposable and is the one to dispose of it.
        /// </summary>
        public override IDisposable GenerateBelowChartPanelBinding(InstrumentContent content)
        {
            return new BelowChartPanelBinding(content);
        }

        /// <summary>
        /// Returns null when the definition file can't be loaded; otherwise UpdateAssetData runs
        /// only after the view is created and its Controller is set.
        /// </summary>
        public override UiView GenerateDetailsView(InstrumentContent content)
        {
            var file = ContentLoader.Current.Load<DefinitionFile>("[BRAND]/[VERSION]/Views/Details");
            if (file is null)
                return null;

            var controller = new DetailsBosController(content);

            var view = (UiView)file.CreateInstance(controller, null);
            view.Controller = controller;
            controller.UpdateAssetData();

            return view;
        }

        public override void AddBuySellInstrumentToolbar(Symbol symbol, SymbolProperties symbolProperties, UiDispositionAndContent.Side side)
        {
            // Without properties, or for a non-transaction asset, no order toolbar is added.
            if ((symbolProperties is null) || (!symbol.IsTransactionAsset(symbolProperties)))
                return;

            // Account rights are checked only after the property and transaction-asset checks
            // above have passed.
            if (CanMakeTransactionOnInstrument(symbolProperties))
            {
                ToolbarSection section = ToolbarController.Current.Toolbar.AddSection(AppDictionary.Instance[":NorsavanBehaviorToolbarAddCommsion"]);
                // Every toolbar button uses the side given to this method, and Buy and Sell open
                // the order form at offer 0.
                section.AddItem(AppDictionary.Instance[":NorsavanBehaviorToolbarAddCommsionBuy"], "[BRAND]/Ui/Toolbar/MakeOrderBuy", true,
                    () => MakeOrderController.Show(side, symbol, OrderSide.SideValue.Buy, 0));
                section.AddItem(AppDictionary.Instance[":NorsavanBehaviorToolbarAddCommsionSell"], "[BRAND]/Ui/Toolbar/MakeOrderSell", true,
                    () => MakeOrderController.Show(side, symbol, OrderSide.SideValue.Sell, 0));

                // The extra order item is offered only for markets recognised by IsFromGpw.
                if (symbol.Market.IsFromGpw())
                        section.AddItem(AppDictionary.Instance[":NorsavanBehaviorToolbarAddCommsionPut"], "[BRAND]/Ui/Toolbar/MakeOrderDdm", true,
                        () => MakeDdmOrder.Show(side, symbol, 0));
            }
        }

        /// <summary>
        /// For example, a Contr symbol with only a cash account yields false, while a contract
        /// account would make it true; an account in neither segment counts for nothing.
        /// </summary>
        public override bool CanMakeTransactionOnInstrument(SymbolProperties symbolProperties)
        {
            bool hasContracted = false, hasCash = false;

            // Only accounts with statement rights count. Each is classed as cash or contract, and
            // cash is checked first.
            foreach (var account in Services.Get<NorsavanServiceProvider>().GetSpecificBrokerAccounts(account => account.HasRightToStatment()))
            {
                if (account.IsFromMarketSemgent(MarketSegment.ValueMarket.Cash))
                    hasCash = true;
                else if (account.IsFromMarketSemgent(MarketSegment.ValueMarket.Contr))
                    hasContracted = true;
            }

            if (CanMakeOrder(symbolProperties, hasContracted, hasCash))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Symbols are only appended to the list, which is never cleared here.
        /// </summary>
        public override bool GetMyInstruments(bool takeIntoAccountSettings, List<Symbol> list)
        {
            var serviceProvider = Services.Get<NorsavanServiceProvider>();
            // Returns false while position reports are still incomplete or no account qualifies,
            // and true when the list is final, which can include a deliberately empty list when
            // the setting hides own instruments.
            if (!serviceProvider.AllPositionsReportsGot)
            {
                return false;
            }

            if (takeIntoAccountSettings && !SingletonSettings<NorsavanSettings>.Instance.ShowMyInstruments)
            {
                return true;
            }

            // A hash set gives a quick Contains check for each report and collapses repeated
            // account numbers.
            var accountNumbers = serviceProvider
                .GetSpecificBrokerAccounts(account => account.HasRightToStatment())
                .Select(x => x.Number)
                .ToHashSet();

            if(accountNumbers.Count == 0)
            {
                return false;
            }

            // Financial-data and empty or removed reports are skipped, and only positions on
            // qualifying accounts whose symbol can be resolved are added. Duplicates are not
            // filtered out.
            Services.Get<TallelioClient>()?.GetAllReceivedPositionReports()
                .ForEach((report) =>
                {
                    if (!report.IsFinancialData && !report.IsEmptyOrRemoved && accountNumbers.Contains(report.AccountNumber))
                    {
                        var symbol = serviceProvider.FindSymbolByMarketIsin(report.Market, report.Isin);
                        if (symbol is not null)
                        {
                            list.Add(symbol);
                        }
                    }
                });

            return true;
        }

        private bool CanMakeOrder(SymbolProperties symbolProperties, bool hasContracted,bool hasCash)
        {
            // Segment None is never tradable. Cash and contract segments each need an account of
            // the matching kind.
            if(!hasContracted && symbolProperties.MarketSegment.Value == MarketSegment.ValueMarket.Contr)
            {
                return false;
            }

            if(!hasCash && symbolProperties.MarketSegment.Value == MarketSegment.ValueMarket.Cash)
            {
                return false;
            }

            // With hasCash true and hasContracted false, a Cash symbol reaches this line and
            // yields true, while a None symbol yields false.
            return symbolProperties.MarketSegment.Value != MarketSegment.ValueMarket.None;
        }

        private void InitNotifications()
        {
            // The notifications view is added before any client handler is attached.
            AddNotificationsView();

            // Handlers are attached to the TallelioClient service; repeated calls would attach them
            // again.
            Services.Get<TallelioClient>().StatusChangedHandler += NorsavanBehavior_StatusChangedHandler;
            Services.Get<TallelioClient>().ImageEndForPositionHandler += NorsavanBehavior_ImageEndForPositionHandler;
            Services.Get<TallelioClient>().NotificationHandler += NorsavanBehavior_NotificationHandler;
        }

        private void NorsavanBehavior_StatusChangedHandler(object sender, TallelioClientStatusEventArgs args)
        {
            // Only the Stopped status has an effect; every other status is ignored.
            if (args.NorsavanClientStatus == TallelioClientStatus.Stopped)
            {
                // Stopping the client drops all pending notifications.
                NotificationsCenter.Clear();
            }
        }

        /// <summary>
        /// Attached to the client but empty, so the end of a positions image triggers no action
        /// here.
        /// </summary>
        private void NorsavanBehavior_ImageEndForPositionHandler(object sender, PositionsImageEndEventArgs args)
        {
        }

        private void AddNotificationsView()
        {
            // The view is created with MainController.Current as its controller and placed inside
            // the MainScreen border.
            UiView notificationsView = (UiView)DefinitionFile.Load("[BRAND]/Views/Notifications").CreateInstance(MainController.Current, null);
            UiBorder mainScreen = MainController.Current.Find<UiBorder>("MainScreen");

            mainScreen.Add(notificationsView);
        }

        private void NorsavanBehavior_NotificationHandler(object sender, NotoficationEventArgs args)
        {
            // Incremental news items are never shown as notifications, and categories with no
            // mapping below are ignored.
            if (args.News.OutlookType.Value == OutlookType.OutlookTypeValue.IncrementalNews)
                return;

            // Each of six categories maps to one notification class; for example, ExecutionReport
            // becomes NotificationRealisation and CompanyRelation becomes NotificationIncome.
            switch (args.News.NotificationCategory.Value)
            {
                case NotificationCategory.NotificationCategoryValue.Helpdesk:
                    NotificationsCenter.PushNotification(new NotificationHelpdesk(args.News));
                    break;
                case NotificationCategory.NotificationCategoryValue.ExecutionReport:
                    NotificationsCenter.PushNotification(new NotificationRealisation(args.News));
                    break;
                case NotificationCategory.NotificationCategoryValue.Outlook:
                    NotificationsCenter.PushNotification(new NotificationOutlook(args.News));
                    break;
                case NotificationCategory.NotificationCategoryValue.System:
                    NotificationsCenter.PushNotification(new NotificationApplication(args.News));
                    break;
                case NotificationCategory.NotificationCategoryValue.Alert:
                    NotificationsCenter.PushNotification(new NotificationAlert(args.News));
                    break;
                case NotificationCategory.NotificationCategoryValue.CompanyRelation:
                    NotificationsCenter.PushNotification(new NotificationIncome(args.News));
                    break;
                default: return;
            }
        }
    }
}

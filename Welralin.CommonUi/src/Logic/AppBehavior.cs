/*
 * Abstract per-application configuration and startup sequence for the shared UI.
 * InitApplication(contentRoot, viewToLoad) wires theme changes and initializes content loading,
 * then calls the subclass hook. It then loads the language dictionary, colors and styles, and
 * finally the root view. Startup parameters and the startup action meet through
 * _runStartuoActionImmediately: parameters arriving before OnAppStart wait until RunStartupAction
 * consumes them, and parameters arriving after are run at once on the UI task. The remaining
 * virtual members are feature switches and hooks whose defaults turn the feature off or do
 * nothing.
 */
using Microsoft.Xna.Framework;
using Welralin.CommonUi.Panels;
using ElteVex.Provider;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Diagnostics;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Welralin.CommonUi.Logic
{
    public abstract class AppBehavior
    {
        private Dictionary<string, string> _startupParameters;
        private bool _tablet;
        /// <summary>
        /// Set once RunStartupAction has run; from then on, SetStartupParameters schedules the
        /// action itself.
        /// </summary>
        private bool _runStartuoActionImmediately;
        private string _languageId;
        public CultureInfo CurrentCulture { get; private set; }
        public bool IsTablet { get { return _tablet; } }


        public abstract bool CloudAvailable { get; }
        public abstract bool CloudShowID { get; }
        public abstract bool AlertEmailEnabled { get; }
        public abstract string HelpUrl { get; }
        public abstract string HelpAlertEventTypeUrl { get; }
        public abstract string AppId { get; }

        public virtual bool EnableBuySell { get { return false; } }
        public virtual bool ShowFullscreenChartCloseButton { get { return false; } }
        public virtual bool ChartToolbarSeparatorForFullscreen { get { return false; } }
        public virtual bool EnableReturnFromDisposition { get { return false; } }
        public virtual bool AlwaysShowOffersPanel { get { return true; } }
        public virtual bool DisableAssetManagement { get { return false; } }
        public virtual bool ShowTabsMenuInToolbar { get { return false; } }

        public virtual string Theme { get { return string.Empty; } }

        protected AppBehavior(bool tablet)
        {
            _tablet = tablet;
        }

        /// <summary>
        /// Parameters set before the first RunStartupAction are kept until then. Later ones replace
        /// any unconsumed set and are run through UiTask.BeginInvoke.
        /// </summary>
        public void SetStartupParameters(Dictionary<string, string> startupParameters)
        {
            _startupParameters = startupParameters;

            if (_runStartuoActionImmediately)
                UiTask.BeginInvoke(RunStartupAction);
        }

        /// <summary>
        /// Loads the default dictionary only while no explicit language is set; after
        /// SetLanguage(null), it loads the default again on every call.
        /// </summary>
        public void SetLanguage()
        {
            if (_languageId == null)
                SetLanguage(null);
        }

        protected virtual void SetYoutubePlayer()
        {
        }

        /// <summary>
        /// The previous language symbol is undefined first, so at most one language symbol stays
        /// defined. A null id loads the default dictionary files; an id such as "eng" loads
        /// "Ui/Common-Dictionary-eng.txt" and its brand counterpart and defines "eng" as a symbol.
        /// Only "eng" selects en-US; every other value, null included, selects pl-PL.
        /// </summary>
        public void SetLanguage(string languageId)
        {
            if(_languageId != null)
                DefinedSymbols.Undefine(_languageId);

            if (languageId == null)
            {
                AppDictionary.Instance.Load(" \t", new[] { "Ui/Common-Dictionary.txt", "[BRAND]/Ui/[BRAND]-Dictionary.txt" });
            }
            else
            {
                AppDictionary.Instance.Load(" \t", new[] { "Ui/Common-Dictionary-" + languageId + ".txt",
                                                           "[BRAND]/Ui/[BRAND]-Dictionary-" + languageId + ".txt" });
                DefinedSymbols.Define(languageId);
            }

            SetYoutubePlayer();

            _languageId = languageId;

            if (languageId == "eng")
                CurrentCulture = new CultureInfo("en-US");
            else
                CurrentCulture = new CultureInfo("pl-PL");
        }

        /// <summary>
        /// Parameters are consumed once and cleared, so a later call without new parameters only
        /// keeps the flag set.
        /// </summary>
        public void RunStartupAction()
        {
            if (_startupParameters != null)
            {
                RunStartupAction(_startupParameters);
                _startupParameters = null;
            }
            _runStartuoActionImmediately = true;
        }

        /// <summary>
        /// The parameters must contain a "type" key, or the dictionary indexer throws. "1" opens
        /// defined alerts, "2" the alert history, and other values are ignored.
        /// </summary>
        protected virtual void RunStartupAction(Dictionary<string, string> parameters)
        {
            switch (parameters["type"])
            {
                case "1":
                    AlertsManagerContent.ShowDefined();
                    break;
                case "2":
                    AlertsManagerContent.ShowHistory();
                    break;
            }
        }

        protected virtual void InitApplication()
        {
        }

        /// <summary>
        /// The virtual InitApplication hook runs before SetLanguage. A subclass that sets a
        /// language there keeps it, because the parameterless SetLanguage only loads the default
        /// when none is set. Colors are appended before styles are loaded, and the view comes last.
        /// </summary>
        public void InitApplication(string contentRoot, string viewToLoad = null)
        {
            // Each theme change appends the colors file for the current Theme and reloads the
            // background; the same path is loaded once directly below.
            SingletonSettings<CommonSettings>.Instance.ThemeChanged += () =>
            {
                Singleton<ColorsManager>.Instance.Append(string.Format("[BRAND]/Styles/Colors{0}.txt", Theme));
                MainController.Current.ReloadBackground();
            };

            // Service mode follows whether the "dev" symbol is defined.
            ServiceMode.Enabled = DefinedSymbols.HasSymbol("dev");

            Sitana.Framework.Content.ContentLoader.Init(AppMain.Current.Services, contentRoot);
            // The VERSION special folder maps to "Max" on tablets and "Mobile" otherwise.
            Sitana.Framework.Content.ContentLoader.Current.AddSpecialFolder("VERSION", 
                                IsTablet ? "Max" : "Mobile");

            InitApplication();

            SetLanguage();
            Singleton<ColorsManager>.Instance.Append(string.Format("[BRAND]/Styles/Colors{0}.txt", Theme));

            // Brand styles are optional and a failure to load them is ignored, while the common
            // AppStyles below must load.
            try
            {
                Sitana.Framework.Cs.Singleton<StylesManager>.Instance.LoadStyles("[BRAND]/Styles/BrandStyles", true);
            }
            catch
            {

            }
            

            Sitana.Framework.Cs.Singleton<StylesManager>.Instance.LoadStyles("Styles/AppStyles", true);

            // Without an explicit view, IsTablet chooses between the tablet and phone root views.
            if (viewToLoad == null)
                AppMain.Current.LoadView(IsTablet ? "Views/Max" : "Views/Mobile");
            else
                AppMain.Current.LoadView(viewToLoad);

            AppMain.Current.RedrawFrequency = 3;
        }

        public virtual void OnAppStart()
        {
            RunStartupAction();
        }

        public virtual void LoadResources()
        {
        }

        public virtual void Buy(Symbol symbol, int offer)
        {
        }

        public virtual void Sell(Symbol symbol, int offer)
        {
        }

        public virtual void NavigateToConnectionStatus(bool isActivated)
        {
        }

        /// <summary>
        /// The defaults below return null or false, so callers must accept the feature being
        /// absent.
        /// </summary>
        public virtual IDisposable GenerateBelowChartPanelBinding(InstrumentContent content)
        {
            return null;
        }

        public virtual UiView GenerateDetailsView(InstrumentContent content)
        {
            return null;
        }

        public virtual void AddBuySellInstrumentToolbar(Symbol symbol, SymbolProperties symbolProperties, Welralin.CommonUi.Views.UiDispositionAndContent.Side side)
        {
        }

        public virtual bool CanMakeTransactionOnInstrument(SymbolProperties symbolProperties)
        {
            return false;
        }

        public virtual bool GetMyInstruments(bool takeIntoAccountSettings, List<Symbol> list)
        {
            return false;
        }
    }
}

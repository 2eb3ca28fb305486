/*
 * Controller for one screen. It registers itself with MainController when its view attaches and
 * unregisters in OnRemoved. It collects the tabbed panels that register with it and passes
 * orientation calls to the first panel. It also owns the fullscreen chart: the placeholder must be
 * supplied through OnAddedFullscreenChartPlaceholder before ShowFullscreenChart runs. The open
 * chart's content and view are held until CloseFullscreenChart or the back action releases them.
 */
namespace Welralin.CommonUi
{
    using System;
    using System.Collections.Generic;
    using Welralin.CommonUi.Logic;
    using Welralin.CommonUi.Views;
    using Sitana.Framework;
    using Sitana.Framework.Content;
    using Sitana.Framework.Cs;
    using Sitana.Framework.Input.Interfaces;
    using Sitana.Framework.Misc;
    using Sitana.Framework.Ui.Controllers;
    using Sitana.Framework.Ui.DefinitionFiles;
    using Sitana.Framework.Ui.Views;

    public class ScreenController : UiController, IBackable
    {
        private UiBorder _chartPlaceholder;
        private UiView _currentChartView;
        private InstrumentContent _currentInstrumentContent;

        public readonly SharedValue<bool> ShowChartFullscreen = new SharedValue<bool>(false);
        /// <summary>
        /// In registration order; index 0 receives landscape changes.
        /// </summary>
        private readonly List<TabbedPanelController> _panels = new List<TabbedPanelController>();

        public bool ShowFullscreenChartCloseButton => Services.Get<AppBehavior>().ShowFullscreenChartCloseButton;

        public bool CanEnterLandscape
        {
            get
            {
                // Landscape is allowed only with exactly one panel that itself allows it.
                return _panels.Count == 1 && _panels[0].CanEnterLandscape;
            }
        }

        public bool HasPanel(TabbedPanelController panel)
        {
            return _panels.Contains(panel);
        }

        public void GoLandscape(bool landscape)
        {
            // Throws if no panel has registered yet.
            _panels[0].GoLandscape(landscape);
        }

        public void OnAddedFullscreenChartPlaceholder(UiBorder sender)
        {
            _chartPlaceholder = sender;
        }

        protected override void OnViewAttached()
        {
            base.OnViewAttached();
            MainController.Current.RegisterScreen(this);
        }

        public void OnRemoved()
        {
            MainController.Current.UnregisterScreen(this);
        }

        public void RegisterPanel(TabbedPanelController panelController)
        {
            _panels.Add(panelController);
        }

        /// <summary>
        /// The chart view is built from the FullscreenChart definition with content.Chart as its
        /// argument. While shown, the screen is registered for keyboard and back handling.
        /// </summary>
        public void ShowFullscreenChart(InstrumentContent content)
        {
            DefinitionFile file = ContentLoader.Current.Load<DefinitionFile>("[VERSION]/Views/FullscreenChart");

            if (file != null)
            {
                _currentChartView = (UiView)file.CreateInstance(this, content.Chart);
            }

            if (_currentChartView != null)
            {
                _chartPlaceholder.Add(_currentChartView);

                _chartPlaceholder.RecalcLayout();

                _currentInstrumentContent = content;

                ShowChartFullscreen.Value = true;

                Singleton<ExtendedKeyboardManager>.Instance.Add(this);
            }
        }

        /// <summary>
        /// Returns whether the chart was flagged as shown, then resets the flag; calling it again
        /// returns false.
        /// </summary>
        public bool CloseFullscreenChart()
        {
            if (_currentInstrumentContent != null)
            {
                _currentInstrumentContent.OnCloseFullscreen();
                _currentInstrumentContent = null;
            }

            if (_currentChartView != null)
            {
                if (_chartPlaceholder != null)
                {
                    _chartPlaceholder.Remove(_currentChartView);
                }

                _currentChartView = null;

                Singleton<ExtendedKeyboardManager>.Instance.Remove(this);
            }

            bool result = ShowChartFullscreen.Value;
            ShowChartFullscreen.Value = false;
            return result;
        }

        /// <summary>
        /// Valid only while a fullscreen chart is open, because it uses the current content and
        /// view. The toolbar is shown at the chart view's screen bounds.
        /// </summary>
        public void ShowToolbar()
        {
            ToolbarController.Current.Toolbar.Clear();
            ToolbarController.Current.Toolbar.OnTouchHandler = null;

            _currentInstrumentContent.FillChartToolbar();

            Services.Get<AppBehavior>().AddBuySellInstrumentToolbar(_currentInstrumentContent.Symbol, _currentInstrumentContent.Data.Properties, UiDispositionAndContent.Side.Right);

            ToolbarController.Current.Show(_currentChartView.ScreenBounds, int.MaxValue);
        }

        public void SkipGesture()
        {
        }

        public TabbedPanelController FindPanel(string name)
        {
            // Returns the first panel whose Id matches, or null if there is none.
            return _panels.Find(p => p.Id == name);
        }

        bool IBackable.OnBack()
        {
            // Back closes an open fullscreen chart and reports it as handled; otherwise it is
            // passed on.
            if (_currentInstrumentContent != null)
            {
                CloseFullscreenChart();
                return true;
            }

            return false;
        }
    }
}

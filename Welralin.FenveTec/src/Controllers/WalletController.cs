/*
 * Drives the wallet panel, where a row of radio tabs in a horizontal scroll view picks the content
 * screen to show. The chosen index is kept in step across CurrentWalletIndex, the WalletContent's
 * SelectedContentScreen and a content slider. Child controllers for the account summary and
 * positions arrive through the On...Added callbacks; settings stored here are pushed into them
 * when they arrive, and their summary, currency and share values are bound back into this
 * controller's shared values. Update runs each frame: it enables and drives the scroll arrows and
 * carries out any pending scroll to the selected tab. Subscriptions are dropped in OnViewDetached
 * and ViewRemoved.
 */
using System.Collections.Generic;
using EvroMex.Accounts;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.ButtonDrawables;

namespace Welralin.FenveTec.Controllers
{
    /// <summary>
    /// Account panel controller.
    /// </summary>
    public class WalletController : AccountContentControllerBase
    {
        #region Private fields

        /// <summary>
        /// Tab index that Update should scroll into view on its next run; -1 means nothing is
        /// pending, and Update resets it to -1 after scrolling.
        /// </summary>
        int _scrollToButton = -1;
        UiButton _leftArrow;
        UiButton _rightArrow;
        UiScrollView _scroll;
        /// <summary>
        /// Collected through OnAddedRadio; Update searches this list for the tab to scroll to.
        /// </summary>
        readonly List<UiRadioButton> _radios = new List<UiRadioButton>();
        /// <summary>
        /// Every child controller passed to OnUiControllerAdded; each one gets OnViewDetached when
        /// this controller is detached.
        /// </summary>
        readonly List<Sitana.Framework.Ui.Controllers.UiController> _controllersList = new List<Sitana.Framework.Ui.Controllers.UiController>();

        AccountSummaryController _accountSummaryController;
        PositionsController _positionsController;

        #endregion

        #region Public fields

        public readonly SharedValue<int> CurrentWalletIndex = new SharedValue<int>();
        public readonly SharedValue<int> CurrentSummaryIndex = new SharedValue<int>();
        /// <summary>
        /// Not readonly because OnAccountSummaryAdded replaces this instance with the account
        /// summary controller's own currency value, so both then share one object.
        /// </summary>
        public SharedValue<int> CurrentCurrencyIndex = new SharedValue<int>();

        public readonly SharedValue<bool> ShareAccount = new SharedValue<bool>(false);

        #endregion

        #region Private properties

        /// <summary>
        /// The button is looked up once by name and cached; the same lazy lookup serves RightArrow
        /// and Scroll.
        /// </summary>
        UiButton LeftArrow
        {
            get
            {
                return _leftArrow
                 ?? (_leftArrow = Find<UiButton>("LeftArrow"));
            }
        }

        UiButton RightArrow
        {
            get
            {
                return _rightArrow
                 ?? (_rightArrow = Find<UiButton>("RightArrow"));
            }
        }

        UiScrollView Scroll
        {
            get
            {
                return _scroll
                 ?? (_scroll = Find<UiScrollView>("WalletTabs"));
            }
        }

        Sitana.Framework.Ui.Interfaces.IScrolledElement ScrollInterface { get { return Scroll; } }

        #endregion

        WalletContent _content;
        bool _isCurrentPrice;
        Welralin.FenveTec.DataObjects.ValuationCurrencyType _valuationType;

        #region Public properties

        public int SelectedContentIndex
        {
            get
            {
                return (int)_content.SelectedContentScreen.Value;
            }
        }

        public WalletContent Content
        {
            get
            {
                return _content;
            }
        }

        public bool IsCurrentPrice
        {
            get
            {
                return _isCurrentPrice;
            }

            // The value is stored even when no positions controller exists yet, so
            // OnPositionsSummaryAdded can apply it later; ValuationCurrency below works the same
            // way.
            set
            {
                _isCurrentPrice = value;

                if (_positionsController != null)
                {
                    _positionsController.IsCurrentPrice = value;
                }
            }
        }

        public Welralin.FenveTec.DataObjects.ValuationCurrencyType ValuationCurrency
        {
            get
            {
                return _valuationType;
            }

            set
            {
                _valuationType = value;

                if (_positionsController != null)
                {
                    _positionsController.ValuationCurrency = value;
                }
            }
        }

        public bool IsCurrentPriceEnabled
        {
            get
            {
                // The null-conditional chain gives null when there is no service or no active
                // broker account, and comparing with true turns that null into false.
                var b = Services.Get<NorsavanServiceProvider>()?.GetActiveBrokerAccount()?.IsFromMarketSemgent(ElteVex.MarketSegment.ValueMarket.WSE);
                return b == true;
            }
        }

        public bool IsValuationCurrencyPriceEnabled
        {
            get
            {
                // Needs both a WSE account and an attached positions controller that reports a
                // multi-currency account; either missing gives false.
                var b = Services.Get<NorsavanServiceProvider>()?.GetActiveBrokerAccount()?.IsFromMarketSemgent(ElteVex.MarketSegment.ValueMarket.WSE);
                if (b == true)
                {
                    return _positionsController?.ActiveAccountIsMultiCurrency == true;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion

        #region Initialization

        public WalletController(
              WalletContent content
            , bool isCurrentPrice
            , Welralin.FenveTec.DataObjects.ValuationCurrencyType valuationType
            )
        {
            Icon = "Norsavan/Ui/Icon.Wallet";
            Title = Strings.WalletControllerTitle;

            IsCurrentPrice = isCurrentPrice;
            ValuationCurrency = valuationType;

            ShowSeparator = false;

            _content = content;
            // Both the content's screen value and CurrentWalletIndex feed UpdateSelectedIndex, so
            // a change on either side updates the other and the slider.
            content.SelectedContentScreen.ValueChanged += UpdateSelectedIndex;

            CurrentWalletIndex.ValueChanged += UpdateSelectedIndex;

            // This assignment runs before the lambda below is attached, so only
            // UpdateSelectedIndex reacts to the starting value.
            CurrentWalletIndex.Value = (int)content.SelectedContentScreen.Value;
            _scrollToButton = CurrentWalletIndex.Value;

            CurrentWalletIndex.ValueChanged += (int index) =>
            {
                content.SelectedContentScreen.Value = (WalletContent.ContentIndex)index;
                _scrollToButton = index;
            };

            // Forwards the summary index down to the account summary controller;
            // CurrentAccountSummaryIndex_ValueChanged carries changes back up, making the binding
            // two-way.
            CurrentSummaryIndex.ValueChanged += (int index) =>
            {
                if (_accountSummaryController != null)
                {
                    _accountSummaryController.CurrentAccountSummaryIndex.Value = index;
                }
            };
        }

        void CurrentAccountSummaryIndex_ValueChanged(int newValue)
        {
            CurrentSummaryIndex.Value = newValue;
        }

        #endregion

        internal void AddDetachController(UiController controller)
        {
            _content.AddDetachController(controller);
        }

        public void OnUiControllerAdded(UiView view)
        {
            if (view.Controller is UiController controller)
            {
                _controllersList.Add(controller);
            }
        }

        /// <summary>
        /// Called when the account summary view is added; it binds the summary index, currency
        /// index and share flag to this controller.
        /// </summary>
        public void OnAccountSummaryAdded(UiView view)
        {
            _accountSummaryController = view.Controller as AccountSummaryController;
            if (_accountSummaryController != null)
            {
                _accountSummaryController.CurrentAccountSummaryIndex.ValueChanged += CurrentAccountSummaryIndex_ValueChanged;

                CurrentSummaryIndex.Value = _accountSummaryController.CurrentAccountSummaryIndex.Value;

                // A nonzero currency index chosen before the child appeared is pushed into it; for
                // example 2 sets the child's currency to 2, while 0 keeps the child's own value.
                if (CurrentCurrencyIndex.Value != 0)
                {
                    _accountSummaryController.CurrentAccountCurrencyIndex.Value = CurrentCurrencyIndex.Value;
                }
                CurrentCurrencyIndex = _accountSummaryController.CurrentAccountCurrencyIndex;

                _accountSummaryController.Share.ValueChanged += Share_ValueChanged;
                // Share is mirrored one way, from the child into ShareAccount.
                ShareAccount.Value = _accountSummaryController.Share.Value;
            }

            OnUiControllerAdded(view);
        }

        /// <summary>
        /// Pushes the stored valuation currency and current-price flag into the newly added
        /// positions controller.
        /// </summary>
        public void OnPositionsSummaryAdded(UiView view)
        {
            _positionsController = view.Controller as PositionsController;
            if (_positionsController != null)
            {
                _positionsController.ValuationCurrency = ValuationCurrency;
                _positionsController.IsCurrentPrice = IsCurrentPrice;
            }

            OnUiControllerAdded(view);
        }

        private void Share_ValueChanged(bool newValue)
        {
            ShareAccount.Value = newValue;
        }

        /// <summary>
        /// Unsubscribes from the account summary values so the child no longer calls into this
        /// controller, then passes the detach on to every collected child controller.
        /// </summary>
        public override void OnViewDetached()
        {
            base.OnViewDetached();
            if (_accountSummaryController != null)
            {
                _accountSummaryController.CurrentAccountSummaryIndex.ValueChanged -= CurrentAccountSummaryIndex_ValueChanged;
                _accountSummaryController.Share.ValueChanged -= Share_ValueChanged;
            }

            foreach (var c in _controllersList)
            {
                c.OnViewDetached();
            }
        }

        public void OnAddedRadio(UiRadioButton radio)
        {
            _radios.Add(radio);
        }

        void UpdateSelectedIndex(WalletContent.ContentIndex index)
        {
            UpdateSelectedIndex((int)index);
        }

        /// <summary>
        /// Central sync point for the selected tab: it updates the index, the content screen, the
        /// pending scroll and the slider.
        /// </summary>
        void UpdateSelectedIndex(int index)
        {
            CurrentWalletIndex.Value = index;

            var cIndex = (WalletContent.ContentIndex)index;
            // The panel is serialized only when the screen really changes, which avoids a write
            // when the value already matches.
            if (_content.SelectedContentScreen.Value != cIndex)
            {
                _content.SelectedContentScreen.Value = cIndex;
                _content.SerializePanel();
            }

            _scrollToButton = index;

            // The slider is found by name; when it is not present the slider step is skipped.
            var slider = Find<UiContentSlider>("ContentSlider");
            if (slider != null)
            {
                slider.SelectedIndex = index;
            }
        }

        protected override void Update(float time)
        {
            base.Update(time);

            // Left is enabled while scrolled past the start; right is enabled until the view's
            // right edge reaches MaxScrollX, e.g. with MaxScrollX 1000 and a width of 400 it is
            // enabled while X is below 600.
            LeftArrow.Enabled = ScrollInterface.ScrollingService.ScrollPositionX > 0;
            RightArrow.Enabled = ScrollInterface.ScrollingService.ScrollPositionX < ScrollInterface.MaxScrollX - Scroll.ScreenBounds.Width;

            // A held arrow scrolls at 100 units per step in its direction; if both are pressed,
            // left wins.
            if (LeftArrow.ButtonState == ButtonState.Pressed)
            {
                ScrollInterface.ScrollingService.ScrollSpeedX = UiUnit.Unit * -100f;
            }
            else if (RightArrow.ButtonState == ButtonState.Pressed)
            {
                ScrollInterface.ScrollingService.ScrollSpeedX = UiUnit.Unit * 100f;
            }

            // The scroll is deferred to Update so that the tab's position is known, and it is done
            // only once per request.
            if (_scrollToButton >= 0)
            {
                // Only a visible radio whose Value equals the requested index is chosen.
                var b = _radios.Find(r => r.Value == _scrollToButton && r.Visible);
                Scroll.ScrollToChild(b, false);
                _scrollToButton = -1;
            }
        }

        public override void ViewRemoved()
        {
            base.ViewRemoved();
            // The content object holds this handler, so without this line a removed controller
            // would still receive screen changes.
            _content.SelectedContentScreen.ValueChanged -= UpdateSelectedIndex;
        }

    }
}

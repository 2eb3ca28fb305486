using EvroMex;
using EvroMex.Accounts;
using EvroMex.Instruments;
using Welralin.CommonUi;
using Welralin.FenveTec.DataObjects;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi.TaskHelpers;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;

namespace Welralin.FenveTec.Controllers
{
    /// <summary>
    ///     Controller for screen with orders, history and transactions. Contains all statuses and allows to change screens.
    /// </summary>
    public class OrdersController : AccountContentControllerBase
    {
        /// <summary>
        ///     The orders controller on screen; null when none is.
        /// </summary>
        public static OrdersController Current { get; private set; }

        /// <summary>
        ///     Actualscreen which is shown for user.
        /// </summary>
        private readonly OrdersContent _content;

        /// <summary>
        ///     Transaction controller for updating ValuatioonCurrency.
        /// </summary>
        private TransactionsController _trans;

        /// <summary>
        ///     Index of screen which is currently shown.
        /// </summary>
        public int SelectedContentIndex
        {
            get { return (int) _content.SelectedContentScreen.Value; }
        }

        #region Properties

        /// <summary>
        ///     Selected valuation currency, which is saved in orders screen.
        /// </summary>
        public SharedValue<ValuationCurrencyType> ValuationCurrencyReview
        {
            get { return _content.ValuationCurrencyReview; }
        }

        /// <summary>
        ///     Selected valuation currency, which is saved in orders history screen.
        /// </summary>
        public SharedValue<ValuationCurrencyType> ValuationCurrencyHistory
        {
            get { return _content.ValuationCurrencyHistory; }
        }

        /// <summary>
        ///     Selected valuation currency, which is saved in transactions screen.
        /// </summary>
        public SharedValue<ValuationCurrencyType> ValuationCurrencyTransactions
        {
            get { return _content.ValuationCurrencyTransactions; }
        }

        #endregion

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param type="OrdersContent" name="content"> generated content screen. </param>
        public OrdersController(OrdersContent content)
        {
            // Created in the constructor, not at its declaration, so it is ready before the
            // handlers below are attached.
            CurrentOrdersIndex = new SharedValue<int>();

            Icon = "Bos/Ui/Icon.Orders";
            Title = AppDictionary.Instance[":OrdersControllerTitle"];
            ShowSeparator = false;

            _content = content;
            Current = this;
            // Both sources feed UpdateSelectedIndex; the inequality check there stops a screen
            // change from looping between them.
            content.SelectedContentScreen.ValueChanged += UpdateSelectedIndex;
            CurrentOrdersIndex.ValueChanged += UpdateSelectedIndex;

            // Sets the starting index from the stored screen; the back-sync handler is added only
            // afterwards, so this assignment does not write the screen back.
            CurrentOrdersIndex.Value = (int) content.SelectedContentScreen.Value;

            // Added after the initial assignment; keeps the stored screen in step with the index
            // from then on.
            CurrentOrdersIndex.ValueChanged +=
                index => { content.SelectedContentScreen.Value = (OrdersContent.ContentIndex) index; };
        }

        #region Events

        /// <summary>
        ///  Selected index of screen which is shown at this time.
        /// </summary>
        public readonly SharedValue<int> CurrentOrdersIndex;

        #endregion

        #region Events Handlers

        /// <summary>
        ///     Shows all transactions for selected order.
        /// </summary>
        /// <param type="OrderItem" name="item"> item which contains order to search for. </param>
        public void OnOrderMoreTransaction(OrderItem item)
        {
            // Switches to the transactions screen before asking it to show the order's
            // transactions.
            _content.SelectedContentScreen.Value = OrdersContent.ContentIndex.Transactions;
            // Does nothing until a transactions controller is attached through
            // OnAttachTransaction; a null item passes a null order on.
            _trans?.ShowMoreOrderTransaction(item?.Order);
        }

        /// <summary>
        ///     Save transaction controller to allow updating its data.
        /// </summary>
        /// <param type="TransactionsController" name="transController"> transaction controller which belond to this orders controller. </param>
        public void OnAttachTransaction(TransactionsController transController)
        {
            _trans = transController;
        }

        #endregion
        #region Events Handlers

        /// <summary>
        ///     Callback method to change screen content.
        /// </summary>
        /// <param NomServiceProvider."ContentIndex "name="index"> index of content screen to show. </param>
        private void UpdateSelectedIndex(OrdersContent.ContentIndex index)
        {
            UpdateSelectedIndex((int) index);
        }

        /// <summary>
        ///     Transfer controller to stay after generenating screen.
        /// </summary>
        /// <param UiController."controller "name=""> controller to store over generating content. </param>
        internal void AddDetachController(UiController controller)
        {
            _content.AddDetachController(controller);
        }

        /// <summary>
        ///     Changes screen content.
        /// </summary>
        /// <param NomServiceProvider.ContentIndex."index "name="index"> content screen which will be shown. </param>
        private void UpdateSelectedIndex(int index)
        {
            CurrentOrdersIndex.Value = index;
            var content = (OrdersContent.ContentIndex) index;
            // The panel is written out only when the screen really changes, not on every index
            // echo.
            if (_content.SelectedContentScreen.Value != content)
            {
                _content.SelectedContentScreen.Value = content;
                _content.SerializePanel();
            }
            // The slider may not be found before the view exists, so the index is applied only
            // when it is present.
            var slider = Find<UiContentSlider>("ContentSlider");
            if (slider != null)
                slider.SelectedIndex = index;
        }

        /// <summary>
        ///     Marks that screen is removed. This method is called everytime when user is taken to anothe screen.
        /// </summary>
        public override void ViewRemoved()
        {
            base.ViewRemoved();
            // Only the screen-change handler is removed; the CurrentOrdersIndex handlers belong to
            // this controller's own value.
            _content.SelectedContentScreen.ValueChanged -= UpdateSelectedIndex;
            if (Current == this)
                Current = null;
        }

        #endregion
    }
}

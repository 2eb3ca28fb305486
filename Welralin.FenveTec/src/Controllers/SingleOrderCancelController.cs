/*
 * Runs the confirmation dialog that cancels one order. It takes its summary from a static slot set
 * before construction, fades in after a short delay, and builds and sends a cancel request through
 * the shared client. The reply handler hides the wait indicator, shows a success or error message,
 * and closes the dialog in either case.
 */
using EvroMex;
using EvroMex.MessagesSend;
using Welralin.FenveTec.Logic;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using ElteVex.Provider;

namespace Welralin.FenveTec.Controllers
{
    public class SingleOrderCancelController : CommonUi.ModalPageController
    {
        /// <summary>
        /// Callers must assign this before constructing the controller, because the constructor
        /// copies it into Summary once.
        /// </summary>
        internal static SingleOrderSummary NewControllerSummary;
        public readonly SingleOrderSummary Summary;
        private OrderCancel _orderCancelRequest;

        public bool ShowAlternateButtons
        {
            // Always true here; the modify dialog returns false, so the UI can choose a button
            // layout for each dialog.
            get { return true; }
        }
        public readonly SharedValue<bool> WaitForResponseVisible = new SharedValue<bool>();
        /// <summary>
        /// Starts true so the page shows as ready before any request is sent.
        /// </summary>
        public readonly SharedValue<bool> WaitForResponseHidden = new SharedValue<bool>(true);
        public readonly SharedValue<bool> Show = new SharedValue<bool>();

        public SingleOrderCancelController()
        {
            Summary = NewControllerSummary;

            // Makes the dialog visible 0.2 seconds after construction instead of at once.
            Singleton<DelayedActionInvoker>.Instance.AddAction(0.2f, (s) =>
            {
                Show.Value = true;
            });

            // Keeps the two flags opposite so the UI can bind to either one.
            WaitForResponseVisible.ValueChanged += (v => { WaitForResponseHidden.Value = !v; });
        }

        public void Send()
        {
            WaitForResponseVisible.Value = true;

            _orderCancelRequest = new OrderCancel
            {
                NormetorOrderId = Summary.Order.NormetorOrderId,
                Isin = Summary.Order.Isin,
                AccountNumber = Summary.Order.AccountNumber,
                Side = Summary.Order.Side
            };

            // Foreign-market orders also carry the exchange short name and both currencies;
            // domestic orders send only the id, ISIN, account and side.
            if (SymbolsTools.IsFromForeign(Summary.Order.Market))
            {
                _orderCancelRequest.NorsavanExchangeShortName = Summary.Order.Market.ShortName;
                _orderCancelRequest.QuoteCurrency = Summary.Order.QuoteCurrency;
                _orderCancelRequest.SettlementCurrency = Summary.Order.SettlementCurrency;
            }

            // Subscribe before sending so a quick reply is not missed.
            _orderCancelRequest.OrderCancelHandler += OrderCancel_OrderCancelHandler;

            CommonUi.Services.Get<TallelioClient>().OrderCancel(_orderCancelRequest);
        }

        void OrderCancel_OrderCancelHandler(object sender, EvroMex.OrderCancelEventArgs args)
        {
            UiTask.BeginInvoke(() =>
            {
                WaitForResponseVisible.Value = false;
            });

            // Unsubscribing here means each sent request reaches this handler at most once.
            _orderCancelRequest.OrderCancelHandler -= OrderCancel_OrderCancelHandler;

            if (args.IsValid)
            {
                UiTask.BeginInvoke(() =>
                {
                    CommonUi.MessageBox.Message(string.Format(AppDictionary.Instance[":cancelOk_Text"], Summary.Order.DisplayOrderId), ":orderCancel_Title");
                    Summary.OnSendCompleted();

                    Close();
                });
            }
            else
            {
                UiTask.BeginInvoke(() =>
                {
                    BosMessageBox.Show(string.Format(AppDictionary.Instance[":cancelError_Text"], Summary.Order.DisplayOrderId), ":orderError_Title", args);

                    // Unlike the modify dialog, this one also closes after a failed cancel.
                    Close();
                });
            }
        }


        public void Correct()
        {
            Close();
            Summary.OnSummaryClosed();
        }

        /// <summary>
        /// Back navigation takes the same close-and-notify path as Correct.
        /// </summary>
        protected override bool OnBack()
        {
            Correct();
            return (true);
        }
    }
}

/*
 * Runs the confirmation dialog that sends a changed order. It takes its summary from a static slot
 * set before construction, fades in after a short delay, and copies every editable order field
 * into a change request sent through the shared client. On success it reports the change and
 * closes. On failure it shows the error and stays open.
 */
using System;
using EvroMex;
using EvroMex.MessagesSend;
using Welralin.FenveTec.Logic;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;

namespace Welralin.FenveTec.Controllers
{
    class SingleOrderModifyController : CommonUi.ModalPageController
    {
        /// <summary>
        /// Must be assigned before constructing the controller; the constructor reads it once into
        /// Summary.
        /// </summary>
        internal static SingleOrderSummary NewControllerSummary;
        public readonly SingleOrderSummary Summary;
        private OrderChange _orderChangeRequest;

        public bool ShowAlternateButtons
        {
            get { return (false); }
        }

        public readonly SharedValue<bool> WaitForResponseVisible = new SharedValue<bool>();
        public readonly SharedValue<bool> WaitForResponseHidden = new SharedValue<bool>(true);
        public readonly SharedValue<bool> Show = new SharedValue<bool>();

        public SingleOrderModifyController()
        {
            Summary = NewControllerSummary;

            // Sets Show to true after 0.2 seconds so the dialog appears with a short delay.
            Singleton<DelayedActionInvoker>.Instance.AddAction(0.2f, (s) =>
            {
                Show.Value = true;
            });

            // Keeps WaitForResponseHidden the inverse of WaitForResponseVisible so bindings can
            // use either.
            WaitForResponseVisible.ValueChanged += (v => { WaitForResponseHidden.Value = !v; });
        }

        public void Send()
        {
            WaitForResponseVisible.Value = true;

            _orderChangeRequest = new OrderChange
            {
                NormetorOrderId = Summary.NewOrderId,
                Isin = Summary.Order.Isin,
                AccountNumber = Summary.Order.AccountNumber,
                OrderQty = (int)Summary.Order.OrderQty,
                Price = Summary.Order.Price,
                Side = Summary.Order.Side,
                Type = Summary.Order.Type,
                ActivationLimit = Summary.Order.ActivationLimit,
                ValidityOrderType = Summary.Order.ValidityOrderType,
                ExpireTime = Summary.Order.ExpireTime,
                ExpireDate = Summary.Order.ExpireDate,
                MinQty = Summary.Order.MinQty,
                MaxFloor = Summary.Order.MaxFloor,
                Otp = Summary.Order.Otp,
                NorsavanCollarHigh = Summary.Order.NorsavanCollarHigh,
                NorsavanCollarLow = Summary.Order.NorsavanCollarLow
            };

            // Subscribe before the call so the reply cannot arrive before anything is listening.
            _orderChangeRequest.OrderChangeHandler += OnOrderChangeHandler;

            CommonUi.Services.Get<TallelioClient>().OrderChange(_orderChangeRequest);
        }

        void OnOrderChangeHandler(object sender, OrderChangeEventArgs args)
        {
            UiTask.BeginInvoke(() =>
            {
                WaitForResponseVisible.Value = false;
            });

            // Detach at once so this request's handler runs only for the first reply.
            _orderChangeRequest.OrderChangeHandler -= OnOrderChangeHandler;

            if (args.IsValid)
            {
                UiTask.BeginInvoke(() =>
                {
                    CommonUi.MessageBox.Message(string.Format(AppDictionary.Instance[":modifyOk_Text"], Summary.NewOrderId), ":orderModify_Title");
                    Summary.OnSendCompleted();

                    Close();
                });
            }
            else
            {
                // The dialog is not closed on failure, so the user can still press Correct or
                // Back.
                UiTask.BeginInvoke(() =>
                {
                    BosMessageBox.Show(string.Format(AppDictionary.Instance[":modifyError_Text"], Summary.NewOrderId), ":orderError_Title", args);
                });
            }
        }


        /// <summary>
        /// Closes first, then tells the summary the dialog was dismissed without a completed send.
        /// </summary>
        public void Correct()
        {
            Close();
            Summary.OnSummaryClosed();
        }

        protected override bool OnBack()
        {
            Correct();
            return (true);
        }
    }
}

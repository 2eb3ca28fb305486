using EvroMex;
using EvroMex.Instruments;
using ElteVex;
using Welralin.CommonUi;
using Welralin.FenveTec;
using Welralin.FenveTec.Logic;
using Welralin.FenveTec.OrderSummary;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;

namespace Welralin.FenveTec.Controllers
{
    /// <summary>
    ///     Controller to order single ddm order summary.
    /// </summary>
    public class SingleDdmOrderSummaryController : ModalPageController
    {
        #region NewController Members

        /// <summary>
        ///     New summary with purchase order to new created controller.
        /// </summary>
        internal static SingleDdmOrderSummary NewControllerSummary;

        #endregion

        #region Controller Members

        /// <summary>
        ///     Summary with purchase order.
        /// </summary>
        public readonly SingleDdmOrderSummary Summary;

        /// <summary>
        ///     Summary header row with formatted text.
        /// </summary>
        public readonly SharedString SummaryText1;

        /// <summary>
        ///     Summary header row with formatted text.
        /// </summary>
        public readonly SharedString SummaryText2;

        /// <summary>
        ///     Summary header row with formatted text.
        /// </summary>
        public readonly SharedString SummaryText3;

        /// <summary>
        ///     Title of first column of table with purchase order text with right alignment.
        /// </summary>
        public readonly SharedString Header1;

        /// <summary>
        ///     Title of second column of table with purchase order text with right alignment.
        /// </summary>
        public readonly SharedString Header2;

        /// <summary>
        ///     Title of third column of table with purchase order text with right alignment.
        /// </summary>
        public readonly SharedString Header3;

        #endregion

        #region SharedValues

        /// <summary>
        ///     Value determines if "wait for response" screen should be visible or not.
        /// </summary>
        public readonly SharedValue<bool> WaitForResponseVisible = new SharedValue<bool>();

        /// <summary>
        ///     Negation of WaitForResponseVisible.
        /// </summary>
        public readonly SharedValue<bool> WaitForResponseHidden = new SharedValue<bool>(true);

        /// <summary>
        ///     Determines if we should show screen.
        /// </summary>
        public readonly SharedValue<bool> Show = new SharedValue<bool>();

        /// <summary>
        ///     Shared string of title text.
        /// </summary>
        public readonly SharedString ScreenAdName = new SharedString();

        #endregion SharedValues

        #region Confructors and destructors

        /// <summary>
        ///     Constructor.
        /// </summary>
        public SingleDdmOrderSummaryController()
        {
            // The summary is passed through this static field, so it must be set just before the
            // controller is created; a null value fails on the next line.
            Summary = NewControllerSummary;

            // MessageFormatted and Header must each hold at least three entries.
            SummaryText1 = Summary.MessageFormatted[0];
            SummaryText2 = Summary.MessageFormatted[1];
            SummaryText3 = Summary.MessageFormatted[2];

            Header1 = Summary.Header[0];
            Header2 = Summary.Header[1];
            Header3 = Summary.Header[2];

            ScreenAdName.StringValue = Summary.Operation;

            // The screen is shown 0.2 s after construction rather than at once.
            Singleton<DelayedActionInvoker>.Instance.AddAction(0.2f, s => { Show.Value = true; });
            // Keeps WaitForResponseHidden the inverse of WaitForResponseVisible; the hidden flag
            // starts true to match.
            WaitForResponseVisible.ValueChanged += v => { WaitForResponseHidden.Value = !v; };
        }

        #endregion Confructors and destructors

        /// <summary>
        ///     Determines if commission node should be visible.
        /// </summary>
        /// <param name="idx"></param>
        public bool SubCommisionVisible(int idx)
        {
            return Summary.SubCommisionVisible(idx);
        }

        /// <summary>
        /// Callback from send button, sends ddm order.
        /// </summary>
        public void Send()
        {
            ShowWaitForResponse(true);
            // Subscribed before sending so a fast reply is not missed; an earlier subscription is
            // dropped first, and it is otherwise removed on a valid reply or a non-disconnect error.
            Summary.Order.OrderMultilegHandler -= OnOrderSent;
            Summary.Order.OrderMultilegHandler += OnOrderSent;
            Services.Get<TallelioClient>().NewOrderDDM(Summary.Order);
        }

        /// <summary>
        ///     Closes screen.
        /// </summary>
        public void Correct()
        {
            Close();
        }

        #region Event handlers

        /// <summary>
        ///   If view is set to wait for response, this view is going to hide
        ///   and an informative view is going to be shown with response message from the server to this order.
        /// </summary>
        /// <param type="Object" name="sender"> method calling this event. </param>
        /// <param type="OrderMultilegEventHandler" name="args"> returned arguments from ordering. </param>
        private void OnOrderSent(object sender, OrderMultilegEventHandler args)
        {
            // Called from the order's reply, possibly off the UI thread, so the hide is
            // marshalled.
            HideWaitForResponse();

            // A reply with a disconnect leaves the handler attached and the screen open, so a
            // later reply on the same order can still be handled.
            if (args.IsValid)
            {
                Summary.Order.OrderMultilegHandler -= OnOrderSent;
                UiTask.BeginInvoke(() =>
                {
                    MessageBox.Message(":orderOk_Text", ":orderOk_Title");
                    Close();
                    // Runs after Close, inside the UI task, only for a valid reply.
                    Summary.OnSendCompleted();
                });
            }
            else if (!args.Disconnect)
            {
                Summary.Order.OrderMultilegHandler -= OnOrderSent;
                UiTask.BeginInvoke(() =>
                {
                    BosMessageBox.Show(":orderError_Text", ":orderError_Title", args);
                    Close();
                });
            }
        }

        /// <summary>
        ///     Shows screen with information about waiting for response from server.
        /// </summary>
        private void ShowWaitForResponse(bool makeDark)
        {
            // The makeDark argument is not read; only the visibility flag changes.
            WaitForResponseVisible.Value = true;
        }

        /// <summary>
        ///     Hides screen with information about waiting for response from server.
        /// </summary>
        private void HideWaitForResponse()
        {
            UiTask.BeginInvoke(() =>
            {
                WaitForResponseVisible.Value = false;
            });
        }

        #endregion
        protected override bool OnBack()
        {
            // Back always closes this screen, even while a reply is awaited.
            Close();
            return true;
        }

    }
}

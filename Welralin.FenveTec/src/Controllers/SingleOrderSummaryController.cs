using System.Threading.Tasks;
using EvroMex;
using EvroMex.CommonBussinesMessages.Message;
using EvroMex.Enums;
using EvroMex.Logic;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using Welralin.CommonUi.Controllers;
using Welralin.CommonUi.Views;
using Welralin.CommonUi.Views.Keys;
using static Welralin.CommonUi.Views.UiDispositionAndContent;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;

namespace Welralin.FenveTec.Controllers
{
    /// <summary>
    /// This controller is responsible for logic of single order summary modal page.
    /// </summary>
    public class SingleOrderSummaryController : ModalPageController
    {
        /// <summary>
        /// Summary handed over to the next created controller.
        /// </summary>
        internal static SingleOrderSummary NewControllerSummary;

        #region Public properties

        /// <summary>
        /// Order for which the summary view is displayed.
        /// </summary>
        public readonly SingleOrderSummary Summary;

        /// <summary>
        /// Property to determine which summary page buttons to display: Cancel/Send if
        /// false or Edit/Send if true.
        /// </summary>
        public bool ShowAlternateButtons
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Emited while telgram is sent waiting for response.
        /// </summary>
        public readonly SharedValue<bool> WaitForResponseVisible = new SharedValue<bool>();

        /// <summary>
        /// Emited while telgram is not sent.
        /// </summary>
        public readonly SharedValue<bool> WaitForResponseHidden = new SharedValue<bool>(true);

        /// <summary>
        /// Flag indicating that view is showing
        /// </summary>
        public readonly SharedValue<bool> Show = new SharedValue<bool>();

        #endregion

        #region Initialization

        /// <summary>
        /// Parameter less constructor for deserialization.
        /// </summary>
        public SingleOrderSummaryController()
        {
            // Takes the summary staged in the static field, so the field must be set before the
            // page is created; a later assignment only affects the next controller.
            Summary = NewControllerSummary;

            // give chance to animations, so the scroll will start at proper offset.
            DelayedActionInvoker.Instance.AddAction(0.2f, (s) => { Show.Value = true; });

            // Keeps the two flags as exact opposites, so views can bind to either one without
            // needing a negation.
            WaitForResponseVisible.ValueChanged += (v) => { WaitForResponseHidden.Value = !v; };
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Invoked when the send button is pressed.
        /// Sends a message (request).
        /// </summary>
        public void Send()
        {
            // Shows the waiting state before the request goes out, so a response that arrives
            // immediately still finds the flag already set.
            WaitForResponseVisible.Value = true;

            // The handler is attached before NewOrder is called so that a reply cannot arrive
            // before anyone is listening. An earlier attachment is dropped first; it stays
            // attached until a valid reply or a non-disconnect rejection comes in.
            Summary.Order.OrderStatusHandler -= OnOrderSent;
            Summary.Order.OrderStatusHandler += OnOrderSent;
            var client = Services.Get<TallelioClient>();
            client.NewOrder(Summary.Order);
        }

        /// <summary>
        /// Invoked when the server (TALLELIO) responded.
        /// </summary>
        void OnOrderSent(object sender, OrderEventArgs args)
        {
            // Status callbacks may come from a non-UI thread, so every UI change is marshalled
            // through UiTask.
            UiTask.BeginInvoke(() => { WaitForResponseVisible.Value = false; });

            // A disconnect leaves the handler attached and the page open, so a later status for
            // the same order can still be handled here.
            if (args.IsValid)
            {
                Summary.Order.OrderStatusHandler -= OnOrderSent;

                UiTask.BeginInvoke(
                    () =>
                    {
                        // Close runs before OnSendCompleted, so the summary's follow-up work
                        // happens after this page is gone.
                        MessageBox.Message(":orderOk_Text", ":orderOk_Title");
                        Close();

                        Summary.OnSendCompleted();
                    });
            }
            else if (!args.Disconnect)
            {
                Summary.Order.OrderStatusHandler -= OnOrderSent;

                // A closed working account gets no error box. Instead the working-accounts list is
                // requested again on a background task, and this page stays open.
                if (
                    args.BusinessMessageReject != null
                    && args.BusinessMessageReject.RejectReason
                    == BussinesMessageRejectReason.SELECTED_WORKING_ACCOUNT_WAS_CLOSED
                )
                {
                    Task.Run(
                        () =>
                        {
                            var norsavan = Services.Get<NorsavanServiceProvider>();
                            norsavan.SendDispositionRequest(
                                NorsavanAppRequestType.NORSAVAN_WORKINGACCOUNTS,
                                null,
                                null
                            );
                        }
                    );
                }
                else
                {
                    UiTask.BeginInvoke(
                        () =>
                        {
                            BosMessageBox.Show(
                                ":orderError_Text",
                                ":orderError_Title",
                                args
                            );

                            Close();
                        }
                    );
                }
            }
        }

        /// <summary>
        /// Invoked when the edit button is pressed.
        /// Closes the summary view.
        /// </summary>
        public void Correct()
        {
            // Closes first and then notifies the summary, matching the order used after a
            // successful send.
            Close();
            Summary.OnSummaryClosed();
        }

        /// <summary>
        /// Back behaves like the edit button. Returning true marks the back action as handled.
        /// </summary>
        protected override bool OnBack()
        {
            Correct();
            return true;
        }

        #endregion
    }
}

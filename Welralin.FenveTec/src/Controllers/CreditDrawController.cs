/*
 * Credit draw screen built on the shared credit operation base. It sets the maximum drawable
 * amount from the credit response, and on Accept it builds a CreditAdmission request. After the
 * user confirms, it sends the request through TallelioClient and handles the reply through the
 * request's CreditAdmissionHandler event. The handler is attached before sending and detached when
 * a reply arrives or when the next Accept starts.
 */
using EvroMex;
using EvroMex.MessagesSend;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using Welralin.CommonUi.Logic;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Core;

namespace Welralin.FenveTec.Controllers
{
	public class CreditDrawController : CreditOperationController
    {
        CreditAdmission _creditAdmission;

        /// <summary>
        /// False marks this as a draw rather than a payback.
        /// </summary>
        public override bool IsPayback
        {
            get { return false; }
        }

		public CreditDrawController()
		{
			Title = AppDictionary.Instance[":CreditDrawControllerTitle"];
		}

        /// <summary>
        /// Runs after the base fills the shared fields, then sets the limit that Validate checks
        /// against. With no NorsavanMaxDraw, the text is blank and _maxAmount becomes
        /// double.MaxValue, so only a zero amount is rejected. For example, with a max draw of
        /// 5000, an amount of 6000 fails Validate.
        /// </summary>
        protected override void UpdateCredit(EvroMex.MessagesReceived.CreditInfo credit)
        {
            base.UpdateCredit(credit);

			if (_creditInfoResponse.NorsavanMaxDraw.HasValue)
			{
				MaxAmount.StringValue = NumberFormatter.FormatNumberWithSpaces(_creditInfoResponse.NorsavanMaxDraw.Value, 2, 0, true);
				_maxAmount = _creditInfoResponse.NorsavanMaxDraw.Value;
			}
			else
            {
                MaxAmount.StringValue = string.Empty;
                _maxAmount = double.MaxValue;
            }

        }

        public void Accept()
		{
			// Demo mode shows a message and sends nothing.
			if (Services.Get<AuthorizationSettingsNorsavan>().Demo)
			{
				MessageBox.Message(":demoModeText", ":demoModeCaption");
				return;
			}

			// Validate also refreshes AmountInvalid and AcceptEnabled.
			if (Validate() == false)
				return;

			// Detaches the handler from any earlier request, so a reply to that request no longer
			// reaches this controller.
			ClearCreditDraw();

			// Missing limit, depth or max draw values are sent as 0 through GetValueOrDefault.
			_creditAdmission = new CreditAdmission()
			{
				AccountNumber = SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber,
				NorsavanCreditNumber = _creditInfo.CreditNumber,
				NorsavanCreditLimit = _creditInfo.NorsavanCreditLimit.GetValueOrDefault(),
				NorsavanCreditDepth = _creditInfo.NorsavanCreditDepth.GetValueOrDefault(),
				NorsavanMaxDraw = _creditInfoResponse.NorsavanMaxDraw.GetValueOrDefault(),
				NorsavanDrawAmount = _amount,
				NorsavanDrawDate = _operationDate
			};

			// Attached before the dialog is shown, and stays attached until a reply arrives or the
			// next Accept.
			_creditAdmission.CreditAdmissionHandler += OnCreditAdmissionHandler;

			MessageBox.YesNo(string.Format(AppDictionary.Instance[":CreditAdmissionQuestionFormat"],
				SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber,
				NumberFormatter.FormatNumberWithSpaces(_amount, 2, 0, false),
				_creditInfo.CreditNumber), ":creditInfo_Title", delegate ()
				{
					// The wait indicator appears only after the user answers Yes;
					// OnCreditAdmissionHandler hides it.
					ShowWaitForResponse();
					Services.Get<TallelioClient>().CreditAdmission(_creditAdmission);
				});
		}

        void ClearCreditDraw()
        {
            if (_creditAdmission != null)
            {
                _creditAdmission.CreditAdmissionHandler -= OnCreditAdmissionHandler;
            }
        }

        /// <summary>
        /// Posts its UI work through UiTask.BeginInvoke. A valid reply shows a confirmation and
        /// closes the page; an invalid reply shows an error built from the reply arguments.
        /// </summary>
        void OnCreditAdmissionHandler(object sender, ConfirmationRequestEventArgs args)
        {
            ClearCreditDraw();
            HideWaitForResponse();
            if (args.IsValid)
            {
                UiTask.BeginInvoke(delegate ()
                {
                    MessageBox.Message(":CreditAdmissionReply", ":creditInfo_Title");
                	Close();
                });
            }
            else
            {
				UiTask.BeginInvoke(delegate ()
					{
						BosMessageBox.Show(":creditDrawError", ":creditInfo_Title", args);
					});	
            }
        }

    }
}

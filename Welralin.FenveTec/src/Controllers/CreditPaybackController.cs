/*
 * Drives a credit repayment screen that shares its flow with CreditOperationController. When
 * credit details arrive, it sets the displayed repayment ceiling. Accept builds a CreditPay
 * request from the active account, the credit's figures and the entered amount and date, and sends
 * it only after the user confirms. The reply handler detaches itself, hides the wait indicator,
 * then reports success and closes, or shows an error.
 */
using EvroMex;
using Welralin.FenveTec.Logic;
using Sitana.Framework;
using Sitana.Framework.Ui.Core;
using EvroMex.MessagesReceived;
using Sitana.Framework.Settings;
using Sitana.Framework.Cs;

namespace Welralin.FenveTec.Controllers
{
	public class CreditPaybackController: CreditOperationController
	{
		EvroMex.MessagesSend.CreditPay _creditPay;

		/// <summary>
		/// Always true, marking this operation as a repayment rather than a draw.
		/// </summary>
		public override bool IsPayback
		{
			get 
			{
				return true;
			}
		}

		public CreditPaybackController()
		{
			Title = AppDictionary.Instance[":CreditRepayment"];
		}

		protected override void UpdateCredit(CreditInfo credit)
		{
			base.UpdateCredit(credit);
			if(_creditInfoResponse.NorsavanMaxPayback != null)
			{
				MaxAmount.StringValue = Welralin.CommonUi.Logic.NumberFormatter.FormatNumberWithSpaces(_creditInfoResponse.NorsavanMaxPayback.Value, 2, 0, true, null);
				_maxAmount = _creditInfoResponse.NorsavanMaxPayback.Value;
			}
			else
			{
				// With no maximum payback in the response, the field is blanked and _maxAmount
				// becomes double.MaxValue, so no finite limit is stored.
				MaxAmount.StringValue = string.Empty;
				_maxAmount = double.MaxValue;
			}
		}

		public void Accept()
		{
			if (Welralin.CommonUi.Services.Get<AuthorizationSettingsNorsavan>().Demo)
			{
				// Demo mode only shows a notice and never builds or sends a request.
				Welralin.CommonUi.MessageBox.Message(":demoModeText", ":demoModeCaption");
				return;
			}
			if(Validate())
			{
				// Detaches the handler from any earlier request before _creditPay is replaced, so
				// a late reply to it no longer reaches this controller.
				ClearCreditPay();
				_creditPay = new EvroMex.MessagesSend.CreditPay()
				{
					AccountNumber = SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber,
					NorsavanCreditNumber = _creditInfo.CreditNumber,
					NorsavanCreditLimit = _creditInfo.NorsavanCreditLimit.GetValueOrDefault(),
					NorsavanCreditDepth = _creditInfo.NorsavanCreditDepth.GetValueOrDefault(),
					NorsavanMaxDraw = _creditInfoResponse.NorsavanMaxDraw.GetValueOrDefault(),
					NorsavanDrawAmount = _amount,
					NorsavanDrawDate = _operationDate
				};
				// The handler is attached even if the user answers no; it stays attached until the
				// next Accept clears it.
				_creditPay.CreditPayHandler += OnCreditPayHandler;
				Welralin.CommonUi.MessageBox.YesNo(string.Format(AppDictionary.Instance[":CreditPayQuestionFormat"] + " ", _creditInfo.CreditNumber, Welralin.CommonUi.Logic.NumberFormatter.FormatNumberWithSpaces(_amount, 2, 0, false, null)), ":creditInfo_Title",
					()=>
					{
						ShowWaitForResponse();
						Welralin.CommonUi.Services.Get<EvroMex.TallelioClient>().CreditPay(_creditPay);
					},
					null,
					null
				);
			}

		}
		void ClearCreditPay()
		{
			if (_creditPay != null)
			{
				_creditPay.CreditPayHandler -= OnCreditPayHandler;
			}
		}

		private void OnCreditPayHandler(object sender, ConfirmationRequestEventArgs args)
		{
			// Detaching first means a repeated reply to this request is ignored.
			ClearCreditPay();
			HideWaitForResponse();
			if(args.IsValid)
			{
				UiTask.BeginInvoke(()=>
				{
					Welralin.CommonUi.MessageBox.Message(":CreditPayReply",":creditInfo_Title");
					Close();
				});
					
				
			}
			else
			{
				UiTask.BeginInvoke(()=>
					{
						BosMessageBox.Show(":creditDrawError",":creditInfo_Title",args);
					}
				);
			}
		}
	}

}

/*
 * Abstract base for credit draw and payback pages. InitPage reads the credit response and the
 * selected credit from the invoke parameters, fills the display strings, chooses the operation
 * date and runs a first validation. Typed text goes through AmountChanged, which parses it into
 * _amount. Validate compares _amount with _maxAmount, which subclasses set in UpdateCredit. Popups
 * let the user switch the date among DrawDates and the credit among CreditsInfo. InitPage must run
 * first, because the other methods read _creditInfoResponse.
 */
using System;
using System.Collections.Generic;
using EvroMex.MessagesReceived;
using Welralin.CommonUi;
using Welralin.CommonUi.Controllers;
using Welralin.CommonUi.Controllers.Panels;
using Welralin.CommonUi.Logic;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Core;

namespace Welralin.FenveTec.Controllers
{
	public abstract class CreditOperationController : DispositionNavigationController
    {
        protected CreditInfo _creditInfo;
        protected CreditInfoResponse _creditInfoResponse;
        protected DateTime _operationDate = DateTime.Now;
        protected double _amount;
        /// <summary>
        /// Stays 0 unless a subclass sets it, and at 0 Validate rejects every amount.
        /// </summary>
        protected double _maxAmount;
        /// <summary>
        /// The last accepted input text. AmountChanged returns it when new text fails validation,
        /// so the field falls back to it.
        /// </summary>
        string _lastAmount = string.Empty;

		public abstract bool IsPayback
		{
			get ;
		}

		public SharedString CreditNumber = new SharedString();
		public SharedString Limit = new SharedString();
		public SharedString Depth = new SharedString();
		public SharedString MaxAmount = new SharedString();
		public SharedString Amount = new SharedString();

		public SharedValue<bool> MultipleCredits = new SharedValue<bool>();
		public SharedValue<bool> AmountInvalid = new SharedValue<bool>();

		public SharedString OperationDate = new SharedString();

		public SharedValue<bool> WaitForResponseVisible = new SharedValue<bool>();
		public SharedValue<bool> AcceptEnabled = new SharedValue<bool>();

        protected CreditOperationController()
		{
			Icon = "Norsavan/Ui/Icon.Credit";
        }

        /// <summary>
        /// The response is stored before UpdateCredit because UpdateCredit reads DrawDates.
        /// </summary>
        public override void InitPage(InvokeParameters parameters)
        {
            _creditInfoResponse = parameters.Get<CreditInfoResponse>("CreditInfoResponse");
            UpdateCredit(parameters.Get<CreditInfo>("CreditInfo"));
            
			// Sets the date to the first draw date even if UpdateCredit kept the previous one.
			UpdateDate(_creditInfoResponse.DrawDates.Count > 0 ? _creditInfoResponse.DrawDates[0] : DateTime.Now);

            Validate();
            // Validate flags an empty amount as invalid; this reset hides that flag at start,
            // while AcceptEnabled stays false.
            AmountInvalid.Value = false;
            // True only when the response holds more than one credit.
            MultipleCredits.Value = _creditInfoResponse.CreditsInfo.Count > 1;
        }

        protected virtual void UpdateCredit(CreditInfo credit)
        {
            _creditInfo = credit;
            CreditNumber.StringValue = credit.CreditNumber;

			// A missing limit or depth is shown as empty text.
			if (_creditInfo.NorsavanCreditLimit.HasValue)
			{
				Limit.StringValue = NumberFormatter.FormatNumberWithSpaces(_creditInfo.NorsavanCreditLimit.Value, 2, 0, true);
			}
			else
			{
				Limit.StringValue = string.Empty;
			}

			if (_creditInfo.NorsavanCreditDepth.HasValue)
			{
				Depth.StringValue = NumberFormatter.FormatNumberWithSpaces(_creditInfo.NorsavanCreditDepth.Value, 2, 0, true);
			}
			else
			{
				Depth.StringValue = string.Empty;
			}
			
			// Keeps the current date only if it exactly equals one of DrawDates, time included.
			// Otherwise it falls back to the first draw date, or to now when there are none. For
			// example, when switching to a credit whose dates do not include the current one, the
			// date moves to that credit's first entry.
			bool resetDate = true;

			foreach (DateTime date in _creditInfoResponse.DrawDates)
			{
				if (date == _operationDate)
				{
					resetDate = false;
					break;
				}
			}

			if (resetDate)
			{
				if (_creditInfoResponse.DrawDates.Count > 0)
				{
					UpdateDate(_creditInfoResponse.DrawDates[0]);
				}
				else
				{
					UpdateDate(DateTime.Now);
				}
			}
        }

		protected void HideWaitForResponse()
		{
			WaitForResponseVisible.Value = false;
		}

		protected void ShowWaitForResponse()
		{
			WaitForResponseVisible.Value = true;
		}

        /// <summary>
        /// Anchors the popup on DatePlaceholder. No popup opens when DrawDates is empty.
        /// </summary>
        public void OnChooseDate()
        {
            UiView view = Find("DatePlaceholder");

            List<ChoosePopupController.Item> list = new List<ChoosePopupController.Item>();

            foreach (DateTime date in _creditInfoResponse.DrawDates)
            {
                list.Add(new ChoosePopupController.DefaultItem(date, DateTimeHelper.FormatShortDate(date, false)));
            }

            if (list.Count > 0)
            {
				ChooseOption.ShowPopup(list, view, (id) =>
                {
                    UpdateDate((DateTime)id);
                });
            }
        }

        /// <summary>
        /// Picking a credit runs UpdateCredit again, which may also reset the date.
        /// </summary>
        public void ChangeCreditLine(UiButton sender)
        {
            List<ChoosePopupController.Item> list = new List<ChoosePopupController.Item>();

            foreach (CreditInfo credit in _creditInfoResponse.CreditsInfo)
            {
                list.Add(new ChoosePopupController.DefaultItem(credit, credit.CreditNumber));
            }

            if (list.Count > 0)
            {
				ChooseOption.ShowPopup(list, sender, (id) =>
					{
						UpdateCredit(id as CreditInfo);
					});
            }
        }

        void UpdateDate(DateTime date)
        {
            _operationDate = date;
            OperationDate.StringValue = DateTimeHelper.FormatShortDate(date, false);
        }

        /// <summary>
        /// Rewrites the field from the parsed value, without spaces, once editing ends.
        /// </summary>
        public void AmountLostFocus()
        {
            Amount.StringValue = NumberFormatter.FormatNumberWithoutSpaces(_amount, 2, 0, false);
        }

        /// <summary>
        /// Text that fails FixAndValidate leaves _amount unchanged and returns the last accepted
        /// text. Accepted text is stored, parsed into _amount and validated.
        /// </summary>
        public string AmountChanged(string text)
        {
            if (NumberFormatter.FixAndValidate(ref text, 2, 0, 9999999, false) == false)
                return _lastAmount;

            _lastAmount = text;

            NumberFormatter.Parse(text, 2, 0, out _amount);

            Validate();

            return _lastAmount;
        }

        /// <summary>
        /// An amount is invalid when it is zero or above _maxAmount. For example, with a max of
        /// 1000, 1000 passes and 1000.01 fails.
        /// </summary>
        protected bool Validate()
        {
            bool error = _amount == 0 || _amount > _maxAmount;

            AmountInvalid.Value = error;

            AcceptEnabled.Value = !error;

            return !error;
        }
    }
}

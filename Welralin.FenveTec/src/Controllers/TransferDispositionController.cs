/*
 * Drives a transfer form for one account. On page init it asks the client for transfer data and
 * fills shared values with free funds, overdue fees, a destination bank account and a transfer
 * date. The user then edits the amount and picks a destination and a date from popups, and Accept
 * sends a TransferSet. Both requests attach their handler before sending, detach it in the reply
 * handler or in Close, and show the wait indicator while pending. Replies are processed on worker
 * tasks, with UI updates marshalled back through UiTask.BeginInvoke. After a successful transfer
 * the parent TransfersController refreshes its free-funds figures and the page closes.
 */
using EvroMex;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using EvroMex.Accounts;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using Welralin.CommonUi.Controllers;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.Views;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Tables;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Welralin.FenveTec.DataObject;
using ElteVex.ClientCommon.Services;

namespace Welralin.FenveTec.Controllers
{
    /// <summary>
    /// Expects the InitPage parameters "Account" and "Transfers"; TransfersController.DoTransfer
    /// passes both when it shows this screen.
    /// </summary>
    internal class TransferDispositionController : DispositionNavigationController
	{
		private TransfersController _transfers;
		private Account _account;
        /// <summary>
        /// Non-null only between AskAboutDetails and its reply, so Close can tell whether a handler
        /// is still attached.
        /// </summary>
        private TransferDataRequest _transferDataRequest;
        
        private List<BankAccount> _bankAccounts;
        private BankAccount _currentDestination;
		/// <summary>
		/// Replaced by a destination's first allowed date once data arrives; it stays today if no
		/// valid reply comes.
		/// </summary>
		private DateTime _currentDate = DateTime.Today;
		/// <summary>
		/// Starts at zero, which is why the first UpdateAmmount call is allowed to accept zero.
		/// </summary>
		private double _ammount;
        /// <summary>
        /// Null when the response carries no free-funds value; ValidateAmount then checks only the
        /// fixed upper limit and the sign.
        /// </summary>
        private double? _freeFunds;
        /// <summary>
        /// Set by Accept and cleared by its reply handler or by Close.
        /// </summary>
        private TransferSet _transferSet;

        public readonly SharedValue<bool> WaitForResponseVisible = new SharedValue<bool>();
        public readonly SharedString AccountNumber = new SharedString();
        public readonly SharedString AccountDescription= new SharedString();
        public readonly SharedString CurrencyDesc = new SharedString();
		public readonly SharedFieldValue FreeFunds = new SharedFieldValue(2);
		public readonly SharedValue<bool> ShowFreeFunds = new SharedValue<bool>();
		public readonly SharedFieldValue OverdueFees = new SharedFieldValue(2);
		public readonly SharedValue<bool> ShowOverdueFees = new SharedValue<bool>();

		public readonly SharedString DestinationAccount = new SharedString();
		public readonly SharedString DestinationAccountDescription = new SharedString();
		public readonly SharedString DestinationOwner= new SharedString();
		public readonly SharedString DestinationBank = new SharedString();

		public readonly SharedString Amount = new SharedString();
		public readonly SharedValue<bool> AmountInvalid = new SharedValue<bool>(false);
        /// <summary>
        /// Amount text is always parsed with en-US rules, so a dot is the decimal separator
        /// whatever the device culture is.
        /// </summary>
        private static readonly CultureInfo EditNumberCulture = new CultureInfo("en-US");
        public readonly SharedString DateTo = new SharedString();

        public string Owner => _account.Owner;

        /// <summary>
        /// Detaches from any request still pending so a late reply does not act on a closed page,
        /// then hides the wait indicator before the base close.
        /// </summary>
        public override void Close()
		{
			if (null != _transferDataRequest)
			{
				_transferDataRequest.TransferHandler -= TransferDataRequest_TransferHandler;
				_transferDataRequest = null;
			}
            
            if (null != _transferSet)
            {
                _transferSet.TransferSetHandler -= TransferSet_TransferSetHandler;
                _transferSet = null;
            }

			HideWaitForResponse();
			
            base.Close();
		}

		protected void HideWaitForResponse()
		{
			WaitForResponseVisible.Value = false;
		}

		protected void ShowWaitForResponse()
		{
			WaitForResponseVisible.Value = true;
		}

		public override void InitPage(InvokeParameters parameters)
		{
            base.InitPage(parameters);
            ShowWaitForResponse();
            // A parameter value of another type makes these casts throw.
            _account = (Account)parameters["Account"];
            _transfers = (TransfersController)parameters["Transfers"];
            
            BrokerAccount brokerAccount = _account.BrokerAccount;
            AccountNumber.StringValue = brokerAccount.Number;
            // A multicurrency account adds its currency in parentheses, because one number can
            // appear once per currency.
            AccountDescription.StringValue = brokerAccount.IsMulticurrencyAccount ? $"{brokerAccount.NumberDescription()} ({Currency.GetSafeValueDesc(_account.Currency)})" : brokerAccount.NumberDescription();
            CurrencyDesc.StringValue = Currency.GetSafeValueDesc(_account.Currency).ToLowerInvariant();

            AskAboutDetails();
		}

        private void AskAboutDetails()
        {
            _transferDataRequest = new TransferDataRequest
            {
                AccountNumber = _account.Number,
                QuoteCurrency = _account.Currency
            };
            // The handler is attached before the request is sent, so a fast reply cannot be
            // missed.
            _transferDataRequest.TransferHandler += TransferDataRequest_TransferHandler;
            Services.Get<TallelioClient>().AskTransfer(_transferDataRequest);
        }

        private void TransferDataRequest_TransferHandler(object sender, TransferDataEventArgs args)
        {
            // Each request gets one reply here; nulling the field keeps Close from detaching the
            // handler a second time.
            _transferDataRequest.TransferHandler -= TransferDataRequest_TransferHandler;
            _transferDataRequest = null;

            if (args.IsValid)
            {
                Task.Factory.StartNew(() =>
                {
                    TransferDataResponse response = args.TransferDataResponse;

                    _bankAccounts = response.BankAccounts;
                    // With no destinations the field stays null, UpdateDestinationData leaves the
                    // destination fields as they are, and Accept sends nothing.
                    _currentDestination = _bankAccounts.Count > 0 ? _bankAccounts[0] : null;
                    // Defaults to the first allowed date of the first destination; with no
                    // destination it falls back to the current moment.
                    _currentDate = _currentDestination == null ? DateTime.Now : _currentDestination.NorsavanTransferDates[0];

                    OverdueFees.Set(response.NorsavanTransferOverdueTotalAmount.GetValueOrDefault());
                    // Fees are shown only when a value exists and is non-zero; a missing value
                    // still sets OverdueFees to 0.
                    ShowOverdueFees.Value = response.NorsavanTransferOverdueTotalAmount.HasValue && response.NorsavanTransferOverdueTotalAmount.Value != 0;
                    UiTask.BeginInvoke(() =>
                    {
                        UpdateFreeFunds(response);
                        UpdateDestinationData();
                        UpdateDate();
                        // Passing true lets zero pass on first display, so the initial 0.00 is not
                        // flagged invalid before the user types.
                        UpdateAmmount(true);
                    });
                });
            }
            else
            {
                Task.Factory.StartNew(() =>
                {
                    // On failure the error box is shown from a worker task, and the page then
                    // closes on the UI thread.
                    BosMessageBox.Show(":transferError_Text", ":transferInfo_Title", args);
                    UiTask.BeginInvoke(() => { Close(); });
                });
            }

            // Runs as soon as the work is scheduled, so the indicator hides before the scheduled
            // updates finish.
            HideWaitForResponse();
        }

        private void UpdateFreeFunds(TransferDataResponse transferDataResponse)
        {
            _freeFunds = transferDataResponse.NorsavanTrnansferFreeFunds;
            ShowFreeFunds.Value = _freeFunds != null;
            if (_freeFunds != null)
            {
                FreeFunds.Set(_freeFunds.Value);
            }
            else
            {
                FreeFunds.Clear();
            }
        }

        /// <summary>
        /// Each popup item uses the full bank account number as its id, and OnAccount later looks
        /// the account up by that id.
        /// </summary>
        public void ChangeAccount(UiView sender)
        {
            var list = _bankAccounts.Select(account => new ChoosePopupController.DefaultItem(account.NorsavanTransferBankAccount, ComputeAccountNumberShorten(account.NorsavanTransferBankAccount), GetAccountNumberDesc(account))).ToList<ChoosePopupController.Item>();
            ChooseOption.ShowPopup(list, sender, OnAccount);
        }

        public void OnAccount(object id)
        {
            BankAccount item = _bankAccounts.Find(bankAccount => bankAccount.NorsavanTransferBankAccount.Equals(id));
            // Reacts only to a different choice; ValidateDate then resets the date if the new
            // account does not offer it.
            if (_currentDestination == null || _currentDestination != item)
            {
                _currentDestination = item;
                UiTask.BeginInvoke(() =>
                {
                    UpdateDestinationData();
                    ValidateDate();
                });
            }
        }
        
        /// <summary>
        /// Strips spaces, and a number over 10 characters keeps only its first 2 and last 6, e.g.
        /// "AB 12 3456 7890 1234" becomes "AB12345678901234" (16 characters) and then
        /// "AB...901234".
        /// </summary>
        private string ComputeAccountNumberShorten(string number)
        {
            string result = number.Replace(" ", string.Empty);
            if (result.Length > 10)
            {
                result = result.Substring(0, 2) + "..." + result.Substring(result.Length - 6); 
            }

            return result;
        }

        /// <summary>
        /// A matching broker account supplies its full description. Otherwise the account's own
        /// description is used, or the bank name when there is none, cut to 16 characters plus
        /// "...".
        /// </summary>
        private string GetAccountNumberDesc(BankAccount account)
        {
            string result = account.NorsavanTransferBankName;
            string number = account.NorsavanTransferBankAccount.Replace(" ", string.Empty);
            // Matches by suffix: a broker account whose number ends the stripped destination
            // number is taken.
            BrokerAccount info = Services.Get<NorsavanServiceProvider>().GetSpecificBrokerAccount(brokerAccount => number.EndsWith(brokerAccount.Number));
            if (info != null)
            {
                result = info.NumberDescription();
            }
            else
            {
                string description = account.GetBankAccountDescription();
                if (description != null)
                {
                    result = description;
                }

                // A 20-character name, for example, becomes its first 16 characters followed by
                // "...", 19 characters in all.
                if (result.Length > 16)
                {
                    result = result.Substring(0, 16) + "...";
                }
            }

            return result;
        }


        private void UpdateDestinationData()
        {
            if (_currentDestination != null)
            {
                DestinationAccount.StringValue = ComputeAccountNumberShorten(_currentDestination.NorsavanTransferBankAccount);
                DestinationAccountDescription.StringValue = GetAccountNumberDesc(_currentDestination);
                DestinationBank.StringValue = _currentDestination.NorsavanTransferBankName;
                DestinationOwner.StringValue = _currentDestination.NorsavanTrnansferAccountOwner;
            }
        }
        
        /// <summary>
        /// Keeps the chosen date if the new destination offers a date on the same day of year;
        /// otherwise it switches to that destination's first date and redisplays it.
        /// </summary>
        private void ValidateDate()
        {
            if (_currentDestination != null)
            {
                foreach (var destinationDate in _currentDestination.NorsavanTransferDates)
                {
                    if (_currentDate.DayOfYear == destinationDate.DayOfYear)
                    {
                        return;
                    }
                }
                
                _currentDate = _currentDestination.NorsavanTransferDates[0];
                UpdateDate();
            }
        }

        private void UpdateDate()
        {
            DateTo.StringValue = DateTimeHelper.FormatShortDate(_currentDate);
        }

        /// <summary>
        /// Checks, in order, that the amount is below 9999999, that it is above zero (or at least
        /// zero when allowed), and that it does not exceed free funds when they are known. The
        /// result also sets AmountInvalid.
        /// </summary>
        private bool ValidateAmount(bool canAmountBeZero)
		{
			bool valid = _ammount < 9999999d;
			if (valid )
			{
				valid &= canAmountBeZero ? (0d <= _ammount) : (0d < _ammount);
			}

            if (valid && _freeFunds != null)
            {
                // Both values go through decimal, which rounds a double to at most 15 significant
                // digits, so an amount equal to the free funds as displayed passes.
                var currentValue = new decimal(_ammount);
                var freeFunds = new decimal(_freeFunds.Value);
                valid = currentValue <= freeFunds;
            }

			AmountInvalid.Value = !valid;
			return valid;
		}

		/// <summary>
		/// If the view has no "Accept" button, validation is skipped and AmountInvalid is not
		/// updated either.
		/// </summary>
		private void ChangeAvailabilityAcceptButton(bool canAmountBeZero)
		{
			var button = Find<UiButton>("Accept");
			if (button != null)
			{
				button.Enabled = ValidateAmount(canAmountBeZero);
			}
		}

		/// <summary>
		/// Writes the stored amount back with two decimals, then revalidates it.
		/// </summary>
		private void UpdateAmmount(bool canAmountBeZero)
		{
			Amount.StringValue = NumberFormatter.FormatNumberWithoutSpaces(_ammount, 2);
			ChangeAvailabilityAcceptButton(canAmountBeZero);
		}

		/// <summary>
		/// Text that does not parse sets the amount to 0, which then fails validation because zero
		/// is not allowed here.
		/// </summary>
		public void AmountApply(string text)
		{
			double.TryParse(text, NumberStyles.Float, EditNumberCulture, out _ammount);
			ChangeAvailabilityAcceptButton(false);
		}

		/// <summary>
		/// Called on each edit and returns the text the field should show. Input refused by
		/// FixAndValidate, or outside 0 to 99999999.99, keeps the previous text; otherwise the
		/// amount is stored and validated.
		/// </summary>
		public string AmountChanged(string text)
		{
			if (!NumberFormatter.FixAndValidate(ref text, 2))
			{
				return Amount.StringValue;
			}
            
			double parsed;
			double.TryParse(text, NumberStyles.Float, EditNumberCulture, out parsed);
			// For example, 100000000 is refused here and the field keeps its text, while 12000000
			// is stored but then fails ValidateAmount's 9999999 limit, disabling Accept.
			if (parsed < 0d || 99999999.99d < parsed)
			{
				return Amount.StringValue;
			}

			_ammount = parsed;
			ChangeAvailabilityAcceptButton(false);
			Amount.StringValue = text;
			return text;
		}

		/// <summary>
		/// Offers only the current destination's allowed dates; nothing opens until data with a
		/// destination has arrived.
		/// </summary>
		public void ChooseTo(UiView sender)
		{
			if (_currentDestination == null)
				return;
            
            var list = _currentDestination.NorsavanTransferDates.Select(item => new ChoosePopupController.DefaultItem(item, DateTimeHelper.FormatShortDate(item))).ToList<ChoosePopupController.Item>();
            ChooseOption.ShowPopup(list, sender, OnDateTo);
		}

		public void OnDateTo(object id)
		{
			_currentDate = (DateTime)id;
			DateTo.StringValue = DateTimeHelper.FormatShortDate(_currentDate);
		}

		/// <summary>
		/// In demo mode only a message is shown, and with no destination nothing is sent. Otherwise
		/// the TransferSet carries the amount, the date and the internal account number.
		/// </summary>
		public void Accept()
		{
			if (Services.Get<AuthorizationSettingsNorsavan>().Demo)
			{
				MessageBox.Message(":demoModeText", ":demoModeCaption");
				return;
			}

			if (_currentDestination == null)
			{
				return;
			}

            _transferSet = new TransferSet
            {
                AccountNumber = _account.Number,
                NorsavanTransferAmount = _ammount,
                NorsavanTransferBankAccount = GetAccountNumberInternal(_currentDestination),
                NorsavanTransferDate = _currentDate,
                QuoteCurrency = _account.Currency
            };
            _transferSet.TransferSetHandler += TransferSet_TransferSetHandler;
            // The indicator stays on until TransferSet_TransferSetHandler or Close hides it.
            ShowWaitForResponse();
            Services.Get<TallelioClient>().DoTransfer(_transferSet);
        }
 
        private void TransferSet_TransferSetHandler(object sender, ConfirmationRequestEventArgs args)
        {
            HideWaitForResponse();
            
            if (null != _transferSet)
            {
                _transferSet.TransferSetHandler -= TransferSet_TransferSetHandler;
                _transferSet = null;
            }

            // On success the parent refreshes its free-funds figures and the page closes. On
            // failure the error is shown and the date and button state are rechecked, so the user
            // can retry.
            if (args.IsValid)
            {
                MessageBox.Message(":transferOk_Text", ":transferInfo_Title");
                UiTask.BeginInvoke(() =>
                {
                    _transfers.RefreshStates();
                    Close();
                });
            }
            else
            {
                Task.Factory.StartNew(() =>
                {
                    BosMessageBox.Show(":transferError_Text", ":transferInfo_Title", args);
                    ValidateDate();
                    ChangeAvailabilityAcceptButton(false);
                });
            }
        }
        
        /// <summary>
        /// Uses the same suffix match as GetAccountNumberDesc; when a broker account matches, its
        /// own number is sent instead of the stripped bank number.
        /// </summary>
        private string GetAccountNumberInternal(BankAccount account)
        {
            string result = account.NorsavanTransferBankAccount.Replace(" ", string.Empty);
            BrokerAccount info = Services.Get<NorsavanServiceProvider>().GetSpecificBrokerAccount((ba) => result.EndsWith(ba.Number));
            if (info != null)
            {
                result = info.Number;
            }
            return result;
        }
    }
}

/*
 * Holds one broker account's number, description, owner and free funds, and keeps the free funds
 * current by refetching transfer data whenever the shared client reports a position for this
 * account. The constructor seeds the funds from an initial transfer response and subscribes to
 * position reports. Each matching report, on a background task, detaches any pending request,
 * builds a new one under the lock and sends it. The reply handler detaches that request and sets
 * the funds on another task. ReleaseResources unsubscribes and stops further updates.
 */
using Welralin.CommonUi.DataObjects;
using EvroMex.Accounts;
using ElteVex.Provider;
using Welralin.CommonUi;
using EvroMex;
using EvroMex.MessagesSend;
using System.Threading.Tasks;

namespace Welralin.FenveTec.DataObject
{
    public class Account
    {
        public Currency Currency { get; }

        private TransferDataRequest _transferDataRequest;

        public readonly BrokerAccount BrokerAccount;

        public readonly string Number;
        public readonly string Description;
        public readonly string CurrencyDesc;
        public readonly string Owner;

        /// <summary>
        /// Guards _transferDataRequest and _canUpdateFreeFunds, which the report task, the reply
        /// handler and ReleaseResources all touch from different threads.
        /// </summary>
        private object _accountSynchronization = new object();

        private TallelioClient _tallelioClient = Services.Get<TallelioClient>();

        /// <summary>
        /// Checked under the lock before a reply handler is attached; once false, new requests are
        /// still built but never sent.
        /// </summary>
        private bool _canUpdateFreeFunds = true;

        public readonly SharedFieldValue FreeFunds = new SharedFieldValue(2);

        internal Account(BrokerAccount brokerAccount, Currency currency, EvroMex.MessagesReceived.TransferDataResponse transferDataResponse)
        {
            Currency = currency;
            BrokerAccount = brokerAccount;
            Number = BrokerAccount.Number;
            Description = BrokerAccount.NumberDescription(false);
            CurrencyDesc = Currency.GetSafeValueDesc(currency);
            Owner = transferDataResponse.NorsavanTransferAccountOwner;
            SetAmount(transferDataResponse.NorsavanTrnansferFreeFunds);
            
            _tallelioClient.PositionReportHandler += _tallelioClient_PositionReportHandler;
        }

        /// <summary>
        /// A null amount clears the shared value instead of keeping the last known funds.
        /// </summary>
        internal void SetAmount(double? amount)
        {
            if (amount != null)
                FreeFunds.Set(amount.Value);
            else
                FreeFunds.Clear();
        }

        private void _tallelioClient_PositionReportHandler(object sender, PositionReportEventArgs args)
        {
            Task.Factory.StartNew(() =>
            {
                if (args.PositionReport != null && args.PositionReport.IsReportForAccount(Number))
                {
                    // Detaching the previous request first means a late reply to an older request
                    // can no longer overwrite the funds.
                    Clear();

                    TransferDataRequest transferDataRequest = null;

                    lock (_accountSynchronization)
                    {
                        _transferDataRequest = new TransferDataRequest
                        {
                            AccountNumber = Number,
                            QuoteCurrency = Currency
                        };

                        // The request is copied to a local only when it has a handler, so after
                        // ReleaseResources nothing is sent.
                        if (_canUpdateFreeFunds)
                        {
                            _transferDataRequest.TransferHandler += transferDataRequest_TransferHandler;
                            transferDataRequest = _transferDataRequest;
                        }
                    }

                    // Asked outside the lock: the client runs the reply handler under its own
                    // lock, and that handler takes this one.
                    if (transferDataRequest != null)
                    {
                        _tallelioClient.AskTransfer(transferDataRequest);
                    }
                }
            });
        }

        private void Clear()
        {
            lock(_accountSynchronization)
            {
                if (_transferDataRequest != null)
                {
                    _transferDataRequest.TransferHandler -= transferDataRequest_TransferHandler;
                    _transferDataRequest = null;
                }
            }
        }

        /// <summary>
        /// Clear runs before the update so this request is detached after its first reply and only
        /// one reply per request is used.
        /// </summary>
        private void transferDataRequest_TransferHandler(object sender, TransferDataEventArgs args)
        {
            Clear();

            Task.Factory.StartNew(() =>
            {
                // An invalid reply leaves the current funds unchanged.
                if (args.IsValid)
                {
                    SetAmount(args.TransferDataResponse.NorsavanTrnansferFreeFunds);                    
                }
            });
        }

        /// <summary>
        /// The flag and the unsubscription change together under the lock, so no report task can
        /// attach a handler once this has taken the lock. Clear then runs outside it and detaches a
        /// request built earlier, so its reply is ignored even if it was already sent.
        /// </summary>
        public void ReleaseResources()
        {
            lock(_accountSynchronization)
            {            
                _canUpdateFreeFunds = false;
                _tallelioClient.PositionReportHandler -= _tallelioClient_PositionReportHandler;
            }

            Clear();
        }
    }
}

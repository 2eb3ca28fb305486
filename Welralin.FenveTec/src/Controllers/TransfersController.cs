/*
 * Keeps a list of transfer-enabled accounts, one entry per broker account and currency, each built
 * from a transfer-data reply. When the view attaches, and whenever the service provider reports
 * processed broker accounts, UpdateList clears the list and sends one TransferDataRequest per
 * account currency. Replies to those requests create entries, which are kept sorted. A second set
 * of requests, from DoTransfer and RefreshStates, only updates the free funds of entries already
 * listed. One lock guards both request lists and the account list, and reply handling is enqueued
 * on a TaskQueue.
 */
using System;
using System.Collections.Generic;
using EvroMex;
using EvroMex.MessagesSend;
using EvroMex.Accounts;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using Welralin.CommonUi.Views;
using ElteVex;
using ElteVex.ClientCommon.Services;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Cs;
using System.Linq;
using Welralin.FenveTec.DataObject;
using Welralin.CommonUi.DataObjects;

namespace Welralin.FenveTec.Controllers
{
    public class TransfersController : UiController
	{
		private List<BrokerAccount> _brokerAccounts;
		/// <summary>
		/// Guards both request lists, _brokerAccounts and BrokerAccounts; each reply handler takes
		/// it inside its queued task.
		/// </summary>
		private readonly object _transferSynchronization = new object();
		private readonly TallelioClient _tallelioClient = Services.Get<TallelioClient>();
		/// <summary>
		/// Reply handling, refreshes and rebuilds after provider events are enqueued here rather
		/// than run on the caller's thread.
		/// </summary>
		private readonly TaskQueue _taskQueue = new TaskQueue();
        /// <summary>
        /// Requests whose replies create list entries; each is removed once its reply is matched.
        /// </summary>
        private readonly List<TransferDataRequest> _initTransfersDataRequests = new List<TransferDataRequest>();
        /// <summary>
        /// Requests whose replies only update the free funds of entries already in the list.
        /// </summary>
        private readonly List<TransferDataRequest> _refreshTransfersDataRequests = new List<TransferDataRequest>();

        public readonly ItemsList<Account> BrokerAccounts = new ItemsList<Account>();
		public readonly SharedValue<bool> BrokerAccountsExist = new SharedValue<bool>(false);

		protected override void OnViewAttached()
		{
            Services.Get<NorsavanServiceProvider>().ProcessedBrokerAccoundHandler += OnServicesProcessedBrokerAccoundHandler;
			// Fills the list at once; later changes arrive through the provider event.
			UpdateList(GetBrokerAccountsForTransfer());
		}

		public override void OnViewDetached()
		{
            Services.Get<NorsavanServiceProvider>().ProcessedBrokerAccoundHandler -= OnServicesProcessedBrokerAccoundHandler;
            // Unsubscribes every pending request, so replies arriving after detach change nothing.
            ClearBrokerAccounts();
            ClearRefreshRequest();
		}

		/// <summary>
		/// Sends a refresh for this account's free funds and opens the transfer screen, passing
		/// this controller so the screen can call RefreshStates after a transfer.
		/// </summary>
		public void DoTransfer(Account account)
		{
			var transferDataRequest = new TransferDataRequest
				{
					AccountNumber = account.BrokerAccount.Number,
					QuoteCurrency = account.Currency
				};
			transferDataRequest.TransferHandler += OnDataRequestRefreshTransferHandler;
			lock (_transferSynchronization)
			{
				_refreshTransfersDataRequests.Add(transferDataRequest);
			}

			_tallelioClient.AskTransfer(transferDataRequest);
			Disposition.ShowScreen("[BRAND]/Views/Wallet/TransferDisposition", false, UiDispositionAndContent.Side.Default,
				new InvokeParam("Account", account),
				new InvokeParam("Transfers", this));
		}

		/// <summary>
		/// Drops pending refresh requests first, then asks again for every listed account; replies
		/// go to OnDataRequestRefreshTransferHandler.
		/// </summary>
		public void RefreshStates()
		{
			_taskQueue.Enqueue(() =>
			{
                ClearRefreshRequest();
				lock (_transferSynchronization)
				{
                    for (int i = 0; i < BrokerAccounts.Count; ++i)
					{
						Account account = BrokerAccounts[i];
                        var transferDataRequest = new TransferDataRequest
						{
							AccountNumber = account.Number,
							QuoteCurrency = account.Currency
						};
						transferDataRequest.TransferHandler += OnDataRequestRefreshTransferHandler;
						_refreshTransfersDataRequests.Add(transferDataRequest);
						_tallelioClient.AskTransfer(transferDataRequest);
					}
				}
			});
		}

        private void OnServicesProcessedBrokerAccoundHandler(object sender, EventArgs e)
        {
            _taskQueue.Enqueue(() =>
            {
                UpdateList(GetBrokerAccountsForTransfer());
            });
        }

        private List<BrokerAccount> GetBrokerAccountsForTransfer()
        {
            // Null when Services.Get returns null, and UpdateList then leaves the list unchanged.
            return Services.Get<NorsavanServiceProvider>()?.GetSpecificBrokerAccounts((account)=> account.HasRightToTransfer());
        }
        
        private void UpdateList(List<BrokerAccount> brokerAccounts)
        {
            if (brokerAccounts == null)
            {
                return;
            }
            
            lock (_transferSynchronization)
			{
				// Rebuilding unsubscribes the previous init requests, so late replies from an
				// earlier round cannot add stale entries.
				ClearBrokerAccounts();
				_brokerAccounts = brokerAccounts;
                var dataRequests = new List<TransferDataRequest>();
				_brokerAccounts.ForEach((brokerAccount) =>
				{
                    // An account with no currency list gets a single request in PLN.
                    if (brokerAccount.Currencies != null && brokerAccount.Currencies.Count > 0)
					{
						dataRequests.AddRange(brokerAccount.Currencies.Select(currency => new TransferDataRequest
						{
							AccountNumber = brokerAccount.Number,
							QuoteCurrency = currency
                        }));
					}
					else
					{
						dataRequests.Add(new TransferDataRequest
						{
							AccountNumber = brokerAccount.Number,
							QuoteCurrency = new Currency(Currency.ValueType.PLN)
						});
					}
				});
				
				// Each request is subscribed and recorded before it is sent, so its reply can be
				// matched by account number and currency.
				foreach(var transferDataRequest in dataRequests)
				{
					transferDataRequest.TransferHandler += OnDataRequestTransferHandler;
					_initTransfersDataRequests.Add(transferDataRequest);
					_tallelioClient.AskTransfer(transferDataRequest);
				}
			}
        }

		private void OnDataRequestTransferHandler(object sender, TransferDataEventArgs args)
		{
			_taskQueue.Enqueue(() =>
			{
				lock (_transferSynchronization)
				{
					if (args.IsValid)
					{
						var response = args.TransferDataResponse;
						// A reply with no matching pending request, for example one arriving after
						// a rebuild, is dropped.
						int index = _initTransfersDataRequests.FindIndex((request) => request.AccountNumber.Equals(response.AccountNumber) && request.QuoteCurrency.Equals(response.QuoteCurrency));
						if (0 <= index)
						{
							var transferDataRequest = _initTransfersDataRequests[index];
							transferDataRequest.TransferHandler -= OnDataRequestTransferHandler;
							_initTransfersDataRequests.RemoveAt(index);
							var account = new Account(_brokerAccounts.Find(item => item.Number.Equals(response.AccountNumber)), transferDataRequest.QuoteCurrency, response);
							BrokerAccounts.Add(account);
                            if (BrokerAccounts.Count > 1)
							{
								// Sorting after each insert keeps the order independent of which
								// reply arrives first.
								BrokerAccounts.Sort(AccountSort);
							}

							UpdateBrokerAccountsExist();
						}
					}
				}
			});
		}

		private void ClearBrokerAccounts()
		{
			lock (_transferSynchronization)
			{
				_initTransfersDataRequests.ForEach((request) => request.TransferHandler-= OnDataRequestTransferHandler);
				_initTransfersDataRequests.Clear();
				for (int i = 0; i < BrokerAccounts.Count; ++i)
				{
					BrokerAccounts[i].ReleaseResources();
				}
				BrokerAccounts.Clear();
				UpdateBrokerAccountsExist();
			}
		}
		
        private void ClearRefreshRequest()
        {
            lock (_transferSynchronization)
            {
                _refreshTransfersDataRequests.ForEach((request) => request.TransferHandler-= OnDataRequestRefreshTransferHandler);
                _refreshTransfersDataRequests.Clear();    
            }
        }
        
		private void OnDataRequestRefreshTransferHandler(object sender, TransferDataEventArgs args)
		{
			_taskQueue.Enqueue(() =>
			{
				lock (_transferSynchronization)
				{
					if (args.IsValid)
					{
						var response = args.TransferDataResponse;
						// Unlike init replies, the free-funds update still runs when no pending
						// request matched, as long as an entry with the same number and currency
						// is listed.
						int index = _refreshTransfersDataRequests.FindIndex((request) => request.AccountNumber.Equals(response.AccountNumber) && request.QuoteCurrency.Equals(response.QuoteCurrency));
						if (0 <= index)
						{
							_refreshTransfersDataRequests[index].TransferHandler -= OnDataRequestRefreshTransferHandler;
							_refreshTransfersDataRequests.RemoveAt(index);
						}

						for (int i = 0; i < BrokerAccounts.Count; ++i)
						{
							Account account = BrokerAccounts[i];
							if (account.BrokerAccount.Number == response.AccountNumber && account.Currency.Equals(response.QuoteCurrency))
							{
								account.SetAmount(response.NorsavanTrnansferFreeFunds);
								break;
							}
						}
					}
				}
			});
		}
		
		private void UpdateBrokerAccountsExist()
		{
			BrokerAccountsExist.Value = BrokerAccounts.Count > 0;
		}
		
		/// <summary>
		/// Orders by the helper's broker account comparison, then by number, then by currency, so
		/// one account listed in two currencies is ordered by CurrencyCompareTo.
		/// </summary>
		private int AccountSort(Account first, Account second)
		{
			int result = NorsavanDataHelper.BrokerAccountCompareTo(first.BrokerAccount, second.BrokerAccount);
			if (0 == result)
			{
				// Accounts of one kind follow their numbers, so the order does not depend on
				// which reply came first.
				result = string.CompareOrdinal(first.Number, second.Number);
			}
			if (0 == result)
			{
				result = NorsavanDataHelper.CurrencyCompareTo(first.Currency, second.Currency);
			}
			return result;	
		}
	}
}

/*
 * Loads the credit lines of the active account and exposes them to bound views as a list of
 * per-line items, four summary strings and the HasCreditLines and ShowLoading flags. A view
 * attach, an ActiveAccountChanged event or a client status of Ok all lead to
 * OnActiveAccountChanged, which cancels any pending request, clears the shown data and sends a new
 * CreditInfoRequest. Replies come either through that request's own handler or as client-wide
 * pushes, and both go into ProcessResponse. ProcessResponse applies a reply on the UI thread and
 * rebuilds the items and the summary. Payback and Draw open follow-up screens with the chosen line
 * and the last applied response.
 */
using System;
using EvroMex;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using Welralin.FenveTec.Logic;
using Welralin.CommonUi;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.Views;
using static Welralin.CommonUi.Views.UiDispositionAndContent;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;

namespace Welralin.FenveTec.Controllers
{
    public class CreditsController : UiController
    {
        /// <summary>
        /// View data for one credit line. Every display string is computed once in the constructor,
        /// and Info keeps the raw record so Payback and Draw can pass it on.
        /// </summary>
        public class CreditLineElementData
        {
            public readonly string Number;
            public readonly string ExpireDate;
            public readonly string Limit;
            public readonly string Depth;
            public readonly string Level;
            public readonly SharedValue<bool> Expanded = new SharedValue<bool>();
            public readonly CreditInfo Info;
            /// <summary>
            /// The initializer is always replaced, because the constructor assigns the argument.
            /// </summary>
            public readonly bool EnableCollapse = true;

            /// <summary>
            /// Null fields become empty strings, so bindings always get a non-null value.
            /// </summary>
            public CreditLineElementData(CreditInfo creditInfo, bool enableCollapse)
            {
                Info = creditInfo;
                EnableCollapse = enableCollapse;

                if (creditInfo.CreditNumber != null)
                {
                    Number = creditInfo.CreditNumber;
                }
                else
                {
                    Number = string.Empty;
                }

                if (creditInfo.NorsavanCreditDateTo.HasValue)
                {
                    // Formats the expiry as two-digit day, two-digit month and four-digit year,
                    // joined by dots.
                    ExpireDate = (creditInfo.NorsavanCreditDateTo.Value.ToString("dd.MM.yyyy"));
                }
                else
                {
                    ExpireDate = string.Empty;
                }

                if (creditInfo.NorsavanCreditLimit.HasValue)
                {
                    // Limit and Depth use the same formatting call as the summary amounts, so the
                    // figures look alike across the screen.
                    Limit = NumberFormatter.FormatNumberWithSpaces(creditInfo.NorsavanCreditLimit.Value, 2, 0, true);
                }
                else
                {
                    Limit = string.Empty;
                }

                if (creditInfo.NorsavanCreditLever.HasValue)
                {
                    // Lever is a fraction shown as a percentage: 0.35 × 100 gives 35 followed by
                    // "%".
                    Level = NumberFormatter.FormatNumberWithSpaces(creditInfo.NorsavanCreditLever.Value * 100, 2, 0, true, "%");
                }
                else
                {
                    Level = string.Empty;
                }

                if (creditInfo.NorsavanCreditDepth.HasValue)
                {
                    Depth = NumberFormatter.FormatNumberWithSpaces(creditInfo.NorsavanCreditDepth.Value, 2, 0, true);
                }
                else
                {
                    Depth = string.Empty;
                }
            }
        }

        /// <summary>
        /// Account-wide credit figures held as SharedStrings for binding. They are refilled from
        /// every response that reaches ProcessResponse with at least one credit line.
        /// </summary>
        public class CreditsSummary
        {
            public CreditsSummary()
            {
            }

            public readonly SharedString MaxDraw = new SharedString();
            public readonly SharedString MaxCreditClientDraw = new SharedString();
            public readonly SharedString MaxPayBack = new SharedString();
            public readonly SharedString SecurityLevel = new SharedString();

            public void Update(CreditInfoResponse creditInfoResponse)
            {
                // Clears first so that values missing from this response do not keep the previous
                // account's numbers.
                Clear();

                if (creditInfoResponse.NorsavanMaxDraw.HasValue)
                {
                    MaxDraw.StringValue = NumberFormatter.FormatNumberWithSpaces(creditInfoResponse.NorsavanMaxDraw.Value, 2, 0, true);
                }

                if (creditInfoResponse.NorsavanFreeDraw.HasValue)
                {
                    MaxCreditClientDraw.StringValue = NumberFormatter.FormatNumberWithSpaces(creditInfoResponse.NorsavanFreeDraw.Value, 2, 0, true);
                }

                if (creditInfoResponse.NorsavanMaxPayback.HasValue)
                {
                    MaxPayBack.StringValue = NumberFormatter.FormatNumberWithSpaces(creditInfoResponse.NorsavanMaxPayback.Value, 2, 0, true);
                }

                if (creditInfoResponse.NorsavanSecurityLevel.HasValue)
                {
                    // Like a line's Level, the security level is a fraction scaled by 100 and
                    // suffixed with "%".
                    SecurityLevel.StringValue = NumberFormatter.FormatNumberWithSpaces((creditInfoResponse.NorsavanSecurityLevel.Value * 100), 2, 0, true, "%");
                }
            }

            /// <summary>
            /// Called at the start of Update and on every account switch, so the bound strings are
            /// emptied rather than left stale.
            /// </summary>
            public void Clear()
            {
                MaxDraw.Clear();
                MaxCreditClientDraw.Clear();
                MaxPayBack.Clear();
                SecurityLevel.Clear();
            }
        }

        private readonly Logic.NorsavanServiceProvider _norsavanServiceProvider;

        private readonly EvroMex.TallelioClient _tallelioClient;
        /// <summary>
        /// The single pending request, or null when none is pending. OnActiveAccountChanged treats
        /// null as a reason to request again, even for the same account.
        /// </summary>
        private EvroMex.MessagesSend.CreditInfoRequest _creditInfoRequest;
        /// <summary>
        /// Last response applied on the UI thread. It is used to skip duplicate deliveries and is
        /// handed to the Payback and Draw screens. It is not reset on an account switch.
        /// </summary>
        private CreditInfoResponse _creditInfoResponse;
        /// <summary>
        /// Account of the last request attempt, blank numbers included, compared against the
        /// settings to detect a switch.
        /// </summary>
        private string _currentAccountNumber;

        /// <summary>
        /// Set false for an invalid reply or one with no lines. Nothing in OnActiveAccountChanged
        /// resets it.
        /// </summary>
        public SharedValue<bool> HasCreditLines = new SharedValue<bool>();
        public readonly ItemsList<CreditLineElementData> Items = new ItemsList<CreditLineElementData>();

        /// <summary>
        /// Raised when a request is sent. It is lowered only by the request's own callback, and
        /// never by a client-wide push.
        /// </summary>
        public readonly SharedValue<bool> ShowLoading = new SharedValue<bool>();

        public readonly CreditsSummary Summary = new CreditsSummary();

        public CreditsController()
            : base()
        {
            // Both services come from the shared Services registry, and the constructor subscribes
            // to their events right away.
            _tallelioClient = Services.Get<TallelioClient>();
            _norsavanServiceProvider = Services.Get<NorsavanServiceProvider>();
            // Subscriptions made here are matched by removals in OnViewDetached.
            _tallelioClient.StatusChangedHandler += _tallelioClient_StatusChangedHandler; ;
            _tallelioClient.CreditInfoHandler += CreditsController_CreditInfoHandler;
            _norsavanServiceProvider.ShowLoginPopupHandler += _norsavanServiceProvider_ShowLoginPopupHandler;
            NorsavanSettings.Instance.ActiveAccountChanged += OnActiveAccountChanged;
        }

        protected override void OnViewAttached()
        {
            // On the first attach no request is pending, so this always sends one for the current
            // account.
            OnActiveAccountChanged();
        }

        public override void OnViewDetached()
        {
            NorsavanSettings.Instance.ActiveAccountChanged -= OnActiveAccountChanged;
            _tallelioClient.StatusChangedHandler -= _tallelioClient_StatusChangedHandler;
            _tallelioClient.CreditInfoHandler -= CreditsController_CreditInfoHandler;
            _norsavanServiceProvider.ShowLoginPopupHandler -= _norsavanServiceProvider_ShowLoginPopupHandler;
            // Cancels the pending request so that no reply callback runs after the view is gone.
            RemoveCreditInfoHandler();
        }

        /// <summary>
        /// Opens the payback screen from the right side, passing the chosen line's raw CreditInfo
        /// together with the whole last response.
        /// </summary>
        public void Payback(CreditLineElementData credit)
        {
            Disposition.ShowScreen("[BRAND]/Views/Wallet/CreditPayback"
                , false
                , Side.Right
                , new InvokeParam("CreditInfo", credit.Info)
                , new InvokeParam("CreditInfoResponse", _creditInfoResponse));
        }

        /// <summary>
        /// Same as Payback, but opens the draw screen.
        /// </summary>
        public void Draw(CreditLineElementData credit)
        {
            Disposition.ShowScreen("[BRAND]/Views/Wallet/CreditDraw"
                , false
                , Side.Right
                , new InvokeParam("CreditInfo", credit.Info)
                , new InvokeParam("CreditInfoResponse", _creditInfoResponse));
        }

        private void CreditsController_CreditInfoHandler(object sender, CreditInfoResponse response)
        {
            // Pushed responses are accepted only for the account of the request that is still
            // pending, and a response already shown is skipped.
            if (!object.ReferenceEquals(response, _creditInfoResponse))
            {
                if (_creditInfoRequest != null && _creditInfoRequest.AccountNumber == response.AccountNumber)
                {
                    // A pushed response is always treated as valid.
                    ProcessResponse(response, true);
                }
            }
        }

        private void _creditInfoRequest_CreditInfoHandler(object sender, EvroMex.CreditInfoEventArgs args)
        {
            // Lowered before the stale-request check, so even a reply for a replaced request ends
            // the loading state.
            ShowLoading.Value = false;

            // Callbacks from an earlier request that was replaced or removed are ignored.
            if (!object.ReferenceEquals(sender, _creditInfoRequest))
            {
                return;
            }

            // The request's IsValid flag decides whether the list is rebuilt or only marked as
            // empty.
            ProcessResponse(args.CreditInfoResponse, args.IsValid);
        }

        /// <summary>
        /// Processes the item's data on UI thread.
        /// </summary>
        private void ProcessResponse(CreditInfoResponse response, bool valid)
        {
            UiTask.BeginInvoke(
                    () =>
                    {
                        // The reference check runs on the UI thread, so a response delivered by
                        // both handlers is applied only once.
                        if (object.ReferenceEquals(response, _creditInfoResponse))
                        {
                            return;
                        }

                        // Stored even when invalid. An invalid or empty reply only sets
                        // HasCreditLines to false, and Items and Summary keep what they held,
                        // which is empty right after an account switch.
                        _creditInfoResponse = response;

                        if (!valid)
                        {
                            HasCreditLines.Value = false;
                            return;
                        }
                        else if (response.CreditsInfo == null || response.CreditsInfo.Count == 0)
                        {
                            HasCreditLines.Value = false;
                            return;
                        }

                        HasCreditLines.Value = true;

                        // A single credit line is shown already expanded and cannot be collapsed.
                        if (response.CreditsInfo.Count == 1)
                        {
                            // For example, a reply with one CreditInfo yields one item with
                            // EnableCollapse false and Expanded true.
                            var firstElement = new CreditLineElementData(response.CreditsInfo[0], false);

                            firstElement.Expanded.Value = true;

                            Items.Clear();
                            Items.Add(firstElement);
                        }
                        else
                        {
                            // With two or more lines, each item is collapsible and added in the
                            // order of the response.
                            Items.Clear();
                            for (int i = 0; i < response.CreditsInfo.Count; i++)
                            {
                                CreditInfo creditInfo = response.CreditsInfo[i];
                                Items.Add(new CreditLineElementData(creditInfo, true));
                            }
                        }

                        // Reached only for valid replies with at least one line, so the summary is
                        // never filled from an empty list.
                        Summary.Update(response);
                    });
        }

        /// <summary>
        /// Reached from ActiveAccountChanged, from view attach and, through UiTask, from a client
        /// status of Ok.
        /// </summary>
        void OnActiveAccountChanged()
        {
            // A request is also made when none is pending, so a reconnect refreshes the same
            // account.
            if (_currentAccountNumber != NorsavanSettings.Instance.ActiveAccountNumber || _creditInfoRequest == null)
            {
                // The old request is cancelled and its data cleared before a new one starts, so
                // stale replies and values cannot show for the new account.
                RemoveCreditInfoHandler();

                Items.Clear();
                Summary.Clear();

                _currentAccountNumber = NorsavanSettings.Instance.ActiveAccountNumber;

                // With a blank account number no request is sent, and the list stays empty.
                if (!string.IsNullOrWhiteSpace(_currentAccountNumber))
                {
                    // A fresh request object each time lets the handlers tell it apart from older
                    // requests by reference.
                    _creditInfoRequest = new CreditInfoRequest { AccountNumber = _currentAccountNumber };
                    _creditInfoRequest.CreditInfoHandler += _creditInfoRequest_CreditInfoHandler;

                    ShowLoading.Value = true;

                    // The handler is attached before the request is sent, so an immediate reply is
                    // not missed.
                    _tallelioClient.CreditInfo(_creditInfoRequest);
                }
            }
        }

        /// <summary>
        /// Used on account switch, on detach and when a login popup is shown.
        /// </summary>
        private void RemoveCreditInfoHandler()
        {
            if (_creditInfoRequest != null)
            {
                // Cancels the request with the client and unhooks from it; the field is set to
                // null so OnActiveAccountChanged will ask again.
                _tallelioClient.CreditInfoRemove(_creditInfoRequest);
                _creditInfoRequest.CreditInfoHandler -= _creditInfoRequest_CreditInfoHandler;
                _creditInfoRequest = null;
            }
        }

        /// <summary>
        /// A login popup drops the pending request on the UI thread. Because the field becomes
        /// null, the next status of Ok requests the same account again.
        /// </summary>
        private void _norsavanServiceProvider_ShowLoginPopupHandler(object sender, EventArgs e)
        {
            UiTask.BeginInvoke(
                   () =>
                   {
                       RemoveCreditInfoHandler();
                   });
        }

        private void _tallelioClient_StatusChangedHandler(object sender, EvroMex.TallelioClientStatusEventArgs args)
        {
            // Only a status of Ok triggers a reload, on the UI thread, which also covers a
            // reconnect after a login popup dropped the request.
            if (args.NorsavanClientStatus == EvroMex.TallelioClientStatus.Ok)
            {
                // OnActiveAccountChanged changes bound values and the shared request field, so it
                // runs through UiTask like ProcessResponse.
                UiTask.BeginInvoke(() =>
                {
                    OnActiveAccountChanged();
                });
            }
        }
    }
}

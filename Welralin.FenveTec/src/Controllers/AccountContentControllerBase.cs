using System.Collections.Generic;
using EvroMex.Accounts;
using Welralin.CommonUi;
using Welralin.CommonUi.Controllers;
using Welralin.FenveTec.Logic;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;

namespace Welralin.FenveTec.Controllers
{
    /// <summary>
    ///     Base class of orders content. It will scontains orders, history and transactions.
    /// </summary>
    public abstract class AccountContentControllerBase : IconHeaderController
    {
        /// <summary>
        ///     Contains an account which is selected.
        /// </summary>
        public readonly SharedString SelectedAccount = new SharedString();

        /// <summary>
        ///     Initializes a new instance of the <see cref="AccountContentControllerBase"/> class.
        /// </summary>
        protected AccountContentControllerBase()
        {
            // The selected account text is appended after this label through SubtitlePostfix, e.g.
            // label, ": ", then number and description.
            Subtitle = AppDictionary.Instance[":AccountControllerSubtitle"] + ": ";
            SubtitlePostfix = SelectedAccount;
            ShowSubtitleButton = true;

            // Called before subscribing so the subtitle shows the active account at once; later
            // changes come through ActiveAccountSet.
            UpdateAccount();
            // Subscribes to a singleton; ViewRemoved must unsubscribe or this controller stays
            // reachable and keeps updating.
            SingletonSettings<NorsavanSettings>.Instance.ActiveAccountSet += UpdateAccount;
        }

        /// <summary>
        ///     Called with click on account. Shows account selection controller.
        /// </summary>
        public override void OnSubtitleButton()
        {
            ShowAccountsList(GetSubtitleStackPanel);
        }

        /// <summary>
        ///     Shows account selection <see cref="ChoosePopupController"/> which is shown 
        ///     in the middle of a sender as a popup and it's top aligned to a sender.
        /// </summary>
        /// <param name="sender"> frame below which popup will be shown. </param>
        public void ShowAccountsList(UiView sender)
        {
            var list = new List<ChoosePopupController.Item>();
            foreach (var account in Services.Get<NorsavanServiceProvider>().GetAllBrokerAccounts())
            {
                // Accounts without the right to order are left out, so the list can be empty.
                if(!account.HasRightToOrder()) continue;
                // The account number is used both as the item id and its label; OnAccount casts
                // the id back to string.
                list.Add(new ChoosePopupController.DefaultItem(account.Number, account.Number,
                    account.NumberDescription(false)));
            }
            // The popup is top-aligned to the sender with a 20-unit offset.
            ChooseOption.ShowPopup(list, sender, OnAccount, VerticalAlignment.Top, new Length(20, 0));
        }

        /// <summary>
        ///  Called by generated code. Don't remove.
        /// </summary>
        public virtual void ViewRemoved()
        {
            SingletonSettings<NorsavanSettings>.Instance.ActiveAccountSet -= UpdateAccount;
        }

        /// <summary>
        ///     Called after changing account by account list popup. Changes local parameters depending on account.
        /// </summary>
        public void OnAccount(object id)
        {
            // Setting the active number raises ActiveAccountSet, which calls UpdateAccount on
            // every subscribed controller.
            SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber = (string) id;
        }

        /// <summary>
        ///     Changes account for all lists.
        /// </summary>
        private void UpdateAccount()
        {
            foreach (BrokerAccount brokerAccount in
                Services.Get<NorsavanServiceProvider>().GetAllBrokerAccounts())
            {
                // If no account matches the active number, the previous subtitle text stays
                // unchanged.
                if (brokerAccount.Number ==
                    SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber)
                {
                    SelectedAccount.StringValue = CreateAccountDescription(brokerAccount);
                    // The subtitle panel may not exist yet while the constructor runs, hence the
                    // null check.
                    GetSubtitleStackPanel?.RecalcLayout();
                    break;
                }
            }
        }

        /// <summary>
        ///     Creates description for selected account.
        /// </summary>
        /// <param type="BrokerAccount" name="account"> for this account will be created description. </param>
        private string CreateAccountDescription(BrokerAccount account)
        {
            return account.Number + " " + account.NumberDescription(false);
        }
    }
}

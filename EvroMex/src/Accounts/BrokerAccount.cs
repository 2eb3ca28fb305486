/*
 * Builds one broker account from FIX account fields. The constructor takes only the number, and
 * the reader then passes each tag and value to ParseSpecificField, which stores the fields it
 * recognises and returns false for the rest. Most fields are overwritten when they repeat, but
 * rights are OR-ed into one flag set and currencies are appended, so a message can carry several
 * of each. Validate then checks that the number and the four parsed type objects are present. The
 * remaining members derive display text, rights checks and market eligibility from that state.
 */
using System;
using System.Collections.Generic;
using Welralin.CommonUi.DataObjects;

namespace EvroMex.Accounts
{
    public class BrokerAccount
    {        
        public string Number { get; private set; }
        public BrokerAccountType AccountType { get; private set; }
        public AccountOwnType AccountOwnType { get; private set; }
        public DeferredPayment DeferredPayment{ get; private set; }
        public Ike Ike{ get; private set; }
        public bool Fund{ get; private set; }
        public bool Credit{ get; private set; }        
        public AccountRight RightValues{ get; private set; }
        
        /// <summary>
        /// Stays null until the intraday tag arrives, so "not sent" can be told apart from "sent as
        /// false"; NumberDescription adds a suffix only for true.
        /// </summary>
        public bool? NorsavanAccountIntraday{ get; private set; }

        /// <summary>
        /// Counts list entries, not distinct currencies, so the same currency received twice also
        /// gives true; IsFromMarketSemgent uses this as its only test for the forex segment.
        /// </summary>
        public bool IsMulticurrencyAccount
        {
            get { return Currencies.Count > 1; }
        }

        /// <summary>
        /// Reads AccountType.Value, so AccountType must already be parsed; true only for cash,
        /// contracted or foreign accounts that also hold the statement right.
        /// </summary>
        public bool IsVisibleToChange
        {
            get { return (AccountType.Value == BrokerAccountType.AccountTypeValue.Cash || 
                         AccountType.Value == BrokerAccountType.AccountTypeValue.Contracted ||
                         AccountType.Value == BrokerAccountType.AccountTypeValue.Foreign) && HasRightToStatment(); }
        }

        /// <summary>
        /// Starts empty and grows by one entry per currency tag, with no check for duplicates.
        /// </summary>
        public List<Currency> Currencies { get; private set; } = new List<Currency>();


        /// <summary>
        /// Each right is its own bit, so one value holds any mix of rights; for example STM then
        /// TRI gives 0x01 | 0x04 = 0x05.
        /// </summary>
        [Flags]
        public enum AccountRight
        {
            None = 0x00,

            Statment = 0x01,
            Order = 0x02,
            InternalTransfer = 0x04,
            ExternalTransfer = 0x08,
            InformationService = 0x10,
        }

        /// <summary>
        /// Only the number is set here; the type objects stay null until their tags are parsed,
        /// which Validate checks.
        /// </summary>
        public BrokerAccount(string number)
        {
            Number = number;
            RightValues = AccountRight.None;
        }
        
        /// <summary>
        /// Handles one tag per call; false means the code is not an account field here, so the
        /// caller can handle it elsewhere.
        /// </summary>
        internal bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case FixFieldCode.NorsavanAccountType:
                    {
                        AccountType = BrokerAccountType.FromString(value);
                        return true;
                    }

                case FixFieldCode.NorsavanAccountOwnType:
                    {
                        AccountOwnType = EvroMex.AccountOwnType.FromString(value);
                        return true;
                    }

                case FixFieldCode.NorsavanAccountDeferredPayment:
                    {
                        DeferredPayment = EvroMex.DeferredPayment.FromString(value);
                        return true;
                    }

                case FixFieldCode.NorsavanAccountIKE:
                    {
                        Ike = EvroMex.Ike.FromString(value);
                        return true;
                    }

                case FixFieldCode.NorsavanAccountFund:
                    {
                        ParseFund(value);
                        return true;
                    }

                case FixFieldCode.NorsavanAccountCredit:
                    {
                        ParseCredit(value);
                        return true;
                    }

                // Each occurrence carries one right code, so several rights arrive as several
                // fields.
                case FixFieldCode.NorsavanRights:
                    {
                        ParseNorsavanRight(value);
                        return true;
                    }

                case FixFieldCode.NorsavanAccountIntraday:
                {
                    NorsavanAccountIntraday = FixValueParser.ParseBool(value);
                    return true;
                }

                // Appends rather than replaces, so the list keeps the order in which the
                // currencies arrived.
                case FixFieldCode.NorsavanAccountCurrency:
                {
                    Currencies.Add(Currency.FromCurrencyString(value));
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Blank input keeps the earlier value; only exact "Y" gives true, so "y" or "1" give
        /// false, unlike FixValueParser.ParseBool, which also accepts "1".
        /// </summary>
        private void ParseFund(string fund)
        {
            if (string.IsNullOrWhiteSpace(fund))
                return;

            if (fund == "Y")
            {
                Fund = true;
            }
            else
            {
                Fund = false;
            }
        }

        /// <summary>
        /// Same rule as ParseFund: blank keeps the old value, exact "Y" is true and any other text
        /// is false.
        /// </summary>
        private void ParseCredit(string credit)
        {
            if (string.IsNullOrWhiteSpace(credit))
                return;

            if (credit == "Y")
            {
                Credit = true;
            }
            else
            {
                Credit = false;
            }
        }

        /// <summary>
        /// Rights are only ever added: unknown or blank codes are ignored and nothing clears a bit,
        /// so the order of the fields does not change the result.
        /// </summary>
        private void ParseNorsavanRight(string norsavanRight)
        {
            if (string.IsNullOrWhiteSpace(norsavanRight))
                return;

            switch (norsavanRight)
            {
                case "STM":
                {
                    RightValues |= AccountRight.Statment;
                    break;
                }

                case "ORD":
                {
                    RightValues |= AccountRight.Order;
                    break;
                }

                case "TRI":
                {
                    RightValues |= AccountRight.InternalTransfer;
                    break;
                }

                case "TRE":
                {
                    RightValues |= AccountRight.ExternalTransfer;
                    break;
                }

                case "INF":
                {
                    RightValues |= AccountRight.InformationService;
                    break;
                }
            }
        }        

        /// <summary>
        /// Returns the bare number, so lists or bindings that call ToString show only the account
        /// number.
        /// </summary>
        public override string ToString()
        {
            return Number;
        }

        /// <summary>
        /// Builds a label from the account type and, for proxy ownership, appends the assignee text
        /// in its long or short form. For example, a contracted intraday proxy account with
        /// longPostfix false gives the type description, then " Intra", then the short assignee
        /// text in parentheses. Account types outside the switch leave the description empty, and
        /// the postfix is then dropped too.
        /// </summary>
        public string NumberDescription(bool longPostfix = false)
        {
            string assigneePostfix = AccountOwnType.Value == EvroMex.AccountOwnType.OwnTypeValue.Proxy ? longPostfix ?
                " (" + Sitana.Framework.Ui.Core.AppDictionary.Instance[":BrokerAccountAssignee"] + ")" : " (" + Sitana.Framework.Ui.Core.AppDictionary.Instance[":BrokerAccountAssigneeShort"] + ")" : String.Empty;

            string description = string.Empty;
            
            switch (AccountType.Value)
            {
                case BrokerAccountType.AccountTypeValue.Forex:
                case BrokerAccountType.AccountTypeValue.Foreign:
                {
                    description = AccountType.Description();
                    break;
                }

                case BrokerAccountType.AccountTypeValue.Cash:
                {
                    // For cash accounts the IKE kind replaces the type description with the fixed
                    // label "IKE" or "IKZE".
                    switch (Ike.Value)
                    {
                        case EvroMex.Ike.IkeValue.None:
                            description = AccountType.Description();
                            break;

                        case EvroMex.Ike.IkeValue.IKE:
                            description = "IKE";
                            break;

                        case EvroMex.Ike.IkeValue.IKZE:
                            description = "IKZE";
                            break;
                    }
                    break;
                }

                case BrokerAccountType.AccountTypeValue.Contracted:
                {
                    description = AccountType.Description();
                    
                    if (NorsavanAccountIntraday.HasValue)
                    {
                        if (NorsavanAccountIntraday.Value)
                        {
                            if (longPostfix)
                            {
                                description += " Intraday";
                            }
                            else
                            {
                                description += " Intra";
                            }
                        }
                    }

                    break;
                }
            }

            // A proxy postfix on its own is never returned; without a description the result is an
            // empty string.
            if(!string.IsNullOrWhiteSpace(description))
                return description + assigneePostfix;

            return String.Empty;
        }

        public bool HasRightToStatment()
        {
            return RightValues.HasFlag(AccountRight.Statment);
        }

        public bool HasRightToOrder()
        {
            return RightValues.HasFlag(AccountRight.Order);
        }

        public bool HasRightToTransfer()
        {
            // HasFlag with a combined mask needs every bit in that mask, so this is true only when
            // both transfer rights are held: 0x04 alone fails, 0x04 | 0x08 passes.
            return RightValues.HasFlag(AccountRight.InternalTransfer | AccountRight.ExternalTransfer);
        }        

        public bool CanMakeOrders(ElteVex.MarketSegment.ValueMarket marketSegment)
        {
            // Needs both the order right and a matching market segment.
            return HasRightToOrder() && IsFromMarketSemgent(marketSegment);
        }

        /// <summary>
        /// Cash and contracted segments are matched by account type, while forex is matched by
        /// currency count instead; any other segment gives false.
        /// </summary>
        public bool IsFromMarketSemgent(ElteVex.MarketSegment.ValueMarket marketSegment)
        {
            switch (marketSegment)
            {
                case ElteVex.MarketSegment.ValueMarket.Cash:
                    return AccountType.Value == BrokerAccountType.AccountTypeValue.Cash;
                case ElteVex.MarketSegment.ValueMarket.Contracted:
                    return AccountType.Value == BrokerAccountType.AccountTypeValue.Contracted;
                case ElteVex.MarketSegment.ValueMarket.Forex:
                    return IsMulticurrencyAccount;
            }

            return false;
        }

        /// <summary>
        /// Requires only the number and the four type objects; Fund, Credit, rights, intraday and
        /// currencies may be absent and the account still passes.
        /// </summary>
        internal bool Validate()
        {
            if (string.IsNullOrWhiteSpace(Number))
                return false;

            if (AccountType == null)
                return false;

            if (AccountOwnType == null)
                return false;

            if (DeferredPayment == null)
                return false;

            if (Ike == null)
                return false;

            return true;
        }
    }
}

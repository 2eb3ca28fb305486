/*
 * Parses the logon answer of type "A": the session flag, error text and base64 tokens, plus a list
 * of broker accounts. The fields of each account follow its start code and are routed to the most
 * recent BrokerAccount. OnValidate checks every collected account, and Process hands the result to
 * MessageProcessor.OnLogOn.
 */
using EvroMex.Accounts;
using static EvroMex.TallelioDataParser;
using System;
using System.Collections.Generic;

namespace EvroMex.MessagesReceived
{
    public class LogonData : Answer
    {
        /// <summary>
        /// Account currently being filled; codes not matched in the switch are forwarded to it.
        /// </summary>
        BrokerAccount _temporaryBankAccount;

        string _activeSessionToken;

        public bool IsLogon { get; private set; }
        public byte[] StaticaToken { get; private set; }

        public byte[] WasToken { get; private set; }

        public string LogonError { get; private set; }

        public List<BrokerAccount> BrokerAccounts { get; private set; }

        /// <summary>
        /// Reading returns the token and clears it, so only the first read after parsing gets the
        /// value and later reads return null.
        /// </summary>
        public string ActiveSessionToken
        {
            get {
                string activeSessionToken = _activeSessionToken;
                _activeSessionToken = null;
                return activeSessionToken;
            }
        }

        public LogonData() : base("A")
        {
        }

        protected override bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case 355:
                    LogonError = value;
                    return true;

                case 1402:
                    // Invalid base64 makes FromBase64String throw a FormatException, which
                    // Answer.Parse logs as a parse failure.
                    StaticaToken = Convert.FromBase64String(value);
                    return true;

                case 1404:
                    _activeSessionToken = value;
                    return true;

                case 1409:
                    // Only the text "0" means logged on; any other status leaves IsLogon false.
                    IsLogon = value == "0" ? true : false;
                    return true;

                // Code 10000 starts a fresh list; it has to precede the 10001 entries, which add
                // to that list.
                case 10000:
                    BrokerAccounts = new List<BrokerAccount>();
                    return true;

                case 10001:
                    _temporaryBankAccount = new BrokerAccount(value);
                    BrokerAccounts.Add(_temporaryBankAccount);

                    return true;

                case 10034:
                    WasToken = Convert.FromBase64String(value);
                    return true;
            }

            if (_temporaryBankAccount != null)
            {
                return _temporaryBankAccount.ParseSpecificField(code, value);
            }
            return false;
        }

        internal override bool OnValidate()
        {
            if (BrokerAccounts != null)
            {
                foreach (var bankAccount in BrokerAccounts)
                {
                    if (!bankAccount.Validate())
                        return false;
                }
            }

            return true;
        }

        internal override void Process()
        {
            MessageProcessor.OnLogOn(this);
        }
    }
}

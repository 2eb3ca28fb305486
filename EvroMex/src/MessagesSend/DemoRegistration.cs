/*
 * Builds the A message that registers a demo user. After the shared session fields it writes tag
 * 464=Y, the encoded personal data, whichever phone numbers are present and a repeating group of
 * consents. Validate requires a non-blank first name, last name and e-mail, plus at least one
 * phone. CreateFixMessageBody does not check any of these itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ElteVex;

namespace EvroMex.MessagesSend
{
    public class DemoRegistration : AuthorizationBase
    {
        /// <summary>
        /// Warunek konieczny: Imię rejestrującego [FirstName] w akcji korzystania z danego konta
        /// </summary>
        public string FirstName;

        /// <summary>
        /// Warunek konieczny: Nazwisko [LastName] rejestrującego w akcji korzystania z danego konta
        /// </summary>
        public string LastName;

        /// <summary>
        /// Warunek konieczny: W użyciu jako login w akcji korzystania z danego konta.
        /// </summary>
        public string Email;

        /// <summary>
        /// Warunek graniczny: lub telefon stacjonarny musi byś wypełniony w przypadku braku MobilePhone
        /// </summary>
        public string Phone;

        /// <summary>
        /// Warunek graniczny: Warunek „albo albo” w stosunku do Phone – telefon kontaktowy rejestrującego w procesie korzystania z konta.
        /// </summary>
        public string MobilePhone;

        /// <summary>
        /// Zestaw zgód akceptowanych przez użytkownika podczas procesu rejestracji
        /// </summary>
        public List<Tuple<string,bool>> Consents;

        public DemoRegistration()
            : base("A")
        {
        }

        protected override void CreateFixMessageBody()
        {
            base.CreateFixMessageBody();

            // Names and e-mail are sent unconditionally, even when blank, so Validate is the only
            // guard for them.
            AddFixValue(464, "Y");
            AddFixValueEncoded(10019, FirstName);
            AddFixValueEncoded(10021, LastName);
            AddFixValueEncoded(10023, Email);

            // Each phone is added only when it is not blank; both may be sent.
            if (!String.IsNullOrWhiteSpace(Phone))
                AddFixValueEncoded(10025, Phone);

            if (!String.IsNullOrWhiteSpace(MobilePhone))
                AddFixValueEncoded(10027, MobilePhone);

            // A null or empty Consents list writes nothing, not even a count of zero.
            if (Consents != null && Consents.Count > 0)
            {
                // The count goes in 10028, then each consent adds a 10030 name followed by a 10031
                // flag; for example, two consents give 10028=2, 10030, 10031, 10030, 10031 in list
                // order.
                AddFixValue(10028, Consents.Count);

                foreach (var consent in  Consents)
                {
                    AddFixValueEncoded(10030, consent.Item1);
                    // The bool maps to FixConsentYes or FixConsentNo.
                    AddFixValue(10031, consent.Item2 ? FixDefines.FixConsentYes : FixDefines.FixConsentNo);
                }
            }
        }

        internal override void Validate()
        {
            if (String.IsNullOrWhiteSpace(FirstName))
                throw new ArgumentNullException("FirstName");

            if (String.IsNullOrWhiteSpace(LastName))
                throw new ArgumentNullException("LastName");

            if (String.IsNullOrWhiteSpace(Email))
                throw new ArgumentNullException("Email");

            // Fails only when both phones are blank; either one alone passes.
            if (String.IsNullOrWhiteSpace(Phone) && String.IsNullOrWhiteSpace(MobilePhone))
                throw new ArgumentNullException("Phone lub MobilePhone są niepoprawne");
        }

        /// <summary>
        /// Empty: a disconnect does nothing for this message.
        /// </summary>
        internal override void OnDisconnect()
        {
        }
    }
}

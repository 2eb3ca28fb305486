/*
 * Builds the U16 security-information query for one instrument on an account and passes the answer
 * or any failure to SecInfoHandler. The body always names the instrument by ISIN with source "4"
 * and writes tag 40 as 1. The order type, currencies and exchange code are appended only when set.
 * Each SecInfoResponse is forwarded as it arrives. Rejects, disconnects, connection errors and a
 * missing response reach the same event through SecInfoEventArgs.
 */
using System;
using EvroMex.MessagesReceived;
using ElteVex;
using ElteVex.EnumTools;
using Welralin.CommonUi.DataObjects;

namespace EvroMex.MessagesSend
{
    /// <summary>
    /// U16 – 3.24.
    /// </summary>
    public class SecInfoRequest : Request
    {
        /// <summary>
        /// Holds the id assigned through the protected setter; sent as tag 923 at the start of the
        /// body.
        /// </summary>
        private RequestId UserRequestId;
        
        /// <summary>
        /// Wymagane : Numer Klienta w postaci string
        /// </summary>
        public String AccountNumber;
        
        /// <summary>
        /// Wymagane : Unikalny kod ISIN 12 znaków.
        /// </summary>
        public String Isin;

        /// <summary>
        /// Wymagane : Typ zlecenia: 1 – średnia zbycia 2 – średnia nabycia 3 – koszt średniej zbycia 4 – koszt średniej nabycia.
        /// </summary>
        public DdmOrderType NorsavanDdmOrderType;

        /// <summary>
        /// Wymagane: Waluta transakcji.
        /// </summary>
        public Currency QuoteCurrency;
        
        public Currency SettlementCurrency;
        
        /// <summary>
        /// Opcjonalne: Kod ✲rynku notowań. Zapytanie SecInfo do demona nie musi dotyczyć zawsze primary listing tak jak w akcjach U12.
        /// </summary>
        public String NorsavanExchangeShortName;
        
        protected override bool RequireRequestId
        {
            get { return true; }
        }

        public override RequestId RequestId
        {
            get
            {
                return UserRequestId;
            }
            protected set
            {
                UserRequestId = value;
            }
        }

        internal override bool NeedConfirmation
        {
            get { return true; }
        }

        /// <summary>
        /// Shared by answers and failures; subscribers check which property of the args is set.
        /// </summary>
        public event EventHandler<SecInfoEventArgs> SecInfoHandler;

        public SecInfoRequest()
            : base("U16")
        {
        }

        protected override void CreateFixMessageBody()
        {
            // Isin is passed without any check and is always followed by source "4".
            AddFixValue(923, UserRequestId);
            AddFixValue(Fix.Account, AccountNumber);
            AddFixValue(Fix.SecurityID, Isin);
            AddFixValue(Fix.SecurityIDSource, "4");
            // Tag 40 is always the integer 1 for this query.
            AddFixValue(40, 1);
            
            // The order type is written only when assigned; null skips tag 10608.
            if(NorsavanDdmOrderType!=null)
                AddFixValue(10608,NorsavanDdmOrderType.ValueToString());

            if (QuoteCurrency != null)
                AddFixValue(Fix.Currency, QuoteCurrency.ValueDesc);

            if (SettlementCurrency != null)
                AddFixValue(Fix.SettlCurrency, SettlementCurrency.ValueDesc);

            // A null or empty exchange code skips tag 10717.
            if (!String.IsNullOrEmpty(NorsavanExchangeShortName))
                AddFixValue(10717, NorsavanExchangeShortName);
        }

        internal override void OnDisconnect()
        {
            OnDisconnect(SecInfoHandler);
        }

        internal override void OnConnectionError()
        {
            OnConnectionError(SecInfoHandler);
        }

        protected override void OnLackResponse()
        {
            OnLackResponse(SecInfoHandler);
        }

        /// <summary>
        /// The reject arrives in MessageReject; SecInfoResponse stays unset for this event.
        /// </summary>
        internal override void OnRejectMessage(MessageReject messageReject)
        {
            if (SecInfoHandler != null)
                SecInfoHandler(this, new SecInfoEventArgs() { MessageReject = messageReject });
        }

        internal override void OnBusinessMessageReject(BusinessMessageReject businessMessageReject)
        {
            if (SecInfoHandler != null)
                SecInfoHandler(this, new SecInfoEventArgs() { BusinessMessageReject = businessMessageReject });
        }

        /// <summary>
        /// Answer path; subscribers read SecInfoResponse.
        /// </summary>
        internal override void OnSecInfoResponse(SecInfoResponse secInfoResponse)
        {
            if (SecInfoHandler != null)
                SecInfoHandler(this, new SecInfoEventArgs() { SecInfoResponse = secInfoResponse });
        }
    }
}

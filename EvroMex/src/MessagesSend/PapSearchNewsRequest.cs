/*
 * Runs a paged news search with message type "U21". Each response raises PapFilterNewsEventHandler
 * with its page and, unless it was the last page, increments NorsavanPageNumber so the next send
 * asks for the next page. StopProcess ends the cycle: it is set on the last page, on disconnect,
 * on connection error and on either kind of reject, and CanRemoveAfterProcess reports it. Once it
 * is set, later responses are ignored.
 */
using System;
using EvroMex.MessagesReceived;
using ElteVex.EnumTools;

namespace EvroMex.MessagesSend
{
    /// <summary>
    /// Paged news search; each response advances NorsavanPageNumber so the same request can be sent
    /// again for the next page.
    /// </summary>
    public class PapSearchNewsRequest : Request
    {
        public event EventHandler<PapFilterNewsEventArgs> PapFilterNewsEventHandler;

        private RequestId UserRequestId;
        protected override bool RequireRequestId { get { return true; } }


        public override RequestId RequestId { get { return UserRequestId; } protected set { UserRequestId = value; } }

        internal override bool NeedConfirmation { get { return true; } }

        internal override bool CanRemoveAfterProcess => StopProcess;

        /// <summary>
        /// Page size, sent as field 10533; a zero or negative value omits the field.
        /// </summary>
        public int NorsavanPageRowNumber = 30;

        /// <summary>
        /// Wyszukiwarka filtra
        /// </summary>
        public string Phrase;

        /// <summary>
        /// Od daty
        /// </summary>
        public DateTime? DateFrom;

        /// <summary>
        /// Do daty
        /// </summary>
        public DateTime? DateTo;

        /// <summary>
        /// Numer strony
        /// </summary>
        public int NorsavanPageNumber;

        /// <summary>
        /// Kolumna szukania
        /// </summary>
        public NorsavanSearchColumn SearchType;

        public bool StopProcess;

        public PapSearchNewsRequest():base("U21")
        { }


        protected override void CreateFixMessageBody()
        {
            AddFixValue(923, UserRequestId);
            // The search column and the encoded phrase are sent only together, and only for a
            // non-blank phrase.
            if (!string.IsNullOrWhiteSpace(Phrase))
            {
                AddFixValue(10669, SearchType.ValueToString());
                AddFixValueEncoded(10626, Phrase);
            }

            // Both dates are needed; with only one set, the date range is omitted. The end date is
            // moved one day on, so a DateTo of the 10th is sent as the 11th.
            if (DateFrom != null && DateTo != null)
            {
                AddFixValue(10604, PrepareFixDate(DateFrom.Value));
                AddFixValue(10605,
                    PrepareFixDate(DateTo.Value.AddDays(1)));
            }

            AddFixValue(10541, NorsavanPageNumber);
            if(NorsavanPageRowNumber>0)
            {
                AddFixValue(10533, NorsavanPageRowNumber);

            }
        }

        internal override void OnDisconnect()
        {
            OnDisconnect(PapFilterNewsEventHandler);

            StopProcess = true;
        }

        internal override void OnConnectionError()
        {
            OnConnectionError(PapFilterNewsEventHandler);

            StopProcess = true;
        }

        /// <summary>
        /// Unlike the error paths, a missing answer only notifies subscribers and leaves
        /// StopProcess false.
        /// </summary>
        protected override void OnLackResponse()
        {
            OnLackResponse(PapFilterNewsEventHandler);
        }

        internal override void OnRejectMessage(MessageReject messageReject)
        {
            PapFilterNewsEventHandler?.Invoke(this, new PapFilterNewsEventArgs()
            {
                MessageReject = messageReject
            });

            StopProcess = true;
        }

        internal override void OnBusinessMessageReject(BusinessMessageReject businessMessageReject)
        {
            PapFilterNewsEventHandler?.Invoke(this, new PapFilterNewsEventArgs()
                {
                    BusinessMessageReject = businessMessageReject
                });

            StopProcess = true;
        }

        internal override void OnPapSearchResponse(PapSearchNewsResponse papSearchNewsResponse)
        {
            if (StopProcess)
            {
                return;
            }

            // Only an explicit true ends paging; otherwise the page number advances, for example
            // from 0 to 1 after the first page.
            if (papSearchNewsResponse.ReceiveAllPages == true)
            {
                StopProcess = true;
            }
            else
            {
                NorsavanPageNumber++;
            }

            // Subscribers receive the page after the number has already advanced, so
            // NorsavanPageNumber read inside the handler is the next page to request.
            PapFilterNewsEventHandler?.Invoke(this, new PapFilterNewsEventArgs()
            {
                ListPapNews = papSearchNewsResponse.ListPapNews,
                ReceiveAllPapNews = papSearchNewsResponse.ReceiveAllPages
            });
        }
    }
}

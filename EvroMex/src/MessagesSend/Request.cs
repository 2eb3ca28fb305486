/*
 * Serves as the base of every outgoing FIX message: it assembles header, body and trailer into
 * bytes, tracks request ids and times out while waiting for replies. ToByteArray takes the next
 * sequence number, and a new RequestId when RequireRequestId is true. It then builds the header,
 * lets the subclass append body fields through the AddFixValue overloads, prepends tags 8 and 9,
 * and appends the checksum. The same call arms a response timer for requests that need
 * confirmation; when it expires it calls OnLackResponse and then the shared MessageProcessor.
 * Incoming replies arrive through the virtual On* methods, which do nothing unless a subclass
 * overrides them.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Text;
using ElteVex;
using EvroMex.MessagesReceived;
using TimerDef = System.Threading.Timer;

namespace EvroMex.MessagesSend
{
    public abstract class Request
    {
        #region fields (static)

        /// <summary>
        /// Used only by AddFixValueEncoded, whose values are sent in this encoding rather than
        /// UTF-8.
        /// </summary>
        protected static readonly Encoding _isoEncoding = new IsoLatin2Encoding();

        /// <summary>
        /// en-US, so doubles are printed with a '.' decimal point whatever the thread culture is.
        /// </summary>
        private static CultureInfo _numericWithoutSpacesCulture = CreateFormatCultureInfo();
        /// <summary>
        /// Resolved once per process; OrderChange uses it to read expiry times as Warsaw local
        /// time.
        /// </summary>
        public static readonly TimeZoneInfo _gpwTimeZone = CreateGpwTimeZoneInfo();
        #endregion

        #region fields

        /// <summary>
        /// Non-null only between PrepareResponseTimer and StopResponseTimer.
        /// </summary>
        private NomTimer _answerTimer;
        /// <summary>
        /// Shared by all requests; the answer timer callback calls it, so it must be assigned
        /// before any confirmed request times out.
        /// </summary>
        internal static IFixMessageProcessor MessageProcessor;

        /// <summary>
        /// Written into header tag 50 of every request.
        /// </summary>
        public static string AppId;
        private readonly string _messageType;
        #endregion

        #region properties

        protected abstract bool RequireRequestId { get; }
        public abstract RequestId RequestId { get; protected set; }
        internal abstract bool NeedConfirmation { get; }

        protected abstract void CreateFixMessageBody();
        internal abstract void OnDisconnect();

        /// <summary>
        /// Holds the bytes from the last ToByteArray call and is replaced on each rebuild.
        /// </summary>
        public byte[] Buffor { get; private set; }
        /// <summary>
        /// Stays -1 until ToByteArray assigns a number; CreateHeader refuses negative values.
        /// </summary>
        protected int _messageSequenceNumber = -1;

        readonly StringBuilder _messageBody = new StringBuilder();
        /// <summary>
        /// These bytes, not the StringBuilder, are what gets sent and what tag 9 counts; both are
        /// cleared at the start of each build.
        /// </summary>
        readonly List<byte> _messageBodyBuffer = new List<byte>();

        public int MessageSequenceNumber { get { return _messageSequenceNumber; } }
        public string MessageType { get { return _messageType; } }

        /// <summary>
        /// Null here, so HasTheSameNormetorId returns false unless a subclass supplies an order id.
        /// </summary>
        protected virtual NormetorOrderId NormetorId { get { return null; } }
        #endregion

        #region virtual properties

        /// <summary>
        /// Informuje czy metoda powinna być przetwarzana po ponownym nawiązaniu połączenia.
        /// Metoda domyślnie zwraca false;
        /// </summary>
        internal virtual bool CanProcessAfterReconnect
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Informuje czy metoda powinna być usunięta z listy wiadomości czekających
        /// na przetworzenie. Metoda domyślnie zwraca true;
        /// </summary>
        internal virtual bool CanRemoveAfterProcess
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Informuje czy metoda powinna być usunięta z listy wiadomości czekających
        /// na przetworzenie po zamknięciu połączenia. Jeżeli wiadomość wymaga uzyskania odpowiedzi i metoda NeedConfirmation zwraca
        /// true to CanRemoveAfterDisconnection jest domyślnie ustawione na false. W pozostałych przypadkach jest
        /// true.
        /// </summary>
        internal virtual bool CanRemoveAfterDisconnection
        {
            get
            {
                if (NeedConfirmation)
                {
                    return false;
                }

                return true;
            }
        }


        #endregion

        #region protected methods

        /// <summary>
        /// A null, empty or whitespace message type throws ArgumentNullException.
        /// </summary>
        public Request(string messageType)
        {
            if (string.IsNullOrWhiteSpace(messageType))
            {
                throw new ArgumentNullException("messageType");
            }

            _messageType = messageType;
        }

        /// <summary>
        /// Copies data into sb with each SOH separator (char 1) shown as '|', giving a readable
        /// form of a FIX string.
        /// </summary>
        private void AppendFixString(StringBuilder sb, StringBuilder data)
        {
            for (int i=0; i<data.Length; i++)
            {
                char c = data[i];
                if (c == (char)1)
                {
                    sb.Append("|");
                }
                else
                {
                    sb.Append(c);
                }
            }
        }

        #endregion

        #region internal methods

        internal byte[] ToByteArray()
        {
            _messageBody.Clear();
            _messageBodyBuffer.Clear();

            // Must be set before CreateHeader, which throws on a negative value; every build takes
            // a new number, so a rebuilt request gets a new sequence number.
            _messageSequenceNumber = FixComposer.Instance.NextMessagesgSequenceNumber;

            // A new id on every build also means a rebuilt request carries a different RequestId.
            if (RequireRequestId)
            {
                RequestId = Sitana.Framework.Settings.SingletonSettings<RequestIdGenerator>.Instance.GetNewId();
            }

            StringBuilder header = CreateHeader();

            // The body must exist before the length is computed, since tag 9 adds
            // _messageBodyBuffer.Count.
            CreateFixMessageBody();

            UpdateVersionAndLength(header);

            List<byte> buffer = new List<byte>();

            buffer.AddRange(FormatMessage(header.ToString()));

            buffer.AddRange(_messageBodyBuffer);

            // The checksum covers the 8 and 9 fields, the rest of the header and the body, but not
            // its own field.
            string checkSum = GenerateCheckSum(buffer);

            buffer.AddRange(FormatMessage(checkSum));

            Buffor = buffer.ToArray();

            // Restarting the timer here starts the wait for a reply when the bytes are produced.
            PrepareResponseTimer();

            return Buffor;
        }

        /// <summary>
        /// Fields are written in the order 35, 34, 49, 50, 52, 56; tags 8 and 9 are put in front
        /// later.
        /// </summary>
        private StringBuilder CreateHeader()
        {
            StringBuilder header = new StringBuilder();

            AddFieldValue(header, 35, _messageType);
            if (_messageSequenceNumber < 0)
            {
                throw new InvalidOperationException("MessagesgSequenceNumber ma niepoprawną wartość");
            }
            AddFieldValue(header, 34, _messageSequenceNumber);
            AddFieldValue(header, 49, "MBC");
            AddFieldValue(header, 50, AppId);

            AddSendingTime(header);
            AddFieldValue(header, 56, "MB");



            return header;
        }

        /// <summary>
        /// For example, a 70-byte header and a 110-byte body give 9=180.
        /// </summary>
        private void UpdateVersionAndLength(StringBuilder header)
        {
            // Tags 9 and then 8 are both inserted at index 0, so the final order is 8, 9, header.
            // The length covers everything after the 9 field and before the 10 field. It counts
            // the bytes as they are sent.
            InsertFieldValue(header, 0, 9, Encoding.UTF8.GetByteCount(header.ToString()) + _messageBodyBuffer.Count);
            InsertFieldValue(header, 0, 8, "FIXT.1.1");
        }

        private string GenerateCheckSum(List<byte> message)
        {
            int checkSum = CheckSum.Generate(message);

            // D3 pads to three digits, e.g. 7 becomes 10=007.
            string checkSumValue = checkSum.ToString("D3");

            return string.Format("{0}={1}{2}", 10, checkSumValue, (char)1);
        }

        /// <summary>
        /// Serves ints, ids and nullable values; formatting follows the current culture because no
        /// format provider is passed.
        /// </summary>
        internal void AddFixValue<ValueType>(int fieldCode, ValueType fieldValue)
        {
            string value = string.Format("{0}={1}{2}", fieldCode, fieldValue, (char)1);
            _messageBody.Append(value);
            _messageBodyBuffer.AddRange(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Rounds to four places with Math.Round's default to-even rule before formatting, e.g.
        /// 12.345678 becomes 12.3457.
        /// </summary>
        internal void AddFixValue(int fieldCode, double fieldValue)
        {
            fieldValue = Math.Round(fieldValue, 4);
            string value = string.Format(_numericWithoutSpacesCulture, "{0}={1}{2}", fieldCode, fieldValue, (char)1);
            _messageBody.Append(value);
            _messageBodyBuffer.AddRange(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// Strings are inserted as given; a null value yields an empty tag value such as 1=.
        /// </summary>
        internal void AddFixValue(int fieldCode, string fieldValue)
        {
            string value = string.Format("{0}={1}{2}", fieldCode, fieldValue, (char)1);
            _messageBody.Append(value);
            _messageBodyBuffer.AddRange(Encoding.UTF8.GetBytes(value));
        }

        /// <summary>
        /// First writes the character count of fieldValue under the tag one below fieldCode, then
        /// the value itself as ISO Latin-2 bytes; e.g. fieldCode 101 with "abc" gives 100=3
        /// followed by 101=abc.
        /// </summary>
        protected void AddFixValueEncoded(int fieldCode, string fieldValue)
        {
            AddFixValue(fieldCode - 1, fieldValue.Length);

            string value = string.Format("{0}={1}{2}", fieldCode, fieldValue, (char)1);
            _messageBody.Append(value);
            _messageBodyBuffer.AddRange(_isoEncoding.GetBytes(value));
        }

        /// <summary>
        /// Writes to the header builder only; header text is converted to bytes later in
        /// ToByteArray.
        /// </summary>
        private static void AddFieldValue<ValueType>(StringBuilder message, int fieldCode, ValueType fieldValue)
        {
            message.AppendFormat("{0}={1}{2}", fieldCode, fieldValue, (char)1);
        }

        internal static void AddSendingTime(StringBuilder message)
        {
            message.AppendFormat("{0}={1}{2}", 52, PrepareFixUtcDateTimeNow(), (char)1);
        }

        private void InsertFieldValue<ValueType>(StringBuilder message, int index, int fieldCode, ValueType fieldValue)
        {
            message.Insert(index, string.Format("{0}={1}{2}", fieldCode, fieldValue, (char)1));
        }

        internal byte[] FormatMessage(string message)
        {
            return Encoding.UTF8.GetBytes(message);
        }

        /// <summary>
        /// Uses the local calendar date, unlike the UTC timestamps below.
        /// </summary>
        internal static string GetFixDateToday()
        {
            return DateTime.Today.ToString(FixDefines.FixDateFormat);
        }

        internal static string PrepareFixDate(DateTime dateTime)
        {
            return dateTime.ToString(FixDefines.FixDateFormat);
        }

        internal static string PrepareFixUtcDateTimeNow()
        {
            return DateTime.UtcNow.ToString(FixDefines.FixDateTimeFormat);
        }

        /// <summary>
        /// Treats dateTime as a time in timeZone; ConvertTimeToUtc throws if its Kind is Utc or
        /// Local and does not match that zone.
        /// </summary>
        internal static string PrepareFixUtcDateTime(DateTime dateTime, TimeZoneInfo timeZone)
        {
            return TimeZoneInfo.ConvertTimeToUtc(dateTime, timeZone).ToString(FixDefines.FixDateTimeFormat);
        }

        /// <summary>
        /// Returns false when this request has no id; TestRequest always has none, so it never
        /// matches a reply by id.
        /// </summary>
        internal bool HasTheSameRequestId(RequestId requestId)
        {
            if (RequestId == null)
            {
                return false;
            }

            return RequestId.Equals(requestId);
        }

        internal bool HasTheSameNormetorId(NormetorOrderId normetorId)
        {
            if (NormetorId == null)
            {
                return false;
            }

            return NormetorId.Equals(normetorId);
        }

        internal virtual void OnConnectionError()
        {
            StopResponseTimer();
        }

        /// <summary>
        /// In this base, a request that needs confirmation throws here, so every such subclass
        /// overrides it to raise its own event.
        /// </summary>
        protected virtual void OnLackResponse()
        {
            if (NeedConfirmation)
            {
                throw new NotImplementedException("Nie zaimplementowana funkcja braku odpowiedzi od serwera");
            }
        }

        #endregion

        #region protected methods

        /// <summary>
        /// The new() constraint lets these helpers build the subclass's own event args with one
        /// flag set.
        /// </summary>
        protected void OnDisconnect<EventArguments>(EventHandler<EventArguments> handler) where EventArguments : ReceiveMessageEventArgs, new()
        {
            if (handler != null)
            {
                handler(this, new EventArguments { Disconnect = true });
            }
        }

        /// <summary>
        /// Stops the timer first, so no lack-of-response callback follows a connection error.
        /// </summary>
        protected void OnConnectionError<EventArguments>(EventHandler<EventArguments> handler) where EventArguments : ReceiveMessageEventArgs, new()
        {
            StopResponseTimer();
            if (handler != null)
            {
                handler(this, new EventArguments { ConnectionError = true });
            }
        }

        protected void OnLackResponse<EventArguments>(EventHandler<EventArguments> handler) where EventArguments : ReceiveMessageEventArgs, new()
        {
            if (handler != null)
            {
                handler(this, new EventArguments { LackResponse = true });
            }
        }

        #endregion

        #region private methods (static)

        /// <summary>
        /// Runs during static initialisation while the field is still null, so it creates the
        /// culture and empties its group separator.
        /// </summary>
        private static CultureInfo CreateFormatCultureInfo()
        {
            if (_numericWithoutSpacesCulture == null)
            {
                _numericWithoutSpacesCulture = new CultureInfo("en-US");
                _numericWithoutSpacesCulture.NumberFormat.NumberGroupSeparator = string.Empty;
            }

            return _numericWithoutSpacesCulture;
        }

        /// <summary>
        /// Tries the IANA id and then the Windows id, because FindSystemTimeZoneById throws when an
        /// id is unknown on the current system; the catch moves on to the next id.
        /// </summary>
        private static TimeZoneInfo CreateGpwTimeZoneInfo()
        {
            string[] ids = { "Europe/Warsaw", "Central European Standard Time" };
            foreach (string id in ids)
            {
                try
                {
                    TimeZoneInfo tzi = TimeZoneInfo.FindSystemTimeZoneById(id);
                    if (tzi != null)
                    {
                        return tzi;
                    }
                }
                catch
                {
                }
            }

            // jak nie znaleziono strefy to fallback na lokalna strefe czasowa
            return TimeZoneInfo.Local;
        }

        #endregion

        #region private methods

        [System.Diagnostics.Conditional("DEBUG")]
        private void WriteDebugInfo()
        {
            ElteVex.Debugging.Logger.WriteLine("Odebrano nieprzewidzianą odpowiedź dla komunikatu: " + ToString(), "AppError");
        }
        #endregion

        #region virtual methods

        /// <summary>
        /// Hook with an empty default that subclasses may override.
        /// </summary>
        public virtual void OnBeforSendUnsentRequest()
        {
        }

        /// <summary>
        /// The default handlers ignore the reply, and each subclass overrides only the kinds it
        /// expects.
        /// </summary>
        internal virtual void OnRejectMessage(MessageReject messageReject)
        {
        }

        internal virtual void OnExecutionReport(TallelioClient tallelioClient, OrderExecutionReport executionReport)
        {
        }

        internal virtual void OnBusinessMessageReject(BusinessMessageReject businessMessageReject)
        {
        }

        internal virtual void OnOrderCalculateResponse(OrderCalculateResponse orderCalculateResponse)
        {
        }

        internal virtual void OnOrderCancelReject(OrderCancelReject orderCancelReject)
        {
        }

        internal virtual void OnTransferDataResponse(TransferDataResponse transferDataResponse)
        {
        }

        internal virtual void OnFinancialHistory(TallelioClient tallelioClient, FinancialHistoryResponse financialHistoryResponse)
        {
        }

        internal virtual void OnCreditInfo(CreditInfoResponse creditInfoResponse)
        {
        }

        internal virtual void OnConfirmRequest(ConfirmRequest confirmRequest)
        {
        }

        internal virtual void OnSecInfoResponse(SecInfoResponse secInfoResponse)
        {
        }

        internal virtual void OnNews(News news)
        {
        }

        internal virtual void OnNotoficationsStatus(NotoficationsStatusResponse notificationStatusAnswer)
        {
        }

        internal virtual void OnPapSearchResponse(PapSearchNewsResponse papSearchNewsResponse)
        {
        }

        internal virtual void OnPapNews(PapNews papNews)
        {
        }

        internal virtual void OnMarketComment(MarketComment comment)
        {
        }

        internal virtual void OnSessionComment(SessionComment comment)
        {
        }

        internal virtual void OnMacroCalendar(MacroCalendar calendar)
        {
        }

        internal virtual void OnStockCalendar(StockCalendar calendar)
        {
        }

        internal virtual void OnInformationServicesAvaliableList(NorsavanDataList informationServicesDateList)
        {
        }

        internal virtual void OnAttachment(AttachmentRespond attachment)
        {
        }

        internal virtual void OnNorsavanAppAnswer(NorsavanAppAnswer norsavanApp)
        {
        }
        #endregion

        #region private methods

        /// <summary>
        /// Disposes and detaches the timer; the null check makes repeated calls harmless.
        /// </summary>
        internal void StopResponseTimer()
        {
            if (_answerTimer != null)
            {
                _answerTimer.Dispose();
                _answerTimer.Callback -= new EventHandler(AnswerTimer_Callback);
                _answerTimer = null;
            }
        }

        /// <summary>
        /// Any running timer is stopped first, so a rebuild restarts the wait instead of adding a
        /// second timer.
        /// </summary>
        internal void PrepareResponseTimer()
        {
            StopResponseTimer();

            if (NeedConfirmation)
            {
                _answerTimer = new NomTimer(GetIntervalWaitForAnswer());
                _answerTimer.Callback += new EventHandler(AnswerTimer_Callback);
                _answerTimer.AutoRise = false;
                _answerTimer.Start();
            }
        }

        /// <summary>
        /// The request's own event is raised before the shared processor learns of the missing
        /// reply.
        /// </summary>
        private void AnswerTimer_Callback(Object sender, EventArgs e)
        {
            OnLackResponse();
            MessageProcessor.OnLackResponseFromServer(this);
        }

        /// <summary>
        /// Subclasses can override this to change the wait; the value is passed to NomTimer
        /// unchanged.
        /// </summary>
        protected virtual int GetIntervalWaitForAnswer()
        {
            return 15000;
        }

        #endregion
    }
}

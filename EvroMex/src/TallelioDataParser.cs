using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using EvroMex.MessagesReceived;
using ElteVex;
using ElteVex.Debugging;

namespace EvroMex
{
	internal class TallelioDataParser : IDisposable
	{
		internal struct CodeValue
		{
			public int Code;

			public string Value;

			public override string ToString()
			{
				return $"Kod: {Code}, wartość {Value}";
			}
		}

		/// <summary>
		/// True once the current field's '=' has been seen; later characters then go to the value.
		/// </summary>
		private bool _receiveCode = false;

		private readonly object _synchObject = new object();

		private readonly object _parseSynchObject = new object();

		private readonly Encoding _isoEncoding = new IsoLatin2Encoding();

		private Queue<byte[]> _dataToProcess = new Queue<byte[]>();

		/// <summary>
		/// Text form of the current message, with encoded fields decoded; it feeds the fallback
		/// checksum and the log.
		/// </summary>
		private StringBuilder _receiveMessageText = new StringBuilder();

		/// <summary>
		/// Every raw byte of the current message, used for the byte-level checksum.
		/// </summary>
		private List<byte> _receiveMessageData = new List<byte>();

		private int _code = -1;

		private StringBuilder _codeBuffer = new StringBuilder();

		private StringBuilder _valueBuffer = new StringBuilder();

		/// <summary>
		/// -1 when no encoded field is pending; while positive, it counts the raw bytes still to
		/// read for an encoded value.
		/// </summary>
		private int _byteCountToProcess = -1;

		private List<byte> _encodedValue = new List<byte>();

		/// <summary>
		/// Fields of the current message in arrival order; Answer.Parse reads them, and an encoded
		/// field looks here for its length field.
		/// </summary>
		private List<CodeValue> _codesValues = new List<CodeValue>();

		private volatile bool _run;

		private string _messageType = string.Empty;

		private readonly IFixMessageProcessor _messageProcessor;

		private CancellationTokenSource _messageProcessorCancelationToken = new CancellationTokenSource();

		private AutoResetEvent _processDataEvent = new AutoResetEvent(false);

		public event EventHandler ParseDataError;

		public TallelioDataParser(IFixMessageProcessor messageProcessor)
		{
			if (messageProcessor == null)
			{
				throw new ArgumentNullException("messageProcessor");
			}
			_messageProcessor = messageProcessor;
			TaskHelper.HandleTaskExceptionIfOccurr(Task.Factory.StartNew(ProcessMessage, _messageProcessorCancelationToken.Token, _messageProcessorCancelationToken.Token));
		}

		public void ClearParser()
		{
			ClearCodeValue();
			ClearBinaryTextData();
			ClearMessageData();
		}

		private void ClearMessageData()
		{
			_receiveMessageText.Clear();
			_receiveMessageData.Clear();
			_codesValues.Clear();
		}

		private void ClearCodeValue()
		{
			_code = -1;
			_codeBuffer.Clear();
			_valueBuffer.Clear();
			_receiveCode = false;
		}

		private void ClearBinaryTextData()
		{
			_byteCountToProcess = -1;
			_encodedValue.Clear();
		}

		/// <summary>
		/// Worker loop; parsing runs under _parseSynchObject, and the queue is touched only under
		/// _synchObject.
		/// </summary>
		private void ProcessMessage(object state)
		{
			CancellationToken token = (CancellationToken)state;
			byte[] receivedData = null;
			while (_run && !token.IsCancellationRequested)
			{
				try
				{
					bool got;
					lock (_parseSynchObject)
					{
						got = !token.IsCancellationRequested && GetMessage(out receivedData);
						if (got)
						{
							ParseMessage(receivedData);
						}
					}
					// With nothing queued, waits up to 2000 ms so _run and cancellation are
					// rechecked even without a signal. An exception is logged and the loop
					// continues.
					if (!got)
					{
						_processDataEvent.WaitOne(2000);
					}
				}
				catch (Exception ex)
				{
					Logger.WriteLine(ex.ToString(), "AppError");
				}
			}
		}

		private bool GetMessage(out byte[] receivedData)
		{
			lock (_synchObject)
			{
				if (_dataToProcess.Count > 0)
				{
					receivedData = _dataToProcess.Dequeue();
					return true;
				}
			}
			receivedData = null;
			return false;
		}

		public void AddMessage(byte[] data, int byteCount)
		{
			// Copies the first byteCount bytes, so the caller can reuse its buffer. Data arriving
			// while stopped is dropped, but the event is still set.
			byte[] array = new byte[byteCount];
			Array.Copy(data, 0, array, 0, byteCount);
			lock (_synchObject)
			{
				if (_run)
				{
					_dataToProcess.Enqueue(array);
				}
			}
			_processDataEvent.Set();
		}

		/// <summary>
		/// Does nothing if already running. The new token source is created after the old one is
		/// cancelled, and the worker is started with it.
		/// </summary>
		public void StartWorkingThread()
		{
			lock (_synchObject)
			{
				if (_run)
				{
					return;
				}
				_run = true;
			}
			// The previous worker's token is cancelled, so that worker ends, and a new source is
			// made for the new one.
			_messageProcessorCancelationToken.Cancel();
			_messageProcessorCancelationToken = new CancellationTokenSource();
			TaskHelper.HandleTaskExceptionIfOccurr(Task.Factory.StartNew(ProcessMessage, _messageProcessorCancelationToken.Token, _messageProcessorCancelationToken.Token));
		}

		/// <summary>
		/// Wakes the worker so it sees _run false, then drops queued chunks. Partly parsed data
		/// stays in the buffers until ClearParser is called.
		/// </summary>
		public void StopWorkingThread()
		{
			lock (_synchObject)
			{
				if (!_run)
				{
					return;
				}
				_run = false;
			}
			_processDataEvent.Set();
			_messageProcessorCancelationToken.Cancel();
			ClearReceivedMesssages();
		}

		private void ClearReceivedMesssages()
		{
			lock (_synchObject)
			{
				_dataToProcess.Clear();
			}
		}

		public void Dispose()
		{
			StopWorkingThread();
			if (_processDataEvent != null)
			{
				_processDataEvent.Dispose();
			}
		}

		private void ParseMessage(byte[] data)
		{
			try
			{
				// _run is checked per byte, so stopping abandons the rest of a chunk.
				for (int i = 0; i < data.Length; i++)
				{
					if (!_run)
					{
						break;
					}
					byte b = data[i];
					_receiveMessageData.Add(b);
					// Encoded mode: bytes are collected without looking for '=' or the separator,
					// so a value may contain them. When the count reaches zero, text fields are
					// decoded with IsoLatin2Encoding, password fields map each byte straight to a
					// char, and the following separator closes the field in normal mode.
					if (_byteCountToProcess > 0)
					{
						_encodedValue.Add(b);
						_byteCountToProcess--;
						if (_byteCountToProcess != 0)
						{
							continue;
						}
						string text;
						if (IsEncodededTextFieldCode())
						{
							text = _isoEncoding.GetString(_encodedValue.ToArray(), 0, _encodedValue.Count);
							_valueBuffer.Append(text);
							_receiveMessageText.Append(text);
						}
						else if (IsEncodedPasswordFieldCode())
						{
							foreach (byte item in _encodedValue)
							{
								_valueBuffer.Append((char)item);
							}
							_receiveMessageText.Append(_valueBuffer.ToString());
						}
						ClearBinaryTextData();
					}
					else
					{
						char c = (char)b;
						_receiveMessageText.Append(c);
						if (c == '\u0001')
						{
							AddCodeField();
							ClearCodeValue();
						}
						else if (c == '=' && !_receiveCode)
						{
							// Only the first '=' of a field parses the tag.
							_receiveCode = true;
							// Everything before '=' is the numeric tag; a later '=' in the value
							// is kept as part of the value.
							_code = StringBuilderParsers.ParseInt32(_codeBuffer);
							// An encoded field must directly follow its length field, numbered one
							// lower; example: tag 355 needs the previous field to be 354 with
							// value "5", and then the next 5 bytes are read raw. Otherwise the
							// exception is caught below.
							if (IsEncodedFieldCode())
							{
								int encodedFieldLengthId = GetEncodedFieldLengthId(_code);
								int count = _codesValues.Count;
								if (count == 0)
								{
									throw new InvalidOperationException($"Odebrano zakodowane pole: {encodedFieldLengthId} bez długości");
								}
								if (_codesValues[count - 1].Code != encodedFieldLengthId)
								{
									throw new InvalidOperationException($"Odebrano zakodowane pole: {encodedFieldLengthId} bez długości");
								}
								_byteCountToProcess = int.Parse(_codesValues[count - 1].Value);
							}
						}
						else if (_receiveCode)
						{
							_valueBuffer.Append(c);
						}
						else
						{
							_codeBuffer.Append(c);
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Logs the chunk as UTF-8 and raises ParseDataError; exceptions thrown by its
				// handlers are logged rather than passed up.
				Logger.WriteLine(ex.ToString(), "AppError");
				Logger.WriteLine("Aktualnie parsowany fragment wiadomości:", "AppError");
				Logger.WriteLine(Encoding.UTF8.GetString(data, 0, data.Length), "AppError");
				try
				{
					this.ParseDataError?.Invoke(this, EventArgs.Empty);
				}
				catch (Exception ex2)
				{
					Logger.WriteLine(ex2.ToString(), "AppError");
				}
			}
		}

		private void AddCodeField()
		{
			CodeValue codeValue = default(CodeValue);
			codeValue.Code = _code;
			codeValue.Value = _valueBuffer.ToString();
			CodeValue item = codeValue;
			_codesValues.Add(item);
			// Tag 10 ends a message: it is dispatched only if the checksum matches, but its data
			// and type are cleared either way. Tag 35 sets the type used by the dispatch. A
			// non-numeric checksum makes int.Parse throw to ParseMessage.
			switch (item.Code)
			{
			case 10:
				if (ValidateCheckSum(int.Parse(item.Value)))
				{
					ProcessReceivedMessage();
				}
				ClearMessageData();
				_messageType = string.Empty;
				break;
			case 35:
				_messageType = item.Value;
				break;
			default:
				return;
			}
		}

		private bool ValidateCheckSum(int checkSum)
		{
			string text = _receiveMessageText.ToString();
			// Sums raw bytes except the closing 7-byte checksum field; example: 107 bytes
			// received, so the first 100 are summed.
			int num = CheckSum.Generate(_receiveMessageData, _receiveMessageData.Count - FixDefines.CheckSumPartLength);
			if (num == checkSum)
			{
				return true;
			}
			// Fallback: sums the characters of the text form, which can differ from the byte sum
			// where encoded fields were decoded.
			num = 0;
			int num2 = text.Length - FixDefines.CheckSumPartLength;
			for (int i = 0; i < num2; i++)
			{
				num += text[i];
			}
			num %= 256;
			if (num == checkSum)
			{
				return true;
			}
			Logger.WriteLine(string.Empty);
			Logger.WriteLine($"Odebrano komunikat z niezgodną sumą kontrolną!! generatedCheckSum != checkSum: {num} {checkSum}", "AppError");
			Logger.WriteLine("TREŚĆ:   " + text.Replace('\0'.ToString(), "|"), "AppError");
			Logger.WriteLine(string.Empty);
			return false;
		}

		/// <summary>
		/// A missing type throws and is logged. An unknown type matches no case but still reaches
		/// ProcessMessageCompleted; an exception thrown by a handler skips that call.
		/// </summary>
		private void ProcessReceivedMessage()
		{
			try
			{
				if (string.IsNullOrWhiteSpace(_messageType))
				{
					throw new InvalidOperationException("Próba parsowania komunikaty bez typu");
				}
				switch (_messageType)
				{
				case "0":
					OnMessage<HB>();
					break;
				case "1":
					OnMessage<TestRequest>();
					break;
				case "3":
					OnMessage<MessageReject>();
					break;
				case "5":
					OnMessage<Logout>();
					break;
				case "8":
					OnMessage<OrderExecutionReport>();
					break;
				case "9":
					OnMessage<OrderCancelReject>();
					break;
				case "A":
					OnMessage<LogonData>();
					break;
				case "AP":
					OnMessage<PositionReport>();
					break;
				case "B":
					OnMessage<News>();
					break;
				case "U2":
					OnMessage<TransferDataResponse>();
					break;
				case "U5":
					OnMessage<CreditInfoResponse>();
					break;
				case "U13":
					OnMessage<FinancialHistoryResponse>();
					break;
				case "U15":
					OnMessage<OrderCalculateResponse>();
					break;
				case "U17":
					OnMessage<SecInfoResponse>();
					break;
				case "U18":
					OnMessage<ConfirmRequest>();
					break;
				case "U19":
					OnMessage<NotoficationsStatusResponse>();
					break;
				case "U21":
					OnMessage<PapSearchNewsResponse>();
					break;
				case "U22":
					OnMessage<PapNews>();
					break;
				case "U23":
					OnMessage<MarketComment>();
					break;
				case "U24":
					OnMessage<SessionComment>();
					break;
				case "U25":
					OnMessage<MacroCalendar>();
					break;
				case "U26":
					OnMessage<StockCalendar>();
					break;
				case "U27":
					OnMessage<AttachmentRespond>();
					break;
				case "U28":
					OnMessage<NorsavanDataList>();
					break;
				case "U30":
					OnMessage<NorsavanAppAnswer>();
					break;
				case "U32":
					OnMessage<NorsavanConfig>();
					break;
				case "j":
					OnMessage<BusinessMessageReject>();
					break;
				}
				_messageProcessor.ProcessMessageCompleted();
			}
			catch (Exception ex)
			{
				Logger.WriteLine(ex.ToString(), "AppError");
			}
		}

		private void OnMessage<MT>() where MT : Answer, new()
		{
			MT obj = new MT
			{
				MessageProcessor = _messageProcessor
			};
			MT mT = obj;
			// Validate runs only if Parse succeeds and Process only if both pass; a failure raises
			// ParseDataError only while running.
			if (_run && mT.Parse(_codesValues) && mT.Validate())
			{
				mT.Process();
			}
			else if (_run)
			{
				this.ParseDataError?.Invoke(this, EventArgs.Empty);
			}
		}

		private bool IsEncodedFieldCode()
		{
			if (!IsEncodededTextFieldCode())
			{
				return IsEncodedPasswordFieldCode();
			}
			return true;
		}

		private bool IsEncodededTextFieldCode()
		{
			switch (_code)
			{
			case 10016:
			case 10019:
			case 10021:
			case 10023:
			case 10025:
			case 10027:
			case 10545:
			case 10559:
			case 10587:
			case 10589:
			case 10591:
			case 10593:
			case 10595:
			case 10597:
			case 10599:
			case 10615:
			case 10624:
			case 10626:
			case 10630:
			case 10637:
			case 10639:
			case 10641:
			case 10643:
			case 10649:
			case 10651:
			case 10653:
			case 10655:
			case 10657:
			case 10659:
			case 10675:
			case 10677:
			case 10680:
			case 10685:
			case 10691:
			case 10695:
			case 10708:
			case 10710:
			case 10714:
			case 355:
			case 359:
				return true;
			default:
				return false;
			}
		}

		private bool IsEncodedPasswordFieldCode()
		{
			return _code switch
			{
				1402 => true, 
				1404 => true, 
				10034 => true, 
				_ => false, 
			};
		}

		/// <summary>
		/// Returns the length field's tag, one below the encoded tag; it is called only for listed
		/// codes, all above 1, so the throw is not reached from them.
		/// </summary>
		private int GetEncodedFieldLengthId(int encodedFieldLengthId)
		{
			int num = encodedFieldLengthId - 1;
			if (encodedFieldLengthId - 1 <= 0)
			{
				throw new InvalidOperationException("Numer zakodowanego pola jest niepoprawny");
			}
			return num;
		}
	}
}

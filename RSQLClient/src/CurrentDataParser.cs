/*
 * Turns one complete raw message from the base parser's buffer into calls on an
 * ICurrentMessageProcessor. CreateObjMsgToProcess drives each message: it reads the type from
 * GetMessageType and routes it. One type receives the raw bytes. Every other type first has a text
 * body built into a shared StringBuilder and is then passed to the matching processor method.
 * After that, completion is signalled and the buffers are cleared. The same builder instance is
 * handed out for every message, so its content is replaced when the next message is prepared.
 */
using System;
using System.Text;
using RSQLClient.Interfaces;

namespace RSQLClient {
	class CurrentDataParser : DataParser {
		private readonly ICurrentMessageProcessor _messageProcessor;
		/// <summary>
		/// Null is rejected here so that every later dispatch can call the processor without
		/// checking.
		/// </summary>
		public CurrentDataParser(ICurrentMessageProcessor messageProcessor) {
			if (messageProcessor == null) {
				throw new ArgumentNullException("messageProcessor");
			}

			_messageProcessor = messageProcessor;
		}

		/// <summary>
		/// Kept for the parser's lifetime and cleared at the start of each PrepareBody, so a
		/// processor holding this reference sees it change on the next message.
		/// </summary>
		private readonly StringBuilder _messageBody = new StringBuilder();
		/// <summary>
		/// Three types go through the cp1250 conversion. All other types are widened byte by byte
		/// to char, so byte 0xB9 becomes U+00B9 whatever code page the sender used.
		/// </summary>
		private void PrepareBody(int type) {
			try {
				_messageBody.Clear();
				switch (type) {
                case _AH:
                case _0L:
				case _KO:
					{
						_messageBody.Append(StringHelper.ConvertCp1250ToUtf8(_data, _dataSize));
						return;
					}
				}

				// With a zero size the body stays empty after the Clear above.
				if (_dataSize > 0) {
					for (int i = 0; i < _dataSize; i++) {
						_messageBody.Append((char)_data[i]);
					}
				}
			} catch (Exception) {
				// Any failure leaves an empty body rather than a partial one, and the caller still
				// dispatches that empty builder.
				_messageBody.Clear();
			}
		}

		/// <summary>
		/// Completion is signalled for every message, including unknown types that the switch below
		/// ignores.
		/// </summary>
		protected override void CreateObjMsgToProcess() {
			OnCreateMessageBody();
			_messageProcessor.ProcessMessageCompleted();
			ClearBuffers();
		}

		private void OnCreateMessageBody() {
			int type = GetMessageType();

			// This type skips text building entirely and gets the raw buffer with its size.
			if (type == _CA) {
				_messageProcessor.ProcessCA(_data, _dataSize);
				return;
			}

			// The body is built before the switch, so unknown types are also converted.
			PrepareBody(type);
			switch (type) {
                case _0L:
			        _messageProcessor.Process0L(_messageBody);
			        break;

				case _AH:
					_messageProcessor.ProcessAH(_messageBody);
					break;

				case _CS:
					_messageProcessor.ProcessCS(_messageBody);
					break;

				case _ES:
					_messageProcessor.ProcessES(_messageBody);
					break;

				case _HE:
					_messageProcessor.ProcessHE(_messageBody);
					break;

				case _HS:
					_messageProcessor.ProcessHS(_messageBody);
					break;

				case _KN:
					_messageProcessor.ProcessKN(_messageBody);
					break;

				case _KO:
					_messageProcessor.ProcessKO(_messageBody);
					break;

				case _LB:
					_messageProcessor.ProcessLB(_messageBody);
					break;

				case _LE:
					_messageProcessor.ProcessLE(_messageBody);
					break;

				case _LO:
					_messageProcessor.ProcessLO(_messageBody);
					break;

				case _LS:
					_messageProcessor.ProcessLS(_messageBody);
					break;

				case _M8:
					_messageProcessor.ProcessM8(_messageBody);
					break;

				case _MI:
					_messageProcessor.ProcessMI(_messageBody);
					break;

				case _MM:
					_messageProcessor.ProcessMM(_messageBody);
					break;

				case _O2:
					_messageProcessor.ProcessO2(_messageBody);
					break;

				case _OC:
					_messageProcessor.ProcessOC(_messageBody);
					break;

				case _OD:
					_messageProcessor.ProcessOD(_messageBody);
					break;

				case _OF:
					_messageProcessor.ProcessOF(_messageBody);
					break;

				case _IP:
					_messageProcessor.ProcessIP(_messageBody);
					break;

				case _S2:
					_messageProcessor.ProcessS2(_messageBody);
					break;

				case _SG:
					_messageProcessor.ProcessSG(_messageBody);
					break;

				case _T2:
					_messageProcessor.ProcessT2(_messageBody);
					break;

				case _T3:
					_messageProcessor.ProcessT3(_messageBody);
					break;

				case _TI:
					_messageProcessor.ProcessTI(_messageBody);
					break;

				case _TR:
					_messageProcessor.ProcessTR(_messageBody);
					break;

				case _HY:
					_messageProcessor.ProcessHY(_messageBody);
					break;

				case _SS:
					_messageProcessor.ProcessSS(_messageBody);
					break;

				case _ST:
					_messageProcessor.ProcessST(_messageBody);
					break;

				case _SW:
					_messageProcessor.ProcessSW(_messageBody);
					break;

				// Unknown codes end up here, and so do _HB and _IS, which have constants but no
				// case. Nothing is dispatched for them, but ProcessMessageCompleted still runs.
				default:
					// Unknown message.
					break;
			}
		}

		protected override DataParser CreateNewParser() {
			// The new parser shares the processor but gets its own body builder.
			return new CurrentDataParser(_messageProcessor);
		}

		#region Message types

		/// <summary>
		/// These are compared against the int returned by GetMessageType. Each name matches the
		/// processor method it routes to.
		/// </summary>
		const int _AH = 18497;
		const int _0L = 19504;
		const int _CA = 16707;
		const int _CS = 21315;
		const int _ES = 21317;
		const int _HB = 16968;
		const int _HE = 17736;
		const int _HS = 21320;
		const int _HY = 22856;
		const int _IP = 20553;
		const int _IS = 21321;
		const int _KN = 20043;
		const int _KO = 20299;
		const int _LB = 16972;
		const int _LE = 17740;
		const int _LO = 20300;
		const int _LS = 21324;
		const int _M8 = 14413;
		const int _MI = 18765;
		const int _MM = 19789;
		const int _O2 = 12879;
		const int _OC = 17231;
		const int _OD = 17487;
		const int _OF = 17999;
		const int _S2 = 12883;
		const int _SG = 18259;
		const int _SS = 21331;
		const int _ST = 21587;
		const int _SW = 22355;
		const int _T2 = 12884;
		const int _T3 = 13140;
		const int _TI = 18772;
		const int _TR = 21076;
		#endregion
	}
}

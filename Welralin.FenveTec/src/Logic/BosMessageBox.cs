/*
 * Turns the result of a received exchange message into popup text, and shows a two-button dialog
 * for app dispositions. GenerateMessage checks the arguments in a fixed order, and the first match
 * wins: a disconnect gives null, then connection errors and missing responses give fixed keys,
 * then order cancel rejects, business rejects and message rejects, and finally the caller's
 * fallback text. Show opens a message box only when that result is not null or whitespace.
 */
using System;
using System.Linq;
using System.Text;
using EvroMex;
using EvroMex.MessagesReceived;
using Welralin.CommonUi;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using EvroMex.MessagesSend;
using Sitana.Framework.Ui;

namespace Welralin.FenveTec.Logic
{
	public static class BosMessageBox
	{
		/// <summary>
		/// Because GenerateMessage returns null on a disconnect, no box appears in that case, and
		/// none appears when the fallback text is blank either.
		/// </summary>
		public static void Show(string altMessage, string title, ReceiveMessageEventArgs args)
		{
			try
			{
				string text = GenerateMessage(altMessage, args);

				if (!string.IsNullOrWhiteSpace(text))
				{
					MessageBox.Message(text, title);
				}				
			}
			catch(Exception){}
		}
		
		/// <summary>
		/// The body is the app name wrapped in double asterisks, a newline, then the content.
		/// Either callback may be null, in which case that button only closes the dialog.
		/// </summary>
		public static void ShowDisposition(NorsavanAppAnswer message, EmptyArgsVoidDelegate onAccept = null, EmptyArgsVoidDelegate onCancel = null)
		{
			try
			{
				StringBuilder sb = new StringBuilder();
				sb.Append("**");
				sb.Append(message.AppName);
				sb.Append("**");
				sb.Append("\n");
				sb.Append(message.Content);

				MessageBox.CustomTwoButtons(sb.ToString(), ":MessageDispositionCaption", () => 
				{
					if (onAccept != null)
					{
						onAccept();
					}
				}, () => 
				{
					if (onCancel != null)
					{
						onCancel();
					}
				}, ":MessageDispositionAccept", ":MessageDispositionCancel", true);
			}
			catch(Exception){}
		}

		/// <summary>
		/// Priority matters here. For example, arguments with ConnectionError set and a
		/// BusinessMessageReject present yield ":connectionError", not the reject text.
		/// </summary>
		public static string GenerateMessage(string altMessage, ReceiveMessageEventArgs args)
		{
			if (args.Disconnect)
			{
				return null;				
			}
			
			if (args.ConnectionError)
			{
				return ":connectionError";				
			}

			if (args.LackResponse)
			{
				return ":lackResponseError";				
			}

			// A cancel reject with an empty message falls through to the business and message
			// reject checks below.
			if (args is EvroMex.OrderChangeEventArgs order && order.OrderCancelReject != null && !string.IsNullOrEmpty(order.OrderCancelReject.Message))
			{
				return order.OrderCancelReject.Message;
			}

			if (args is EvroMex.OrderCancelEventArgs orderCancel && orderCancel.OrderCancelReject != null && !string.IsNullOrEmpty(orderCancel.OrderCancelReject.Message))
			{
				return orderCancel.OrderCancelReject.Message;
			}

			if (args.BusinessMessageReject != null && !string.IsNullOrEmpty(args.BusinessMessageReject.RejectErrorMessage))
			{
				return args.BusinessMessageReject.RejectErrorMessage;
			}

			if (args.MessageReject != null && !string.IsNullOrWhiteSpace(args.MessageReject.Message))
			{
				// When the "dev" symbol is defined, the error field code and refused message type
				// are appended through the ":BosMessageBoxRejectFormat" pattern.
				if (DefinedSymbols.HasSymbol("dev"))
				{
					return args.MessageReject.Message + string.Format(AppDictionary.Instance[":BosMessageBoxRejectFormat"], args.MessageReject.ErrorFieldCode, args.MessageReject.RefuseMessageType.SafeString());
				}
				else
				{
					return args.MessageReject.Message;
				}
			}

			// altMessage may itself be null or empty, and Show then displays nothing.
			return altMessage;
		}
	}
}

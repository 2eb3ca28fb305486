using System;
using EvroMex;
using EvroMex.MessagesSend;
using Welralin.CommonUi;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;

namespace Welralin.FenveTec.Controllers
{
	/// <summary>
	/// Send-message page: the e-mail and the text go to the broker's help desk as a new help-desk
	/// message of the active account. A blank e-mail or text is refused with the request's own
	/// message.
	/// </summary>
	public class SendMessageController : DispositionNavigationController
	{
		public readonly SharedString Email = new SharedString();
		public readonly SharedString Text = new SharedString();

		public void Send()
		{
			NewsRequest message;
			try
			{
				message = NewsRequest.GenerateNewHelpDeskMessage(Email.StringValue, Text.StringValue, SingletonSettings<NorsavanSettings>.Instance.ActiveAccountNumber);
			}
			catch (ArgumentNullException e)
			{
				MessageBox.Message(e.ParamName, ":SendMessageTitle");
				return;
			}

			Services.Get<TallelioClient>().SendNews(message);
			Close();
		}
	}
}

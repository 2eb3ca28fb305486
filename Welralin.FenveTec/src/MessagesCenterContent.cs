using Welralin.FenveTec.Controllers;
using Sitana.Framework.Ui.Core;
using Welralin.CommonUi;
using Welralin.FenveTec.Logic;
using static Welralin.CommonUi.Views.UiDispositionAndContent;
using Sitana.Framework.Ui.Views;

namespace Welralin.FenveTec
{
	/// <summary>
	/// Content for the messages center screen; every panel size uses the same narrow layout.
	/// </summary>
	public class MessagesCenterContent : SinglePanelContent<MessagesCenterController, MessagesCenterContent>
	{
		public MessagesCenterContent()
		{
			Title = AppDictionary.Instance[":MessageCenterContentTitle"];
			Subtitle = AppDictionary.Instance[":MessageCenterContentSubTitle"];
		}

		/// <summary>
		/// Opens the send-message screen beside the current messages center, and does nothing when
		/// none is shown.
		/// </summary>
		public static void SendMessage()
		{
			if (Current != null)
			{
				// On the small panel the new screen goes to the back side, on larger panels to the
				// detail side.
				Side side = Current.PanelId == "SmallPanel" ? Side.Back : Side.Detail;
				Welralin.CommonUi.Disposition.ShowScreen("[BRAND]/Views/SendMessage", false, side);
			}
		}

#region Panels
		/// <summary>
		/// Gets the path to the small panel's layout for this content.
		/// </summary>
		protected override string SmallPanelPath
		{
			get { return "[BRAND]/Views/MessagesCenterNarrow"; }
		}
		/// <summary>
		/// Gets the path to the narrow panel's layout for this content.
		/// </summary>
		protected override string NarrowPanelPath
		{
			get { return "[BRAND]/Views/MessagesCenterNarrow"; }
		}

		/// <summary>
		/// Gets the path to the big panel's layout for this content.
		/// </summary>
		protected override string BigPanelPath
		{
			get { return "[BRAND]/Views/MessagesCenterNarrow"; }
		}
		/// <summary>
		/// Gets this content's panel's type.
		/// </summary>
		protected override PanelType PanelType
		{
			get { return PanelType.Messages; }
		}

		/// <summary>
		/// Creates a controller for the content.
		/// </summary>
		/// <param name="panelId">Id of a panel for which a controller needs to be created. It facilitates passing different parameters and using different controller instances for differently sized panels.</param>
		protected override MessagesCenterController CreateController(string panelId)
		{
			return new MessagesCenterController();
		}
#endregion
	}
}

/*
 * Drives the menu of an empty panel that offers content to add. A basic mode and four alternate
 * modes are linked by ValueChanged handlers: turning any alternate mode on turns BasicMode off,
 * and turning BasicMode on turns all four alternates off. Init reads the panel type flags once.
 * Update, on each call while the view is visible, combines those flags with each content type's
 * availability into the CanAdd values. While the view is visible, a tap outside the open menu
 * returns to basic mode, and any change in visibility also resets to basic mode.
 */
using Microsoft.Xna.Framework.Graphics;
using Welralin.FenveTec.Models;
using Welralin.FenveTec.Panels;
using Welralin.CommonUi;
using Welralin.CommonUi.Controllers.Panels;
using Sitana.Framework.Cs;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using xna = Microsoft.Xna.Framework;
using Welralin.CommonUi.Controllers.Content;

namespace Welralin.FenveTec.Controllers
{
	public class NorsavanEmptyController : EmptyController
	{
		private UiBorder _iconsView;
		/// <summary>
		/// The menu starts in basic mode with every alternate mode off.
		/// </summary>
		public readonly SharedValue<bool> BasicMode;
		public readonly SharedValue<bool> InstrumentMode;
		public readonly SharedValue<bool> InformationServicesMode;
		public readonly SharedValue<bool> WalletMode;
		public readonly SharedValue<bool> OrdersMode;
		public readonly SharedValue<bool> CanAddWallet;
		public readonly SharedValue<bool> CanAddOrders;
		public readonly SharedValue<bool> CanAddMessagesCenter;
		public readonly SharedValue<bool> CanAddInformationServices;
		public readonly SharedValue<bool> CanAddStraightFromMarket;
		public readonly SharedValue<bool> CanAddStockCalendar;
		public readonly SharedValue<bool> CanAddMacroCalendar;
		public readonly SharedValue<bool> CanAddPap;
		public readonly SharedValue<bool> CanAddVideoComments;

		/// <summary>
		/// Panel-type permissions captured in Init. Update combines them with content availability
		/// into the public CanAdd values.
		/// </summary>
		private bool _canAddWalletOrOrders;
		private bool _canAddMessagesCenter;
		private bool _canAddStraightFromMarket;
		private bool _canAddStockCalendar;
		private bool _canAddMarcoCalendar;
		private bool _canAddPap;
		private bool _canAddVideoComments;
		private bool _canAddInformationServices;

		public NorsavanEmptyController(bool highPanel, bool widePanel)
			: base(highPanel, widePanel)
		{
			BasicMode = new SharedValue<bool>(true);
			InstrumentMode = new SharedValue<bool>(false);
			InformationServicesMode = new SharedValue<bool>(false);
			WalletMode = new SharedValue<bool>(false);
			OrdersMode = new SharedValue<bool>(false);
			CanAddWallet = new SharedValue<bool>(false);
			CanAddOrders = new SharedValue<bool>(false);
			CanAddMessagesCenter = new SharedValue<bool>(false);
			CanAddInformationServices = new SharedValue<bool>(false);
			CanAddStraightFromMarket = new SharedValue<bool>(false);
			CanAddStockCalendar = new SharedValue<bool>(false);
			CanAddMacroCalendar = new SharedValue<bool>(false);
			CanAddPap = new SharedValue<bool>(false);
			CanAddVideoComments = new SharedValue<bool>(false);

			// Worked case: OpenWalletPanel sets WalletMode true, so HideBasicMode sets BasicMode
			// false, and HideAlternateModes then does nothing because the value is false.
			// BackToBasicMode sets BasicMode true and clears all four alternates. Switching
			// straight from one alternate to another does not clear the first.
			InstrumentMode.ValueChanged += HideBasicMode;
			InformationServicesMode.ValueChanged += HideBasicMode;
			WalletMode.ValueChanged += HideBasicMode;
			OrdersMode.ValueChanged += HideBasicMode;
			BasicMode.ValueChanged += HideAlternateModes;
		}

		/// <summary>
		/// Must be called before a tap arrives outside basic mode, because ProcessTap walks the
		/// children of _iconsView.
		/// </summary>
		public void RegisterIconView(UiBorder sender)
		{
			_iconsView = sender;
		}

		protected override void OnViewAttached()
		{
			base.OnViewAttached();

			// The tap handler is subscribed only while the view is visible. Each visibility
			// change, shown or hidden, also returns to basic mode.
			View.ViewDisplayChanged += (visible) =>
				{
					if (visible)
					{
						Singleton<TouchPad>.Instance.Tap += ProcessTap;
					}
					else
					{
						Singleton<TouchPad>.Instance.Tap -= ProcessTap;
					}
					BackToBasicMode();
				};
		}

		/// <summary>
		/// Outside basic mode, a tap that falls outside any one visible UiStackPanel child of the
		/// icon view returns the menu to basic mode.
		/// </summary>
		private void ProcessTap(int id, xna.Vector2 position)
		{
			if (BasicMode.Value == false)
			{
				foreach (UiView child in _iconsView.Children)
				{
					if (child.Visible && child is UiStackPanel)
					{
						if (child.IsPointInsideView(position, 0) == false)
						{
							BackToBasicMode();
						}
					}
				}
			}
		}

		protected override void Update(float time)
		{
			base.Update(time);

			// Availability is recomputed only while the view is visible.
			if (View.Visible)
			{
				// Wallet and orders share one permission taken from the Instrument panel flag.
				// Each is offered only when no instance of it exists yet.
				CanAddWallet.Value = _canAddWalletOrOrders && !WalletContent.HasInstanceOfWallet;
				CanAddOrders.Value = _canAddWalletOrOrders && !OrdersContent.HasInstanceOfOrders;
				CanAddMessagesCenter.Value = _canAddMessagesCenter && MessagesCenterContent.CanAddContent;
				CanAddStraightFromMarket.Value = _canAddStraightFromMarket && StraightFromMarketContent.CanAddContent;
				CanAddStockCalendar.Value = _canAddStockCalendar && StockCalendarContent.CanAddContent;
				CanAddMacroCalendar.Value = _canAddMarcoCalendar && MacroCalendarContent.CanAddContent;
				CanAddPap.Value = _canAddPap && PapContent.CanAddContent;
				CanAddVideoComments.Value = _canAddVideoComments && VideoCommentsContent.CanAddContent;
				// The information services entry is enabled when any of its five content types can
				// be added.
				CanAddInformationServices.Value = _canAddInformationServices && (MacroCalendarContent.CanAddContent || StockCalendarContent.CanAddContent || StraightFromMarketContent.CanAddContent || PapContent.CanAddContent || VideoCommentsContent.CanAddContent);
			}
		}

		private void HideAlternateModes(bool value)
		{
			if (value == true)
			{
				InstrumentMode.Value = false;
				InformationServicesMode.Value = false;
				WalletMode.Value = false;
				OrdersMode.Value = false;
			}
		}

		private void HideBasicMode(bool value)
		{
			if (value == true)
				BasicMode.Value = false;
		}

		public override void Init(EmptyContent content)
		{
			base.Init(content);
			// The Instrument flag governs wallet and orders, and the InformationCenter flag
			// governs the six information entries. Before Init, all of these are false, so nothing
			// is offered.
			_canAddWalletOrOrders = content.PanelController.PanelType.HasFlag(PanelType.Instrument);
			_canAddMessagesCenter = content.PanelController.PanelType.HasFlag(PanelType.MessageCenter);
			_canAddStraightFromMarket = content.PanelController.PanelType.HasFlag(PanelType.InformationCenter);
			_canAddStockCalendar = content.PanelController.PanelType.HasFlag(PanelType.InformationCenter);
			_canAddMarcoCalendar = content.PanelController.PanelType.HasFlag(PanelType.InformationCenter);
			_canAddPap = content.PanelController.PanelType.HasFlag(PanelType.InformationCenter);
			_canAddVideoComments = content.PanelController.PanelType.HasFlag(PanelType.InformationCenter);
			_canAddInformationServices = content.PanelController.PanelType.HasFlag(PanelType.InformationCenter);
		}

		public void AddWallet()
		{
			WalletContent.Show(_content.PanelController);
		}

		/// <summary>
		/// Enum.Parse requires id to be a member name of the enum and throws ArgumentException
		/// otherwise.
		/// </summary>
		public void AddWalletPage(string id)
		{
			WalletContent.Show((WalletContent.ContentIndex)(System.Enum.Parse(typeof(WalletContent.ContentIndex), id)));
		}

		public void AddOrdersPage(string id)
		{
			OrdersContent.Show((OrdersContent.ContentIndex)(System.Enum.Parse(typeof(OrdersContent.ContentIndex), id)));
		}

		public void AddOrders()
		{
			OrdersContent.Show(_content.PanelController);
		}

		/// <summary>
		/// Message center and information contents are shown by panel id, while wallet and orders
		/// take the panel controller.
		/// </summary>
		public void AddMessagesCenter()
		{
			MessagesCenterContent.Show(_content.PanelId);
		}

		public void BackToBasicMode()
		{
			BasicMode.Value = true;
		}

		public void OpenIntrumentPanel()
		{
			InstrumentMode.Value = true;
		}

		public void OpenWalletPanel()
		{
			WalletMode.Value = true;
		}

		public void OpenOrdersPanel()
		{
			OrdersMode.Value = true;
		}

		public void OpenInformationServicesPanel()
		{
			InformationServicesMode.Value = true;
		}

		public void AddStraightFromMarket()
		{
			StraightFromMarketContent.Show(_content.PanelId);
		}

		public void AddStockCalendar()
		{
			StockCalendarContent.Show(_content.PanelId);
		}

		public void AddMacroCalendar()
		{
			MacroCalendarContent.Show(_content.PanelId);
		}

		public void AddPap()
		{
			PapContent.Show(_content.PanelId);
		}

		public void AddVideoComments()
		{
			VideoCommentsContent.Show(_content.PanelId);
		}
	}
}

/*
 * A single-instance controller for a tab's context menu. Show records the tab, decides which
 * actions to offer, makes the menu visible and places it above the tapped view with its arrow at
 * the view's center. Each action closes the menu and then acts on the recorded tab. The menu also
 * closes on a touch outside it, on back, and whenever the app is activated or deactivated. Current
 * gives other code the one instance.
 */
using Microsoft.Xna.Framework;
using Welralin.CommonUi.Views;
using Sitana.Framework.Cs;
using Sitana.Framework.Input;
using Sitana.Framework.Input.Interfaces;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Misc;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using System;
using System.Linq;

namespace Welralin.CommonUi
{
	public class TabMenuController : UiController, IBackable
	{
		public static TabMenuController Current
		{
			get;
			private set;
		}
		
		public readonly SharedValue<bool> Visible = new SharedValue<bool>();
		
		public SharedValue<bool> TabsEmpty = new SharedValue<bool> (true);
		public SharedValue<bool> CanRemoveTab = new SharedValue<bool>();
		public SharedValue<bool> ShowPasteTab = new SharedValue<bool>();		
		public SharedValue<bool> ShowLockTab = new SharedValue<bool>();	
		public SharedValue<bool> EnableLockTab = new SharedValue<bool>();	
		
		public SharedValue<int> ToolbarArowPosition = new SharedValue<int> ();	
		
		public readonly DataObjects.Toolbar Toolbar = new DataObjects.Toolbar ();

		private TabbedPanelController.Tab _tabMenuContext;
        private UiView _tabMenuView;

        public TabMenuController()
		{
			// A second construction throws, and nothing in this class clears Current again.
			if (Current != null)
			{
				throw new Exception ("Only one TabMenuController is allowed.");
			}
			
			Current = this;
			
			Singleton <TouchPad>.Instance.TouchDown += OnTouchDown;
			AppMain.Current.AppActivated += Close;
			AppMain.Current.AppDeactivated += Close;
		}

		public void OnAddedTabMenu(UiView sender)
		{
			_tabMenuView = sender;            
		}

        public bool OnTap()
        {
            // Reports whether the menu view is displayed at all; OnAddedTabMenu must have stored
            // the view first.
            return _tabMenuView.DisplayVisibility>0;
        }

        #region Events

        private void OnTouchDown(int id, Vector2 position)
		{
			if (Visible.Value)
			{
				// The view is looked up by name on each touch while the menu is visible; a touch
				// outside its screen bounds closes it.
				var screenBounds = Find<UiView>("TabMenu").ScreenBounds;
				if (!screenBounds.Contains(position))
				{
					Close ();
				}
			}
		}

		#endregion

		public void Show (TabbedPanelController.Tab tab, UiView sender)
		{
		    // The menu is not shown while the toolbar is visible.
		    if (ToolbarController.Current.Visible.Value)
		    {
		        return;
		    }

            Rectangle position = sender.ScreenBounds;

			_tabMenuContext = tab;
			CanRemoveTab.Value = !tab.Locked.Value;
			// Paste is offered only when some panel content has been cut and it can attach to this
			// tab's panel type.
			ShowPasteTab.Value = MainController.Current.CutPanelContent != null && MainController.Current.CutPanelContent.CanAttachPanel(tab.Content.PanelController.PanelType);
			ShowLockTab.Value = !tab.Locked.Value;
			EnableLockTab.Value = true;
			
			View.SetForceRecalcFlag ();
            Visible.Value = true;


           
            Singleton<ExtendedKeyboardManager>.Instance.Add(this);

            // Positioning is queued twice through UiTask, so it runs only after two queued passes,
            // later than this call. The menu's layout is forced first so its width is known.
            // Example with a unit of 1: a container of 400, a menu of 120 and a tab centered at 30
            // gives -30, clamped to 10; a tab centered at 390 gives 330, clamped to 270.
            UiTask.BeginInvoke(() => UiTask.BeginInvoke(() =>
			{
				var menuView = Find<UiView>("TabMenu");
				menuView.SetForceRecalcFlag ();
				menuView.Parent.RecalcLayout();
				(menuView as UiContainer).RecalcLayout();
				
				int containerWidth = menuView.Parent.Bounds.Width; 
				int menuWidth = menuView.Bounds.Width; 
				
				int xPosition = position.Center.X - menuWidth / 2;
				xPosition = (int)Math.Max (10 * UiUnit.Unit, Math.Min (containerWidth - 10 * UiUnit.Unit - menuWidth, xPosition));
				
				var backgroundDrawable = menuView.BackgroundDrawable as MenuDrawable; 
				
				menuView.PositionParameters.X = new Length (0, 0, xPosition);
				// The menu's top sits above the tab's top by the arrow height, so the arrow
				// reaches the tab.
				menuView.PositionParameters.Y = new Length (0, 0, position.Top - backgroundDrawable.ArrowHeight);
				
				int arrowPosition = position.Center.X; 
				
				backgroundDrawable.ArrowPosition = new Length (0, 0, arrowPosition);
				menuView.SetForceRecalcFlag ();
				menuView.Parent.RecalcLayout();
			}));
        }

		public void Close ()
		{
			Visible.Value = false;			
			Singleton<ExtendedKeyboardManager>.Instance.Remove(this);
		}
		
		public void AddTab ()
		{			
			// Every action closes the menu before using _tabMenuContext, which still holds the tab
			// from the last Show.
			Close ();
			_tabMenuContext.Content.PanelController.AddTab ();
		}
		
		public void RemoveTab ()
		{
			Close ();
			_tabMenuContext.Content.PanelController.RemoveContent (_tabMenuContext.Content);
		}
		
		public void LockTab ()
		{			
			Close ();
			_tabMenuContext.Locked.Value = true;
		}

		public void UnlockTab()
		{
			Close();
			_tabMenuContext.Locked.Value = false;
		}

		public void CutTab ()
		{
			Close ();
			MainController.Current.CutPanelContent = _tabMenuContext.Content;
		}
		
		public void PasteTab ()
		{			
			Close ();
			TabbedPanelController ctrl = (_tabMenuContext.Content.PanelController as TabbedPanelController);
			
			// Pasting a tab onto itself only closes the menu.
			if (_tabMenuContext.Content == MainController.Current.CutPanelContent)
			{
				return;
			}
			
			ctrl.PasteTab (_tabMenuContext.Content);
		}

		/// <summary>
		/// Back is always consumed while this controller is registered with the keyboard manager.
		/// </summary>
		bool IBackable.OnBack()
		{
			Close ();
			return true;
		}
	}
}

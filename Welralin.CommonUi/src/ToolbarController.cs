/*
 * A single-instance controller for a pop-up toolbar. Show sizes the toolbar to fit a given
 * rectangle, lays out its items for that width, places it by the rectangle's right edge and sets
 * an optional arrow. Close hides it and raises ToolbarClosed. A touch outside closes it unless
 * Toolbar.OnTouchHandler claims the touch, and it also closes on back or when the service provider
 * asks to show the login popup. OnAddedToolbar must run before Show or a touch, since both use the
 * stored view.
 */
using Microsoft.Xna.Framework;
using MyTrader.Core;
using Welralin.CommonUi.DataObjects;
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

namespace Welralin.CommonUi
{
	public class ToolbarController : UiController, IBackable
	{
		public static ToolbarController Current
		{
			get;
			private set;
		}
		
		public readonly SharedValue<bool> Visible = new SharedValue<bool>();
		public readonly Toolbar Toolbar = new Toolbar ();
		
		public event EmptyArgsVoidDelegate ToolbarClosed;
		
		private UiView _toolbarView;

        public ToolbarController()
		{
			if (Current != null)
			{
				throw new Exception ("Only one ToolbarController is allowed.");
			}
			
			Current = this;
			
			Singleton <TouchPad>.Instance.TouchDown += OnTouchDown;

		    Services.Get<NomServiceProvider>().ShowLoginPopupHandler += ToolbarController_ShowLoginPopupHandler;
		}

		void ToolbarController_ShowLoginPopupHandler(object sender, EventArgs e)
		{
            Close();
        }

		public void OnAddedToolbar(UiView sender)
		{
			_toolbarView = sender;
		}

		#region Events

		private void OnTouchDown (int id, Vector2 position)
		{
			if (Visible.Value)
			{
				var screenBounds = _toolbarView.ScreenBounds;
				if (!screenBounds.Contains(position))
				{
				    if (Toolbar.OnTouchHandler != null && Toolbar.OnTouchHandler(position))
				    {
				        return;
				    }
				    
				    Close ();
				}
			}
		}

		#endregion

        /// <summary>
        /// With a unit of 1, item size 40, spacing 8 and margin 16, four items with the margin give
        /// 16 + 160 + 24 = 200, rounded up to a whole pixel.
        /// </summary>
        int ComputeWidth(int elementsPerLine, bool addMargin)
        {
            double itemSize = Singleton<GlobalVariables>.Instance.Get<Length>("ToolbarItemSize").Value;
            double itemSpacing = Singleton<GlobalVariables>.Instance.Get<Length>("ToolbarItemSpacing").Value;
            double itemMargin = Singleton<GlobalVariables>.Instance.Get<Length>("ToolbarItemMargin").Value;

            return (int)Math.Ceiling(UiUnit.Unit*((addMargin? itemMargin:0) + itemSize * elementsPerLine + itemSpacing * (elementsPerLine - 1)));
        }

        public bool OnTap()
        {
            return _toolbarView.DisplayVisibility>0;
        }

        public void Show(Rectangle position, int arrowPosition = int.MaxValue)
		{
			if (Toolbar.Sections.Count == 0)
			{
				return;
			}

            Toolbar.Compute();
            // At least 4 per line, but never more than the global ToolbarMaxElementsPerLine.
            int desiredWidth = Math.Max(4, Toolbar.ElementsPerLine);
            desiredWidth = Math.Min(desiredWidth, Singleton<GlobalVariables>.Instance.Get<int>("ToolbarMaxElementsPerLine"));
            // The width, margin included, never exceeds the target rectangle's width.
            int width = Math.Min(ComputeWidth(desiredWidth, true), position.Width);
            int epl = desiredWidth;

            // Items per line drop until they fit without the margin. With the example sizes and a
            // width of 150, four items need 184 and three need 136, so three are used.
            while (ComputeWidth(epl, false) > width)
            {
                --epl;
            }
 
            Toolbar.Prepare(epl);

		    // X is the rectangle's right edge, paired with the RelativeRevert alignment set below.
		    _toolbarView.PositionParameters.X = new Length(0, 0, position.Right);
            _toolbarView.PositionParameters.Width = new Length(0, 0, width);
            _toolbarView.PositionParameters.HorizontalAlignment = HorizontalAlignment.RelativeRevert;

			_toolbarView.SetForceRecalcFlag ();
			_toolbarView.Parent.RecalcLayout();
            
			Visible.Value = true;
			Singleton<ExtendedKeyboardManager>.Instance.Add(this);
		    var backgroundDrawable = _toolbarView.BackgroundDrawable as MenuDrawable;


            // The default int.MaxValue means no arrow position, so it becomes null.
            backgroundDrawable.ArrowPosition = arrowPosition == int.MaxValue
                                                   ? (Length?) null
                                                   : new Length(0, 0, arrowPosition);
          
		}

		public void Close ()
		{
			Visible.Value = false;			
			Singleton<ExtendedKeyboardManager>.Instance.Remove(this);
			// The event is raised on every Close, including when the toolbar was already hidden.
			if (ToolbarClosed != null)
			{
				ToolbarClosed();
			}
		}

		bool IBackable.OnBack ()
		{
			Close ();
			return true;
		}		
	}
}

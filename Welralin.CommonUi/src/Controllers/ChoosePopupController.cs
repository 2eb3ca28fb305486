/*
 * Shows one shared popup list of options next to an anchor view and reports the chosen item's Id
 * to a callback. Items fill the bound ItemsList and Visible opens and closes the popup. The popup
 * view registers itself through PopupAdded, so later positioning and outside-touch checks can use
 * its bounds. A touch outside that view, a back action or picking an item hides the popup, and
 * only picking calls the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Sitana.Framework.Cs;
using Sitana.Framework.Asynchronous;
using Sitana.Framework.Misc;
using Sitana.Framework.Input.Interfaces;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Animations;
using Sitana.Framework.Ui.States;
using Sitana.Framework.Ui.Styles;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Input.Types;
using Microsoft.Xna.Framework;
using Sitana.Framework.Ui.Binding;

namespace Welralin.CommonUi.Controllers
{
    public class ChoosePopupController : UiController, IBackable
    {
        private enum Positioning
        {
            Top,
            Bottom
        }

        /// <summary>
        /// Base for list entries; the callback receives Id, never the item itself.
        /// </summary>
        public abstract class Item
        {
            public readonly object Id;

            protected Item(object id)
            {
                Id = id;
            }
        }

        public class DefaultItem : Item
        {
            public readonly string Caption;
            public readonly string Postfix;

            public readonly bool CaptionVisible;
            public readonly bool PostfixVisible;

            /// <summary>
            /// Caption defaults to id.ToString(), so a null id throws NullReferenceException here.
            /// </summary>
            public DefaultItem(object id)
                : this(id, id.ToString(), string.Empty)
            {
            }

            public DefaultItem(object id, string caption)
                : this(id, caption, string.Empty)
            {
            }

            public DefaultItem(object id, string caption, string postfix)
                : base(id)
            {
                Caption = caption;
                Postfix = postfix;

                // Null, empty or whitespace-only text yields false, so a DefaultItem built without
                // a postfix hides the postfix.
                CaptionVisible = !string.IsNullOrWhiteSpace(Caption);
                PostfixVisible = !string.IsNullOrWhiteSpace(Postfix);
            }
        }

        public readonly ItemsList<Item> Items = new ItemsList<Item>();

        /// <summary>
        /// Set only by the constructor, which throws if it is already set.
        /// </summary>
        public static ChoosePopupController Current { get; private set; }

        public readonly SharedValue<bool> Visible = new SharedValue<bool>();

        public delegate void OnItemDelegate(object id);

        private OnItemDelegate _onItemChosen;

        private UiView _popupView;

        public ChoosePopupController()
        {
            if (Current != null)
            {
                throw new Exception("Może być tylko jeden popup wyboru opcji.");
            }

            Current = this;

            RegisterElementsInParent = false;

            // Receives every touch-down from the TouchPad singleton for the controller's lifetime;
            // the handler filters by visibility.
            Singleton<TouchPad>.Instance.TouchDown += Modal_TouchDown;

            Visible.ValueChanged += Visible_ValueChanged;
        }

        private void Visible_ValueChanged(bool newValue)
        {
            if (newValue)
            {
                ExtendedKeyboardManager.Instance.Add(this);
            }
            else
            {
                ExtendedKeyboardManager.Instance.Remove(this);
            }
        }

        /// <summary>
        /// While View is visible, a touch outside the registered popup view's bounds hides the
        /// popup without calling the callback; PopupAdded must have run first.
        /// </summary>
        private void Modal_TouchDown(int id, Vector2 position)
        {
            if (View.Visible)
            {
                if (!_popupView.ScreenBounds.Contains(position))
                {
                    Visible.Value = false;
                }
            }
        }

        /// <summary>
        /// Must run before a positioned Show, and before any touch while visible, because both read
        /// _popupView.
        /// </summary>
        public void PopupAdded(UiView sender)
        {
            _popupView = sender;
        }

        /// <summary>
        /// Hides before calling back, so a popup the callback reopens stays open; the callback
        /// stays stored after use.
        /// </summary>
        public void OnItem(Item item)
        {
            Visible.Value = false;
            if (_onItemChosen != null)
            {
                _onItemChosen(item.Id);
            }
        }

        /// <summary>
        /// Replaces the previous callback and copies the items into the bound list before making
        /// the popup visible.
        /// </summary>
        public void Show(List<Item> items, OnItemDelegate onItem)
        {
            _onItemChosen = onItem;
            Items.Clear();
            foreach (Item i in items)
            {
                Items.Add(i);
            }
            Visible.Value = true;
        }

        public void Show(List<Item> items, UiView position, OnItemDelegate onItem, VerticalAlignment alignment, Length verticalOffset)
        {
            // Offsets are measured from the top and left of this controller's View and converted
            // to units by dividing by UiUnit.Unit; any alignment other than the three cases leaves
            // Y unchanged.
            _popupView.PositionParameters.VerticalAlignment=alignment;
            switch (alignment)
            {
                case VerticalAlignment.Bottom:
                    // Bottom measures from the anchor's bottom, subtracts the popup's bottom
                    // margin and adds one unit.
                    double bottom = (position.ScreenBounds.Bottom - View.ScreenBounds.Top - _popupView.Margin.Bottom + verticalOffset.Compute(0));
                    _popupView.PositionParameters.Y = new Length((bottom / UiUnit.Unit) + 1, 0.0);
                    break;

                case VerticalAlignment.Top:
                    // Example: anchor top 300, View top 100, popup top margin 10 and a zero offset
                    // give 210 pixels; with a unit of 2 that is 105, and minus 1 gives a Y of 104.
                    double top = (position.ScreenBounds.Top - View.ScreenBounds.Top + _popupView.Margin.Top + verticalOffset.Compute(0));
                    _popupView.PositionParameters.Y = new Length((top / UiUnit.Unit) - 1, 0.0);
                    break;

                case VerticalAlignment.Center:
                    double center = (position.ScreenBounds.Center.Y - View.ScreenBounds.Top + verticalOffset.Compute(0));
                    _popupView.PositionParameters.Y = new Length(center / UiUnit.Unit, 0.0);
                    break;
            }
			// X starts one unit left of the anchor's horizontal centre, and Width is the anchor's
			// width plus two units.
			int l = position.ScreenBounds.Center.X;
			int s = View.ScreenBounds.Left;
			double left=l-s;
            _popupView.PositionParameters.X = new Length((left / UiUnit.Unit) - 1, 0.0);
            _popupView.PositionParameters.Width = new Length((position.ScreenBounds.Width / UiUnit.Unit) + 2, 0.0);

            Show(items, onItem);
        }

        bool IBackable.OnBack()
        {
            Visible.Value = false;
            return true;
        }
    }
}

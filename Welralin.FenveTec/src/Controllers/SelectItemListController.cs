/*
 * Pop-up list showing a title, an icon and items, placed vertically against a given view. It hands
 * the chosen item's Id to the callback given to Show, and a touch outside its bounds hides it.
 */
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Cs;
using Sitana.Framework.Content;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using System;
using System.Collections.Generic;
using System.Linq;
using Sitana.Framework.Ui.Views;

namespace Welralin.FenveTec.Controllers
{
    public class SelectItemListController : UiController
    {
        public class Item
        {
            public string Text;
            public object Id;
        }

        public delegate void OnItemDelegate(object id);

        public SharedValue<bool> Visible = new SharedValue<bool>();
        public ItemsList<Item> Items = new ItemsList<Item>();
        public SharedString Title = new SharedString();
        public SharedValue<Texture2D> Icon = new SharedValue<Texture2D>();

        private OnItemDelegate _onItemChosen;

        public SelectItemListController()
        {
            RegisterElementsInParent = false;
            // Listens to every screen touch so that a tap outside the popup closes it.
            TouchPad.Instance.TouchDown += Modal_TouchDown;
        }

        private void Modal_TouchDown(int id, Microsoft.Xna.Framework.Vector2 position)
        {
            if (View.Visible && !View.ScreenBounds.Contains(position))
                Visible.Value = false;
        }

        public void OnItem(Item item)
        {
            // Hides first, then passes the item's Id to the callback; with no callback, the item
            // only hides the popup.
            Visible.Value = false;
            _onItemChosen?.Invoke(item.Id);
        }

        public void Show(string title, string icon, List<Item> items, UiView placeholder,
            VerticalAlignment verticalAlignment, OnItemDelegate onItem)
        {
            Icon.Value = ContentLoader.Current.Load<Texture2D>(icon);
            Title.StringValue = title;

            // The anchor defaults to the placeholder's top, used for Top and any other alignment;
            // Center and Bottom take its middle or bottom edge. The anchor becomes an offset from
            // the parent's top: an anchor of 300 with a parent top of 100 gives a Y offset of 200.
            int placeholderCenter = placeholder.ScreenBounds.Top;

            switch(verticalAlignment)
            {
                case VerticalAlignment.Center:
                    placeholderCenter = placeholder.ScreenBounds.Center.Y;
                    break;

                case VerticalAlignment.Bottom:
                    placeholderCenter = placeholder.ScreenBounds.Bottom;
                    break;
            }

            int parentTop = Parent.View.ScreenBounds.Top;
            View.PositionParameters.Y = new Length(0, 0, placeholderCenter - parentTop);
            View.PositionParameters.VerticalAlignment = verticalAlignment;

            Show(items, onItem);
        }

        /// <summary>
        /// Copies the items into the bound list and shows the view. It then forces a view update
        /// and a parent layout so the new position applies at once; the parent view must be a
        /// UiContainer.
        /// </summary>
        private void Show(List<Item> items, OnItemDelegate onItem)
        {
            _onItemChosen = onItem;
            Items.Clear();
            foreach (var item in items)
                Items.Add(item);
            Visible.Value = true;
            View.ViewUpdate(0);
            (Parent.View as UiContainer).RecalcLayout();
        }
    }
}

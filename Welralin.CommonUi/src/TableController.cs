/*
 * Controls a list-based table view whose items, sort state and row contents come from
 * TableContent. It subscribes to LongNames changes in the constructor and unsubscribes in
 * ViewRemoved, so ViewRemoved must be called to release the handler. Update keeps TableEmpty in
 * step with the item count and asks the content to refresh its assets about once per second. Touch
 * and hold handlers forward the item under them to RequestToolbar.
 */
using Microsoft.Xna.Framework;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Views;
using Sitana.Framework;
using Sitana.Framework.Cs;
using System;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Interfaces;

namespace Welralin.CommonUi
{
    public class TableController : UiController
    {
		#region public properties

		public SharedValue<bool> SortAscending => _content.SortAscending;
        public SharedValue<TableSortColumn> SortColumn => _content.SortColumn;

        public Sitana.Framework.Ui.Binding.ItemsList<TableItem> Items => _content.Items;

		public readonly SharedValue<bool> TableEmpty = new SharedValue<bool>();

		#endregion

		#region private fields

		/// <summary>
		/// Seconds left until the next asset refresh. It starts at 0, so the first Update
		/// refreshes.
		/// </summary>
		private float _timeToUpdateAssets;
        private TableContent _content;

        #endregion

        public TableController(TableContent content)
        {
            _content = content;
            
            CommonSettings.Instance.LongNamesChanged += OptionsLongNamesChanged;
        }

        public void Focus(TableItem item)
        {
            Find<UiListBoxEx>("List").LockVisible(item);
        }
                
        public void ViewRemoved()
        {
            CommonSettings.Instance.LongNamesChanged -= OptionsLongNamesChanged;
        }

        internal void ShowItem(TableItem item)
        {
            var list = Find<UiListBoxEx>("List");           

            // The list is captured now, and Show runs 0.2 s later through the delayed action
            // invoker.
            Singleton<DelayedActionInvoker>.Instance.AddAction(0.2f, (float s) =>
            {
                list.Show(item);
            });
        }

        public bool OnToolbarTouch(Vector2 position)
        {
            Point point = position.ToPoint();
            var list = Find<UiListBoxEx>("List");

            if(!list.ScreenBounds.Contains(point))
            {
                return false;
            }

            // Null when no item lies under the point. RequestToolbar is still called, and the
            // return value reports whether an item was hit.
            var index = list.ItemFromPoint<TableItem>(point);

            _content.RequestToolbar(index);
            return index != null;
        }
        
        #region events

        void OptionsLongNamesChanged()
        {
            _content.UpdateLongNames();

            // Only container views are recalculated and laid out again.
            if (View is UiContainer)
            {
                UiContainer parent = (UiContainer)View;
                parent.RecalculateAll();
                parent.RecalcLayout();
            }
        }

        protected override void Update(float time)
        {
            base.Update(time);
            TableEmpty.Value = Items.Count == 0;
            _timeToUpdateAssets -= time;

            // Example: at 60 updates per second, time is about 0.0167, so the countdown from 1
            // reaches zero after about 60 updates. Resetting to 1 rather than adding 1 drops any
            // overshoot.
            if (_timeToUpdateAssets <= 0)
            {
                _timeToUpdateAssets = 1;

                _content.UpdateMyAssets(false);
            }
        }

        public void Sort(string column)
        {
            // Column names that do not match a TableSortColumn are ignored.
            if(Enum.TryParse<TableSortColumn>(column, out TableSortColumn tableOrderColumn))
            {
                _content.Sort(tableOrderColumn);
            }
        }

		public int GetItemPosition(TableItem data)
		{
			var list = Find<UiListBoxEx>("List");
			// Returns the vertical centre of the item's bounds within the list.
			return list.BoundsOf(data).Center.Y;
		}

		public void ShowWholeItem(TableItem item)
		{
			var list = Find<UiListBoxEx>("List");
			list.Show(item);
		}

		public void OnHoldBuySellButton(TableItem.ButtonsLabels btn)
		{
			this.OnHoldItem(btn.Item);
		}

		public void OnHoldItem(TableItem item)
		{
			_content.RequestToolbar(item);
		}

		public void OnClickItem(TableItem item)
		{
			// A click toggles the item's expanded state.
			item.Expanded.Value = !item.Expanded.Value;
		}

		#endregion
	}
}

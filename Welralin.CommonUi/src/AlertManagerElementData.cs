/*
 * Holds one alert row's display state as shared, bindable values and keeps its edit and delete
 * flags consistent while a remove or update is pending. A subclass supplies UpdateValues and
 * Compare. Added refreshes the values and notifies the processor only when the _adds count is
 * zero, and Removed lowers that count again. Expanding the row notifies the processor. Toggling
 * IsAboutToRemove or IsAboutToUpdate goes through DisableEditingDeleting, which saves Active and
 * IsRemoved and later restores them.
 */
using AlertsModule.DataObjects;
using System;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Bitmaps;
using Sitana.Framework.Ui.Core;
using Welralin.CommonUi.DataObjects;
using ElteVex.Provider;
using ElteVex;
using Welralin.CommonUi;
using ElteVex.Enums;

namespace Welralin.CommonUi
{
    public abstract class AlertManagerElementData
    {
        #region public properties

        public readonly SharedString Name = new SharedString();
        public readonly SharedString Symbol = new SharedString();
        public readonly SharedString ReceivedTime = new SharedString();
        public readonly SharedString Value = new SharedString();

        public readonly SharedValue<bool> IsAboutToRemove = new SharedValue<bool>();
        public readonly SharedValue<bool> CanDelete = new SharedValue<bool>(true);
        public readonly SharedValue<bool> IsAboutToUpdate = new SharedValue<bool>();

        public readonly SharedValue<CompareOperator> CompareOperatorBuy = new SharedValue<CompareOperator>();
        public readonly SharedValue<BuySellItemType> BuyType = new SharedValue<BuySellItemType>();
        public readonly SharedFieldValue BuyValue = new SharedFieldValue();

        public readonly SharedValue<CompareOperator> CompareOperatorSell = new SharedValue<CompareOperator>();

        public readonly SharedValue<BuySellItemType> SellType = new SharedValue<BuySellItemType>();
        public readonly SharedFieldValue SellValue = new SharedFieldValue();

        public readonly SharedValue<bool> Active = new SharedValue<bool>();
        public readonly SharedValue<bool> IsRemoved = new SharedValue<bool>();
        public readonly SharedValue<bool> IsSymbolOnStock = new SharedValue<bool>();
        public readonly SharedValue<bool> CanEdit = new SharedValue<bool>();
        public readonly SharedValue<bool> Expanded = new SharedValue<bool>();
        public readonly SharedValue<bool> IsClicked = new SharedValue<bool>();

        public readonly SharedValue<bool> Repeat = new SharedValue<bool>();
        public readonly SharedValue<bool> Once = new SharedValue<bool>();

        public readonly SharedValue<bool> IsRaise = new SharedValue<bool>();

        /// <summary>
        /// One-element array whose slot 0 holds the unread flag. SetUnread writes that slot, so
        /// anyone holding the array sees later changes.
        /// </summary>
        public bool[] Unreaded { get; private set; }

        public DateTime RecvTime { get; protected set; }
        public DateTime SourceTime { get; protected set; }


        /// <summary>
        /// Starts with the disabled colour. Static fields are initialised before instance fields,
        /// so _disabledTextColor is already set here. UpdateColor switches the colour once Active
        /// is known.
        /// </summary>
        public ColorWrapper EnabledTextColor = new ColorWrapper(_disabledTextColor.Value);

        #endregion

        #region protected fields

        private IAlertChangedProcessor _processor;
        /// <summary>
        /// Net count of Added calls minus Removed calls. Only a zero count at the time of Added
        /// triggers a refresh and a notification.
        /// </summary>
        private int _adds;

        /// <summary>
        /// Must be set by a subclass before UpdateSymbolName runs, which reads its long or short
        /// name.
        /// </summary>
        protected Symbol _symbol;

        #endregion

        #region private fields

        private static ColorWrapper _normalTextColor = Singleton<ColorsManager>.Instance[":Text"];
        private static ColorWrapper _disabledTextColor = Singleton<ColorsManager>.Instance[":Foreground30"];

        #endregion       

        #region private properties

        /// <summary>
        /// Snapshots taken when editing and deleting are disabled, and written back when they are
        /// enabled again.
        /// </summary>
        bool _previousActive;
        bool _previousRemoved;

        #endregion

        /// <summary>
        /// Starts unread and wires the expanded, remove and update flags to their handlers.
        /// </summary>
        protected AlertManagerElementData(IAlertChangedProcessor processor)
        {
            _processor = processor;

            Unreaded = new bool[] { true };

            Expanded.ValueChanged += OnExpanded;
            

            IsAboutToRemove.ValueChanged += OnIsAboutToEdit_Remove;
            IsAboutToUpdate.ValueChanged += OnIsAboutToUpdate;
        }

        #region public methods

        public void OnClick()
        {
            IsClicked.Value = true;
        }

        public void Removed()
        {
            _adds--;
        }

        public void Added()
        {
            // Example: the first Added sees 0, so it refreshes, notifies and raises the count to
            // 1. A second Added only raises it to 2. After two Removed calls, the next Added
            // refreshes again.
            if (_adds == 0)
            {
                UpdateValues();

                if (_processor != null)
                {
                    _processor.AlertChanged(this);
                }
            }

            _adds++;
        }


        public void SetUnread()
        {
            TimeSpan difference = DateTime.Now - SourceTime;

            // Example: a SourceTime 45 s in the past gives 45 > 30, so the alert counts as read;
            // one 10 s in the past stays unread. The difference is taken against DateTime.Now.
            if (difference.TotalSeconds > 30)
            {
                Unreaded[0] = false;
            }
            else
            {
                Unreaded[0] = true;
            }
        }

        #endregion

        public void UpdateColor()
        {
            EnabledTextColor.Value = Active.Value ? _normalTextColor.Value : _disabledTextColor.Value;
        }

        public void UpdateSymbolName()
        {
            // The global LongNames setting picks which name of _symbol is shown.
            Symbol.StringValue = SingletonSettings<CommonSettings>.Instance.LongNames ? _symbol.LongName : _symbol.ShortName;
        }

        public abstract void UpdateValues();
        public abstract int Compare(AlertManagerElementData dataToCompare);

        private void OnExpanded(bool newValue)
        {
            // Only expanding notifies the processor; collapsing does nothing here.
            if(newValue)
            {
                _processor.AlertExpanded(this);
            }
        }

        private void OnIsAboutToEdit_Remove(bool newValue)
        {
            DisableEditingDeleting(newValue);
        }

        private void OnIsAboutToUpdate(bool newValue)
        {
            DisableEditingDeleting(newValue);
        }

        /// <summary>
        /// Both the remove and the update handler end here, so true from either disables and false
        /// from either restores. On restore, CanEdit is recomputed from IsSymbolOnStock and the
        /// restored Active. For example, a previous Active of true with the symbol on stock gives
        /// CanEdit true.
        /// </summary>
        private void DisableEditingDeleting(bool disable)
        {
            if (disable)
            {
                // The current values are saved before they are cleared, so the else branch can put
                // them back.
                _previousRemoved = IsRemoved.Value;
                IsRemoved.Value = false;

                _previousActive = Active.Value;
                Active.Value = false;

                CanDelete.Value = false;
                CanEdit.Value = false;
            }
            else
            {
                IsRemoved.Value = _previousRemoved;
                Active.Value = _previousActive;

                CanDelete.Value = true;
                CanEdit.Value = IsSymbolOnStock.Value && Active.Value;
            }
        }

        #region sub classes

        /// <summary>
        /// Receives refresh notifications from Added and expansion notifications from OnExpanded.
        /// </summary>
        public interface IAlertChangedProcessor
        {
            void AlertChanged(AlertManagerElementData data);
            void AlertExpanded(AlertManagerElementData data);
        }

        #endregion
    }
}

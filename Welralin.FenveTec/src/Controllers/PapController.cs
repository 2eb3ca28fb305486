/*
 * Presents PAP items from a list handed in by its owner, together with filter summary texts, a
 * progress flag and an optional message, which its internal methods set. Filter and paging actions
 * are passed on to PapContent, partly through its static members and partly through the instance
 * given to the constructor. Attachments are offered through a SelectItemListController attached as
 * a child view, and the chosen attachment goes back to its PapItem.
 */
using Welralin.FenveTec.DataObject;
using Welralin.FenveTec.Panels;
using Welralin.CommonUi;
using Welralin.CommonUi.Controllers;
using Sitana.Framework.Cs;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welralin.FenveTec.Controllers
{
    public class PapController : IconHeaderController
    {
        public bool ShowHeaders { get; }
        /// <summary>
        /// The list is shared with the owner; this controller only reads its count.
        /// </summary>
        public ItemsList<PapItemBase> PapItems { get; }
        public readonly SharedValue<bool> ActiveFilter = new SharedValue<bool>(false);
        public readonly SharedValue<bool> HideDateFilter = new SharedValue<bool>(false);
        public readonly SharedString FilterDates = new SharedString();
        public readonly SharedString FilterPhrase = new SharedString();
        public readonly SharedString AdditionalMessage = new SharedString();
        public readonly SharedValue<bool> WaitingForPapItems = new SharedValue<bool>(false);
        private UiListBox _list;

        //Attachments
        private SelectItemListController _selectItemList;
        private PapContent _conent;

        public PapController(PapContent conent, bool showHeaders, ItemsList<PapItemBase> papItems)
        {
            Title = AppDictionary.Instance[":PapControllerTitle"];
            Icon = "Bos/Ui/Icon.Pap";
            _conent = conent;
            ShowHeaders = showHeaders;
            PapItems = papItems;
            // Sets the progress or message state from the current filter and item count as soon as
            // the list is handed over.
            CheckAndUpdateState();
            RegisterElementsInParent = false;
            // True whenever the static current filter holds any criteria.
            ActiveFilter.Value = !PapContent.CurrentFilter.IsEmpty();
        }

        public void OnFilter() => PapContent.OnFilter();

        public void OnClearFilter() => _conent.OnClearFilter();

        public void OnListAdded(UiListBox sender)
        {
            _list = sender;
        }

        public void OnAddedSelectItemList(UiView sender) => _selectItemList = sender.Controller as SelectItemListController;

        /// <summary>
        /// Builds one entry per attachment. Each Id pairs the item with the attachment's
        /// NorsavanId, so the shared selector callback can find both. The popup is centred on the
        /// pressed view, and OnAddedSelectItemList must have run before this is called.
        /// </summary>
        public void DownloadAttachment(UiView sender, PapItem item)
        {
            var placeholder = sender;
            List<SelectItemListController.Item> items = item.Attachments.Select(attachment =>
            new SelectItemListController.Item()
            {
                Id = new Tuple<PapItem, int>(item, attachment.NorsavanId),
                Text = attachment.AttachmentsName
            }).ToList();

            _selectItemList.Show(AppDictionary.Instance[":PapControllerAttachments"],
                "[BRAND]/Ui/Icon.Attachement", items, placeholder, VerticalAlignment.Center, OnChoseAttachment);
        }

        private void OnChoseAttachment(object id)
        {
            // Unpacks the pair built in DownloadAttachment.
            Tuple<PapItem, int> tuple = id as Tuple<PapItem, int>;
            tuple.Item1.OnChoseAttachment(tuple.Item2);
        }

        public void OnGetMoreFilter() => _conent.OnGetMoreFilter();

        public void OnShowItem(PapItem item)
        {
            if (_list != null && item != null)
                _list.Show(item);
        }

        internal void LockVisibleItem(PapItem item)
        {
            if (_list != null)
                _list.LockVisible(item, 0.5f);
        }

        /// <summary>
        /// A null filter clears both texts; the date row is hidden whenever the date text is blank.
        /// </summary>
        internal void UpdateFilterTexts(PapContent.Filter filter)
        {
            if (filter != null)
            {
                FilterPhrase.StringValue = filter.Phrase;
                FilterDates.StringValue = filter.DatesToString();
            }
            else
            {
                FilterDates.Clear();
                FilterPhrase.Clear();
            }
            HideDateFilter.Value = string.IsNullOrWhiteSpace(FilterDates.StringValue);
        }

        internal void SetAditionalMessage(string message)
        {
            // A blank or whitespace message clears the text rather than setting it.
            if (string.IsNullOrWhiteSpace(message))
            {
                AdditionalMessage.Clear();
                return;
            }
            AdditionalMessage.StringValue = message;
        }

        internal void ShowProgress(bool show) => WaitingForPapItems.Value = show;

        /// <summary>
        /// Without a filter, the spinner shows only while the list is empty. With a filter, the
        /// spinner is hidden, and an empty result shows the no-match message instead.
        /// </summary>
        internal void CheckAndUpdateState()
        {
            if(PapContent.CurrentFilter.IsEmpty())
            {
                ShowProgress(PapItems.Count == 0);
                return;
            }

            ShowProgress(false);

            if(PapItems.Count > 0)
                SetAditionalMessage(string.Empty);
            else
                SetAditionalMessage(AppDictionary.Instance[":PapNoFilteredItems"]);
        }
    }
}

/*
 * Keeps the table as an ordered list of TableItem rows, each tied to a symbol and to flags
 * recording why it is listed (Inserted, Owner). GenerateView subscribes the rows, starts a timer
 * whose callback re-sorts them and builds the TableController view, and Dettach undoes those
 * steps. Toolbar actions add, remove, pin, move and unpin rows, then re-sort and ask
 * PanelsContentManager to save the panel. Sort settings and rows are kept in XML, and a one-time
 * import reads an older binary list from isolated storage, resolving its symbols once the provider
 * reports Connected.
 */
using Sitana.Framework;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using System.Collections.Generic;
using System;
using Microsoft.Xna.Framework;
using ElteVex.Provider;
using ElteVex;
using System.IO;
using ElteVex.Enums;
using Sitana.Framework.Content;
using Sitana.Framework.Xml;
using Welralin.CommonUi.DataObjects;
using Sitana.Framework.Settings;
using Sitana.Framework.Serialization;
using Sitana.Framework.IO;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.Controllers.Alerts;
using static Welralin.CommonUi.Views.UiDispositionAndContent;
using Welralin.CommonUi.Controllers.Content;

namespace Welralin.CommonUi
{
    public class TableContent : PanelContent
    {
        /// <summary>
        /// Row the toolbar acts on; FillToolbar replaces it with the first visible row when it is
        /// null, no longer in Items, or outside the list's screen bounds.
        /// </summary>
        private TableItem _itemContext;

        public override bool HasToolbar { get { return true; } }

        /// <summary>
        /// Its callback re-sorts the rows; it runs only between Attach and Dettach.
        /// </summary>
        private readonly NomTimer _sortTimer = new NomTimer(1000);
        public readonly ItemsList<TableItem> Items = new ItemsList<TableItem>();
        public readonly SharedValue<bool> SortAscending = new SharedValue<bool>(true);
        public readonly SharedValue<TableSortColumn> SortColumn = new SharedValue<TableSortColumn>(TableSortColumn.Name);
        /// <summary>
        /// Entries read from the old binary list, kept until the provider connects and their
        /// symbols can be looked up.
        /// </summary>
        private readonly List<OldTableItem> _oldTableItems = new List<OldTableItem>();

        public TableContent()
        {
            Title = AppDictionary.Instance[":TableContentTitle"];
            Subtitle = null;
            View = null;

            _sortTimer.AutoRise = true;
            _sortTimer.Callback += _sortTimer_Callback;
        }

        public override bool CanAttachPanel(PanelType panelType)
        {
            // Accepted only by panel types that include the Table flag.
            return panelType.HasFlag(PanelType.Table);
        }

        /// <summary>
        /// Called from GenerateView before the view is built: it subscribes every row, applies the
        /// long-name setting, starts the sort timer and listens for theme changes, each of which
        /// Dettach reverses.
        /// </summary>
        private void Attach()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].Subscribe();
            }

            UpdateLongNames();

            _sortTimer.Start();

            SingletonSettings<Welralin.CommonUi.CommonSettings>.Instance.ThemeChanged += CommonSettings_ThemeChanged;
        }

        /// <summary>
        /// Rows recompute their transaction colors whenever the theme changes.
        /// </summary>
        private void CommonSettings_ThemeChanged()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].RefreshTransactionsColors();
            }
        }

        public override void Dettach()
        {
            base.Dettach();

            _sortTimer.Stop();

            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].Unsubscribe();
            }

            SingletonSettings<Welralin.CommonUi.CommonSettings>.Instance.ThemeChanged -= CommonSettings_ThemeChanged;
        }

        public override bool GenerateView(TabbedPanelController panelController)
        {
            base.GenerateView(panelController);

            // Attach runs only on the first view build; when a view already exists nothing is
            // subscribed again.
            if (View == null)
            {
                Attach();

                var tableView = ContentLoader.Current.Load<Sitana.Framework.Ui.DefinitionFiles.DefinitionFile>("[VERSION]/Views/Table");

                if (tableView != null)
                {
                    // The controller exists before CreateInstance so the definition is
                    // instantiated against it, and it is then set on the view.
                    TableController controller = new TableController(this);
                    View = tableView.CreateInstance(controller) as UiView;
                    View.Controller = controller;
                    return (View != null);
                }
            }

            return (View != null);
        }

        private void DeselectAll()
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].Selected.Value = false;
            }
        }

        /// <summary>
        /// Builds the toolbar for the context row and returns that row's position from the
        /// controller, or int.MaxValue when there is no row.
        /// </summary>
        public override int FillToolbar()
        {
            TableController controller = View.Controller as TableController;

            UiListBox list = controller.Find<UiListBox>("List");

            if (_itemContext == null || !Items.Contains(_itemContext))
            {
                _itemContext = list.FirstVisible<TableItem>();
            }

            if (_itemContext != null)
            {
                var bounds = list.BoundsOf(_itemContext);

                // If the context row lies outside the list's screen bounds, the first visible row
                // becomes the context and the whole method runs again with it.
                if (!(list.ScreenBounds.Intersects(bounds)))
                {
                    _itemContext = list.FirstVisible<TableItem>();
                    return FillToolbar();
                }

                // Clears every row's selection so that only the context row is marked for the
                // toolbar.
                DeselectAll();

                _itemContext.SelectForToolbar();
            }

            // LEFT
            var toolbar = ToolbarController.Current.Toolbar;
            var sectionName = toolbar.AddSection(AppDictionary.Instance[":TableContentToolbarSection"]);

            bool hasAsset = (_itemContext != null);
            // Pin position 0 means unpinned; any positive value is a pin, and higher pins sort
            // higher.
            bool canUnPin = (hasAsset && _itemContext.PinPosition != 0);
            bool canMove = false;

            if (hasAsset)
            {
                canMove = false;
                // Move is enabled only when another pinned row has a lower pin than the context
                // row, the same row OnMoveDown would swap with. For pins 2, 5 and 0 with context
                // 5, the pin-2 row enables it.
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i].PinPosition < _itemContext.PinPosition && Items[i].PinPosition > 0)
                    {
                        canMove = true;
                        break;
                    }
                }
            }

            sectionName.AddItem(AppDictionary.Instance[":TableContentToolbarAdd"], "Ui/Toolbar/Table/AssetAdd", true, OnAddNewAsset);
            // Remove is disabled for rows with the Owner flag, because OnDeleteAsset only clears
            // the Inserted flag and such a row would stay.
            sectionName.AddItem(AppDictionary.Instance[":TableContentToolbarRemove"], "Ui/Toolbar/Table/AssetDelete", hasAsset && !_itemContext.Posession.HasFlag(TableItem.PosessionType.Owner), OnDeleteAsset);
            sectionName.AddItem(AppDictionary.Instance[":TableContentToolbarPin"], "Ui/Toolbar/Table/AssetPin", hasAsset, OnMoveUpper);
            sectionName.AddItem(AppDictionary.Instance[":TableContentToolbarMove"], "Ui/Toolbar/Table/AssetMove", canMove, OnMoveDown);
            sectionName.AddItem(AppDictionary.Instance[":TableContentToolbarUnPin"], "Ui/Toolbar/Table/AssetUnpin", canUnPin, OnUnpin);

            // LEFT SECOND
            if (_itemContext != null)
            {
                sectionName = toolbar.AddSection(AppDictionary.Instance[":TableContentToolbarTools"]);
                sectionName.AddItem(AppDictionary.Instance[":TableContentToolbarDetails"], "Ui/Toolbar/Table/GotoDetails", true, () => OnShowDetails(-1));
                sectionName.AddItem(AppDictionary.Instance[":TableContentToolbarChart"], "Ui/Toolbar/Table/GotoChart", true, () => OnShowChart());
                // The alert button appears only when the app reports the cloud available, and it
                // is enabled only when the row allows alerts and the cloud service currently
                // reports available.
                if (Services.Get<AppBehavior>().CloudAvailable)
                {
                    sectionName.AddItem(AppDictionary.Instance[":TableContentToolbarAlert"],
                        "Ui/Toolbar/Alerts/Add",
                        _itemContext.CanAddAlert && Singleton<CloudService>.Instance.IsAvailable.Value,
                        () => OnAddAlert(_itemContext.Symbol));
                }
            }

            // BUY/SELL
            if (_itemContext != null)
            {
                Services.Get<AppBehavior>().AddBuySellInstrumentToolbar(_itemContext.Symbol, _itemContext.Properties, Side.Left);
            }

            FillTabToolbar();

            int prefferdLineOnScreen = int.MaxValue;

            if (_itemContext != null)
            {
                // Scrolls so the whole context row is visible before its on-screen position is
                // read.
                controller.ShowWholeItem(_itemContext);
                prefferdLineOnScreen = controller.GetItemPosition(_itemContext);
            }

            if (_itemContext != null)
            {
                toolbar.OnTouchHandler = OnToolbarTouch;
            }

            return prefferdLineOnScreen;
        }

        private bool OnToolbarTouch(Vector2 position)
        {
            return (View.Controller as TableController).OnToolbarTouch(position);
        }

        public void UpdateLongNames()
        {
            bool isLong = SingletonSettings<Welralin.CommonUi.CommonSettings>.Instance.LongNames;
            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].UpdateNameStrings(isLong);
            }
        }

        private void OnAddNewAsset()
        {
            // HasAsset goes to the chooser along with the callback so it can tell which symbols
            // are already listed; a chosen symbol is added with the Inserted flag and scrolled
            // into view.
            ChooseAssetController.Show(Side.Left, s => 
            { 
                AddSymbol(s, TableItem.PosessionType.Inserted, true);
            }, HasAsset);
        }

        private bool HasAsset(Symbol symbol)
        {
            return Items.Find((TableItem o) => o.Symbol.Equals(symbol)) != null;
        }

        private void OnDeleteAsset()
        {
            // When asset management is disabled only a message is shown; otherwise the Inserted
            // flag is removed, and the row goes away once it has no flag left. The panel is saved
            // in both cases.
            if (Services.Get<AppBehavior>().DisableAssetManagement)
            {
                MessageBox.Message(":demoModeRemoveAsset", ":demoModeCaption");
            }
            else
            {
                RemoveSymbol(_itemContext.Symbol, TableItem.PosessionType.Inserted);
            }
            Singleton<PanelsContentManager>.Instance.SerializePanel(this);
        }

        private void RemoveSymbol(Symbol symbol, TableItem.PosessionType posession)
        {
            // Acts on the first row with the symbol only; the row is unsubscribed before it is
            // removed, so its subscription is released along with it.
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Symbol.Equals(symbol))
                {
                    Items[i].RemovePosession(posession);
                    if (Items[i].Posession == TableItem.PosessionType.None)
                    {
                        Items[i].Unsubscribe();
                        Items.RemoveAt(i);
                    }
                    break;
                }
            }
        }

        private void OnAddAlert(Symbol symbol)
        {
            AlertEditController.Show(Side.None, symbol);
        }

        private void OnShowChart()
        {
            Symbol symbol = _itemContext.Symbol;

            // On the mobile main controller the chart opens as its own content; otherwise an
            // instrument content opens with index 3 preselected. Either way the content is
            // switched to or added in the default big panel.
            if (MainController.Current is MainViewMobileController)
            {
                ChartContent content = new ChartContent(symbol);

                if (content != null)
                {
                    Sitana.Framework.Cs.Singleton<PanelsManager>.Instance.SwitchOrAddContent(MainController.Current.DefaultBigPanel, content);
                }
            }
            else
            {
                InstrumentContent content = new InstrumentContent(symbol);
                content.DefaultSelectedIndex = 3;

                Sitana.Framework.Cs.Singleton<PanelsManager>.Instance.SwitchOrAddContent(MainController.Current.DefaultBigPanel, content);
            }
        }

        private void OnShowDetails(int index)
        {
            // The index becomes the content's DefaultSelectedIndex, and the toolbar passes -1. The
            // target is "SmallPanel" in both layouts, with a mobile-specific content type on the
            // mobile main controller.
            Symbol symbol = _itemContext.Symbol;

            if (MainController.Current is MainViewMobileController)
            {
                InstrumentContent content = new MobileDetailsTransactionsOffersContent(symbol);
                content.DefaultSelectedIndex = index;

                if (content != null)
                {
                    Sitana.Framework.Cs.Singleton<PanelsManager>.Instance.SwitchOrAddContent("SmallPanel", content);
                }

            }
            else
            {
                InstrumentContent content = new InstrumentContent(symbol);
                content.DefaultSelectedIndex = index;

                Sitana.Framework.Cs.Singleton<PanelsManager>.Instance.SwitchOrAddContent("SmallPanel", content);
            }
        }

        private void OnMoveUpper()
        {
            // Gives the context row a pin one above the highest current pin so it sorts to the
            // top. For pins 0, 2 and 5 it gets 6; if no row is pinned it gets 1.
            int max = 0;
            for (int i = 0; i < Items.Count; i++)
            {
                max = Math.Max(max, Items[i].PinPosition + 1);
            }
            _itemContext.PinPosition = max;
            Sort();
            Singleton<PanelsContentManager>.Instance.SerializePanel(this);
        }

        private void OnMoveDown()
        {
            // Swaps pins with the pinned row whose pin is the closest below the context row's. For
            // pins 3, 5 and 8 with context 5, the context row takes 3 and the other row takes 5,
            // so the context row drops one place. With no lower pinned row, only a re-sort
            // happens.
            TableItem item = _itemContext;
            int myPosition = item.PinPosition;

            int difference = int.MaxValue;
            int index = -1;

            for (int i = 0; i < Items.Count; i++)
            {
                var node = Items[i];
                // Unpinned rows and rows pinned at or above the context row are not candidates.
                if (node.PinPosition == 0) continue;
                if (node.PinPosition >= item.PinPosition) continue;

                int diff = item.PinPosition - node.PinPosition;

                if (diff < difference)
                {
                    index = i;
                    difference = diff;
                }
            }

            if (index >= 0)
            {
                TableItem lower = Items[index];
                item.PinPosition = lower.PinPosition;
                lower.PinPosition = myPosition;
            }

            Sort();
            Singleton<PanelsContentManager>.Instance.SerializePanel(this);
        }

        private void OnUnpin()
        {
            // Pin 0 returns the row to the unpinned part of the list, which is ordered by the sort
            // column.
            _itemContext.PinPosition = 0;
            Sort();
            Singleton<PanelsContentManager>.Instance.SerializePanel(this);
        }

        private TableItem AddSymbol(Symbol symbol, TableItem.PosessionType posession, bool show = false)
        {
            // An existing row for the symbol only gains the flag and is returned without
            // re-sorting. A new row is created, subscribed, flagged, added, attached to this
            // content and then sorted into place.
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Symbol.Equals(symbol))
                {
                    Items[i].AddPosession(posession);
                    if (show)
                    {
                        ShowItem(Items[i]);
                    }
                    return Items[i];
                }
            }

            TableItem node = TableItem.Create(symbol);
            node.Subscribe();
            node.AddPosession(posession);
            Items.Add(node);
            node.Attach(this);

            if (show)
            {
                ShowItem(node);
            }
            Sort();

            return node;
        }

        private void ShowItem(TableItem item)
        {
            if (View != null)
            {
                (View.Controller as TableController).ShowItem(item);
            }
        }

        public void RequestToolbar(TableItem item)
        {
            // Stores the row that FillToolbar uses for as long as it stays in Items; nothing
            // happens before a panel controller is set.
            if (_panelController != null)
            {
                _itemContext = item;
                _panelController.OnClickedMore();
            }
        }

        public void Sort(TableSortColumn column)
        {
            // Choosing the current column flips the direction; a new column starts ascending for
            // Name and descending for any other column.
            if (SortColumn.Value == column)
            {
                SortAscending.Value = !SortAscending.Value;
            }
            else
            {
                SortColumn.Value = column;

                if (column == TableSortColumn.Name)
                {
                    SortAscending.Value = true;
                }
                else
                {
                    SortAscending.Value = false;
                }
            }

            Sort();
        }

        public void UpdateMyAssets(bool force)
        {
            List<Symbol> list = new List<Symbol>();

            // Runs only when GetMyInstruments reports true or force is set. Every returned symbol
            // gains the Owner flag, and then rows whose symbol was not returned lose that flag and
            // are removed if no flag remains.
            if (Services.Get<AppBehavior>().GetMyInstruments(true, list) || force)
            {
                foreach (var item in list)
                {
                    AddSymbol(item, TableItem.PosessionType.Owner);
                }

                // The index advances only when no row was removed, so the row that shifts into
                // slot i is checked next.
                for (int i = 0; i < Items.Count;)
                {
                    var node = Items[i];
                    if (node.Posession.HasFlag(TableItem.PosessionType.Owner))
                    {
                        if (!list.Contains(node.Symbol))
                        {
                            node.RemovePosession(TableItem.PosessionType.Owner);
                            if (node.Posession == TableItem.PosessionType.None)
                            {
                                Items[i].Unsubscribe();
                                Items.RemoveAt(i);
                                continue;
                            }
                        }
                    }

                    i++;
                }

                Sort();
            }
        }

        internal void OnExpandedItem(TableItem item, bool expanded)
        {
            // Only expanding a row moves focus to it; collapsing does nothing here.
            if (expanded)
            {
                (View.Controller as TableController).Focus(item);
            }
        }

        internal void ProcessSeparators()
        {
            // Every row but the last shows a separator, and it is big when that row or the next is
            // expanded. For rows A (expanded), B and C, A gets a big separator, B a normal one and
            // C none.
            for (int i = 0; i < Items.Count; i++)
            {
                var prev = Items[i];
                if (i == Items.Count - 1)
                {
                    prev.ShowSeparator.Value = false;
                }
                else
                {
                    prev.ShowSeparator.Value = true;
                    var next = Items[i + 1];
                    prev.BigSeparator.Value = prev.Expanded.Value || next.Expanded.Value;
                }
            }
        }

        /// <summary>
        /// One entry from the old binary list before its symbol has been resolved.
        /// </summary>
        struct OldTableItem
        {
            public string ShortName;
            public Market Market;
            public int PinPosition;
            public bool Expanded;
            public int SlidePosition;
        }

        private int CompareNames(bool longNames, TableItem d1, TableItem d2)
        {
            string GetName(bool longName, TableItem item)
            {
                // Long names apply only to the Welralin provider; other symbols always compare by
                // short name.
                if (item.Symbol.ProviderCode == AvailableProviders.ProviderCode.Welralin)
                {
                    if (!longName)
                    {
                        return item.Symbol.ShortName;
                    }
                    return item.Symbol.LongName;
                }
                return item.Symbol.ShortName;
            }

            // Uses string.CompareTo, so name order depends on the current culture.
            return GetName(longNames, d1).CompareTo(GetName(longNames, d2));
        }

        private void Sort()
        {
            // Both comparers put pinned rows above unpinned ones in either direction, with higher
            // pins first. Ties fall back to the column value and then the name. Rows are sorted in
            // place, and separators are recomputed from the new order.
            bool ascending = SortAscending.Value;
            bool longNames = SingletonSettings<Welralin.CommonUi.CommonSettings>.Instance.LongNames;

            TableSortColumn column = SortColumn.Value;

            if (column == TableSortColumn.Name)
            {
                Items.Sort((TableItem v1, TableItem v2) =>
                {
                    // Swapping the operands reverses the order for descending sorts, and the pin
                    // result below cancels that swap out.
                    TableItem r1 = ascending ? v1 : v2;
                    TableItem r2 = ascending ? v2 : v1;

                    int pinDifference = Math.Sign(r1.PinPosition - r2.PinPosition);
                    if (pinDifference != 0)
                    {
                        // Ascending with pins 5 and 2: sign(5 - 2) is 1, and times -1 gives -1, so
                        // the pin-5 row comes first. Descending swaps the operands and drops the
                        // negation, which gives the same order.
                        return pinDifference * (ascending ? -1 : 1);
                    }

                    return CompareNames(longNames, r1, r2);
                });
            }
            else
            {
                Items.Sort((TableItem v1, TableItem v2) =>
                {
                    TableItem r1 = ascending ? v1 : v2;
                    TableItem r2 = ascending ? v2 : v1;

                    int pinDifference = Math.Sign(r1.PinPosition - r2.PinPosition);
                    if (pinDifference != 0)
                    {
                        return pinDifference * (ascending ? -1 : 1);
                    }

                    var sort1 = r1.SortValue(column);
                    var sort2 = r2.SortValue(column);

                    if (!sort1.HasValue && !sort2.HasValue)
                    {
                        return CompareNames(longNames, r1, r2);
                    }

                    // Rows with no value for the column go last in both directions. Ascending
                    // returns +1 when the first row lacks a value; descending, with the operands
                    // swapped, returns -1 when the second row lacks one.
                    if (!sort1.HasValue)
                    {
                        if (ascending)
                        {
                            return +1;
                        }
                        return -1;
                    }

                    if (!sort2.HasValue)
                    {
                        if (ascending)
                        {
                            return -1;
                        }
                        return +1;
                    }

                    if (sort1.Value != sort2.Value)
                    {
                        return Math.Sign(sort1.Value - sort2.Value);
                    }

                    return CompareNames(longNames, r1, r2);
                });
            }

            ProcessSeparators();
        }

        protected override void Serialize(XNode node)
        {
            // Writes the sort settings and row count at the top level and each row under an
            // "Items" child keyed TableItem_0, TableItem_1 and so on, which Deserialize reads back
            // using the same count.
            base.Serialize(node);

            XSerializer serializer = new XSerializer(node);
            serializer.Serialize("SortColumn", (int)SortColumn.Value);
            serializer.Serialize("SortAscending", SortAscending.Value);
            serializer.Serialize("ItemsCount", Items.Count);

            XNode nodeItems = new XNode(node, "Items");
            node.Nodes.Add(nodeItems);

            XSerializer serializerItems = new XSerializer(nodeItems);

            for (int i = 0; i < Items.Count; i++)
            {
                serializerItems.Serialize($"TableItem_{i}", Items[i]);
            }
        }

        protected override void Deserialize(XNode node)
        {
            base.Deserialize(node);

            XSerializer serializer = new XSerializer(node);
            // A missing value falls back to 0 cast to TableSortColumn, and to ascending.
            SortColumn.Value = (TableSortColumn)serializer.Deserialize("SortColumn", 0);
            SortAscending.Value = serializer.Deserialize("SortAscending", true);

            // When the old binary list can be read, the XML rows are not loaded; the old entries
            // are added later, once the provider connects.
            if (!DeserializeOldVersion())
            {
                int itemsCount = serializer.Deserialize("ItemsCount", 0);
                XSerializer serializerItems = new XSerializer(node.Nodes.Find(n => n.Tag == "Items"));

                for (int i = 0; i < itemsCount; i++)
                {
                    var item = serializerItems.Deserialize<TableItem>($"TableItem_{i}");

                    // Rows that fail to deserialize are skipped; the rest are subscribed and
                    // attached the same way AddSymbol does it.
                    if (item != null)
                    {
                        item.Subscribe();
                        Items.Add(item);
                        item.Attach(this);
                    }
                }
            }

            Sort();
        }

        /// <summary>
        /// Reads the older binary list from isolated storage. The stream must start with the
        /// integer 4, or nothing is imported. Any exception while opening or reading makes the
        /// method return false.
        /// </summary>
        private bool DeserializeOldVersion()
        {
            StorageManager storage = new IsolatedStorageManager();

            try
            {
                using (Stream stream = storage.OpenFile("MainListState", OpenFileMode.ReadOnly))
                {
                    BinaryReader reader = new BinaryReader(stream);

                    if (reader.ReadInt32() != 4)
                    {
                        return false;
                    }

                    int size = reader.ReadInt32();

                    // Each record holds a short name, an unused string, a market string, the
                    // expanded flag, slide position, pin order and flags; only records with bit 0
                    // of the flags set are kept.
                    for (int i = 0; i < size; i++)
                    {
                        string shortName = reader.ReadString();
                        reader.ReadString();
                        Market market = new Market(reader.ReadString());

                        bool expanded = reader.ReadBoolean();
                        int slidePosition = reader.ReadInt32();
                        int pinOrder = reader.ReadInt32();
                        int flags = reader.ReadInt32();

                        if ((flags & 1) != 0)
                        {
                            _oldTableItems.Add(new OldTableItem
                            {
                                ShortName = shortName,
                                Market = market,
                                Expanded = expanded,
                                PinPosition = pinOrder,
                                SlidePosition = slidePosition,
                            });
                        }
                    }

                    // No rows are added here; resolving them waits until the provider reports
                    // Connected.
                    Services.Get<NomServiceProvider>().RsqlStatusEventHandler += TableContent_RsqlStatusEventHandler;

                    Selected = true;
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        private void TableContent_RsqlStatusEventHandler(object sender, ElteVex.EventArguments.ProviderStatusEventArgs args)
        {
            // The handler removes itself on the first Connected status, so the import runs only
            // once.
            if (args.Status == MainServerStatus.Connected)
            {
                NomServiceProvider nomServiceProvider = Services.Get<NomServiceProvider>();
                nomServiceProvider.RsqlStatusEventHandler -= TableContent_RsqlStatusEventHandler;

                // Lookup and row changes are queued through UiTask.BeginInvoke instead of running
                // inside the status event.
                UiTask.BeginInvoke(() =>
                {
                    List<Symbol> symbols = new List<Symbol>();

                    foreach (var item in _oldTableItems)
                    {
                        symbols.Clear();
                        // The prefix search can return several symbols, so a match needs the same
                        // market and an exact short name; entries with no match are dropped.
                        nomServiceProvider.FindSymbols_BeginWith(item.ShortName, true, symbols);

                        var symbol = symbols.Find((Symbol s) => s.Market.Equals(item.Market) && s.ShortName == item.ShortName);

                        if (symbol != null)
                        {
                            TableItem x = AddSymbol(symbol, TableItem.PosessionType.Inserted);
                            x.Expanded.Value = item.Expanded;
                            x.PinPosition = item.PinPosition;
                            x.SlidePosition = OldSlidePositionToNew(item.SlidePosition);
                        }
                    }

                    // The imported list is saved to XML and the old file is removed, so it is read only once.
                    Singleton<PanelsContentManager>.Instance.SerializePanel(this);
                    new IsolatedStorageManager().DeleteFile("MainListState");
                });
            }
        }

        private int OldSlidePositionToNew(int position)
        {
            // Maps old slide positions to new ones: 1 becomes 2, 2 becomes 3, 3 becomes 1, and any
            // other value passes through unchanged.
            switch (position)
            {
                case 1:
                    return 2;

                case 2:
                    return 3;

                case 3:
                    return 1;

                default:
                    return position;
            }
        }

        void _sortTimer_Callback(object sender, EventArgs e)
        {
            // Re-sorts on each timer callback while the content is attached.
            Sort();
        }
    }
}

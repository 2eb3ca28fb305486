/*
 * Runs one tabbed panel. Tab wraps a PanelContent with bindable title, selection and lock values.
 * TabsContainer keeps the Tabs list and the content slider in the same order. When its view
 * attaches, the controller registers with its screen and PanelsManager. A deferred UI task then
 * reads the PanelType from the view tag, finds the slider and tab list, and loads this panel's
 * contents from PanelsContentManager. An EmptyContent tab is created first and, because new tabs
 * are inserted before the last one, it stays at the end and acts as the add-tab entry. Selecting,
 * adding, moving and switching tabs write positions back through PanelsContentManager.
 */
using System;
using System.Collections.Generic;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using Welralin.CommonUi.Controllers.Content;
using Welralin.CommonUi.Models;

namespace Welralin.CommonUi
{
    public class TabbedPanelController : UiController
    {
        public class Tab
        {
            /// <summary>
            /// Title is the tab's own shorter copy of the content title, produced by
            /// AssetNameEllipsis. Subtitle shares the content's own instance when there is one.
            /// </summary>
            public readonly SharedString Title;
            public readonly SharedString Subtitle;
            public readonly SharedValue<bool> Selected;
            public readonly SharedValue<bool> Visible = new SharedValue<bool>(true);
            public readonly SharedValue<bool> Enabled = new SharedValue<bool>(true);
            public readonly SharedValue<bool> Locked;

            public readonly PanelContent Content;

            public Tab(PanelContent content)
            {
                Content = content;
                Title = new SharedString(NomStringsHelper.AssetNameEllipsis(content.Title.StringValue));

                if (content.Subtitle != null)
                    Subtitle = content.Subtitle; 
                else
                    Subtitle = new SharedString();

                Selected = new SharedValue<bool>(content.Selected);
                Locked = new SharedValue<bool>(content.Locked);

                // A lock change is written into the content and persisted right away for all
                // panels; a selection change is only written into the content and is persisted
                // later by the controller's Select.
                Locked.ValueChanged += (bool v) =>
                {
                    Content.Locked = v;
                    PanelsContentManager.Instance.SerializePanelsPosition();
                };

                Selected.ValueChanged += (bool v) =>
                {
                    Content.Selected = v;
                };

                // Keeps the shortened tab title in step whenever the content title changes.
                content.Title.ValueChanged += () =>
                {
                    Title.StringValue = NomStringsHelper.AssetNameEllipsis(content.Title.StringValue);
                };
            }
        }

        public class TabsContainer
        {
            public readonly ItemsList<Tab> Tabs = new ItemsList<Tab>();

            public UiContentSlider ContentSlider { get; set; }
            public UiListBox TabsListBox { get; set; }

            /// <summary>
            /// Relies on the slider's SelectedIndex matching an index in Tabs, so ContentSlider
            /// must be set before any tab exists.
            /// </summary>
            public Tab Selected
            {
                get
                {
                    if (Tabs.Count > 0)
                        return Tabs[ContentSlider.SelectedIndex];
                    else
                        return null;
                }
            }

            public bool Empty
            {
                get
                {
                    return Tabs.Count == 0;
                }
            }

            /// <summary>
            /// Removes the view from the slider and then the tab, after capturing the selected tab.
            /// If the removed tab was selected and more than one tab remains, Tabs[min(n, Count-2)]
            /// is chosen, which never lands on the last tab. For example, in A,B,C,Empty, removing
            /// selected B at n=1 leaves A,C,Empty and selects index min(1,1)=1, which is C. With
            /// trash false the content is detached but not trashed.
            /// </summary>
            public void Remove(PanelContent content, bool trash)
            {
                ContentSlider.Remove(content.View);

                Tab selected = Selected;

                for (int n = 0; n < Tabs.Count; ++n)
                {
                    if (Tabs[n].Content == content)
                    {
                        Tabs.RemoveAt(n);
                        content.Dettach();

                        if (trash)
                            content.Trashed();

                        if (selected.Content == content)
                        {
                            if (Tabs.Count > 1)
                                Select(Tabs[Math.Min(n, Tabs.Count - 2)]);
                            else
                                Select(Tabs[0]);
                        }
                        else
                            Select(selected);

                        break;
                    }
                }

            }

            /// <summary>
            /// Replaces a tab in place: the old content is detached and trashed, and the new tab
            /// and view go in at the same index in both Tabs and the slider before it is selected.
            /// </summary>
            public void Switch(PanelContent content, Tab where)
            {
                int index = Tabs.IndexOf(where);
                
                ContentSlider.Remove(where.Content.View);

                Tabs.RemoveAt(index);
                where.Content.Dettach();
                where.Content.Trashed();

                Tab tab = new Tab(content);
                Tabs.Insert(index, tab);

                ContentSlider.Insert(index, content.View);
                Select(tab);
            }

            /// <summary>
            /// Removing first and then looking up the index in the shortened list places the tab
            /// directly before beforeTab. For example, in A,B,C,E, moving C before A gives A,B,E,
            /// then index 0, then C,A,B,E.
            /// </summary>
            public void MovePanelBefore(PanelContent content, PanelContent beforeThis)
            {
                Tab beforeTab = Tabs.Find((Tab t) => t.Content == beforeThis);
                Tab tab = Tabs.Find((Tab t) => t.Content == content);

                if (beforeTab == tab)
                    return;

                Tabs.Remove(tab);

                int beforeIndex = Tabs.IndexOf(beforeTab);
                Tabs.Insert(beforeIndex, tab);

                ContentSlider.RemoveAndInsertAt(content.View, beforeIndex);
                tab.Content.UpdateTabPosition();
                Select(tab);
            }

            /// <summary>
            /// By default the new tab goes in at Count-1, which is in front of the last tab; for
            /// example, A,E becomes A,X,E. A given before tab that is found sets the index to its
            /// position, and content already present is only selected.
            /// </summary>
            public void Add(PanelContent content, bool select, Tab before)
            {
                int index = Tabs.Count - 1;

                for (int n = 0; n < Tabs.Count; ++n)
                {
                    if (Tabs[n].Content == content)
                    {
                        if (select)
                            Select(Tabs[n]);

                        return;
                    }

                    if (Tabs[n] == before)
                        index = n;
                }

                Tab tab = new Tab(content);
                Tabs.Insert(index, tab);
                ContentSlider.Insert(index, content.View);
                tab.Content.UpdateTabPosition();

                if (select)
                    Select(tab);
            }

            /// <summary>
            /// Appends the placeholder at the end; if its view cannot be generated, an exception is
            /// thrown and no tab is added.
            /// </summary>
            public void AddEmptyTab(TabbedPanelController controller, bool select)
            {
                EmptyContent content = new EmptyContent();
                
                if (content.GenerateView(controller))
                {
                    Tab tab = new Tab(content);
                    Tabs.Add(tab);
                    ContentSlider.Add(content.View);

                    if (select)
                        Select(tab);
                }
                else
                    throw new Exception("Błąd przy tworzeniu widoku pustej zakładki.");
            }

            /// <summary>
            /// Marks only the given tab as selected and visible, and takes every other tab's
            /// content out of landscape. The list box is asked to show the tab after a 0.05 s
            /// delay, using a margin of 10 UI units.
            /// </summary>
            public void Select(Tab select)
            {
                for (int n = 0; n < Tabs.Count; n++)
                {
                    Tab tab = Tabs[n];
                    tab.Selected.Value = (tab == select);
                    tab.Content.Visible = (tab == select);

                    if (!tab.Selected.Value)
                        tab.Content.GoLandscape(false);
                }

                if (select != null)
                {
                    ContentSlider.SelectedChild = select.Content.View;

                    DelayedActionInvoker.Instance.AddAction(0.05f, (float s) =>
                        {
                            TabsListBox.Show(select, (int)(UiUnit.Unit * 10));
                        });
                }

                // The last tab is shown only when there is more than one tab, so the add-tab entry
                // is hidden when it is alone.
                Tabs[Tabs.Count - 1].Visible.Value = (Tabs.Count > 1);
            }
        }

        /// <summary>
        /// Looks up the "Tabs" list lazily and tries again on each access while it is still not
        /// found.
        /// </summary>
        private UiListBox _tabsList;
        private UiListBox TabsList
        {
            get
            {
                if (_tabsList == null)
                    _tabsList = Find<UiListBox>("Tabs");

                return _tabsList;
            }
        }

        private UiContentSlider _contentSlider;

        private TabsContainer _tabs = new TabbedPanelController.TabsContainer();
        public ItemsList<Tab> Tabs { get { return _tabs.Tabs; } }

        /// <summary>
        /// Becomes true once the tab list is scrolled horizontally past 0.1.
        /// </summary>
        public SharedValue<bool> TabsOffset = new SharedValue<bool>();
        public SharedValue<bool> MoreVisible = new SharedValue<bool>(true);

        public PanelType PanelType { get; private set; }
        public ScreenController ScreenController { get { return FindParent<ScreenController>(); } }

        /// <summary>
        /// Holds the last orientation setting reported, so the platform is notified only when it
        /// changes.
        /// </summary>
        private bool _currentContentGoLandscape = false;
        public bool CanEnterLandscape
        {
            get
            {
                return _tabs.Selected == null ? false : _tabs.Selected.Content.CanEnterLandscape;
            }
        }

        public string Id { get { return View.Id; } }

        public TabbedPanelController() : base()
        {
            RegisterElementsInParent = false;
        }

        public void GoLandscape(bool landscape)
        {
            _tabs.Selected.Content.GoLandscape(landscape);
        }

        /// <summary>
        /// Does nothing unless the content accepts this PanelType. Content already present is only
        /// selected, and nothing is persisted. New content gets a tab only when its view is
        /// generated, but the screen switch and the position write happen either way.
        /// </summary>
        public void AddContent(PanelContent content, bool select = true, TabbedPanelController.Tab before = null)
        {
            if (content.CanAttachPanel(PanelType))
            {
                for (int n = 0; n < _tabs.Tabs.Count; ++n)
                    if (_tabs.Tabs[n].Content == content)
                    {
                        if (select)
                        {
                            _tabs.Select(_tabs.Tabs[n]);
                            MainController.Current.SelectScreenWithPanel(this);
                        }

                        return;
                    }

                if (content.GenerateView(this))
                {
                    _tabs.Add(content, select, before);
                }

                if (select)
                    MainController.Current.SelectScreenWithPanel(this);

                PanelsContentManager.Instance.SerializePanelsPosition();
            }
        }

        /// <summary>
        /// Content already present is selected. Otherwise it replaces selectedTab, or the current
        /// tab when none is given, unless ProcessSwitch returns true for that tab's content. Only
        /// the new content's position is written.
        /// </summary>
        public void SwitchContent(PanelContent content, TabbedPanelController.Tab selectedTab = null)
        {
            if (content.CanAttachPanel(PanelType))
            {
                for (int n = 0; n < _tabs.Tabs.Count; ++n)
                    if (_tabs.Tabs[n].Content == content)
                    {
                        _tabs.Select(_tabs.Tabs[n]);
                        MainController.Current.SelectScreenWithPanel(this);

                        return;
                    }

                if (selectedTab == null)
                    selectedTab = _tabs.Selected;

                if (!content.ProcessSwitch(selectedTab.Content))
                    if (content.GenerateView(this))
                    {
                        _tabs.Switch(content, selectedTab);
                    }

                PanelsContentManager.Instance.SerializePanelPosition(content);
                MainController.Current.SelectScreenWithPanel(this);
            }
        }

        /// <summary>
        /// Reuses the selected tab when its content has the same runtime type and is unlocked.
        /// Otherwise it takes the unlocked tab of that type nearest to the selected index, and on a
        /// tie the lower index wins because the comparison is strict. For example, with the
        /// selected tab at 3 and candidates at 1 and 5, index 1 wins. A selected tab must exist,
        /// and if no candidate is found a new tab is added.
        /// </summary>
        public void SwitchOrAddContent(PanelContent content)
        {
			TabbedPanelController.Tab selected = _tabs.Selected;
			int selectedIndex = _tabs.Tabs.IndexOf(selected);

            if (selected.Content.GetType() != content.GetType() || selected.Locked.Value)
            {
                selected = null;
                int minIndexDiff = int.MaxValue;
     
                for(int n = 0; n < _tabs.Tabs.Count; ++n)
                    if (_tabs.Tabs[n].Content.GetType() == content.GetType() && !_tabs.Tabs[n].Locked.Value)
                    {
                        int diff = Math.Abs(selectedIndex - n);

                        if (diff < minIndexDiff)
                        {
                            selected = _tabs.Tabs[n];
                            minIndexDiff = diff;
                        }
                    }
            }

            if (selected == null)
                AddContent(content, true);
            else
                SwitchContent(content, selected);
        }

        /// <summary>
        /// The removed content is trashed. If no tab is left, a new EmptyContent is added so the
        /// panel always shows a tab.
        /// </summary>
        public void RemoveContent(PanelContent content)
        {
            _tabs.Remove(content, true);

            if (_tabs.Empty)
                AddContent(new EmptyContent(), true);
        }

		public void OnClickedMore()
		{
            // Clears the toolbar and its touch handler before the content fills it; the value
            // FillToolbar returns is passed to Show together with the panel's screen bounds.
            TabbedPanelController.Tab tab = _tabs.Selected;
            if (tab != null)
            {
                ToolbarController.Current.Toolbar.Clear();
                ToolbarController.Current.Toolbar.OnTouchHandler = null;
                int par = tab.Content.FillToolbar();
                ToolbarController.Current.Show(View.ScreenBounds, par);
            }
		}

        public void OpenTabMenu(UiButton sender, Tab tab)
        {
            // The placeholder tab acts as an add button and selects itself instead of opening the
            // menu.
            if (tab.Content is EmptyContent)
            {
                AddTab();
                return;
            }

            TabMenuController.Current.Show(tab, sender);
        }

        public bool CanLockTab { get { return true; } }

        /// <summary>
        /// Unlike TabsContainer.Select, this also updates the screen orientation setting and
        /// persists all panel positions.
        /// </summary>
        public void Select(Tab tab)
        {
            _tabs.Select(tab);
            UpdateScreenOrientationSettings();

            PanelsContentManager.Instance.SerializePanelsPosition();
        }

        /// <summary>
        /// Runs every frame once the tab list is found and needs a selected tab. It shows the
        /// toolbar button only when the content has a toolbar, hides the last tab while it is
        /// alone, and disables it while it is selected.
        /// </summary>
        protected override void Update(float time)
        {
            base.Update(time);

            if (TabsList != null)
            {
                TabsOffset.Value = (TabsList.ScrollingService.ScrollPositionX > 0.1f);
                MoreVisible.Value = _tabs.Selected.Content.HasToolbar;
                _tabs.Tabs.Last().Visible.Value = _tabs.Tabs.Count > 1;
                _tabs.Tabs.Last().Enabled.Value = !(_tabs.Selected == _tabs.Tabs.Last());
            }
        }

        /// <summary>
        /// Registers with the parent ScreenController at once. The setup that needs View.Tag and
        /// the child views is deferred to the UI task, and View.Tag must name a PanelType member or
        /// Enum.Parse throws.
        /// </summary>
        protected override void OnViewAttached()
        {
            base.OnViewAttached();
            (Parent as ScreenController).RegisterPanel(this);

            UiTask.BeginInvoke(() =>
            {
                PanelType = (PanelType)Enum.Parse(typeof(PanelType), View.Tag.StringValue);
                _contentSlider = Find<UiContentSlider>("Container");

                _tabs.ContentSlider = _contentSlider;
                _tabs.TabsListBox = TabsList;

                FillWithContent();
            });

            PanelsManager.Instance.Register(this);
        }

        /// <summary>
        /// Adds the placeholder first so each AddContent call inserts before it, then adds contents
        /// in ascending TabPosition. The last content flagged Selected wins. If none is flagged,
        /// the first tab is selected without persisting; otherwise Select persists and updates
        /// orientation.
        /// </summary>
        private void FillWithContent()
        {
            List<PanelContent> contents = PanelsContentManager.Instance.GetContentForPanel(Id);

            _tabs.AddEmptyTab(this, false);

            contents.Sort((PanelContent v1, PanelContent v2) => v1.TabPosition - v2.TabPosition);
            PanelContent selected = null;

            foreach (PanelContent content in contents)
            {
                AddContent(content, false);

                if (content.Selected)
                    selected = content;
            }

            if (selected == null || selected == _tabs.Tabs.Last().Content)
                _tabs.Select(_tabs.Tabs[0]);
            else
                Select(_tabs.Tabs.Find((Tab t) => t.Content == selected));
        }

        /// <summary>
        /// Selects the last tab, which is the add-tab placeholder, without persisting positions.
        /// </summary>
        public void AddTab()
        {
            _tabs.Select(_tabs.Tabs[_tabs.Tabs.Count - 1]);
        }

        /// <summary>
        /// Takes the cut content and clears it so it is pasted only once. Within the same
        /// controller the tab is moved. From another controller it is removed there without being
        /// trashed and added here before the where tab, or before the last tab if where is not
        /// found.
        /// </summary>
        public void PasteTab(PanelContent where)
        {
            PanelContent content = MainController.Current.CutPanelContent;

            if (content == null)
                return;

            MainController.Current.CutPanelContent = null;

            TabbedPanelController controller = content.PanelController;

            if (controller == this)
            {
                _tabs.MovePanelBefore(content, where);
            }
            else
            {
                controller._tabs.Remove(content, false);

                Tab beforeTab = Tabs.Find((Tab t) => t.Content == where);
                AddContent(content, true, beforeTab);
            }

            PanelsContentManager.Instance.SerializePanelsPosition();
        }

        /// <summary>
        /// Calls Platform.NotifyOrientationChange only when the selected content's landscape
        /// ability differs from the value reported last.
        /// </summary>
        private void UpdateScreenOrientationSettings()
        {
            bool goLandscape = this.CanEnterLandscape;

            if (_currentContentGoLandscape != goLandscape)
            {
                _currentContentGoLandscape = goLandscape;
                Platform.NotifyOrientationChange();
            }
        }
    }
}

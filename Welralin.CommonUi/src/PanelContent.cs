/*
 * Base class for whatever a panel tab shows: its identity, title, view, owning
 * TabbedPanelController and tab state. GenerateViewData binds the content to a panel and registers
 * it with PanelsContentManager, and Dettach undoes both. The content is written to storage either
 * whole or as position data only; in both cases it is written to a .tmp file first and then moved
 * over the Guid's .bin file. It also builds the tab section of the toolbar and calls
 * OnViewDetached on the collected controllers when the content is trashed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.IO;
using Sitana.Framework.Xml;
using Sitana.Framework.Serialization;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Views;
using System.Xml.Serialization;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.Views;


namespace Welralin.CommonUi
{
	public abstract class PanelContent : IXSerializable
	{
		/// <summary>
		/// Controllers added through AddDetachController; each gets OnViewDetached when Trashed
		/// runs, and the list is then emptied.
		/// </summary>
		private readonly List<UiController> _detachControllers = new List<UiController>(); 

		private bool _visible;
		private string _panelId = string.Empty;
		protected TabbedPanelController _panelController;
		private int _tabPosition;

		public event EventHandler VisibleChanged;
		public string Guid { get; private set; }
		public SharedString Title { get; protected set; }
		public SharedString Subtitle { get; protected set; }
		public UiView View { get; protected set; }

		/// <summary>
		/// VisibleChanged fires only when the value actually changes, so setting the same value
		/// twice raises it once.
		/// </summary>
		public bool Visible
		{
			get
			{
				return _visible;
			}
			set
			{
				bool wasVisible = _visible;
				_visible = value;
				if (wasVisible != _visible)
				{
					VisibleChanged?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public string PanelId
		{
			get { return _panelId; }
		}

		public TabbedPanelController PanelController
		{
			get { return _panelController; }
		}

		public bool Serializable { get; protected set; }

		public virtual bool CanEnterLandscape { get { return false; } }

		public virtual bool HasToolbar { get { return Services.Get<AppBehavior>().ShowTabsMenuInToolbar; } }

		public virtual int FillToolbar()
		{
			return int.MaxValue;
		}

		public void SerializePanel()
		{
			Services.Get<IPanelSerializer>()?.SerializePanel(this);
		}

		/// <summary>
		/// Saves only tab position, selection and lock state. The .tmp file is fully written before
		/// the old .bin is deleted and replaced. Any exception is swallowed and false is returned.
		/// </summary>
		public bool SerializePosition(IsolatedStorageManager storageManager, string StateFolder)
		{
			try
			{
				string path = System.IO.Path.Combine(StateFolder, string.Format("{0}.tmp", Guid));

				using (Stream stream = storageManager.OpenFile(path, OpenFileMode.Create))
				{
					var file = XFile.Create("Panel");
					var state = new XNode(file, "State");
					file.Nodes.Add(state);

					XSerializer serializer = new XSerializer(state);

					serializer.Serialize("PanelPosition", TabPosition);
					serializer.Serialize("PanelSelected", Selected);
					serializer.Serialize("PanelLocked", Locked);

					file.WriteBinary(stream);
					stream.Flush();
				}

				string finalPath = System.IO.Path.Combine(StateFolder, string.Format("{0}.bin", Guid));

				if (storageManager.FileExists(finalPath))
				{
					storageManager.DeleteFile(finalPath);
				}

				storageManager.MoveFile(path, finalPath);

				return true;
			}
			catch (Exception)
			{

			}
			return false;
		}

		/// <summary>
		/// Writes the whole content through IXSerializable, which calls the virtual Serialize, so
		/// subclass state is included; the write-then-move steps and error handling are the same as
		/// in SerializePosition.
		/// </summary>
		public bool Serialize(IsolatedStorageManager StorageManager, string PanelFolder)
		{
			try
			{
				string path = System.IO.Path.Combine(PanelFolder, string.Format("{0}.tmp", Guid));

				using (Stream stream = StorageManager.OpenFile(path, OpenFileMode.Create))
				{
					var file = XFile.Create("Panel");
					var state = new XNode(file, "State");
					file.Nodes.Add(state);
					XSerializer serializer = new XSerializer(state);

					serializer.Serialize("PanelContent", this);

					file.WriteBinary(stream);
					stream.Flush();
				}

				string finalPath = System.IO.Path.Combine(PanelFolder, string.Format("{0}.bin", Guid));

				if (StorageManager.FileExists(finalPath))
				{
					StorageManager.DeleteFile(finalPath);
				}

				StorageManager.MoveFile(path, finalPath);

				return true;
			}
			catch (Exception)
			{

			}
			return false;
		}

		/// <summary>
		/// Guid stays null until GenerateViewData or Deserialize sets it.
		/// </summary>
		public PanelContent()
		{
			Title = "";
			Subtitle = null;
			View = null;
			Serializable = true;
			Guid = null;
		}

		protected static readonly XmlSerializer _stringSerializer = new XmlSerializer(typeof(string));

		protected static readonly XmlSerializer _boolSerializer = new XmlSerializer(typeof(bool));

		protected static readonly XmlSerializer _intSerializer = new XmlSerializer(typeof(int));

		/// <summary>
		/// Remove and move are disabled on a locked tab. Paste is enabled only when a cut content
		/// exists and accepts this panel's type. The lock button shows the opposite of the tab's
		/// current state.
		/// </summary>
		protected void FillTabToolbar()
		{
            if (Services.Get<AppBehavior>().ShowTabsMenuInToolbar)
			{
				Toolbar toolbar = ToolbarController.Current.Toolbar;

				var tab = PanelController.Tabs.Find((c) => c.Content == this);

				ToolbarSection section;

				bool locked = tab.Locked.Value;

				section = toolbar.AddSection(AppDictionary.Instance[":TabToolbarTab"]);

				section.AddItem(AppDictionary.Instance[":TabToolbarAdd"], "Ui/Toolbar/Tab/Add", true, PanelController.AddTab); 
				section.AddItem(AppDictionary.Instance[":TabToolbarRemove"], "Ui/Toolbar/Tab/Delete", !locked, delegate () 
				{
					PanelController.RemoveContent(this);
				});
				section.AddItem(AppDictionary.Instance[":TabToolbarMove"], "Ui/Toolbar/Tab/Cut", !locked, delegate () 
				{
					MainController.Current.CutPanelContent = this;
				});

				bool canPaste = (MainController.Current.CutPanelContent != null && MainController.Current.CutPanelContent.CanAttachPanel(PanelController.PanelType));
				section.AddItem(AppDictionary.Instance[":TabToolbarInsert"], "Ui/Toolbar/Tab/Paste", canPaste, () => Paste());

				if (locked)
				{
					section.AddItem(AppDictionary.Instance[":TabToolbarUnlock"], "Ui/Toolbar/Tab/Unlock", PanelController.CanLockTab, delegate () { tab.Locked.Value = false; });
				}
				else
				{
					section.AddItem(AppDictionary.Instance[":TabToolbarLock"], "Ui/Toolbar/Tab/Lock", PanelController.CanLockTab, delegate () { tab.Locked.Value = true; });
				}
			}

		}

		public override string ToString()
		{
			return GetType().ToString();
		}

		/// <summary>
		/// Drops a pending cut reference to this content, then unbinds it from the panel and
		/// unregisters it; subclasses call this after they have read View.
		/// </summary>
		public virtual void Dettach()
		{
			if (MainController.Current.CutPanelContent == this)
			{
				MainController.Current.CutPanelContent = null;
			}

			_panelController = null;
			View = null;
			_panelId = string.Empty;
			Singleton<PanelsContentManager>.Instance.Unregister(this);
		}

		/// <summary>
		/// Each collected controller is told its view was detached, and the list is cleared so that
		/// a second call notifies no one.
		/// </summary>
		public virtual void Trashed()
		{
			foreach(UiController c in _detachControllers)
            {
				c.OnViewDetached();
            }

			_detachControllers.Clear();
		}

		public virtual void GoLandscape(bool landscape)
		{

		}

		public virtual void AddDetachController(UiController controller)
		{
			_detachControllers.Add(controller);
		}

		/// <summary>
		/// The new content takes the old content's panel controller and id; subclasses build on
		/// this and return true when they handled the switch themselves.
		/// </summary>
		public virtual bool ProcessSwitch(PanelContent oldContent)
		{
			_panelController = oldContent._panelController;
			_panelId = _panelController.Id;

			return false;
		}

		public virtual bool CanAttachPanel(PanelType panelType)
		{
			return false;
		}

		/// <summary>
		/// A Guid is created only once. It throws when the panel type is not accepted or when the
		/// content is bound to a different panel. Binding to a new panel clears View, so the caller
		/// builds a fresh view. Only Serializable content is registered.
		/// </summary>
		protected bool GenerateViewData(TabbedPanelController panelController)
		{

			if (Guid == null)
			{
				Guid = UuidGenerator.GenerateString();
			}

			if (!CanAttachPanel(panelController.PanelType))
			{
				throw new Exception(String.Format("Cannot add Instrument to '{0}'panel.", panelController.PanelType.ToString()));
			}

			if (_panelController != panelController && _panelController != null)
			{
				throw new Exception(String.Format("Content is attached to other panel."));
			}

			if (_panelController != panelController)
			{
				View = null;
				_panelController = panelController;
			}

			_panelId = _panelController.Id;

			if (Serializable)
			{
				Singleton<PanelsContentManager>.Instance.Register(this);
			}

			return true;
		}

		public virtual bool GenerateView(TabbedPanelController panelController)
		{
			return GenerateViewData(panelController);
		}

		void IXSerializable.Deserialize(XNode node)
		{
			Deserialize(node);
		}

		void IXSerializable.Serialize(XNode node)
		{
			Serialize(node);
		}

		private void Paste()
		{
			PanelController.PasteTab(this);
		}

		internal bool Locked;
		internal bool Selected;

		/// <summary>
		/// Missing values fall back to visible, unlocked, unselected, and a tab position of
		/// int.MaxValue.
		/// </summary>
		protected virtual void Deserialize(XNode node)
		{
			XSerializer serializer = new XSerializer(node);

			Guid = serializer.Deserialize<string>("Guid", null);
			_panelId = serializer.Deserialize<string>("_panelId", null);
			Visible = serializer.Deserialize<bool>("Visible", true);

			Locked = serializer.Deserialize<bool>("Locked", false);
			Selected = serializer.Deserialize<bool>("Selected", false);

			_tabPosition = serializer.Deserialize<int>("TabPosition", int.MaxValue);
		}

		/// <summary>
		/// Saves the live CurrentTabPosition, not the stored _tabPosition, so -1 is written when
		/// the content is not in a tab.
		/// </summary>
		protected virtual void Serialize(XNode node)
		{
			XSerializer serializer = new XSerializer(node);

			serializer.Serialize("Guid", Guid);
			serializer.Serialize("_panelId", _panelId);
			serializer.Serialize("Visible", Visible);
			serializer.Serialize("Locked", Locked);
			serializer.Serialize("Selected", Selected);
			serializer.Serialize("TabPosition", CurrentTabPosition);
		}

		public int TabPosition
		{
			get
			{
				return _tabPosition;
			}
			internal set
			{
				_tabPosition = value;
			}
		}

		public void UpdateTabPosition()
		{
			TabPosition = CurrentTabPosition;
		}

		/// <summary>
		/// The index of this content's tab in the panel, for example 2 for the third tab, or -1
		/// without a panel controller or a matching tab.
		/// </summary>
		public int CurrentTabPosition
		{
			get
			{
				if (PanelController != null)
				{
					var tab = PanelController.Tabs.Find((t) => t.Content == this);
					if (tab != null)
					{
						return PanelController.Tabs.IndexOf(tab);
					}
				}
				return -1;
			}
		}

		/// <summary>
		/// The listed right-hand and top/bottom panel ids give Right; any other id, including an
		/// empty one, gives Left.
		/// </summary>
		public virtual UiDispositionAndContent.Side DispositionSide
		{
			get
			{
				UiDispositionAndContent.Side side = UiDispositionAndContent.Side.Left;
				switch (PanelId)
				{
					case "SmallPanel":
					case "TopRightPanel":
					case "BottomRightPanel":
					case "TopPanel":
					case "BottomPanel":
						side = UiDispositionAndContent.Side.Right;
						break;
				}

				return side;
			}
		}
	}
}

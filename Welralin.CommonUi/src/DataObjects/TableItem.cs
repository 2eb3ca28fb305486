/*
 * Defines the abstract row model for one instrument in a table. It extends InstrumentDataBase with
 * shared UI-bound values, five recent transaction rows, buy and sell button labels and a small
 * chart. Instances come from Create, which builds the registered subtype and calls Init, or from
 * Deserialize, which restores Symbol and then calls Init. Attach must link the row to its
 * TableContent and RegisterContentSlider must link its panel slider before paging, because panel
 * changes report back through both. Subscribe and Unsubscribe pair up the provider subscription
 * and the value-changed handlers. The chart is subscribed lazily, only when a chart panel is
 * shown.
 */
using System;
using Microsoft.Xna.Framework;
using ElteVex.Enums;
using ElteVex.Interfaces;
using ElteVex.Provider;
using static ElteVex.Provider.AvailableProviders;
using Welralin.CommonUi.Charts;
using Welralin.CommonUi.Controllers.Content;
using Welralin.CommonUi.Logic;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Serialization;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Xml;
using ProvidersManager = ElteVex.Provider.ProvidersManager;

namespace Welralin.CommonUi.DataObjects
{
	public abstract class TableItem : InstrumentDataBase, IXSerializable
	{
		/// <summary>
		/// Flags combine, so an item can be both Owner and Inserted (0x03).
		/// </summary>
		[Flags]
		public enum PosessionType
		{
			None = 0x00,
			Owner = 0x01,
			Inserted = 0x02
		}
		
		/// <summary>
		/// Set by a subclass through Register. Create depends on it and on that type having a
		/// parameterless constructor, as Activator.CreateInstance needs.
		/// </summary>
		internal static Type _tableItemType;

		protected static void Register(Type tableItemType)
		{
			_tableItemType = tableItemType;
		}

		/// <summary>
		/// The constructor leaves Symbol unset, so Init(symbol) must follow before the item is
		/// used.
		/// </summary>
		internal static TableItem Create(Symbol symbol)
		{
			var ret = Activator.CreateInstance(_tableItemType) as TableItem;
			ret.Init(symbol);
			return ret;
		}

		public Symbol Symbol { get; private set; }

		[XSerializable]
		public PosessionType Posession { get; set; }

		int _pinPosition;

		/// <summary>
		/// Any nonzero position marks the item as pinned: 3 sets Pinned to true and 0 sets it to
		/// false.
		/// </summary>
		[XSerializable]
		public int PinPosition
		{
			get { return _pinPosition; }
			set
			{
				_pinPosition = value;
				Pinned.Value = (value != 0);
			}
		}

		/// <summary>
		/// Index of the visible slider panel. The constructor starts it at 1, Init moves it to 0
		/// for symbols outside the GPW market, and OnVisiblePanelChanged copies it from the slider.
		/// </summary>
		[XSerializable]
		public int SelectedPanel { get; set; }

		public bool ShowPostChartPanel { get; protected set; }
		
		public readonly SharedValue<bool> Pinned = new SharedValue<bool>(false);

		public readonly SharedValue<bool> Expanded = new SharedValue<bool>(false);

		public readonly SharedValue<bool> BigSeparator = new SharedValue<bool>();

		public readonly SharedValue<bool> ShowSeparator = new SharedValue<bool>();

		public abstract int SlidePosition { set; }

		/// <summary>
		/// Name, Description and Suffix are created in Init and stay null before it runs.
		/// </summary>
		public SharedString Name { get; private set; }

		public SharedString Description { get; private set; }

		public SharedString Suffix { get; private set; }

		/// <summary>
		/// These four label properties forward to the shared strings of BuyLabels and SellLabels.
		/// </summary>
		public SharedString SellUnit
		{
			get { return SellLabels.Unit; }
		}

		public SharedString BuyUnit
		{
			get { return BuyLabels.Unit; }
		}

		public SharedString BuyVolumeLabel
		{
			get { return BuyLabels.VolumeLabel; }
		}

		public SharedString SellVolumeLabel
		{
			get { return SellLabels.VolumeLabel; }
		}

		public readonly SharedValue<bool> HasOneOffer = new SharedValue<bool>();

		public readonly SharedValue<bool> ShowOffers = new SharedValue<bool>(false);

		public readonly SharedValue<bool> ShowOffersPanel = new SharedValue<bool>(true);

		public readonly SharedValue<bool> HasOffers = new SharedValue<bool>();

		public readonly SharedValue<bool> Owned = new SharedValue<bool>();

		public readonly SharedValue<bool> HasLop = new SharedValue<bool>();

		/// <summary>
		/// The pair is set in opposite states by UpdateNameStrings, depending on the provider.
		/// </summary>
		public SharedValue<bool> IsGPWLabelHidden = new SharedValue<bool>(false);

		public SharedValue<bool> IsWASLabelHidden = new SharedValue<bool>(false);

		public bool CanAddAlert
		{
			get { return Symbol.ProviderCode == ProviderCode.GPW; }
		}

		/// <summary>
		/// Holds a fixed five rows created in the constructor. Transaction updates reformat or
		/// clear these rows and never add new ones.
		/// </summary>
		public readonly ItemsList<TableTransactionItem> Transactions = new ItemsList<TableTransactionItem>();

		public class TableTransactionItem
		{
			/// <summary>
			/// Shared by all rows and filled by the first constructor call. The en-US culture with
			/// a space as group separator renders 12345 with "n0" as "12 345".
			/// </summary>
			private static System.Globalization.CultureInfo _numericCulture;
			private static ColorWrapper _increaseColor;
			private static ColorWrapper _decreaseColor;
			private static ColorWrapper _normalColor;

			/// <summary>
			/// The sign of this value chooses the text colour in UpdateColor.
			/// </summary>
			private double _change = 0d;

			/// <summary>
			/// Initializes static values.
			/// </summary>
			private static void Init()
			{
				_increaseColor = Singleton<ColorsManager>.Instance[":IncreaseTextColor"];
				_decreaseColor = Singleton<ColorsManager>.Instance[":DecreaseTextColor"];

				_normalColor = Singleton<ColorsManager>.Instance[":Text"];

				_numericCulture = new System.Globalization.CultureInfo("en-US");
				_numericCulture.NumberFormat.NumberGroupSeparator = " ";
			}

			public readonly ColorWrapper	ValueColor	= new ColorWrapper();
			public readonly SharedString	Value		= new SharedString();
			public readonly SharedString	Volume		= new SharedString();
			public readonly SharedString	Lop			= new SharedString();
			public readonly SharedString	Time		= new SharedString();

			public TableTransactionItem()
			{
				// Static class not initialized ?
				if (_normalColor == null)
					Init();
			}

			/// <summary>
			/// The change value is stored first so the colour is set before the texts. A null
			/// volume or lop clears the matching string instead of formatting it.
			/// </summary>
			public void Format(int minPrec, int maxPrec, DateTime time, double value, double? volume, double? lop, double change)
			{
				_change = change;

				UpdateColor();

				Time.Format("{0:00}:{1:00}:{2:00}", time.Hour, time.Minute, time.Second);
				Value.StringValue = NumberFormatter.FormatNumberWithSpaces(value, minPrec, maxPrec);
				
				if (volume == null) Volume.Clear();
				else Volume.Format(_numericCulture, "{0:n0}", volume.Value);
				if (lop == null) Lop.Clear();
				else Lop.Format(_numericCulture, "{0:n0}", lop.Value);
			}

			/// <summary>
			/// Starts from the normal colour and switches only for a nonzero change, so a change of
			/// 0 keeps the normal text colour. Calling it again re-reads the current values of the
			/// shared colour wrappers.
			/// </summary>
			public void UpdateColor()
			{
				ValueColor.Value = _normalColor.Value;
				if (_change > 0d)
				{
					ValueColor.Value = _increaseColor.Value;
				}
				else if (_change < 0d)
				{
					ValueColor.Value = _decreaseColor.Value;
				}
			}
		}

		/// <summary>
		/// Kept in step with whether ChangePrc holds a value, through the handler added in the
		/// constructor.
		/// </summary>
		public readonly SharedValue<bool>	ShowChangeSign	= new SharedValue<bool>();
		/// <summary>
		/// Reset to transparent when the session changes.
		/// </summary>
		public readonly ColorWrapper		ChangeColor		= new ColorWrapper(Microsoft.Xna.Framework.Color.Transparent);

		/// <summary>
		/// When item is selected
		/// </summary>
		public readonly SharedValue<bool> Selected = new SharedValue<bool>();

		/// <summary>
		/// When item is higlighted (user touch it and hold)
		/// </summary>
		public readonly SharedValue<bool> Highlighted = new SharedValue<bool>();

		/// <summary>
		/// Highlight on push
		/// </summary>
		public bool _waitToHighlight = true;

		/// <summary>
		/// Routes the buy and sell actions to the owning item. The buttons are enabled only when
		/// the base allows it, the item's Properties are loaded and SymbolsTools treats the symbol
		/// as a transaction asset.
		/// </summary>
		public class ButtonsLabels : BuySellButtonsLabels
		{
			public readonly TableItem Item;

			public ButtonsLabels(TableItem tableItem)
			{
				Item = tableItem;
			}

			public void Buy()
			{
				Item.Buy();
			}

			public void Sell()
			{
				Item.Sell();
			}

			protected override bool ShouldEnable
			{
				get
				{
					return base.ShouldEnable && Item.Properties != null && SymbolsTools.IsTransactionAsset(Item.Symbol, Item.Properties);
				}
			}
		}

		public readonly ButtonsLabels BuyLabels;
		public readonly ButtonsLabels SellLabels;

		/// <summary>
		/// Created in Init. _chartSubscribed makes sure Chart.Subscribe runs only once until
		/// Unsubscribe resets the flag.
		/// </summary>
		public Chart Chart;
		private bool _chartSubscribed;

		AppBehavior _appBehavior;

		/// <summary>
		/// Symbol is not set here. The ChangePrc handler is attached once for the item's lifetime.
		/// </summary>
		public TableItem()
		{
			BuyLabels = new ButtonsLabels(this);
			SellLabels = new ButtonsLabels(this);

			SelectedPanel = 1;
			Posession = PosessionType.None;
			for (int i = 0; i < 5; i++)
			{
				Transactions.Add(new TableTransactionItem());
			}
			ShowPostChartPanel = false;
			ChangePrc.Value.ValueChanged += (v) => { ShowChangeSign.Value = v.HasValue; };
		}

		/// <summary>
		/// The close handler removes itself, so each selection is matched by exactly one
		/// deselection when the toolbar closes.
		/// </summary>
		public void SelectForToolbar()
		{
			Selected.Value = true;
			ToolbarController.Current.ToolbarClosed += ToolbarController_Current_ToolbarClosed;
		}

		void ToolbarController_Current_ToolbarClosed()
		{
			Selected.Value = false;
			ToolbarController.Current.ToolbarClosed -= ToolbarController_Current_ToolbarClosed;
		}

		/// <summary>
		/// For GPW symbols the long names setting swaps which name is the title and which is the
		/// description, and the suffix stays empty. For other providers the suffix shows the market
		/// short name, with the upper-cased unit when one is set; a unit of "eur" on market M gives
		/// "(M-EUR)".
		/// </summary>
		public void UpdateNameStrings(bool longNames)
		{
			if (Symbol.ProviderCode == ProviderCode.GPW)
			{
				IsGPWLabelHidden.Value = false;
				IsWASLabelHidden.Value = true;

				if (longNames)
				{
					Name.StringValue = Symbol.LongName;
					Suffix.StringValue = string.Empty;
					Description.StringValue = Symbol.ShortName;
				}
				else
				{
					Name.StringValue = Symbol.ShortName;
					Suffix.StringValue = string.Empty;
					Description.StringValue = Symbol.LongName;
				}
			}
			else
			{
				IsGPWLabelHidden.Value = true;
				IsWASLabelHidden.Value = false;

				Name.StringValue = Symbol.ShortName;
				Suffix.StringValue = string.IsNullOrEmpty(Unit.StringValue) ? "(" + Symbol.Market.ShortName + ")" : "(" + Symbol.Market.ShortName + "-" + Unit.StringValue.ToUpperInvariant() + ")";
				Description.StringValue = Symbol.LongName;
			}
		}


		public void Init(Symbol symbol)
		{
			Symbol = symbol;
			Init();
		}

		TableContent _tableContent;

		/// <summary>
		/// Each call adds another Expanded handler. The handler reads the _tableContent field when
		/// it runs, so it uses the most recently attached content.
		/// </summary>
		public void Attach(TableContent content)
		{
			_tableContent = content;
			Expanded.ValueChanged += (v) =>
			{
				// Separators are recomputed before the content is told which item expanded.
				_tableContent.ProcessSeparators();
				_tableContent.OnExpandedItem(this, v);
			};
		}

		public void RefreshTransactionsColors()
		{
			for (int i = 0; i < Transactions.Count; i++)
			{
				Transactions[i].UpdateColor();
			}
		}

		/// <summary>
		/// Owned follows only the Owner bit. Adding Inserted to None leaves Owned false; adding
		/// Owner afterwards gives 0x03 and Owned true.
		/// </summary>
		public void AddPosession(PosessionType type)
		{
			if (!Posession.HasFlag(type))
				Posession |= type;

			Owned.Value = Posession.HasFlag(PosessionType.Owner);
		}

		/// <summary>
		/// Clears only the bits in type and then recomputes Owned from the Owner bit.
		/// </summary>
		public void RemovePosession(PosessionType type)
		{
			if(Posession.HasFlag(type))
				Posession = Posession & ~type;

			Owned.Value = Posession.HasFlag(PosessionType.Owner);
		}

		/// <summary>
		/// Fills up to five rows from the incoming array, in the same order. Each row's colour
		/// comes from its difference to the next array element; for values 10.5 and 10.4 the first
		/// row gets +0.1 (increase colour) and the second gets 0 (normal colour). Lop is always
		/// passed as null, so every Lop text is cleared.
		/// </summary>
		protected override void OnLastTransaction(ElteVex.Containers.LatestTransactions.LastTransaction[] transactions)
		{
			base.OnLastTransaction(transactions);

			int count = Math.Min(Transactions.Count, transactions.Length);
			for (int i = count - 1; i >= 0; i--)
			{
				var item = Transactions[i];
				var last = transactions[i];
				var value = last.Value;
				var volume = last.Volume;
				var time = last.RecordTime;

				HasLop.Value = false;

				double lastValueInt = 0;
				if (i < count - 1) lastValueInt = value - transactions[i + 1].Value;
				// The precision falls back to 0 while symbol properties are not loaded.
				item.Format(Properties != null ? Properties.Precision : 0, Properties != null ? Properties.MaxPrecision : 0, time
					, value, volume, null, lastValueInt);
			}
			// Rows past the received count are blanked; with two transactions, rows 2 to 4 are
			// cleared.
			for (int i = count; i < Transactions.Count; i++)
			{
				var item = Transactions[i];
				item.Value.Clear();
				item.Volume.Clear();
				item.Lop.Clear();
				item.Time.Clear();
			}
		}

		/// <summary>
		/// A new session blanks all five rows and hides the change colour.
		/// </summary>
		protected override void OnSessionChanged(DateTime date)
		{
			base.OnSessionChanged(date);

			for (int i = 0; i < Transactions.Count; i++)
			{
				var item = Transactions[i];
				item.Value.Clear();
				item.Volume.Clear();
				item.Lop.Clear();
				item.Time.Clear();
			}
			ChangeColor.Value = Microsoft.Xna.Framework.Color.Transparent;
		}

		/// <summary>
		/// Runs base initialisation first, then sets up the chart and the names, which both need
		/// Symbol. _appBehavior must be assigned before UpdateShowOffers reads it.
		/// </summary>
		protected override void Init()
		{
			base.Init();
			Chart = new Chart(Symbol);
			Chart.Option(ChartOptions.TimeAxis, false);
			Chart.Option(ChartOptions.ReferenceLine, true);
			Chart.Option(ChartOptions.LastValues, true);
			Chart.Option(ChartOptions.DrawHeaders, false);
			Chart.Option(ChartOptions.SimpleValueAxis, true);

			Name = new SharedString();
			Description = new SharedString();
			Suffix = new SharedString();
			UpdateNameStrings(SingletonSettings<CommonSettings>.Instance.LongNames);

			_appBehavior = Services.Get<AppBehavior>();
			UpdateShowOffers();

			if (!Symbol.IsOnMarket(SymbolsTools.GPWMarket) && (SelectedPanel==1))
			{
				SelectedPanel = 0;
			}
		}

		/// <summary>
		/// The offers panel is hidden for symbols outside the GPW market and forced visible by
		/// AlwaysShowOffersPanel. Otherwise it is shown only when a second offer level (index 1)
		/// has a buy or sell value. ShowOffers and HasOffers both reflect the first level.
		/// HasOneOffer is true when the second level is empty on both sides.
		/// </summary>
		private void UpdateShowOffers()
		{
			if (!Symbol.IsOnMarket(SymbolsTools.GPWMarket)) 
			{
				ShowOffersPanel.Value = false;
			} else if (_appBehavior.AlwaysShowOffersPanel) {
				ShowOffersPanel.Value = true;
			} else {
				ShowOffersPanel.Value = ValueBuy[1].Value.Value.HasValue || ValueSell[1].Value.Value.HasValue;
			}
			ShowOffers.Value = ValueBuy[0].Value.Value.HasValue || ValueSell[0].Value.Value.HasValue;
			HasOneOffer.Value = !ValueBuy[1].Value.Value.HasValue && !ValueSell[1].Value.Value.HasValue;
			HasOffers.Value = ValueBuy[0].Value.Value.HasValue || ValueSell[0].Value.Value.HasValue;
		}


		/// <summary>
		/// The argument is ignored; this signature only lets the method serve as a ValueChanged
		/// handler. It refreshes both labels from the first offer level.
		/// </summary>
		void UpdateButtonsLabels(FieldValue val)
		{
			BuyLabels.Update(ValueBuy[0], VolumeBuy[0], CountBuy[0]);
			SellLabels.Update(ValueSell[0], VolumeSell[0], CountSell[0]);
		}

		/// <summary>
		/// For providers other than GPW the name suffix includes the unit, so the names are rebuilt
		/// when the unit changes.
		/// </summary>
		void UpdateButtonStringUnits()
		{
			BuyLabels.UpdateUnitString(Unit.StringValue);
			SellLabels.UpdateUnitString(Unit.StringValue);
			if (Symbol.ProviderCode != ProviderCode.GPW)
			{
				UpdateNameStrings(SingletonSettings<CommonSettings>.Instance.LongNames);
			}
		}

		#region IXSerializable

		/// <summary>
		/// The explicit interface methods forward to virtual methods that subclasses can extend.
		/// </summary>
		void IXSerializable.Serialize(XNode node)
		{
			Serialize(node);
		}

		void IXSerializable.Deserialize(XNode node)
		{
			Deserialize(node);
		}

		/// <summary>
		/// Writes only Symbol and the Expanded state.
		/// </summary>
		protected virtual void Serialize(XNode node)
		{
			XSerializer xs = new XSerializer(node);
			xs.Serialize("Symbol", Symbol);
			xs.Serialize("Expanded", Expanded.Value);
		}

		/// <summary>
		/// Owned is recomputed from whatever Posession holds at this point. Init runs last because
		/// it needs the restored Symbol.
		/// </summary>
		protected virtual void Deserialize(XNode node)
		{
			XSerializer xs = new XSerializer(node);
			Symbol = xs.Deserialize<Symbol>("Symbol", null);
			Expanded.Value = xs.Deserialize("Expanded", false);
			Owned.Value = Posession.HasFlag(PosessionType.Owner);

			Init();
		}

		#endregion

		/// <summary>
		/// The visibility flags are updated before the button labels are refreshed.
		/// </summary>
		protected override void OnOffersLine(ref ElteVex.Containers.OffersLines offers)
		{
			base.OnOffersLine(ref offers);
			UpdateShowOffers();
			UpdateButtonsLabels(ValueSell[0].Value.Value);
		}

		/// <summary>
		/// Throws when the data is for a different symbol, so nothing is applied to this item.
		/// </summary>
		protected override void RefreshInstrument(Symbol symbolData, SymbolProperties symbolProperties, bool refreshValues)
		{
			if (!symbolData.Equals(Symbol)) throw new Exception(string.Format("Próba dodania symbolproperties objektu {0} do {1}", symbolData, Symbol));
			base.RefreshInstrument(symbolData, symbolProperties, refreshValues);
		}

		/// <summary>
		/// Returns null for a missing value or an unlisted column. The Time column becomes seconds
		/// since midnight, so 09:30:15 sorts as 34215.
		/// </summary>
		internal double? SortValue(TableSortColumn column)
		{
			switch (column)
			{
				case TableSortColumn.Value: return Value.Value.Value.HasValue ? (double?)Value.Value.Value.Value : null;
				case TableSortColumn.Change: return ChangePrc.Value.Value.HasValue ? (double?)ChangePrc.Value.Value.Value : null;
				case TableSortColumn.Time: return Time.Time.HasValue ? (double?)Time.Time.Value.TimeOfDay.TotalSeconds : null;
				case TableSortColumn.Turnover: return Turnover.Value.Value.HasValue ? (double?)Turnover.Value.Value.Value : null;
				case TableSortColumn.ValueBuy: return ValueBuy[0].Value.Value.HasValue ? (double?)ValueBuy[0].Value.Value.Value : null;
				case TableSortColumn.ValueSell: return ValueSell[0].Value.Value.HasValue ? (double?)ValueSell[0].Value.Value.Value : null;
				case TableSortColumn.VolumeBuy: return VolumeBuy[0].Value.Value.HasValue ? (double?)VolumeBuy[0].Value.Value.Value : null;
				case TableSortColumn.VolumeSell: return VolumeSell[0].Value.Value.HasValue ? (double?)VolumeSell[0].Value.Value.Value : null;
				default: return null;
			}
		}

		bool _subscribed;
		/// <summary>
		/// Guarded by _subscribed, so repeated calls add neither duplicate handlers nor a second
		/// provider subscription.
		/// </summary>
		internal void Subscribe()
		{
			if (!_subscribed)
			{
				ValueSell[0].Value.ValueChanged += UpdateButtonsLabels;
				ValueBuy[0].Value.ValueChanged += UpdateButtonsLabels;
				VolumeSell[0].Value.ValueChanged += UpdateButtonsLabels;
				VolumeBuy[0].Value.ValueChanged += UpdateButtonsLabels;
				Unit.ValueChanged += UpdateButtonStringUnits;
				ProvidersManager.Instance.Get(Symbol.ProviderCode).SubscribeSymbol(new SubscribeParams
				{
					DataReceiver = this,
					Symbol = Symbol,
					SubscribeDataTypeAndInterval = SubscribeType.LastTransaction | SubscribeType.OperationalInformation | SubscribeType.ChangePrc | SubscribeType.OfferLine | SubscribeType.Volume,
				});
				_subscribed = true;
			}
		}

		/// <summary>
		/// Resets both flags so a later Subscribe or RequestChart works again. The chart's worker
		/// thread is stopped before the chart unsubscribes.
		/// </summary>
		internal void Unsubscribe()
		{
			_subscribed = false;
			_chartSubscribed = false;
			Chart.StopWorkingThread();
			Chart.Unsubscribe();
			ValueSell[0].Value.ValueChanged -= UpdateButtonsLabels;
			ValueBuy[0].Value.ValueChanged -= UpdateButtonsLabels;
			VolumeSell[0].Value.ValueChanged -= UpdateButtonsLabels;
			VolumeBuy[0].Value.ValueChanged -= UpdateButtonsLabels;
			Unit.ValueChanged -= UpdateButtonStringUnits;
			ProvidersManager.Instance.Get(Symbol.ProviderCode).StopSubscribeSymbol(new UnSubscribeParams
			{
				DataReceiver = this,
				Symbol = Symbol,
			});
		}

		/// <summary>
		/// Set by RegisterContentSlider. The paging methods, OnExpanded and OnVisiblePanelChanged
		/// all read it.
		/// </summary>
		UiContentSlider _contentSlider;

		/// <summary>
		/// The initial call records the slider's current panel and may request the chart.
		/// </summary>
		public void RegisterContentSlider(UiContentSlider slider)
		{
			_contentSlider = slider;
			OnVisiblePanelChanged();
		}

		public void PreviousPage()
		{
			_contentSlider.ShowPrev();
			OnVisiblePanelChanged();
		}

		/// <summary>
		/// Does nothing until a slider is registered.
		/// </summary>
		public void NextPage()
		{
			if (_contentSlider != null)
			{
				_contentSlider.ShowNext();
				OnVisiblePanelChanged();
			}
		}

		/// <summary>
		/// Requests the chart only when the selected panel is tagged "PanelWithChart".
		/// </summary>
		public void OnExpanded()
		{
			var tag = _contentSlider.SelectedChild.Tag;
			if (tag != null && tag.StringValue == "PanelWithChart")
			{
				RequestChart();
			}
		}

		/// <summary>
		/// The chart is loaded only while the item is expanded and its panel is showing. The
		/// selected index is then stored and saved through the attached TableContent, which Attach
		/// must already have set.
		/// </summary>
		void OnVisiblePanelChanged()
		{
			if (Expanded.Value)
			{
				var tag = _contentSlider.SelectedChild.Tag;
				if (tag != null && tag.StringValue == "PanelWithChart")
				{
					RequestChart();
				}
			}
			SelectedPanel = _contentSlider.SelectedIndex;
			_tableContent.SerializePanel();
		}

		public void RequestChart()
		{
			if (!_chartSubscribed)
			{
				_chartSubscribed = true;
				Chart.Subscribe();
			}
		}

		/// <summary>
		/// Highlighting starts after a 0.1 s delay. A release before then clears _waitToHighlight,
		/// so the delayed action does nothing.
		/// </summary>
		public void OnPushed()
		{
			_waitToHighlight = true;
			Singleton<DelayedActionInvoker>.Instance.AddAction(0.1f, (v) => { if (_waitToHighlight) Highlighted.Value = true; });
		}

		public void OnReleased()
		{
			_waitToHighlight = false;
			Highlighted.Value = false;
		}


		public void Buy()
		{
			Buy(0);
		}

		public void Sell()
		{
			Sell(0);
		}

		/// <summary>
		/// The base versions do nothing. The parameterless Buy and Sell pass offer 0.
		/// </summary>
		public virtual void Buy(int offer)
		{
		}

		public virtual void Sell(int offer)
		{
		}

		/// <summary>
		/// On the mobile controller this opens a dedicated chart view; otherwise it opens the
		/// instrument view at panel 3. The three methods below follow the same pattern for panels
		/// 0, 1 and 2.
		/// </summary>
		public void OpenChart()
		{
			InstrumentContent content = null;
			if (MainController.Current is MainViewMobileController)
				content = new ChartContent(Symbol);
			else
			{
				content = new InstrumentContent(Symbol) {DefaultSelectedIndex = 3};
			}
			Singleton<PanelsManager>.Instance.SwitchOrAddContent(MainController.Current.DefaultSmallPanel, content);
		}

		/// <summary>
		/// Index 0 is used for both the mobile and the desktop view.
		/// </summary>
		public void OpenDetails()
		{
			InstrumentContent content = null;
			if (MainController.Current is MainViewMobileController)
				content = new MobileDetailsTransactionsOffersContent(Symbol) { DefaultSelectedIndex = 0 };
			else
			{
				content = new InstrumentContent(Symbol) { DefaultSelectedIndex = 0 };
			}
			Singleton<PanelsManager>.Instance.SwitchOrAddContent(MainController.Current.DefaultSmallPanel, content);
		}

		public void OpenOffers()
		{
			InstrumentContent content = null;
			if (MainController.Current is MainViewMobileController)
				content = new MobileDetailsTransactionsOffersContent(Symbol) { DefaultSelectedIndex = 1 };
			else
			{
				content = new InstrumentContent(Symbol) { DefaultSelectedIndex = 1 };
			}
			Singleton<PanelsManager>.Instance.SwitchOrAddContent(MainController.Current.DefaultSmallPanel, content);
		}

		public void OpenTransactions()
		{
			InstrumentContent content = null;
			if (MainController.Current is MainViewMobileController)
				content = new MobileDetailsTransactionsOffersContent(Symbol) { DefaultSelectedIndex = 2 };
			else
			{
				content = new InstrumentContent(Symbol) { DefaultSelectedIndex = 2 };
			}
			Singleton<PanelsManager>.Instance.SwitchOrAddContent(MainController.Current.DefaultSmallPanel, content);
		}
	}
}

/*
 * Shows one instrument in a tabbed panel, as either a chart view or a details view depending on
 * the panel type. GenerateView builds the view and then calls Attach, which creates the chart and
 * subscribes Data to the symbol's last values; the Request methods add further subscriptions on
 * demand, and Dettach removes all of them and records which content was showing. Picking another
 * asset creates a new content and switches it into the same tab, and ProcessSwitch hands the old
 * content's Chart to the new one. The symbol, chart, visible content and fullscreen state are
 * saved with the panel, and fullscreen is re-entered only once the view has been generated again.
 */
using System;
using System.Linq;
using ElteVex;
using ElteVex.Interfaces;
using ElteVex.Provider;
using ElteVex.Enums;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Tools;
using Sitana.Framework.Input;
using Sitana.Framework.Content;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Graphics;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.Charts;
using Welralin.CommonUi.Views;

namespace Welralin.CommonUi
{
	public class InstrumentContent : PanelContent
	{
		/// <summary>
		/// Details, Offers and Transactions are cast to and from
		/// DetailsController.CurrentDetailsIndex, so their numbers must match that index; None (-1)
		/// is the same sentinel DefaultSelectedIndex uses for "not set".
		/// </summary>
		protected enum ContentType
		{
			None = -1,
			Details = 0,
			Offers = 1,
			Transactions = 2,
			Chart = 3
		}

		public Symbol Symbol { get; private set; }
		public InstrumentData Data { get; private set; }

		public override bool HasToolbar { get { return true; } }

		/// <summary>
		/// Reading Chart goes through CreateChart, so the first read builds the chart;
		/// ProcessSwitch relies on this when it takes another content's chart.
		/// </summary>
		public Chart Chart { get { CreateChart(); return _chart; } }

		/// <summary>
		/// Worked out from the live controller: a chart view gives Chart, and a details view whose
		/// CurrentDetailsIndex is 1 gives Offers; with no view, or another controller, it gives
		/// None.
		/// </summary>
		protected virtual ContentType VisibleContent
		{
			get
			{
				if (View == null)
				{
					return ContentType.None;
				}

				if (View.Controller is ChartController)
				{
					return ContentType.Chart;
				}

				if (View.Controller is DetailsController)
				{
					return (ContentType)(View.Controller as DetailsController).CurrentDetailsIndex.Value;
				}

				return ContentType.None;
			}
		}

		private bool _chartRequested;
		private bool _transactionsRequested;
		private bool _offersRequested;
		protected Chart _chart;

		public virtual bool HasAdvancedChartSettings { get { return true; } }

		/// <summary>
		/// Saved and restored with the panel state; the toolbar's offers toggle reads the
		/// DetailsController's own BelowChartPanelVisible instead.
		/// </summary>
		public readonly SharedValue<bool> BelowChartPanelVisible = new SharedValue<bool>();

		/// <summary>
		/// In fullscreen, panels and menus open on the right, whatever panel the tab sits in.
		/// </summary>
		public override UiDispositionAndContent.Side DispositionSide
		{
			get
			{
				if (_fullscreen)
				{
					return UiDispositionAndContent.Side.Right;
				}

				return base.DispositionSide;
			}
		}

		public void RequestTransactions()
		{
			// Subscribes once; Dettach stops it and clears the flag.
			if (!_transactionsRequested)
			{
				ProvidersManager.Instance.Get(Symbol.ProviderCode).SubscribeSymbol(new SubscribeParams() { DataReceiver = Data, Symbol = Symbol, SubscribeDataTypeAndInterval = SubscribeType.Transactions });
				_transactionsRequested = true;
			}
		}

		/// <summary>
		/// Subscribes the order book once; Dettach stops it and clears the flag.
		/// </summary>
		public void RequestOffers()
		{
			if (!_offersRequested)
			{
				ProvidersManager.Instance.Get(Symbol.ProviderCode).SubscribeSymbol(new SubscribeParams() { DataReceiver = Data, Symbol = Symbol, SubscribeDataTypeAndInterval = SubscribeType.Offers });
				_offersRequested = true;
			}
		}

		/// <summary>
		/// The flag is set before subscribing, and the Chart getter creates the chart if it does
		/// not exist yet.
		/// </summary>
		public void RequestChart()
		{
			if (!_chartRequested)
			{
				_chartRequested = true;
				Chart.Subscribe();
			}
		}

		/// <summary>
		/// Builds the chart only once, from the default template, for the current Symbol, and wires
		/// its interval and save events to this content; subclasses may override it.
		/// </summary>
		protected virtual void CreateChart()
		{
			if (_chart == null)
			{
				var template = SingletonSettings<ChartSettings>.Instance.GetDefaultTemplate();
				_chart = new Chart(template, Symbol);
				_chart.ChangeIntervalHandler += _chart_ChangeIntervalHandler;
				_chart.NeedSave += _chart_NeedSave;
				RefreshSubtitle();
			}
		}

		/// <summary>
		/// A change inside the chart saves the whole panel through the registered panel serializer.
		/// </summary>
		private void _chart_NeedSave(object sender, EventArgs e)
		{
			SerializePanel();
		}

		/// <summary>
		/// Must run after View is set. The last-value subscription is made on every attach,
		/// separately from the flag-guarded Request methods.
		/// </summary>
		protected void Attach()
		{
			SingletonSettings<CommonSettings>.Instance.LongNamesChanged += RefreshTitle;
			CreateChart();
			ProvidersManager.Instance.Get(Symbol.ProviderCode).SubscribeSymbol(new SubscribeParams() { DataReceiver = Data, Symbol = Symbol, SubscribeDataTypeAndInterval = SubscribeType.LastValue});
		}

		public override void Dettach()
		{
			SingletonSettings<CommonSettings>.Instance.LongNamesChanged -= RefreshTitle;

			// The visible content is read here because base.Dettach sets View to null; a later
			// attach uses DefaultSelectedIndex to show the same page again.
			if (View.Controller is ChartController)
			{
				DefaultSelectedIndex = (int)ContentType.Chart;
			}
			if (View.Controller is DetailsController)
			{
				DefaultSelectedIndex = (View.Controller as DetailsController).CurrentDetailsIndex.Value;
			}
			base.Dettach();

			// The unsubscribe parameters carry no data type, unlike the three kinds of subscribe
			// call above.
			ProvidersManager.Instance.Get(Symbol.ProviderCode).StopSubscribeSymbol(new UnSubscribeParams() { DataReceiver = Data, Symbol = Symbol });

			if (_chart != null)
			{
				_chart.ChangeIntervalHandler -= _chart_ChangeIntervalHandler;
				_chart.NeedSave -= _chart_NeedSave;
				// The chart object is kept in _chart, so a later attach or Serialize still has it.
				_chart.StopWorkingThread();
				_chart.Unsubscribe();
			}
			// Cleared so that RequestChart, RequestOffers and RequestTransactions subscribe again
			// after a later attach.
			_chartRequested = false;
			_offersRequested = false;
			_transactionsRequested = false;
		}

		/// <summary>
		/// Runs on the content that replaces oldContent in the same tab. The base call takes over
		/// the panel controller. A content for the same symbol returns true and selects the
		/// existing tab; a different symbol inherits the page that was showing and takes over the
		/// old chart.
		/// </summary>
		public override bool ProcessSwitch(PanelContent oldContent)
		{
			base.ProcessSwitch(oldContent);

			if (oldContent is InstrumentContent)
			{
				var other = oldContent as InstrumentContent;
				var details = oldContent.View.Controller as DetailsController;
				if (other.Symbol.Equals(Symbol))
				{
					//
					// Duplicating tab
					//
					if (DefaultSelectedIndex >= 0 && details != null)
					{
						details.CurrentDetailsIndex.Value = DefaultSelectedIndex;
					}

					PanelController.Select(PanelController.Tabs.Find((t) => t.Content == oldContent));
					return true;
				}

				// If nothing was set, the old details page is kept, or Chart (3) is used when the
				// old view was a chart.
				if (DefaultSelectedIndex < 0)
				{
					DefaultSelectedIndex = details != null ? details.CurrentDetailsIndex.Value : (int)ContentType.Chart;
				}

				// The old content's handlers are removed before the chart changes owner. Clearing
				// other._chart afterwards stops the old content's Dettach from stopping and
				// unsubscribing the chart this content now uses.
				_chartRequested = other._chartRequested;
				other.DetachChartEvent();
				_chart = other.Chart;
				_chart.ChangeIntervalHandler += _chart_ChangeIntervalHandler;
				_chart.NeedSave += _chart_NeedSave;
				_chart.ChangeSymbol(Symbol);
				other._chart = null; 

				RefreshSubtitle();
			}

			return false;
		}

		public void DetachChartEvent()
		{
			if (_chart != null)
			{
				_chart.ChangeIntervalHandler -= _chart_ChangeIntervalHandler;
				_chart.NeedSave -= _chart_NeedSave;
			}
		}

		public override bool CanAttachPanel(PanelType panelType)
		{
			// Any one of the Chart, Details or Mobile flags is enough.
			return panelType.HasFlag(PanelType.Chart) || panelType.HasFlag(PanelType.Details) || panelType.HasFlag(PanelType.Mobile);
		}

		/// <summary>
		/// The chart tools appear only when the chart is showing and advanced settings are on;
		/// otherwise only the change-asset section appears. Buy/sell and tab sections follow in
		/// both cases, and int.MaxValue is returned as in the base class.
		/// </summary>
		public override int FillToolbar()
		{
			if (VisibleContent == ContentType.Chart)
			{
				if (HasAdvancedChartSettings)
				{
					FillChartToolbar();
				}
				else
				{
					FillOtherToolbar();
				}
			}
			else
			{
				FillOtherToolbar();
			}

			Services.Get<AppBehavior>().AddBuySellInstrumentToolbar(Symbol, Data.Properties, DispositionSide);

            FillTabToolbar();

			return int.MaxValue;
		}

		private void FillOtherToolbar()
		{
			Toolbar toolbar = ToolbarController.Current.Toolbar;

			ToolbarSection section = toolbar.AddSection(AppDictionary.Instance[":InstrumentContentToolbarSection"]);

			section.AddItem(AppDictionary.Instance[":InstrumentContentToolbarChange"], "Ui/Toolbar/Chart/ChartChangeAsset", true, delegate()
			{
				ChooseAssetController.Show(DispositionSide, OnChangeSymbol, true);
			});
		}

		protected bool _canGoFullscreen = true;

		public void FillChartToolbar()
		{
			Toolbar toolbar = ToolbarController.Current.Toolbar;

			ToolbarSection section = toolbar.AddSection(AppDictionary.Instance[":ChartToolbarSection"]);

			section.AddItem(AppDictionary.Instance[":ChartToolbarChartSettings"], "Ui/Toolbar/Chart/ChartSettings", true, delegate()
			{
				ChartPropertiesController.Show(DispositionSide, this);
			});

			section.AddItem(AppDictionary.Instance[":ChartToolbarChartPointers"], "Ui/Toolbar/Chart/ChartSeriesAndPointers", true, delegate()
			{
				ChoosePointerController.Show(DispositionSide, this, null);
			});

			section.AddItem(AppDictionary.Instance[":ChartToolbarChartChangeAsset"], "Ui/Toolbar/Chart/ChartChangeAsset", true, delegate()
			{
				ChooseAssetController.Show(DispositionSide, OnChangeSymbol, true);
			});

			if (Services.Get<AppBehavior>().ChartToolbarSeparatorForFullscreen)
			{
				// The spacer is added in fullscreen, or when the panel id does not start with
				// "Small".
				if (_fullscreen || !_panelController.Id.StartsWith("Small"))
				{
					section.AddEmpty();
				}
			}

			if (_canGoFullscreen)
			{
				string fullScreen = _fullscreen ? "Ui/Toolbar/Chart/ChartFullscreenSelected" : "Ui/Toolbar/Chart/ChartFullscreen";

				// The last argument marks the button as selected while fullscreen is on.
				section.AddItem(AppDictionary.Instance[":ChartToolbarChartFullScreen"], fullScreen, true, ToggleFullscreen, _fullscreen);
			}

			if (Services.Get<AppBehavior>().EnableBuySell)
			{
				if (View != null && View.Controller is DetailsController)
				{
					DetailsController details = View.Controller as DetailsController;
					// selected is captured when the toolbar is built, so a click sets the opposite
					// of that value; the button is enabled only while Data.CanTrade is true.
					bool selected = details.BelowChartPanelVisible.Value;
					string fullScreen = selected ? "Ui/Toolbar/Chart/ChartShowOffersSelected" : "Ui/Toolbar/Chart/ChartShowOffers";

					section.AddItem(AppDictionary.Instance[":DetailsControllerToolbarShowOffers"], fullScreen, Data.CanTrade.Value, delegate()
					{
						details.BelowChartPanelVisible.Value = !selected;
					}, selected);
				}
			}

			section = toolbar.AddSection(AppDictionary.Instance[":ChartToolbarTemplate"]);

			section.AddItem(AppDictionary.Instance[":ChartToolbarTemplateSave"], "Ui/Toolbar/Chart/TemplateRemember", true, delegate()
			{
				_chart.SaveAsTemplate();
			});

			section.AddItem(AppDictionary.Instance[":ChartToolbarTemplateSet"], "Ui/Toolbar/Chart/TemplateApply", true, delegate()
			{
				_chart.LoadFromTemplate();
			});
		}

		/// <summary>
		/// Holds a ContentType as an int; -1 means no page was chosen.
		/// </summary>
		public int DefaultSelectedIndex = -1;

		/// <summary>
		/// Leaves Symbol and Data unset; Deserialize fills them in.
		/// </summary>
		public InstrumentContent()
		{
			Title = new SharedString();
			Subtitle = new SharedString();
		}

		public InstrumentContent(Symbol symbol)
		{
			Symbol = symbol;
			Title = new SharedString();
			Subtitle = new SharedString();
			Data = new InstrumentData();
			RefreshTitle();
		}

		/// <summary>
		/// VisibleContent is worked out at save time, and _chart may still be null if the chart was
		/// never created.
		/// </summary>
		protected override void Serialize(Sitana.Framework.Xml.XNode node)
		{
			base.Serialize(node);

			var s = new Sitana.Framework.Serialization.XSerializer(node);
			s.Serialize("Symbol", Symbol);
			s.Serialize("Chart", _chart);
			s.Serialize("BelowChartPanelVisible", BelowChartPanelVisible.Value);
			s.Serialize("VisibleContent", VisibleContent);
			s.Serialize("Fullscreen", _fullscreen);
		}

		/// <summary>
		/// The stored Symbol is read first because CreateChart needs it when no chart was saved.
		/// Symbol is then taken back from the chart, so the chart's symbol wins. The fullscreen
		/// flag is only remembered here and acted on in GenerateView.
		/// </summary>
		protected override void Deserialize(Sitana.Framework.Xml.XNode node)
		{
			base.Deserialize(node);

			var s = new Sitana.Framework.Serialization.XSerializer(node);

			Symbol = s.Deserialize<Symbol>("Symbol", null);
			_chart = s.Deserialize<Chart>("Chart", null);

			if (_chart == null)
			{
				CreateChart();
			}
			else
			{
				_chart.ChangeIntervalHandler += _chart_ChangeIntervalHandler;
				_chart.NeedSave += _chart_NeedSave;
				RefreshSubtitle();
			}
			Symbol = _chart.Symbol;
			RefreshTitle();

			Data = new InstrumentData();
			BelowChartPanelVisible.Value = s.Deserialize<bool>("BelowChartPanelVisible", false);
			// A saved Chart page becomes 3 here and is applied later by ProcessSwitch or by the
			// view.
			DefaultSelectedIndex = (int)s.Deserialize<ContentType>("VisibleContent", ContentType.None);

			_enterFullscreenOnAttach = s.Deserialize<bool>("Fullscreen", false);
		}

		/// <summary>
		/// Returns false and changes nothing when no details view is produced.
		/// </summary>
		protected bool GenerateDetailsView()
		{
			var view = Services.Get<AppBehavior>().GenerateDetailsView(this);
			if (view != null)
			{
				Subtitle.StringValue = AppDictionary.Instance[":DetailsControllerSubtitleDetails"];
				View = view;
				Attach();
			}
			return view != null;
		}

		/// <summary>
		/// GenerateViewData runs first and may throw or register the content. An existing View
		/// makes this return false. Details panels get the details view; every other panel loads
		/// the chart definition.
		/// </summary>
		public override bool GenerateView(TabbedPanelController panelController)
		{
			GenerateViewData(panelController);

			if (View == null)
			{
				if (panelController.PanelType.HasFlag(PanelType.Details))
				{
					return GenerateDetailsView();
				}

				var chart = ContentLoader.Current.Load<DefinitionFile>("[VERSION]/Views/Chart");
				if (chart != null)
				{
					ChartController c = new ChartController(this);
					View = chart.CreateInstance(c);
					View.Controller = c;
					Attach();

					if (_enterFullscreenOnAttach)
					{
						_enterFullscreenOnAttach = false;
						// Cleared first so that fullscreen is restored only once, and deferred
						// through UiTask so that it runs after view creation has finished.
						UiTask.BeginInvoke(ToggleFullscreen);
					}

					return View != null;

				}
			}
			return false;
		}

		public void ReturnedFromSubmenu()
		{
			if (_fullscreen)
			{
				PanelController.ScreenController.ShowToolbar();
			}
			else
			{
				PanelController.OnClickedMore();
			}
		}

		/// <summary>
		/// Only clears the flag; it does not call the screen controller.
		/// </summary>
		public void OnCloseFullscreen()
		{
			_fullscreen = false;
		}

		protected bool _fullscreen = false;
		private bool _enterFullscreenOnAttach;

		/// <summary>
		/// Flips the flag before asking the screen controller, so DispositionSide and the toolbar
		/// see the new state.
		/// </summary>
		protected void ToggleFullscreen()
		{
			_fullscreen = !_fullscreen;

			if (_fullscreen)
			{
				PanelController.ScreenController.ShowFullscreenChart(this);
			}
			else
			{
				PanelController.ScreenController.CloseFullscreenChart();
			}
		}

		protected virtual InstrumentContent CreateNewInstrumentContent(Symbol symbol)
		{
			return new InstrumentContent(symbol);
		}

		/// <summary>
		/// Ignores null and the current symbol. Fullscreen is left before the switch and re-entered
		/// on the new content, whose ProcessSwitch takes over this chart.
		/// </summary>
		private void OnChangeSymbol(Symbol symbol)
		{
			if (symbol == null || symbol.Equals(Symbol))
			{
				return;
			}

			var tab = PanelController.Tabs.Find((t) => t.Content == this);

			bool wasFullscreen = _fullscreen;

			if (wasFullscreen)
			{
				ToggleFullscreen();
			}

			var other = CreateNewInstrumentContent(symbol);
			PanelController.SwitchContent(other, tab);

			if (wasFullscreen)
			{
				other.ToggleFullscreen();
			}
		}

		private void _chart_ChangeIntervalHandler(object sender, EventArgs e)
		{
			RefreshSubtitle();
		}

		/// <summary>
		/// With advanced settings, the subtitle is the chart's description in lower case; otherwise
		/// it is a fixed dictionary text.
		/// </summary>
		protected void RefreshSubtitle()
		{
			if (_chart != null && HasAdvancedChartSettings)
			{
				Subtitle.StringValue = _chart.GenerateDescription(false).ToLowerInvariant();
			}
			else
			{
				Subtitle.StringValue = AppDictionary.Instance[":InstrumentContentSubtitleChart"];
			}

		}

		/// <summary>
		/// Does nothing without a Symbol. Long names are used only for the BinCust provider while
		/// the LongNames setting is on; all other providers always use the short name.
		/// </summary>
		protected void RefreshTitle()
		{
			if (Symbol == null)
			{
				return;
			}

			if (Symbol.ProviderCode == AvailableProviders.ProviderCode.BinCust)
			{
				Title.StringValue = NomStringsHelper.AssetNameEllipsis(SingletonSettings<CommonSettings>.Instance.LongNames ? Symbol.LongName : Symbol.ShortName);
			}
			else
			{
				Title.StringValue = NomStringsHelper.AssetNameEllipsis(Symbol.ShortName);
			}
		}
	}

}

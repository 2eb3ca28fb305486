/*
 * Drives an instrument details view whose tabs sit in a content slider, with the selected tab held
 * in CurrentDetailsIndex. Most bound values are passed through from the InstrumentContent, and
 * GetData reads its data object by member name through reflection. OnViewAdded applies the current
 * selection and currency, then subscribes to currency, selection and long-name changes;
 * OnViewRemoved disposes the below-chart binding and removes those subscriptions, so the two calls
 * must be paired. Changing the selection updates the subtitle, requests that tab's data, reloads
 * the icon and serializes the panel.
 */
using Microsoft.Xna.Framework.Graphics;
using Welralin.CommonUi.Charts;
using Welralin.CommonUi.Logic;
using Welralin.CommonUi.Views;
using ElteVex;
using Provider = ElteVex.Provider;
using ElteVex.Enums;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Background;
using Sitana.Framework.Ui.Channels;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Interfaces;
using System;
using System.Reflection;

namespace Welralin.CommonUi
{
	public class DetailsController : UiController
	{
		#region public fields

		public readonly SharedString AssetName = new SharedString();
		public readonly SharedValue<int> CurrentDetailsIndex = new SharedValue<int>(0);
		/// <summary>
		/// Created in the constructor through AppBehavior and disposed in OnViewRemoved.
		/// </summary>
		public readonly IDisposable BelowChartPanelBinding;

		public SharedValue<bool> CanTrade => _canTradeInternal;
		public SharedValue<bool> BelowChartPanelVisible => _content.BelowChartPanelVisible;
		public SharedValue<bool>[] HasBuyOffer => _content.Data.HasBuyOffer;
        public SharedValue<bool>[] HasSellOffer => _content.Data.HasSellOffer;
		public SharedString Subtitle => _content.Subtitle;

		public Chart Chart => _content.Chart;

		private SharedString Currency => _content.Data.Currency;

		public readonly SharedValue<Texture2D> Icon = new SharedValue<Texture2D>();

		#endregion

		#region protected fields

		protected InstrumentContent _content;
		protected SharedValue<bool> _canTradeInternal = new SharedValue<bool>();

		#endregion

		#region private fields

		/// <summary>
		/// Runtime type of the content's data object, cached for the reflection lookups in GetData.
		/// </summary>
		private readonly Type _dataType;
		/// <summary>
		/// Ticker names longer than this get a relative label width in GetLabelWidth.
		/// </summary>
		private const int MaxNameLength = 35;

        #endregion

        public DetailsController(InstrumentContent content)
		{
			_content = content;
			// A negative default index is clamped to 0, so the first tab is selected.
			CurrentDetailsIndex.Value = Math.Max(0, _content.DefaultSelectedIndex);
			_dataType = content.Data.GetType();
			RegisterElementsInParent = false;

			BelowChartPanelBinding = Services.Get<AppBehavior>().GenerateBelowChartPanelBinding(content);

			// Sets the first icon here, because the selection handler that also updates it is
			// attached only in OnViewAdded.
			UpdateIcon();
		}

		public void UpdateAssetData()
		{
            // For Nom symbols, the LongNames setting chooses the shortened long name or the short
            // name; other providers always use the short name.
            if (_content.Symbol.ProviderCode == Provider.AvailableProviders.ProviderCode.Nom)
            {
                AssetName.StringValue = SingletonSettings<CommonSettings>.Instance.LongNames ? NomStringsHelper.AssetNameEllipsis(_content.Symbol.LongName) : _content.Symbol.ShortName;
            }
            else
            {
                AssetName.StringValue = _content.Symbol.ShortName;
            }

            // The null-conditional skips the relayout when no TitleStackPanel is found; otherwise
            // the panel is laid out again for the new text.
            Find<UiStackPanel>("TitleStackPanel")?.RecalcLayout();
		}

		public virtual void OnViewAdded()
		{
			// Passes intermediate as true, which makes OnSelectionChanged call Switch on the
			// slider instead of assigning SelectedIndex.
			OnSelectionChanged(CurrentDetailsIndex.Value, true);

			OnCurrencyChanged();

			// Handlers are attached only after the initial calls; OnViewRemoved detaches these
			// same three.
			Currency.ValueChanged += OnCurrencyChanged;
			CurrentDetailsIndex.ValueChanged += OnSelectionChanged;

			CommonSettings.Instance.LongNamesChanged += OptionsLongNamesChanged;
		}

		public virtual void OnViewRemoved()
		{
            BelowChartPanelBinding?.Dispose();

			Currency.ValueChanged -= OnCurrencyChanged;
			CurrentDetailsIndex.ValueChanged -= OnSelectionChanged;

			CommonSettings.Instance.LongNamesChanged -= OptionsLongNamesChanged;
		}

		/// <summary>
		/// Does nothing here; subclasses override Buy and Sell.
		/// </summary>
		public virtual void Buy(int index)
		{

		}

		public virtual void Sell(int index)
		{

		}

		public string GetSubtitleMarket()
		{
			// Example: market short name ABC with currency USD gives "(ABC-USD)", and an empty
			// currency gives "(ABC)".
			if (_content.Data.Currency.StringValue.IsNullOrEmpty())
            {
                return string.Format("({0})", _content.Symbol.Market.ShortName);
            }

			return string.Format("({0}-{1})", _content.Symbol.Market.ShortName, _content.Data.Currency.StringValue);
		}

		public bool IsSubtitleDetailsVisible()
		{
            return _content.Symbol.ProviderCode == Provider.AvailableProviders.ProviderCode.Nom;
		}

		public bool IsSubtitleMarketVisible()
		{
            return _content.Symbol.ProviderCode == Provider.AvailableProviders.ProviderCode.Stock;
		}

		/// <summary>
		/// For Nom symbols, the caption swaps with LongNames to match GetTickerNameData, which
		/// shows the short name when long names are on. Other providers always use the name
		/// caption.
		/// </summary>
		public string GetTickerNameLabel()
		{
            if (_content.Symbol.ProviderCode == Provider.AvailableProviders.ProviderCode.Nom)
            {
                return SingletonSettings<CommonSettings>.Instance.LongNames ? AppDictionary.Instance[":DetailsViewTicker"] : AppDictionary.Instance[":DetailsViewName"];
            }

            return AppDictionary.Instance[":DetailsViewName"];
		}

		public Length GetLabelWidth()
		{
			// Example: a 40-character name exceeds 35 and gets the 0.8 relative width; names of 35
			// characters or fewer use the Length(true) form.
			if (GetTickerNameData().Length > MaxNameLength)
			{
                return new Length(0, 0.8, 0, 0, 0);
			}
                
            return new Length(true);
		}

		public string GetTickerNameData()
		{
			if (_content.Symbol.ProviderCode == Provider.AvailableProviders.ProviderCode.Nom)
            {
                return SingletonSettings<CommonSettings>.Instance.LongNames ? _content.Symbol.ShortName : _content.Symbol.LongName;
            }

            return _content.Symbol.LongName;
		}

		public object GetData(string name)
		{
			// Both lookups use the default public binding. A field with that name takes precedence
			// over a property.
			var propInfo = _dataType.GetProperty(name);
			var fieldInfo = _dataType.GetField(name);

            if (fieldInfo != null)
            {
                return fieldInfo.GetValue(_content.Data);
            }

            return propInfo.GetValue(_content.Data);
        }

		public object GetData(string name, int index)
		{
			// Reads a field that holds an array and returns the element at index; Array.GetValue
			// throws for an out-of-range index.
			var array = _dataType.GetField(name).GetValue(_content.Data) as Array;
			return array.GetValue(index);
		}

        #region UiEvents

        public void OnViewResized()
		{
			UpdateLines();
		}

		public void OnOffersViewAdded()
		{
			UpdateLines();
		}

		/// <summary>
		/// Handler for CurrentDetailsIndex: a non-intermediate selection followed by an icon
		/// reload.
		/// </summary>
		void OnSelectionChanged(int index)
		{
			OnSelectionChanged(index, false);
			UpdateIcon();
		}

		public void OnCurrencyChanged()
		{
            // Both market subtitle labels, SubtitleMarket and SubtitleMarketMax, get the same text
            // when they are present.
            if (this.Find("SubtitleMarket") is UiLabelEx label)
            {
                label.Text.StringValue = GetSubtitleMarket();
            }

            if (this.Find("SubtitleMarketMax") is UiLabelEx label2)
            {
                label2.Text.StringValue = GetSubtitleMarket();
            }

            Find<UiStackPanel>("TitleStackPanel")?.RecalcLayout();
        }

		/// <summary>
		/// Refreshes each label whose text depends on LongNames, then the asset name, which also
		/// relays out the title panel.
		/// </summary>
		private void OptionsLongNamesChanged()
		{
            if (this.Find("TickerNameLabel") is UiLabelEx label)
            {
                label.Text.StringValue = GetTickerNameLabel();
            }

            if (this.Find("TickerNameData") is UiLabelEx label2)
            {
                label2.Text.StringValue = GetTickerNameData();
            }

			if (this.Find("SubtitleMarketMax") is UiLabelEx label3)
            {
                label3.Text.StringValue = GetSubtitleMarket();
            }

            UpdateAssetData();
        }

		private void UpdateIcon()
		{
			string icon = "Ui/Details/Details";

			// Index 0 and any unlisted index keep the details icon. For example, index 2 loads
			// Ui/Details/Transactions.
			switch (CurrentDetailsIndex.Value)
			{
				case 3:
					icon = "Ui/Details/Chart";
					break;
				case 1:
					icon = "Ui/Details/Offers";
					break;
				case 2:
					icon = "Ui/Details/Transactions";
					break;
			}

			Icon.Value = Sitana.Framework.Content.ContentLoader.Current.Load<Texture2D>(icon);
		}

		public void OnHold()
		{
			_content.PanelController.OnClickedMore();
		}

		public void NextPage()
		{
			var contentSlider = Find<UiContentSlider>("ContentSlider");
			// Copies the slider's resulting index into CurrentDetailsIndex, so the subtitle, data
			// request and icon follow the slider.
			contentSlider.ShowNext();
			CurrentDetailsIndex.Value = contentSlider.SelectedIndex;
		}

		public void PreviousPage()
		{
			var contentSlider = Find<UiContentSlider>("ContentSlider");
			contentSlider.ShowPrev();
			CurrentDetailsIndex.Value = contentSlider.SelectedIndex;
		}

		#endregion

		#region private

		private void OnSelectionChanged(int index, bool intermediate)
		{
			// Negative indices are ignored, so nothing is looked up or serialized.
			if (index < 0)
			{
				return;
			}

			// Tab buttons are found by name: for example, index 2 looks up "Tab2", and that
			// button's text becomes the subtitle.
			var tab = $"Tab{index}";

			var selectedButton = Find<UiButton>(tab);
			_content.Subtitle.StringValue = selectedButton.Text.StringValue;

			if (intermediate)
			{
				Find<UiContentSlider>("ContentSlider").Switch(index);
			}
			else
            {
				Find<UiContentSlider>("ContentSlider").SelectedIndex = index;
			}

            // Offers, transactions and chart data are requested only when their tab is shown.
            if (index == 1)
            {
                _content.RequestOffers();
            }

            if (index == 2)
            {
                _content.RequestTransactions();
            }

			if (index == 3)
			{
                _content.RequestChart();

                // With advanced chart settings, the lower-cased chart description replaces the tab
                // caption as the subtitle.
                if (_content.HasAdvancedChartSettings)
                {
                    _content.Subtitle.StringValue = _content.Chart.GenerateDescription(false).ToLowerInvariant();
                }
			}

			// Serializes the panel after every accepted selection, including the initial one from
			// OnViewAdded.
			_content.SerializePanel();
		}

		/// <summary>
		/// Places two groups of three line elements so each spans its offers rows, turning screen
		/// coordinates into offsets from LinesBorder. Example: a first row at screen Y 200, a
		/// last-row bottom of 500 and the border at Y 150 give Y 50 and height 300.
		/// </summary>
		private void UpdateLines()
		{
			var r1Y = Find("OffersRow1").ScreenBounds.Y;
			var rLast1Bottom = Find("OffersRowLast1").ScreenBounds.Bottom;
			var borderY = Find("LinesBorder").ScreenBounds.Y;

			var y1 = new Length(0, 0, r1Y - borderY);
			var h1 = new Length(0, 0, rLast1Bottom - r1Y);

			Find("OffersLineTop1").PositionParameters.Y = y1;
			Find("OffersLineTop1").PositionParameters.Height = h1;

			Find("OffersLineTop2").PositionParameters.Y = y1;
			Find("OffersLineTop2").PositionParameters.Height = h1;

			Find("OffersLineTop3").PositionParameters.Y = y1;
			Find("OffersLineTop3").PositionParameters.Height = h1;

			var r2Y = Find("OffersRow2").ScreenBounds.Y;
			var rLast2Bottom = Find("OffersRowLast2").ScreenBounds.Bottom;

			var y2 = new Length(0, 0, r2Y - borderY);
			var h2 = new Length(0, 0, rLast2Bottom - r2Y);

			Find("OffersLineBottom1").PositionParameters.Y = y2;
			Find("OffersLineBottom1").PositionParameters.Height = h2;

			Find("OffersLineBottom2").PositionParameters.Y = y2;
			Find("OffersLineBottom2").PositionParameters.Height = h2;

			Find("OffersLineBottom3").PositionParameters.Y = y2;
			Find("OffersLineBottom3").PositionParameters.Height = h2;

            // Relays out the border so the new positions and heights take effect.
            Find<UiBorder>("LinesBorder").RecalcLayout();
		}

		#endregion
	}
}

/*
 * Panel content for the wallet area, switching between five screens through SelectedContentScreen,
 * whose changes rewrite the subtitle. One shared instance is kept in m_current by both Show
 * overloads and by Deserialize for a plain WalletContent. The valuation currency, exchange-rate
 * mode and currency index live in fields: Deserialize restores them, GenerateView hands them to
 * the WalletController it creates, and Serialize writes them back. Toolbar choices on the
 * PositionsSummary screen update both the fields and the live controller, then save the panel.
 */
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Types;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.DefinitionFiles;
using Welralin.CommonUi;
using Sitana.Framework.Xml;
using Sitana.Framework.Serialization;
using Sitana.Framework.Content;
using Welralin.FenveTec.DataObjects;
using Welralin.FenveTec.Controllers;

namespace Welralin.FenveTec
{
	public class WalletContent : PanelContent
	{
		/// <summary>
		/// wallet content enumeration
		/// </summary>
		public enum ContentIndex
		{
			AccountSummary = 0,
			PositionsSummary,
			Credits,
			Transfers,
			FinancialHistory,

			/// <summary>
			/// Count is not a screen and has no subtitle entry; it gives the number of screens, 5.
			/// </summary>
			Count
		}

		public FinancialHistoryController FinancialHistoryController
		{
			get;
			internal set;
		}

		private static WalletContent m_current = null;

		public static bool HasInstanceOfWallet
		{
			get { return ( m_current != null && m_current.View != null ); }
		}

		/// <summary>
		/// Null until GenerateView builds the view, so every use of it checks for null first.
		/// </summary>
		Controllers.WalletController m_walletController = null;

		/// <summary>
		/// Indexed by (int)ContentIndex and so must follow the enum order; Count (5) has no entry.
		/// </summary>
		private static readonly string[] ContentSubtitles =
		{
			AppDictionary.Instance[":WalletContentSubtitlesExtract"], 
			AppDictionary.Instance[":WalletContentSubtitlesPapers"], 
			AppDictionary.Instance[":WalletContentSubtitlesCredits"], 
			AppDictionary.Instance[":WalletContentSubtitlesTransfer"], 
			AppDictionary.Instance[":WalletContentSubtitlesHistory"], 
		};

		/// <summary>
		/// The constructor already runs GenerateData, so the extra call here subscribes
		/// UpdateSubtitle a second time.
		/// </summary>
		public static void Show( ContentIndex index )
		{
			if ( m_current == null )
			{
				m_current = new WalletContent();
				m_current.GenerateData();
			}

			m_current.SelectedContentScreen.Value = index;
			PanelsManager.Instance.AddContent( "SmallPanel", m_current, true );
		}

		public static void Show( TabbedPanelController panel )
		{
			if ( m_current == null )
			{
				m_current = new WalletContent();
			}
			m_current.SelectedContentScreen.Value = ContentIndex.AccountSummary ;
			panel.AddContent( m_current, true );
		}

		public readonly SharedValue<ContentIndex> SelectedContentScreen = new SharedValue<ContentIndex>();

		public WalletContent()
		{
			GenerateData();
		}

		protected WalletContent( ContentIndex contentIndex )
		{
			SelectedContentScreen.Value = contentIndex;
			GenerateData();
		}

		private void GenerateData()
		{
			Title = AppDictionary.Instance[":WalletControllerTitle"] ;
			Subtitle = " ";

			SelectedContentScreen.ValueChanged += UpdateSubtitle;
			UpdateSubtitle( SelectedContentScreen.Value );
		}

		private void UpdateSubtitle( ContentIndex index )
		{
			Subtitle.StringValue = ContentSubtitles[ (int) index ];
		}

		/// <summary>
		/// Only the PositionsSummary screen gets valuation sections; every other screen gets just
		/// the tab toolbar, and the result is always int.MaxValue.
		/// </summary>
		public override int FillToolbar()
		{
            if (SelectedContentScreen.Value == ContentIndex.PositionsSummary)
            {
                var toolbar = ToolbarController.Current.Toolbar;
                // Before a controller exists the defaults are the reference rate selected and all
                // four items enabled.
                bool isCurrentPrice = m_walletController?.IsCurrentPrice ?? false;
                bool isCurrentPriceEnabled = m_walletController?.IsCurrentPriceEnabled ?? true;
                // With no controller the comparison is null against Settlement, which is false, so
                // Quote is shown as selected.
                bool isSettlement = m_walletController?.ValuationCurrency == ValuationCurrencyType.Settlement;
                bool isValuationCurrencyPriceEnabled = m_walletController?.IsValuationCurrencyPriceEnabled ?? true;

                var valuationCurrencyCategory =
                    toolbar.AddSection(AppDictionary.Instance[":PaperToolbarValuationCurrency"]);
                valuationCurrencyCategory.AddItem(AppDictionary.Instance[":PaperToolbarSettlement"],
                    "[BRAND]/Ui/Toolbar/SettlementCurrency", isValuationCurrencyPriceEnabled,
                    () => OnChooseCurrency(ValuationCurrencyType.Settlement), isSettlement);
                valuationCurrencyCategory.AddItem(AppDictionary.Instance[":PaperToolbarQuote"],
                    "[BRAND]/Ui/Toolbar/QuoteCurrency", isValuationCurrencyPriceEnabled,
                    () => OnChooseCurrency(ValuationCurrencyType.Quote), !isSettlement);

                var valuationCurrencyExchangeRateCategory =
                    toolbar.AddSection(AppDictionary.Instance[":PaperToolbarValuationExchangeRate"]);
                valuationCurrencyExchangeRateCategory.AddItem(AppDictionary.Instance[":PaperToolbarCurent"],
                    "[BRAND]/Ui/Toolbar/CurrentRate", isCurrentPriceEnabled,
                    () => ValuationExchangeRate(true), isCurrentPrice);
                valuationCurrencyExchangeRateCategory.AddItem(AppDictionary.Instance[":PaperToolbarReference"],
                    "[BRAND]/Ui/Toolbar/RefferenceRate", isCurrentPriceEnabled, () => ValuationExchangeRate(false),
                    !isCurrentPrice);
            }

			FillTabToolbar();
			return int.MaxValue;
		}

		public override bool GenerateView( TabbedPanelController panelController )
		{
			// When no shared instance exists, GenerateData runs again on this object and adds
			// another subtitle handler.
			if ( m_current == null )
			{
				GenerateData();
			}

			base.GenerateView( panelController );

			if ( View == null )
			{
				DefinitionFile definitionFile = ContentLoader.Current.Load<DefinitionFile>("[BRAND]/[VERSION]/Views/Wallet" );
				if ( definitionFile != null )
				{
					// The controller starts from the restored price mode, currency type and
					// currency index, so a deserialized panel reopens with its saved choices.
					m_walletController = new Controllers.WalletController( this, m_isWalletCurrentPrice, m_walletValuationCurrencyType );
					m_walletController.CurrentCurrencyIndex.Value = m_currentCurrencyIndexValue;

					View = (UiView)definitionFile.CreateInstance( m_walletController );
					View.Controller = m_walletController;
					// False when CreateInstance returns null; a result that is not a UiView would
					// already have failed at the cast.
					return ( View is UiView );
				}
			}

			return ( View != null );
		}

		public override bool CanAttachPanel( PanelType panelType )
		{
			return panelType.HasFlag( PanelType.Small );
		}

		protected override void Deserialize( XNode node )
		{
			base.Deserialize( node );
			XSerializer serializer = new XSerializer( node );

			// Missing keys fall back to AccountSummary, current price off, Settlement and currency
			// index 0.
			SelectedContentScreen.Value = serializer.Deserialize<ContentIndex>( "SelectedContentScreen", ContentIndex.AccountSummary );
			m_isWalletCurrentPrice = serializer.Deserialize<bool>( "WalletCurrentPrice", false );
			m_walletValuationCurrencyType = serializer.Deserialize<ValuationCurrencyType>( "WalletValuationType", ValuationCurrencyType.Settlement );
			m_currentCurrencyIndexValue = serializer.Deserialize<int>( "CurrentCurrencyIndex", 0 );

			UpdateSubtitle( SelectedContentScreen.Value );

			if ( GetType() == typeof( WalletContent ) )
			{
				m_current = this;
			}
		}

		protected override void Serialize( XNode node )
		{
			base.Serialize( node );
			XSerializer serializer = new XSerializer( node );

			serializer.Serialize( "SelectedContentScreen", SelectedContentScreen.Value );
			serializer.Serialize( "WalletCurrentPrice", m_isWalletCurrentPrice );
			serializer.Serialize( "WalletValuationType", m_walletValuationCurrencyType );
            
			// Without a controller the currency index is not written, so the next Deserialize
			// falls back to 0 rather than the last restored value.
			if( m_walletController != null )
			{
				serializer.Serialize( "CurrentCurrencyIndex", m_walletController.CurrentCurrencyIndex.Value );
			}
		}

		/// <summary>
		/// Saved state used to build the controller; the toolbar handlers keep these in step with
		/// it.
		/// </summary>
		bool m_isWalletCurrentPrice = false;
		Welralin.FenveTec.DataObjects.ValuationCurrencyType m_walletValuationCurrencyType = Welralin.FenveTec.DataObjects.ValuationCurrencyType.Settlement;
		int m_currentCurrencyIndexValue = 0;

		/// <summary>
		/// Updates the stored choice and the live controller if there is one, then calls
		/// SerializePanel.
		/// </summary>
		private void OnChooseCurrency( ValuationCurrencyType valuationType )
		{
			m_walletValuationCurrencyType = valuationType;	

			if ( m_walletController != null )
			{
				m_walletController.ValuationCurrency = valuationType;
			}

			SerializePanel();
		}

		/// <summary>
		/// Same pattern for the exchange-rate mode: the Current item passes true and the Reference
		/// item false.
		/// </summary>
		private void ValuationExchangeRate( bool isCurrentPrice )
		{
			m_isWalletCurrentPrice = isCurrentPrice;
			if ( m_walletController != null )
			{
				m_walletController.IsCurrentPrice = isCurrentPrice;
			}

			SerializePanel();
		}
	}
}

/*
 * Panel content for the orders area, switching between four screens through SelectedContentScreen,
 * whose changes rewrite the subtitle. Both Show overloads create one shared instance in m_current
 * on first use and reuse it, and Deserialize makes a restored plain OrdersContent that instance.
 * GenerateView builds the view once from the Orders definition file around a new OrdersController.
 * FillToolbar adds a currency section bound to the current screen's own valuation setting.
 */
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Types;
using Sitana.Framework.Ui.Views;
using Welralin.CommonUi;
using Sitana.Framework.Xml;
using Sitana.Framework.Serialization;
using Sitana.Framework.Content;
using Welralin.FenveTec.DataObjects;
using Welralin.CommonUi.DataObjects;
using ElteVex;
using Welralin.FenveTec.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Welralin.FenveTec.Logic;
using EvroMex.Accounts;

namespace Welralin.FenveTec
{
	public class OrdersContent : PanelContent
	{
		/// <summary>
		/// orders content enumeration
		/// </summary>
		public enum ContentIndex
		{
			Orders = 0,
			Transactions,
			Outlook,
			OrdersHistory
		}

		/// <summary>
		/// Shared instance used by Show and HasInstanceOfOrders; it stays null until Show or
		/// Deserialize sets it.
		/// </summary>
		private static OrdersContent m_current = null;

		/// <summary>
		/// Recomputed on every read: false when no NorsavanServiceProvider is registered, otherwise
		/// true only if it returns a broker account matching IsMulticurrencyAccount.
		/// </summary>
		public static bool IsValuationCurrencyPriceEnabled
		{
            get
            {
                NorsavanServiceProvider provider = Services.Get<NorsavanServiceProvider>();
                if (provider == null)
                {
                    return false;
                }

                var account = provider.GetSpecificBrokerAccount(x => x.IsMulticurrencyAccount);
                return account != null;
            }
		}

		public OrdersHistoryController OrderHistController { get; private set; }

		public override bool HasToolbar
		{
			get { return true; }
		}

		public static bool HasInstanceOfOrders
		{
			get { return ( m_current != null && m_current.View != null ); }
		}

		/// <summary>
		/// Creates the shared instance on first use, moves it to the requested screen and hands it
		/// to PanelsManager under the SmallPanel name.
		/// </summary>
		public static void Show( ContentIndex index )
		{
			if ( m_current == null )
			{
				m_current = new OrdersContent();
			}

			m_current.SelectedContentScreen.Value = index;
			PanelsManager.Instance.AddContent( "SmallPanel", m_current, true );
		}

		/// <summary>
		/// Unlike the other overload, this keeps whatever screen is already selected and adds the
		/// shared instance to the given panel.
		/// </summary>
		public static void Show( TabbedPanelController panel )
		{
			if ( m_current == null )
			{
				m_current = new OrdersContent();
			}

			panel.AddContent( m_current, true );
		}

		public override void AddDetachController( UiController controller )
		{
			base.AddDetachController( controller );

			OrdersHistoryController orderHistoryController = controller as OrdersHistoryController;
			if ( orderHistoryController != null )
			{
				OrderHistController = orderHistoryController;
			}
		}

		public readonly SharedValue<ContentIndex> SelectedContentScreen = new SharedValue<ContentIndex>();

		/// <summary>
		/// Built once when the type initializes and indexed by (int)ContentIndex, so entries must
		/// stay in enum order; for example OrdersHistory (3) takes the fourth subtitle.
		/// </summary>
		private static readonly string[] ContentSubtitles =
		{
			AppDictionary.Instance[":OrdersContentSubTitleReview"],
			AppDictionary.Instance[":OrdersContentSubTitleTransactions"],
			AppDictionary.Instance[":OrdersContentSubTitleViewer"],
			AppDictionary.Instance[":OrdersContentSubTitleHistory"],
		};

		public readonly SharedValue<ValuationCurrencyType> ValuationCurrencyReview = new SharedValue<ValuationCurrencyType>();
		public readonly SharedValue<ValuationCurrencyType> ValuationCurrencyHistory = new SharedValue<ValuationCurrencyType>();
		public readonly SharedValue<ValuationCurrencyType> ValuationCurrencyTransactions = new SharedValue<ValuationCurrencyType>();

		protected OrdersContent( ContentIndex contentIndex )
		{
			SelectedContentScreen.Value = contentIndex;
			GenerateData();
		}

		public OrdersContent()
		{
			SelectedContentScreen.Value = ContentIndex.Orders;
			GenerateData();
		}

		private void GenerateData()
		{
			Title = AppDictionary.Instance[":OrdersContentTitleGeneratedData"];
			Subtitle = " ";

			// Each call to GenerateData adds one more ValueChanged handler; the direct call then
			// sets the subtitle for the screen already selected.
			SelectedContentScreen.ValueChanged += UpdateSubtitle;
			UpdateSubtitle( SelectedContentScreen.Value );
		}

		private void UpdateSubtitle( ContentIndex index )
		{
			// A value outside 0 to 3 indexes past the array and throws IndexOutOfRangeException.
			Subtitle.StringValue = ContentSubtitles[ (int) index ];
		}

		public override bool GenerateView( TabbedPanelController panelController )
		{
			// When no shared instance exists, GenerateData runs again on this object, adding a
			// second subtitle handler.
			if ( m_current == null )
			{
				GenerateData();
			}

			base.GenerateView( panelController );

			// The view is built only on the first call; later calls keep View and just report
			// whether it is set.
			if ( View == null )
			{
				DefinitionFile definitionFile = ContentLoader.Current.Load<DefinitionFile>("[BRAND]/[VERSION]/Views/Orders" );
				if ( definitionFile != null )
				{
					OrdersController controller = new OrdersController( this );
					View = (UiView)definitionFile.CreateInstance( controller );
					View.Controller = controller;
					// Casting null yields null, so this is false when CreateInstance returns null;
					// a non-UiView result would already have thrown at the cast.
					return ( View is UiView );
				}
			}

			return ( View != null );
		}

		public override bool CanAttachPanel( PanelType panelType )
		{
			return panelType.HasFlag( PanelType.Small );
		}

		public override int FillToolbar()
		{
			// Outlook and any other value get no currency section, only the tab toolbar.
			switch( SelectedContentScreen.Value )
			{
			case ContentIndex.Orders:
				{
					FillToolbarValuation( ValuationCurrencyReview );
				}
				break;

			case ContentIndex.OrdersHistory:
				{
					FillToolbarValuation( ValuationCurrencyHistory );
				}
				break;

			case ContentIndex.Transactions:
				{
					FillToolbarValuation( ValuationCurrencyTransactions );
				}
				break;
			}
			FillTabToolbar();
			return int.MaxValue;
		}

		protected override void Deserialize( XNode node )
		{
			base.Deserialize( node );
			XSerializer serializer = new XSerializer( node );

			// Missing keys fall back to the Orders screen and Settlement currency.
			SelectedContentScreen.Value = serializer.Deserialize<ContentIndex>( "SelectedContentScreen", ContentIndex.Orders );
			ValuationCurrencyReview.Value = serializer.Deserialize<ValuationCurrencyType>("ValuationCurrencyReview",ValuationCurrencyType.Settlement);
			ValuationCurrencyHistory.Value = serializer.Deserialize<ValuationCurrencyType>("ValuationCurrencyHistory",ValuationCurrencyType.Settlement);
			ValuationCurrencyTransactions.Value = serializer.Deserialize<ValuationCurrencyType>("ValuationCurrencyTransactions",ValuationCurrencyType.Settlement);
			UpdateSubtitle( SelectedContentScreen.Value );

			// The exact-type check stops subclasses from taking over the shared instance.
			if ( GetType() == typeof( OrdersContent ) )
			{
				m_current = this;
			}
		}

		protected override void Serialize( XNode node )
		{
			base.Serialize( node );
			XSerializer serializer = new XSerializer( node );

			serializer.Serialize( "SelectedContentScreen", SelectedContentScreen.Value );
			serializer.Serialize("ValuationCurrencyReview", ValuationCurrencyReview.Value);
			serializer.Serialize("ValuationCurrencyHistory", ValuationCurrencyHistory.Value);
			serializer.Serialize("ValuationCurrencyTransactions", ValuationCurrencyTransactions.Value);
		}

		/// <summary>
		/// Adds a Currency section with Settlement and Quote items, passing each
		/// IsValuationCurrencyPriceEnabled and whether targetValue already holds its currency.
		/// </summary>
		private void FillToolbarValuation( SharedValue<ValuationCurrencyType> targetValue )
		{
			// Captures targetValue, so a pick updates only the setting of the screen that filled
			// the toolbar; the panel is saved only while OrdersController.Current is set.
			void OnChooseCurrency( ValuationCurrencyType currencyType )
			{
				targetValue.Value = currencyType;
				if ( OrdersController.Current != null )
				{
					SerializePanel();
				}
			}

			ToolbarSection currency = ToolbarController.Current.Toolbar.AddSection( AppDictionary.Instance[":OrdersContentToolbarSectionCurrency"] );

			bool enableValuationCurrency = IsValuationCurrencyPriceEnabled;
			
			currency.AddItem( AppDictionary.Instance[":OrdersContentToolbarSettlements"], "[BRAND]/Ui/Toolbar/SettlementCurrency", enableValuationCurrency,
				() => OnChooseCurrency( ValuationCurrencyType.Settlement ), targetValue.Value == ValuationCurrencyType.Settlement );

			currency.AddItem( AppDictionary.Instance[":OrdersContentToolbarQuotes"], "[BRAND]/Ui/Toolbar/QuoteCurrency", enableValuationCurrency,
				() => OnChooseCurrency( ValuationCurrencyType.Quote ), targetValue.Value == ValuationCurrencyType.Quote );
		}
	}
}

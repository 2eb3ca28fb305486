/*
 * A table row for this market that opens the order form from its buy and sell actions only while
 * CanTrade is true. It keeps each price level's has-offer flag in step with whether that level's
 * volume has a value. Register adds the type to TableItem's registry.
 */
using Sitana.Framework.Cs;
using Welralin.CommonUi.DataObjects;
using Welralin.FenveTec.Controllers;
using ElteVex.Enums;
using static Welralin.CommonUi.Views.UiDispositionAndContent;

namespace Welralin.FenveTec.Logic
{
	public class TableItemBos : TableItem
	{

		public static void Register()
		{
			TableItem.Register(typeof(TableItemBos));
		}

		/// <summary>
		/// New rows show the post-chart panel with the first panel selected.
		/// </summary>
		public TableItemBos()
		{
			ShowPostChartPanel = true;
			SelectedPanel = 0;
		}

		public override int SlidePosition
		{
			set
			{
				
			}
		}

		public override void Buy(int offer)
		{
			if (CanTrade.Value)
			{
				MakeOrderController.Show(Side.buy, Symbol, OrderSide.SideValue.Buy, offer);	
			}
		}

		public override void Sell(int offer)
		{
			if (CanTrade.Value)
			{
				MakeOrderController.Show(Side.buy, Symbol, OrderSide.SideValue.SellShort, offer);	
			}
		}

		/// <summary>
		/// The loop variable is copied into index because a for loop shares one variable across
		/// iterations. Without the copy, every handler would read the final value of i.
		/// </summary>
		protected override void Init()
		{
			base.Init();

			for (int i = 0; i < VolumeBuy.Length; i++)
			{
				int index = i;

				VolumeBuy[i].Value.ValueChanged += delegate (FieldValue s) 
				{
					HasBuyOffer[index].Value = s.HasValue;
				};
			}

			
			for (int i = 0; i < VolumeSell.Length; i++)
			{
				int index = i;

				VolumeSell[i].Value.ValueChanged += delegate (FieldValue s) 
				{
					HasSellOffer[index].Value = s.HasValue;
				};
			}
		}
	}
}

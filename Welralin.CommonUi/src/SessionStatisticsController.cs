/*
 * Receives session statistics from a provider and turns them into bound values for a statistics
 * screen. It fills three increase, no-change and decrease splits (symbol count, turnover and
 * transaction count), their totals, and four lists of top symbols. When the view is added, it
 * resets everything, subscribes to the provider's statistics and listens for changes to the
 * long-names setting. When the view is removed, it stops the subscription and unhooks the
 * listener. Statistics and index changes are written to the bound values through
 * UiTask.BeginInvoke, and the two registered content sliders copy their selected page back into
 * the shared content object.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welralin.CommonUi.Charts;
using Welralin.CommonUi.DataObjects;
using ElteVex.Containers;
using ElteVex.Interfaces;
using ElteVex.Provider;
using static ElteVex.Provider.AvailableProviders;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Content;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using Welralin.CommonUi;

namespace Welralin.CommonUi
{
	public class SessionStatisticsController : UiController, IStatisticsReceiver
	{
		/// <summary>
		/// Row count of each top list: Init pads every list to this many rows, and the fill methods
		/// write at most this many.
		/// </summary>
		private static readonly int MaxElelemtnCount = 5;
		
		private readonly SessionStatisticsContent _sessionStatisticsContent;
		/// <summary>
		/// Stays null until the first OnSessionChanged; only its date part is ever compared.
		/// </summary>
		private DateTime? _sessionDate;
		
		private UiContentSlider _contentChartSlider;
		private UiContentSlider _contentSymbolsSlider;

		public int SelectedChartPanel
		{
			get
			{
				return _sessionStatisticsContent.SelectedChartPanel;
			}
			set
			{
				_sessionStatisticsContent.SelectedChartPanel = value;
			}
		}
		
		public int SelectedSymbolPanel
		{
			get
			{
				return _sessionStatisticsContent.SelectedSymbolPanel;
			}
			set
			{
				_sessionStatisticsContent.SelectedSymbolPanel = value;
			}
		}

		#region Shared values
		/// <summary>
		/// Each triple holds the increase, no-change and decrease parts of one split. Init sets
		/// them to 0, 100 and 0, so the whole split shows as unchanged until statistics arrive;
		/// OnStatistics then writes the raw counts or turnovers into them.
		/// </summary>
		public readonly SharedValue<double> SymbolsCountIncreaseValue = new SharedValue<double>();
		public readonly SharedValue<double> SymbolsCountNoChangeValue = new SharedValue<double>();
		public readonly SharedValue<double> SymbolsCountDecreaseValue = new SharedValue<double>();

		public readonly SharedValue<double> TurnOverIncreaseValue = new SharedValue<double>();
		public readonly SharedValue<double> TurnOverNoChangeValue = new SharedValue<double>();
		public readonly SharedValue<double> TurnOverDecreaseValue = new SharedValue<double>();
		
		public readonly SharedValue<double> TransactionsCountIncreaseValue = new SharedValue<double>();
		public readonly SharedValue<double> TransactionsCountNoChangeValue = new SharedValue<double>();
		public readonly SharedValue<double> TransactionsCountDecreaseValue = new SharedValue<double>();
		
		/// <summary>
		/// The 0 passed here is the same constructor argument that StatisticsItemData passes as its
		/// value precision.
		/// </summary>
		public readonly SharedFieldValue SymbolsCount = new SharedFieldValue (0); 
		public readonly SharedFieldValue TurnOver = new SharedFieldValue (0); 
		public readonly SharedFieldValue TransactionsCount = new SharedFieldValue (0);
		
		/// <summary>
		/// Rows in these lists are created once by Init and then updated or cleared in place;
		/// nothing here removes them.
		/// </summary>
		public readonly ItemsList<StatisticsItemData> Increases = new ItemsList<StatisticsItemData>();
		public readonly ItemsList<StatisticsItemData> Decreases = new ItemsList<StatisticsItemData>();
		public readonly ItemsList<StatisticsItemData> TurnOvers = new ItemsList<StatisticsItemData>();
		public readonly ItemsList<StatisticsItemData> Transactions = new ItemsList<StatisticsItemData>();
		
		/// <summary>
		/// True only when the last statistics had at least one rising or falling symbol.
		/// </summary>
		public readonly SharedValue<bool> IsSession = new SharedValue<bool>();
		
		public readonly SharedString Subtitle = new SharedString ();
		
		public readonly SharedValue<Microsoft.Xna.Framework.Graphics.Texture2D> Icon = new SharedValue<Microsoft.Xna.Framework.Graphics.Texture2D> ();
		#endregion

		/// <summary>
		/// One row of a top list: an upper-case symbol name, a step relative to the list's first
		/// entry, and the raw value. It keeps the symbol so the name can be rebuilt when the
		/// long-names setting changes.
		/// </summary>
		public class StatisticsItemData
		{
			private Symbol _symbol;
			
			public readonly SharedString SymbolName = new SharedString();
			public readonly SharedValue<double> Step = new SharedValue<double>();
			public readonly SharedFieldValue Value;

			public StatisticsItemData(int valuePrecision)
			{
				Value = new SharedFieldValue (valuePrecision);
				// "-" marks an empty row; Clear restores it.
				SymbolName.StringValue = "-";
			}

			public void Update (Symbol symbol, bool longName, double step, double value)
			{
				_symbol = symbol;

				UpdateSymbolName (longName);
				Step.Value = step;
				Value.Set (value);
			}
			
			public void Clear ()
			{
				_symbol = null;
				SymbolName.StringValue = "-";
				Step.Value = 0;
				Value.Clear ();
			}
			
			public override string ToString ()
			{
				return string.Format ("Symbol: {0}, Step: {1}, ValueL {2}", SymbolName.StringValue, Step.Value, Value.Value);
			}

			/// <summary>
			/// After Clear, or before any Update, there is no symbol, so the name stays "-".
			/// </summary>
			public void UpdateSymbolName (bool longName)
			{
				if (_symbol != null)
				{
					SymbolName.StringValue = longName ? _symbol.LongName.ToUpper() : _symbol.ShortName.ToUpper();
				}
			}
		}
		
		public SessionStatisticsController (SessionStatisticsContent sessionStatisticsContent)
		{
			_sessionStatisticsContent = sessionStatisticsContent;
			SelectedChartPanel = _sessionStatisticsContent.SelectedChartPanel;
		}

		public void OnViewAdded () 
		{
			// Init runs before subscribing, so each list already holds five rows when the fill
			// methods write rows by index.
			Init ();

		    var provider = ProvidersManager.Instance.Get(ProviderCode.Nom);
		    provider.SubscribeStatistics(this);
			SingletonSettings<CommonSettings>.Instance.LongNamesChanged += OnLongNamesChanged;
		}

		public void OnViewRemoved () 
		{
		    var provider = ProvidersManager.Instance.Get(ProviderCode.Nom);
           
            // Unlike SubscribeStatistics, this stop call is not given the receiver.
            provider.StopSubscribeStatistics();
			SingletonSettings<CommonSettings>.Instance.LongNamesChanged -= OnLongNamesChanged;
		}

		/// <summary>
		/// A call on the same calendar day as the stored date is ignored, whatever the time. For
		/// example, 10:00 and then 15:00 on one day resets only once. The first call, or a new day,
		/// stores the date and resets all values.
		/// </summary>
		public void OnSessionChanged (DateTime sessionDate)
		{
			if (_sessionDate != null)
			{
				if (_sessionDate.Value.Date == sessionDate.Date)
				{
					return;
				}
			}

			_sessionDate = sessionDate;
			Init ();
		}
		
		private void Init ()
		{
			SymbolsCount.Clear ();
			TurnOver.Clear ();
			TransactionsCount.Clear ();
			
			SymbolsCountNoChangeValue.Value = 100;
			SymbolsCountIncreaseValue.Value = 0;
			SymbolsCountDecreaseValue.Value = 0;

			TurnOverNoChangeValue.Value = 100;
			TurnOverIncreaseValue.Value = 0;
			TurnOverDecreaseValue.Value = 0;

			TransactionsCountNoChangeValue.Value = 100;
			TransactionsCountIncreaseValue.Value = 0;
			TransactionsCountDecreaseValue.Value = 0;
			
			// Precision 2 for the percent-change lists, 0 for the turnover and transaction lists.
			FillEmptyByEmptyValues(Increases, 2);
			FillEmptyByEmptyValues(Decreases, 2);
			
			FillEmptyByEmptyValues(TurnOvers, 0);
			FillEmptyByEmptyValues(Transactions, 0);

			IsSession.Value = false;
		}
		
		public void OnStatistics(SessionStatistics sessionStatistics)
		{	
			// Worked out on the calling thread. When no symbol rose or fell, the method returns
			// here and the bound values keep what Init or the previous statistics left.
			IsSession.Value = sessionStatistics.IncreaseData.SymbolCount > 0 || sessionStatistics.DecreaseData.SymbolCount > 0;

			if (IsSession.Value == false)
			{
				return;
			}

			// The bound values are written on the UI thread through UiTask, as in OnIndexChange.
			UiTask.BeginInvoke(() => {
				SymbolsCountIncreaseValue.Value = sessionStatistics.IncreaseData.SymbolCount;
				SymbolsCountNoChangeValue.Value = sessionStatistics.NoChangeData.SymbolCount;
				SymbolsCountDecreaseValue.Value = sessionStatistics.DecreaseData.SymbolCount;

				SymbolsCount.Set(sessionStatistics.SymbolsCount);
				
				TurnOverIncreaseValue.Value = sessionStatistics.IncreaseData.TurnOver;
				TurnOverNoChangeValue.Value = sessionStatistics.NoChangeData.TurnOver;
				TurnOverDecreaseValue.Value = sessionStatistics.DecreaseData.TurnOver;

				TurnOver.Set(sessionStatistics.TurnOver);

				TransactionsCountIncreaseValue.Value = sessionStatistics.IncreaseData.TransactionCount;
				TransactionsCountNoChangeValue.Value = sessionStatistics.NoChangeData.TransactionCount;
				TransactionsCountDecreaseValue.Value = sessionStatistics.DecreaseData.TransactionCount;

				TransactionsCount.Set(sessionStatistics.TransactionsCount);
				
				// Read once so that all four lists use the same name setting.
				var name = SingletonSettings<CommonSettings>.Instance.LongNames;
				
				FillUpsAndDowns (sessionStatistics.SymbolsTheHighesIncrease, Increases, name);				
				FillUpsAndDowns (sessionStatistics.SymbolsTheHighesDecrease, Decreases, name);
				
				FillTurnOvers (sessionStatistics.SymbolsTheHighesTurnOver, TurnOvers, name);
				FillTansactions (sessionStatistics.SymbolsTheHighesTransactionCount, Transactions, name);
			});
		}

		/// <summary>
		/// The thresholds use strict comparisons. A change of 1.5 gives Rises, exactly 2 also gives
		/// Rises, exactly 0.5 falls through to Balance, and -0.7 gives WeakFalls.
		/// </summary>
		public void OnIndexChange(double change)
		{
			string icon = "Ui/StatisticsFaceNeutral";
			// These defaults cover every change from -0.5 to 0.5 inclusive.
			string subtitle = AppDictionary.Instance[":Balance"];

			if (change > 2)
			{
				icon = "Ui/StatisticsFaceHappy";
				subtitle = AppDictionary.Instance[":StrongRises"];	
			}
			else if (change > 1)
			{
				icon = "Ui/StatisticsFaceHappy";
				subtitle = AppDictionary.Instance[":Rises"];	
			}
			else if (change > 0.5)
			{
				icon = "Ui/StatisticsFaceHappy";
				subtitle = AppDictionary.Instance[":WeakRises"];	
			}
			else if (change < -2)
			{
				icon = "Ui/StatisticsFaceSad";
				subtitle = AppDictionary.Instance[":StrongFalls"];	
			}
			else if (change < -1)
			{
				icon = "Ui/StatisticsFaceSad";
				subtitle = AppDictionary.Instance[":Falls"];	
			}
			else if (change < -0.5)
			{
				icon = "Ui/StatisticsFaceSad";
				subtitle = AppDictionary.Instance[":WeakFalls"];	
			}

			// Both the subtitle and the texture load happen on the UI thread.
			UiTask.BeginInvoke(() => { 
				Subtitle.StringValue = subtitle;
				Icon.Value = ContentLoader.Current.Load<Microsoft.Xna.Framework.Graphics.Texture2D>(icon);
			});				
		}

		/// <summary>
		/// These three overloads only pick which field of SymbolStatistics feeds the shared fill
		/// method.
		/// </summary>
		private void FillUpsAndDowns (List<SymbolStatistics> sourceList, ItemsList<StatisticsItemData> destinationList, bool longName)
		{
			FillTansactions (sourceList, destinationList, longName, item => item.PercentChange);
		}
		
		private void FillTurnOvers (List<SymbolStatistics> sourceList, ItemsList<StatisticsItemData> destinationList, bool longName)
		{
			FillTansactions (sourceList, destinationList, longName, item => item.TurnOver);
		}
		
		private void FillTansactions (List<SymbolStatistics> sourceList, ItemsList<StatisticsItemData> destinationList, bool longName)
		{
			FillTansactions(sourceList, destinationList, longName, item => item.TransactionCount);
		}

		/// <summary>
		/// Each step is the item's value divided by the value of the list's first item. For
		/// example, values 200, 150 and 50 give steps 1, 0.75 and 0.25. When the first value is 0,
		/// every step is 0. At most five source items are used.
		/// </summary>
		private void FillTansactions (List<SymbolStatistics> sourceList, ItemsList<StatisticsItemData> destinationList, bool longName, Func<SymbolStatistics,double> funct)
		{
			if (sourceList.Count > 0)
			{
				double max = funct (sourceList[0]);

				for (int i = 0; i < Math.Min(MaxElelemtnCount, sourceList.Count); i++)
				{
					SymbolStatistics item = sourceList[i];
					double currentValue = funct(item);
					destinationList[i].Update(item.Symbol, longName, max != 0 ? currentValue / max : 0 , currentValue);
				}
			}

			// Rows past the end of the source are cleared. A source of 3 clears rows 3 and 4, and
			// a source of 7 or more clears nothing.
			for (int i = sourceList.Count; i < MaxElelemtnCount; i++)
			{
				destinationList[i].Clear();
			}
		}
		
		/// <summary>
		/// Existing rows are only cleared and keep the precision they were created with. New rows,
		/// added with the given precision, bring the list up to five.
		/// </summary>
		private void FillEmptyByEmptyValues (ItemsList<StatisticsItemData> destinationList, int valuePrecision)
		{
			for (int i = 0; i < destinationList.Count; i++)
			{
				destinationList[i].Clear();
			}

			while (destinationList.Count < MaxElelemtnCount)
			{
				destinationList.Add(new StatisticsItemData(valuePrecision));
			}	
		}

		/// <summary>
		/// Stores the slider and copies its current index into the shared content's selected panel.
		/// </summary>
		public void RegisterChartsContentSlider(UiContentSlider slider)
		{
			SelectedChartPanel = RegisterContentSlider (ref _contentChartSlider, slider);
		}
		
		public void NextChartPage ()
		{
			SelectedChartPanel = NextPage (_contentChartSlider);
		}
		
		public void PreviousChartPage ()
		{
			SelectedChartPanel = PreviousPage (_contentChartSlider);
		}

		public void RegisterSymbolsContentSlider(UiContentSlider slider)
		{
			SelectedSymbolPanel = RegisterContentSlider (ref _contentSymbolsSlider, slider);
		}
		
		public void NextSymbolPage ()
		{
			SelectedSymbolPanel = NextPage (_contentSymbolsSlider);
		}
		
		public void PreviousSymbolPage ()
		{
			SelectedSymbolPanel = PreviousPage (_contentSymbolsSlider);
		}

		private static int RegisterContentSlider(ref UiContentSlider slider, UiContentSlider newSlider)
		{
			slider = newSlider;
			return slider.SelectedIndex;
		}
		
		/// <summary>
		/// Without a registered slider this returns 0, so the selected panel is set back to 0.
		/// </summary>
		private static int NextPage (UiContentSlider slider)
		{
			if (slider != null)
			{
				slider.ShowNext();
				return slider.SelectedIndex;		
			}

			return 0;
		}
		
		private static int PreviousPage (UiContentSlider slider)
		{
			if (slider != null)
			{
				slider.ShowPrev();
				return slider.SelectedIndex;		
			}

			return 0;
		}
		
		/// <summary>
		/// Names are rebuilt from each row's stored symbol, then the view's layout is recalculated
		/// to fit the changed text.
		/// </summary>
		private void OnLongNamesChanged ()
		{
			var name = SingletonSettings<CommonSettings>.Instance.LongNames;
			
			UpdateSymbolsNames (Increases, name);
			UpdateSymbolsNames (Decreases, name);
			UpdateSymbolsNames (TurnOvers, name);
			UpdateSymbolsNames (Transactions, name);
			
			(View as UiContainer).RecalcLayout();
		}
		
		private void UpdateSymbolsNames(ItemsList<StatisticsItemData> sourceList, bool longName) 
		{
			for (int i = 0; i < sourceList.Count; i++)
			{
				sourceList[i].UpdateSymbolName (longName);
			}
		}
	}
}

/*
 * Shows and edits the chart settings of one instrument: Show opens the screen with the content,
 * and InitPage seeds the shared type, range and interval values from its chart and subscribes to
 * three chart change events. A user change to one of those values shows the wait indicator, pushes
 * the change into the chart and serializes the panel. The chart's events then hide the indicator.
 * After an interval change the chart's range and type are read back under _readingBack, so the
 * type and range handlers don't push them to the chart again. EnableRanges picks which range
 * options fit the chosen interval, and Close removes the subscriptions.
 */
using System;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Welralin.CommonUi.Views;
using ElteVex.Containers;
using ElteVex.Enums;
using Welralin.CommonUi.Serialization;
using Sitana.Framework.Ui.Binding;
using System.Threading.Tasks;
using static Welralin.CommonUi.Views.UiDispositionAndContent;
using Welralin.CommonUi.Charts;
using Welralin.CommonUi.Logic;

namespace Welralin.CommonUi
	{
	public class ChartPropertiesController : DispositionNavigationController
	{
		private Chart _chart;
		private InstrumentContent _content;
		/// <summary>
		/// True only while _chart_ChangeIntervalHandler copies chart state into CurrentRange and
		/// CurrentType; the type and range handlers return early while it is set, so the read-back
		/// issues no new chart change and no serialization.
		/// </summary>
		private bool _readingBack;

		public static void Show(Side side, InstrumentContent content)
			{
            // The content goes under the key "Content", which is the key InitPage reads.
            Disposition.ShowScreen("Views/ChartProperties", false, side,
				new InvokeParam("Content", content));
			}

		public bool EnableReturn 
			{ 
			get
				{ 
				return Services.Get<AppBehavior>().EnableReturnFromDisposition; 
				}
			}

		public override void InitPage(InvokeParameters parameters)
			{
			base.InitPage(parameters);
			
			// Everything below works through the chart taken from this content, so InitPage
			// expects the "Content" parameter that Show passes.
			_content = parameters.Get<InstrumentContent>("Content");
			_chart = _content.Chart;

			// Type and session count changes share one handler that only hides the wait indicator;
			// an interval change has its own handler because it must also read range and type
			// back.
			_chart.ChangeIntervalHandler += new EventHandler<EventArgs>(_chart_ChangeIntervalHandler);
			_chart.ChangeTypeHandler += new EventHandler<EventArgs>(_chart_ChangePropertyHandler);
			_chart.ChangeSessionCountHandler += new EventHandler<EventArgs>(_chart_ChangePropertyHandler);

			EnableEod.Value = _chart.IsSymbolEod;

			// These values are seeded before the ValueChanged handlers below are attached, so
			// seeding does not call back into the chart. For example, a 5-minute interval seeds
			// CurrentInterval with MinuteX5, which is 2.
			CurrentType.Value = (int)_chart.ChartType;
			CurrentRange.Value = (int)ChartHelper.SessionsToRangeIndex(_chart.CurrentSessionCount);
			CurrentInterval.Value = (int)IntervalToIntervalIndex(_chart.CurrentInterval);

			EnableDisableOhlc(_chart.CurrentInterval);

			CurrentType.ValueChanged += new SharedValue<int>.ValueChangedDelegate
				(
				(v) =>
					{
					if (_readingBack) return;
					WaitForResponseVisible.Value = true;
					_chart.ChangeChartType((SeriesView.ViewType)v);
					_content.SerializePanel();
					}
				);

			// This handler does not check _readingBack. After changing the chart it refreshes OHLC
			// availability from the new IntervalData, and EnableRanges reads CurrentInterval.Value
			// rather than v.
			CurrentInterval.ValueChanged += new SharedValue<int>.ValueChangedDelegate
				(
				(v) =>
					{
					WaitForResponseVisible.Value = true;
					IntervalData interval = IntervalIndexToInterval((IntervalIndex)v);
					_chart.ChangeInterval(interval);

					EnableDisableOhlc(interval);
					EnableRanges();
					_content.SerializePanel();
					}
				);

			CurrentRange.ValueChanged += new SharedValue<int>.ValueChangedDelegate
				(
				(v) =>
					{
					if (_readingBack) return;
					WaitForResponseVisible.Value = true;
					
					// The range index is turned into a session count through ChartHelper, the
					// inverse of the conversion used for seeding.
					_chart.ChangeSessionCount(ChartHelper.RangeIndexToSessions((ChartRangeIndex)v));
					_content.SerializePanel();
					}
				);

			// Range availability must match the interval seeded above before the user touches
			// anything.
			EnableRanges();
			}

		/// <summary>
		/// The indicator is cleared on a task started with Task.Factory.StartNew, so it is not
		/// cleared inside the chart's own event call.
		/// </summary>
		void _chart_ChangePropertyHandler(object sender, EventArgs e)
			{
			Task.Factory.StartNew(() => 
				{ 
				WaitForResponseVisible.Value = false; 
				});
			}

		void _chart_ChangeIntervalHandler(object sender, EventArgs e)
			{
			Task.Factory.StartNew(() =>
				{
				// The flag is set before both assignments and cleared before the indicator is
				// hidden, so neither assignment triggers ChangeSessionCount or ChangeChartType.
				_readingBack = true;
				CurrentRange.Value = (int)ChartHelper.SessionsToRangeIndex(_chart.CurrentSessionCount);
				CurrentType.Value = (int)_chart.ChartType;
				_readingBack = false;
				WaitForResponseVisible.Value = false;
				});
			}

		public void Return()
			{
			// Close runs first and removes the chart subscriptions; the content is told about the
			// return only after that.
			Close();
			_content.ReturnedFromSubmenu();
			}

		public override void Close()
			{
			base.Close();
			// Removing a newly created delegate works because delegate removal matches by target
			// and method, so these lines undo the three += lines in InitPage.
			_chart.ChangeIntervalHandler -= new EventHandler<EventArgs>(_chart_ChangeIntervalHandler);
			_chart.ChangeTypeHandler -= new EventHandler<EventArgs>(_chart_ChangePropertyHandler);
			_chart.ChangeSessionCountHandler -= new EventHandler<EventArgs>(_chart_ChangePropertyHandler);
			}

		private void EnableDisableOhlc(IntervalData interval)
			{
			// OHLC is disabled only for single-tick intervals: Tick×1 gives false, Tick×2 gives
			// true and Minute×1 gives true.
			EnableOhlc.Value = interval.Interval != ElteVex.Enums.Interval.Tick || interval.Multiplicity > 1;
			}

		private IntervalData IntervalIndexToInterval(IntervalIndex index)
			{
			// Tick×1 is the starting value, so IntervalIndex.Tick or any unmatched index yields a
			// one-tick interval.
			IntervalData interval = new IntervalData(ElteVex.Enums.Interval.Tick, 1);
			switch (index)
				{
				case IntervalIndex.MinuteX1:
					interval.Interval = ElteVex.Enums.Interval.Minute;
					interval.Multiplicity = 1;
					break;
				case IntervalIndex.MinuteX5:
					interval.Interval = ElteVex.Enums.Interval.Minute;
					interval.Multiplicity = 5;
					break;
				case IntervalIndex.MinuteX10:
					interval.Interval = ElteVex.Enums.Interval.Minute;
					interval.Multiplicity = 10;
					break;
				case IntervalIndex.MinuteX15:
					interval.Interval = ElteVex.Enums.Interval.Minute;
					interval.Multiplicity = 15;
					break;
				case IntervalIndex.MinuteX20:
					interval.Interval = ElteVex.Enums.Interval.Minute;
					interval.Multiplicity = 20;
					break;
				case IntervalIndex.Hour:
					interval.Interval = ElteVex.Enums.Interval.Hour;
					interval.Multiplicity = 1;
					break;
				case IntervalIndex.Day:
					interval.Interval = ElteVex.Enums.Interval.Day;
					interval.Multiplicity = 1;
					break;
				}

			return interval;
			}

		/// <summary>
		/// Maps the interval kind back to an index. Hour and Day ignore the multiplicity, so a
		/// 2-hour interval gives Hour. A minute multiplicity other than 1, 5, 10, 15 or 20, or any
		/// other kind, falls through to Tick.
		/// </summary>
		private IntervalIndex IntervalToIntervalIndex(IntervalData interval)
			{
			switch (interval.Interval)
				{
				case ElteVex.Enums.Interval.Minute:
					switch (_chart.CurrentInterval.Multiplicity)
						{
						case 1:
							return IntervalIndex.MinuteX1;
						case 5:
							return IntervalIndex.MinuteX5;
						case 10:
							return IntervalIndex.MinuteX10;
						case 15:
							return IntervalIndex.MinuteX15;
						case 20:
							return IntervalIndex.MinuteX20;
						}
					break;
				case ElteVex.Enums.Interval.Hour:
					return IntervalIndex.Hour;
				case ElteVex.Enums.Interval.Day:
					return IntervalIndex.Day;
				}
			return IntervalIndex.Tick;
			}



		/// <summary>
		/// CurrentInterval stores these members as ints, from Tick = 0 up to Day = 7, so their
		/// order must match the option indices the view uses.
		/// </summary>
		enum IntervalIndex
			{
			Tick = 0,
			MinuteX1,
			MinuteX5,
			MinuteX10,
			MinuteX15,
			MinuteX20,
			Hour,
			Day
			}

		/// <summary>
		/// These three hold enum values cast to int: a SeriesView.ViewType, a ChartRangeIndex and
		/// an IntervalIndex.
		/// </summary>
		public readonly SharedValue<int> CurrentType = new SharedValue<int>();
		public readonly SharedValue<int> CurrentRange = new SharedValue<int>();
		public readonly SharedValue<int> CurrentInterval = new SharedValue<int>();
		public readonly SharedValue<bool> EnableOhlc = new SharedValue<bool>();
		public readonly SharedValue<bool> EnableEod = new SharedValue<bool>();

		/// <summary>
		/// Each flag gates one range option; EnableRanges assigns every one of them for every
		/// interval.
		/// </summary>
		public readonly SharedValue<bool> Enable1D = new SharedValue<bool>();
		public readonly SharedValue<bool> Enable3D = new SharedValue<bool>();

		public readonly SharedValue<bool> Enable1T = new SharedValue<bool>();
		public readonly SharedValue<bool> Enable2T = new SharedValue<bool>();

		public readonly SharedValue<bool> Enable1M = new SharedValue<bool>();
		public readonly SharedValue<bool> Enable3M = new SharedValue<bool>();
		public readonly SharedValue<bool> Enable6M = new SharedValue<bool>();

		public readonly SharedValue<bool> Enable1R = new SharedValue<bool>();
		public readonly SharedValue<bool> Enable2R = new SharedValue<bool>();
		public readonly SharedValue<bool> Enable5R = new SharedValue<bool>();

		public readonly SharedValue<bool> Enablemax = new SharedValue<bool>();

		/// <summary>
		/// Set true when the user changes a value and false when the chart raises the matching
		/// event.
		/// </summary>
		public readonly SharedValue<bool> WaitForResponseVisible = new SharedValue<bool>();

		/// <summary>
		/// Availability widens as the interval gets coarser. Tick, 1m and 5m allow up to Enable1M;
		/// 10 to 20 minutes add 3M; Hour adds 6M; Day enables every option. An index outside the
		/// enum disables all of them.
		/// </summary>
		void EnableRanges()
			{
			switch ((IntervalIndex)CurrentInterval.Value)
				{
				case IntervalIndex.Tick:
				case IntervalIndex.MinuteX1:
				case IntervalIndex.MinuteX5:
					Enable1D.Value = true;
					Enable3D.Value = true;
					Enable1T.Value = true;
					Enable2T.Value = true;
					Enable1M.Value = true;
					Enable3M.Value = false;
					Enable6M.Value = false;
					Enable1R.Value = false;
					Enable2R.Value = false;
					Enable5R.Value = false;
					Enablemax.Value = false;
					break;
				case IntervalIndex.MinuteX10:
				case IntervalIndex.MinuteX15:
				case IntervalIndex.MinuteX20:
					Enable1D.Value = true;
					Enable3D.Value = true;
					Enable1T.Value = true;
					Enable2T.Value = true;
					Enable1M.Value = true;
					Enable3M.Value = true;
					Enable6M.Value = false;
					Enable1R.Value = false;
					Enable2R.Value = false;
					Enable5R.Value = false;
					Enablemax.Value = false;
					break;
				case IntervalIndex.Hour:
					Enable1D.Value = true;
					Enable3D.Value = true;
					Enable1T.Value = true;
					Enable2T.Value = true;
					Enable1M.Value = true;
					Enable3M.Value = true;
					Enable6M.Value = true;
					Enable1R.Value = false;
					Enable2R.Value = false;
					Enable5R.Value = false;
					Enablemax.Value = false;
					break;
				case IntervalIndex.Day:
					Enable1D.Value = true;
					Enable3D.Value = true;
					Enable1T.Value = true;
					Enable2T.Value = true;
					Enable1M.Value = true;
					Enable3M.Value = true;
					Enable6M.Value = true;
					Enable1R.Value = true;
					Enable2R.Value = true;
					Enable5R.Value = true;
					Enablemax.Value = true;
					break;
				default:
					Enable1D.Value = false;
					Enable3D.Value = false;
					Enable1T.Value = false;
					Enable2T.Value = false;
					Enable1M.Value = false;
					Enable3M.Value = false;
					Enable6M.Value = false;
					Enable1R.Value = false;
					Enable2R.Value = false;
					Enable5R.Value = false;
					Enablemax.Value = false;
					break;
				}
			}
		}
	}

/*
 * Builds and draws a complete price chart: a main value series in one of four styles, optional
 * volume and LOP series, indicator series grouped per pointer type, a reference line, header texts
 * and a time axis. Regeneration runs in phases. RegenerateChartBegin clears cached output, creates
 * missing views, finds the shared min/max over the value and indicator series, and sizes the value
 * axis. FinishGeneratelabels adds indicator labels. RegenerateChartEnd narrows the width by the
 * axis, aggregates series to pixels, builds the time axis and normalizes positions using the
 * min/max stored by the first phase. DrawSeries and DrawBackground then render those cached
 * results, and views nulled by type changes, size changes or RemoveViews are rebuilt lazily in
 * PrepareVertices.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ElteVex;
using ElteVex.EnumTools;
using ElteVex.HistoryData;
using ElteVex.Pointers;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Welralin.CommonUi.Logic;

namespace Welralin.CommonUi.Charts
{
	/// <summary>
	/// Obsługa całości wykresu razem z danymi oraz wskaźnikami.
	/// </summary>
	internal class ChartView: ChartViewBase
	{
		#region constants
		/// <summary>
		/// Minimum horizontal gap, in the same units as label text positions, kept between the end
		/// of one time-axis label and the start of the next; closer labels are blanked by
		/// ReduceLabels and ReduceLastLabel.
		/// </summary>
		private const int MinTimeAxisLineDistance = 20;
		#endregion

		/// <summary>
		/// Groups the series views produced for one pointer type with the colour of its first
		/// series, which GenerateHeader uses for that pointer's header text.
		/// </summary>
		private class PoinerToView
		{
			public readonly PointerType PointerType;
			public readonly ColorWrapper FirstSeriesColor;
			/// <summary>
			/// An empty list means the views must be rebuilt; CreatePointerSeriesViews() does that
			/// during PrepareVertices.
			/// </summary>
			public readonly List<SeriesView> Views = new List<SeriesView>();

			internal PoinerToView(PointerType pointerType, ColorWrapper firstSeriesColor)
			{
				PointerType = pointerType;
				FirstSeriesColor = firstSeriesColor;
			}

			internal void OnDraw(SeriesView.DrawSeriesViewArguments args)
			{
				for (int pos = 0; pos < Views.Count; ++pos)
				{
					Views[pos].OnDraw(args);
				}
			}

			internal void ClearGeneratedData()
			{
				Views.ForEach((view) => view.ClearGeneratedData());
			}
		}
		/// <summary>
		/// Typ wykresu
		/// </summary>
		private SeriesView.ViewType _valueViewType;

		/// <summary>
		/// Widok wykresu
		/// </summary>
		private SeriesView _valueView;

		/// <summary>
		/// Widok wolumenu
		/// </summary>
		private SeriesView _volumeView;

		/// <summary>
		/// Widok LOP.
		/// </summary>
		private SeriesView _lopView;

		/// <summary>
		/// Lista widoków wskaźników
		/// </summary>
		private readonly List<PoinerToView> _pointerToViews = new List<PoinerToView>();

		/// <summary>
		/// Pozycja referencji.
		/// </summary>
		private float? _referencePosition;

		/// <summary>
		/// Tekst referencji
		/// </summary>
		private readonly System.Text.StringBuilder _referenceText = new System.Text.StringBuilder();

		/// <summary>
		/// Nagłówki wykresu.
		/// </summary>
		private readonly List<Pair<string, ColorWrapper>> _headers = new List<Pair<string, ColorWrapper>>();


		/// <summary>
		/// Typ wykresu.
		/// </summary>
		public SeriesView.ViewType ChartType { get { return _valueViewType; } }

		/// <summary>
		/// Konstruktor.
		/// </summary>
		/// <param name="chartModel">Model danych.</param>
		/// <param name="zoomManipulator">Zoom.</param>
		/// <param name="seriesViewType">Typ wykresu.</param>
		public ChartView(ChartModel chartModel, ChartZoomManipulator zoomManipulator, SeriesView.ViewType seriesViewType)
			: base(chartModel, zoomManipulator)
		{
			// In enlarged mode DrawBackground also draws the value axis.
			IsEnlarged = true;
			_valueViewType = seriesViewType;
			// Selects the full value axis rather than the simple one, which also gives the LOP
			// series its margin in NormalizeLop.
			Option(ChartOptions.SimpleValueAxis, false);
			Option(ChartOptions.DrawHeaders, true);
		}

		/// <summary>
		/// Returns false, with args left null, when there is nothing to draw: no value series,
		/// drawing disabled, no data, an empty zoom window or no min/max in the visible range. On
		/// success args carries the axis width and the full area width that RegenerateChartEnd
		/// needs.
		/// </summary>
		internal override bool RegenerateChartBegin(out RegenerateChartArgs args)
		{
			// Cached vertices and the reference position are dropped before any early return, so a
			// failed regeneration leaves nothing from the previous pass to draw.
			ClearGeneratedData();
			args = null;

			if (_model.ValueSeries == null || CanDraw == false || !_model.HasData)
			{
				return false;
			}

			// Creates any views that were nulled, so _valueView is set from here on; an unknown
			// chart type throws instead.
			PrepareVertices();

			// Zoom indices are updated before DisplayCount is read below.
			MoveIndices();

			if (_zoomManipulator.DisplayCount == 0)
			{
				return false;
			}

			// wysokość labelek na dole
			if (Option(ChartOptions.TimeAxis))
			{
				// The height of one digit, scaled and rounded up, plus the margin gives the time
				// axis strip height. For example, a 13.2 glyph at scale 1 with margin 4 gives 14 +
				// 4 = 18.
				var dummySize = _axisFont.Font.MeasureString("0", 0f, 1f);
				int height = (int)System.Math.Ceiling(dummySize.Y * _axisFont.Scale);
				_timeAxisHeight = height + _timeAxisMargin;
			}
			else
			{
				_timeAxisHeight = 0;
			}

			// rysowanie serii
			Single minValue = Single.MaxValue;
			Single maxValue = Single.MinValue;
			// The price range starts from the value series; a false return means it has no usable
			// values in the visible window.
			if (_valueView.GetMinMaxFromSeries(_zoomManipulator.FirstIndex, _zoomManipulator.DisplayCount, out minValue, out maxValue) == false)
			{
				return false;
			}

			// Each pointer's visible min/max widens the shared range so its lines stay on screen;
			// pointers that report no min/max are skipped.
			_pointerToViews.ForEach((pointerToView) =>
			{
				Single pointerMinValue;
				Single pointerMaxValue;
				if (CalculateMinMaxForPointer(pointerToView.Views, _zoomManipulator.FirstIndex, _zoomManipulator.DisplayCount, out pointerMinValue, out pointerMaxValue))
				{
					minValue = Math.Min(minValue, pointerMinValue);
					maxValue = Math.Max(maxValue, pointerMaxValue);
				}
			});

			if (_volumeView != null)
			{
				// Volume and LOP are scaled within their own heights in NormalizeVolume and
				// NormalizeLop, so here they only prepare last-value labels and do not touch
				// minValue or maxValue.
				_volumeView.PrepareLastValue(_zoomManipulator.FirstIndex, _zoomManipulator.DisplayCount);
			}
			if (_lopView != null)
			{
				_lopView.PrepareLastValue(_zoomManipulator.FirstIndex, _zoomManipulator.DisplayCount);
			}

			args = new RegenerateChartArgs();
			GenerateLastValuesLabels();
			// The axis height excludes the time axis strip. minValue and maxValue come back by
			// ref, possibly adjusted by the axis generator, and those values are stored for
			// NormalizeSeries.
			args.axisWidth = GenerateValueAxis(_areaWithoutHeaderSize.Y - _timeAxisHeight, _timeAxisHeight, true, ref minValue, ref maxValue);
			// _width temporarily holds the full area width; RegenerateChartEnd narrows it by the
			// axis.
			_width = args.width = (int)_areaWithoutHeaderSize.X;

			_minValue = minValue;
			_maxValue = maxValue;

			return true;
		}

		/// <summary>
		/// Builds the extreme-value labels of every pointer within maxWidth, then returns
		/// _theLongestAxisValueLabelWidth as left by GenerateLastValuesLabels and that pointer
		/// label generation.
		/// </summary>
		internal override int FinishGeneratelabels(int maxWidth)
		{
			// Label z wartościami skrajnymi wskaźników
			for (int series = 0; series < _pointerToViews.Count; ++series)
			{
				GenerateLastValuesForPointers(_pointerToViews[series].Views, maxWidth);
			}

			return _theLongestAxisValueLabelWidth;
		}

		internal override void RegenerateChartEnd(RegenerateChartArgs args)
		{
			// Plot width is the full width minus the axis, its margin and one more unit. For
			// example, 800 - (60 + 5 + 1) = 734.
			_width = args.width - (args.axisWidth + _axisMargin + 1);
			args.TimeLines = _timeLines;
			UpdateManipulatorWidth(_width);
			// Order matters here. The header comes after the width is known. Aggregation precedes
			// the time axis, which takes its data from the value view. Normalization comes last
			// and uses the min/max saved in RegenerateChartBegin.
			GenerateHeader();
			AggregateSeries(_width);
			GenerateTimeAxis(_width);
			NormalizeSeries(_minValue, _maxValue);
		}



		/// <summary>
		/// Rysowanie tła.
		/// Tło obejmuje obszar kliencki control-a
		/// </summary>
		/// <param name="batch">Batch</param>
		/// <param name="bottomLeft">Lewy dolny róg.</param>
		/// <param name="forbiddenRange">Zakres współrzędnych poziomych nie nadających się na labelki.</param>
		protected override void DrawBackground(AdvancedDrawBatch batch, Vector2 bottomLeft, Pair<int, int> forbiddenRange)
		{
			// Nothing is drawn until PrepareVertices has created the value view.
			if (_valueView == null)
			{
				return;
			}

			// Rysowanie osi czasu.
			DrawTimeAxis(batch, bottomLeft, _model.HasPointerWithOwnView);

			if (IsEnlarged)
			{
				DrawValueAxis(batch, bottomLeft, forbiddenRange);
			}

			// nagłówek
			if (Option(ChartOptions.DrawHeaders))
			{
				DrawHeader(batch, bottomLeft);
			}
			DrawPointerLabels(batch, bottomLeft);

			// One arguments object is shared by all last-value labels; UpdateTextAndColors
			// retargets it for the reference label.
			DrawValueArguments arguments = new DrawValueArguments(batch, bottomLeft, _axisFont, _lastValueMargin, _timeAxisHeight, _areaWithoutHeaderSize);
			if (Option(ChartOptions.LastValues))
			{
				// LOP
				if (_lopView != null)
				{
					_lopView.DrawLastValue(arguments);
				}
				// Wolumen
				if (_volumeView != null)
				{
					_volumeView.DrawLastValue(arguments);
				}

				// Referencja 
				if (_referencePosition.HasValue && Option(ChartOptions.ReferenceLine))
				{
					// These are the default reference label colours. They switch to the other pair
					// when the last value is above the reference. With no records the defaults
					// stay and index count - 1 is never read.
					ColorWrapper labelColor = _colors[22];
					ColorWrapper textColor = _colors[21];

					double? reference = _model.Reference;
					int count = _model.RecordCount;
					if (0 < count && reference.HasValue && reference.Value < _model.ValueSeries[count - 1])
					{
						labelColor = _colors[19];
						textColor = _colors[18];
					}
					arguments.UpdateTextAndColors(_referenceText, _referencePosition.Value, labelColor, textColor, labelColor);
                    ChartViewBase.DrawLastValue(arguments);
				}

				// Wartość określająca typ wykresu
				if (_valueView != null)
				{
					// The value label is drawn after the LOP, volume and reference labels.
					_valueView.DrawLastValue(arguments);
				}
			}
		}

		/// <summary>
		/// Rysowanie label z wartościami ekstremalnymi wskaźników
		/// </summary>
		/// <param name="batch">Batch</param>
		/// <param name="bottomLeft">Lewy dołu.</param>
		private void DrawPointerLabels(AdvancedDrawBatch batch, Vector2 bottomLeft)
		{
			// Every pointer's views get their extreme-value labels drawn through the base
			// overload.
			for (int series = 0; series < _pointerToViews.Count; ++series)
			{
				var pointer = _pointerToViews[series];
				DrawPointerLabels(batch, bottomLeft, pointer.Views, true);
			}
		}

		protected override void DrawSeries(AdvancedDrawBatch batch, Vector2 bottomLeft)
		{
			if (_valueView == null)
			{
				return;
			}

			// Series stand on top of the time axis strip. Screen Y grows downward from bottomLeft,
			// so the plot's lower edge is bottomLeft.Y minus the strip height.
			float bottom = bottomLeft.Y - _timeAxisHeight;

			// Rysowanie wolumenu.
			if (_volumeView != null)
			{
				// Draw order sets the layering: volume, LOP, indicators, then the price series,
				// with the reference line over everything.
				_volumeView.OnDraw(new SeriesView.DrawSeriesViewArguments() { batch = batch, bottomLeft = bottomLeft, bottom = bottom });
			}

			// lop
			if (_lopView != null)
			{
				_lopView.OnDraw(new SeriesView.DrawSeriesViewArguments() { batch = batch, bottomLeft = bottomLeft, bottom = bottom });
			}

			// Rysowanie wskaźników
			_pointerToViews.ForEach((pointer2View) => pointer2View.OnDraw(new SeriesView.DrawSeriesViewArguments() { batch = batch, bottomLeft = bottomLeft, bottom = bottom }));

			// Rysowanie wykresu ceny
			if (_valueView != null)
			{
				_valueView.OnDraw(new SeriesView.DrawSeriesViewArguments() { batch = batch, bottomLeft = bottomLeft, bottom = bottom });
			}

			// Rysowanie pozycji referencji
			if (_referencePosition.HasValue && Option(ChartOptions.ReferenceLine))
			{
				// Same colour rule as the reference label: another palette entry is used when the
				// last value is above the reference.
				Color referenceColor = _colors[20].Value;

				int count = _model.RecordCount;
				if (0 < count)
				{
					if (_model.Reference.HasValue)
					{
						if (_model.Reference.Value < _model.ValueSeries[count - 1])
						{
							referenceColor = _colors[17].Value;
						}
					}
				}

				// A two-vertex line strip across the plot width. _referencePosition is measured
				// upward from the bottom, so it is subtracted from bottomLeft.Y.
				batch.BeginPrimitive(PrimitiveType.LineStrip, null);
				float yPosition = _referencePosition.Value;
				yPosition = bottomLeft.Y - yPosition;

				batch.PushVertex(new Vector2(bottomLeft.X, yPosition), referenceColor);
				batch.PushVertex(new Vector2(bottomLeft.X + _width, yPosition), referenceColor);
				batch.Flush();
			}
		}

		/// <summary>
		/// Drops all views but keeps the pointer entries with emptied lists, so PrepareVertices
		/// rebuilds every view, indicator views included.
		/// </summary>
		internal void RemoveViews()
		{
			_pointerToViews.ForEach((pointerToView) => pointerToView.Views.Clear());

			_valueView = _volumeView = _lopView = null;
		}

		/// <summary>
		/// Normalizacja pozycji poszczególnych wartości w serii
		/// </summary>
		/// <param name="minValue">Minimalna widoczna wartość.</param>
		/// <param name="maxValue">Maksymalna widoczna wartość.</param>
		private void NormalizeSeries(float minValue, float maxValue)
		{
			// Price and indicators share the min/max range, while volume and LOP are scaled within
			// their own heights.
			NormalizeValue(minValue, maxValue);
			NormalizeVolume();
			NormalizeLop();
			NormalizePointer(minValue, maxValue);
		}

		private void NormalizePointer(float minValue, float maxValue)
		{
			if (_pointerToViews.Count > 0)
			{
				for (int pntPos = 0; pntPos < _pointerToViews.Count; ++pntPos)
				{
					List<SeriesView> series = _pointerToViews[pntPos].Views;
					for (int pos = 0; pos < (int)series.Count; ++pos)
					{
						Single pointerMinValue;
						Single pointerMaxValue;
						// Only series with a min/max in the visible window are normalized. Their
						// own extremes are discarded and the shared price range is used, so
						// indicators line up with prices.
						if (series[pos].GetMinMaxFromSeries(_zoomManipulator.FirstIndex, _zoomManipulator.DisplayCount, out pointerMinValue, out pointerMaxValue))
						{
							series[pos].NormalizeSerie(minValue, maxValue, _areaWithoutHeaderSize.Y - _timeAxisHeight, _timeAxisHeight);
						}
					}
				}
			}
		}

		/// <summary>
		/// Normalizacja pozycji poszczególnych wartości w serii
		/// </summary>
		/// <param name="minValue">Minimalna widoczna wartość.</param>
		/// <param name="maxValue">Maksymalna widoczna wartość.</param>
		void NormalizeValue(float minValue, float maxValue)
		{
			float bottom = _areaWithoutHeaderSize.Y - _timeAxisHeight;
			float start = _timeAxisHeight;
			double? reference = _model.Reference;
			// A flat range would divide by zero, so the divider falls back to 1.
			float divider = (maxValue == minValue) ? 1.0f : (maxValue - minValue);

			// Normalizacja serii.
			_valueView.NormalizeSerie(minValue, maxValue, _areaWithoutHeaderSize.Y-_timeAxisHeight, _timeAxisHeight);

			// Obliczanie pozycji Referencji
			if (reference != null && minValue < reference && reference < maxValue)
			{
				float refUnit = (float)(reference.Value - minValue);
				refUnit = refUnit / divider;
				_referencePosition = refUnit * bottom + start;
			}
			else
			{
				_referencePosition = null;
			}
		}

		/// <summary>
		/// Normalizacja pozycji poszczególnych wartości w wolumenie
		/// </summary>
		void NormalizeVolume()
		{
			if (_volumeView != null)
			{
				// Volume occupies the lowest third of the plot area above the time axis; for
				// example, a plot height of 300 gives 100.
				float volumeHeight = (_areaWithoutHeaderSize.Y - _timeAxisHeight) / 3;
				_volumeView.NormalizeSerie(volumeHeight, _timeAxisHeight);
			}
		}

		/// <summary>
		/// Normalizacja pozycji poszczególnych wartości w lop.
		/// </summary>
		void NormalizeLop()
		{
			if (_lopView != null)
			{
				// With the full value axis, LOP is inset by one twentieth of the plot height, half
				// of it at the bottom. For example, plot height 300 gives margin 15, height 285
				// and a lower offset of strip + 7.5.
				float lopLineMargin = 0;
				if (Option(ChartOptions.SimpleValueAxis) == false)
				{
					lopLineMargin = (_areaWithoutHeaderSize.Y - _timeAxisHeight) / 20;
				}
				float lopHeight = (_areaWithoutHeaderSize.Y - _timeAxisHeight) - lopLineMargin;
				float lopTimeAxisHeight = _timeAxisHeight + lopLineMargin / 2;
				_lopView.NormalizeSerie(lopHeight, lopTimeAxisHeight);
			}
		}
		/// <summary>
		/// Generacja tekstów dla wartości skrajnych.
		/// </summary>
		protected void GenerateLastValuesLabels()
		{
			// Ustawienie labelek do obliczenie obszaru klienckigo.
			_minValueAxisWidth = 0;

			// _minValueAxisWidth becomes the widest of the last-value labels and the reference
			// label, and _theLongestAxisValueLabelWidth mirrors it. The value label width is
			// unbounded, volume and LOP are capped at _maxValueAxisWidth, and volume uses
			// whole-number formatting.
			if (_valueView != null)
			{
				_theLongestAxisValueLabelWidth = 
					_minValueAxisWidth = Math.Max(_minValueAxisWidth, _valueView.GenerateLastValues(Int32.MaxValue, _precisionFormat, _axisFont));
			}
			if (_volumeView != null)
			{
				_theLongestAxisValueLabelWidth = 
					_minValueAxisWidth = Math.Max(_minValueAxisWidth, _volumeView.GenerateLastValues(_maxValueAxisWidth, "{0:n0}", _axisFont));
			}
			if (_lopView != null)
			{
				_theLongestAxisValueLabelWidth = 
					_minValueAxisWidth = Math.Max(_minValueAxisWidth, _lopView.GenerateLastValues(_maxValueAxisWidth, _precisionFormat, _axisFont));
			}

			// Label dla referencji.
			_referenceText.Clear();
			// The reference text is cleared even when there is no reference, so no earlier label
			// text remains.
			var reference = _model.Reference;
			if (reference.HasValue)
			{
				int width = _referenceText.FormatNumber(_precisionFormat, Int32.MaxValue, _axisFont, reference.Value);
				_theLongestAxisValueLabelWidth = _minValueAxisWidth = Math.Max(_minValueAxisWidth, width);
			}
		}

		/// <summary>
		/// Generowanie wierzchołków
		/// </summary>
		protected override void PrepareVertices()
		{
			// Each view is created only when missing, so existing views survive regeneration. New
			// views are built with the full area width.
			int width = (int)_areaWithoutHeaderSize.X;

			// Rysowanie serii - z mojego punktu widzenia powinno być możliwe tylko pojedyncza obsługę wykresu cenowego.
			if (_valueView == null)
			{
				// Linear, candlestick and tree views get the open, min and max series; the stick
				// view gets only the value series. Any other type throws
				// InvalidOperationException.
				switch (_valueViewType)
				{
					case SeriesView.ViewType.Linear:
						_valueView = new LinearView(width, _model.ValueSeries, _model.OpenSeries,
							_model.MinSeries, _model.MaxSeries, CreateValueColors(_valueViewType));
						break;
					
					case SeriesView.ViewType.Stick:
						_valueView = new StickView(width, _model.ValueSeries, CreateValueColors(_valueViewType), false);
						break;
					
					case SeriesView.ViewType.CandleStick:
						_valueView = new CandlesSticksView(width, _model.ValueSeries, _model.OpenSeries,
							_model.MinSeries, _model.MaxSeries, CreateValueColors(_valueViewType));
						break;
					
					case SeriesView.ViewType.Tree:
						_valueView = new TreesView(width, _model.ValueSeries, _model.OpenSeries,
							_model.MinSeries, _model.MaxSeries, CreateValueColors(_valueViewType));
						break;
					
					default:
						throw new System.InvalidOperationException("Nie zaimplemnentowany typ wykresu");
				}
			}

			// LOP
			if (_model.LopSeries != null && Option(ChartOptions.Lop))
			{
				if (_lopView == null)
				{
					_lopView = new LinearView(width, _model.LopSeries, CreateLopColors());
				}
			}
			else
			{
				// A missing series or a disabled option discards the view, so turning the option
				// back on builds it fresh.
				_lopView = null;
			}

			// Wolumen
			if (_model.VolumeSeries != null && Option(ChartOptions.Volume))
			{
				if (_volumeView == null)
				{
					_volumeView = new StickView(width, _model.VolumeSeries, CreateVolumeColors(), true);
				}
			}
			else
			{
				_volumeView = null;
			}

			// Rebuilds views for pointers whose lists were emptied.
			CreatePointerSeriesViews();
		}

		/// <summary>
		/// Tworzy widoki serii dla wskaźników, które ich nie mają.
		/// </summary>
		protected void CreatePointerSeriesViews()
		{
			// Only pointers with empty view lists get new views; lists that already hold views are
			// left unchanged.
			for (int pos = 0; pos < _pointerToViews.Count; ++pos)
			{
				List<SeriesView> series = _pointerToViews[pos].Views;
				if (series.Count == 0)
				{
					PointerType type = _pointerToViews[pos].PointerType;
					CreatePointerSeriesViews(series, CanDraw, _areaWithoutHeaderSize, type, _colors[25]);
				}
			}
		}

		/// <summary>
		/// Tworzenie wierzchołków na bazie serii.
		/// </summary>
		/// <param name="width">Szerokość wykresu.</param>
		protected override void AggregateSeries(int width)
		{
			// Rysowanie serii - z mojego punktu widzenia powinno być możliwe tylko pojedyncza obsługę wykresu cenowego.
			_valueView.AggregateSeries(width, FirstIndex, DisplayCount);

			// Wolumen
			if (_volumeView != null)
			{
				// Every view aggregates the same FirstIndex/DisplayCount window to the same width,
				// so their horizontal positions line up.
				_volumeView.AggregateSeries(width, FirstIndex, DisplayCount);
			}

			// LOP
			if (_lopView != null)
			{
				_lopView.AggregateSeries(width, FirstIndex, DisplayCount);
			}

			// Wskaźniki
			for (int pos1 = 0; pos1 < _pointerToViews.Count; ++pos1)
			{
				List<SeriesView> series = _pointerToViews[pos1].Views;
				for (int pos = 0; pos < (int)series.Count; ++pos)
				{
					series[pos].AggregateSeries(width, FirstIndex, DisplayCount);
				}
			}
		}
		
		internal void AddPointer(PointerType pointerType)
		{
			// A None pointer is rejected with ArgumentException before anything is added.
			if (pointerType.Value == PointerType.PointerTypeValue.None)
			{
				throw new ArgumentException("Niepoprawny wskaźnik");
			}

			// The first colour of the pointer's palette is used both for its views and for its
			// header text.
			ColorWrapper color = Singleton<PointersColors>.Instance.GetColorsForPointer(pointerType).SeriesColors[0];
			PoinerToView pointerToView = new PoinerToView(pointerType, color);
			// Views are built at once with the current area; OnAreaSizeChanged later empties them
			// and PrepareVertices rebuilds them.
			CreatePointerSeriesViews(pointerToView.Views, CanDraw, _areaWithoutHeaderSize, pointerType, color);
			_pointerToViews.Add(pointerToView);
		}

		/// <summary>
		/// Unlike RemoveViews, the pointer entries themselves are removed, so indicators must be
		/// added again with AddPointer.
		/// </summary>
		internal void RemoveViewsAndPointers()
		{
			_valueView = null;
			_volumeView = null;
			_lopView = null;
			_pointerToViews.Clear();
		}

		/// <summary>
		/// Generacja osi czasu.
		/// </summary>
		protected void GenerateTimeAxis(float width)
		{
			// Tworzenie osi czasu ze znacznikami - tylko dla pełnego ekranu.
			if (Option(ChartOptions.TimeAxis) && DisplayCount > 1)
			{
				// The full axis needs more than one record in view; otherwise, or without a time
				// axis, the simple seven-mark layout is used.
				GenerateFullTimeAxis();
			}
			else
			{
				GenerateSimpleTimeLines(width);
			}
		}

		protected void GenerateFullTimeAxis()
		{
			// -1 means no valid data; PrepareAxisValueData moves it to the last filled _timeLines
			// index.
			int lastValidAxisDataIndex = -1;

			if (_valueView.PrepareAxisValueData(_model, _timeLines, ref lastValidAxisDataIndex))
			{
				GenerateLabels(lastValidAxisDataIndex);

				if (lastValidAxisDataIndex > 0)
				{
					// Passes run in the listed order: None, Hour, Day, Month, Year. Each pass may
					// blank labels whose change type is not greater than the given one, so the set
					// of removable labels grows with every pass.
					ReduceLabels(lastValidAxisDataIndex, TimeAxisData.DateChangeType.None);
					ReduceLabels(lastValidAxisDataIndex, TimeAxisData.DateChangeType.Hour);
					ReduceLabels(lastValidAxisDataIndex, TimeAxisData.DateChangeType.Day);
					ReduceLabels(lastValidAxisDataIndex, TimeAxisData.DateChangeType.Month);
					ReduceLabels(lastValidAxisDataIndex, TimeAxisData.DateChangeType.Year);
					// The last label is checked separately because ReduceLabels skips the first
					// and last entries.
					ReduceLastLabel(lastValidAxisDataIndex);
				}
			}
		}

		private void GenerateLabels(int lastValidAxisDataIndex)
		{
			// The first entry has its own formatting, and entries 1 through lastValidAxisDataIndex
			// inclusive use FormatLabel.
			_timeLines[0].FormatFirstLabel(_axisFont);
			
			if (lastValidAxisDataIndex > 0)
			{
				for (int pos = 1; pos <= lastValidAxisDataIndex; ++pos)
				{
					_timeLines[pos].FormatLabel(_axisFont);
				}
			}
		}

		private void ReduceLabels(int lastValidAxisDataIndex, TimeAxisData.DateChangeType changeType)
		{
			// previousPosition is carried between iterations as the lower bound of the backward
			// search.
			int previousPosition = 0;
			int nextPosition = 0;

			// Bez pierwszej i ostatniej.
			for (int pos = 1; pos < lastValidAxisDataIndex; ++pos)
			{
				TimeAxisData currentAxisData = _timeLines[pos];
				if (currentAxisData.ChangeType > changeType)
				{
					continue;
				}

				// Finds the nearest real labels on either side. A label counts only when its text
				// is longer than one character, so the one-character placeholders from
				// GenerateSimpleTimeLines are passed over. Either search throws
				// InvalidOperationException when no label is found.
				previousPosition = FindLastTimeAxisDataIndex(previousPosition, pos - 1);
				// The upper bound is exclusive, so lastValidAxisDataIndex + 1 lets the search
				// reach the last entry.
				nextPosition = FindFirstTimeAxisDataIndex(pos + 1, lastValidAxisDataIndex + 1);

				TimeAxisData previousAxisData = _timeLines[previousPosition];
				TimeAxisData nextAxisData = _timeLines[nextPosition];

				// A label is blanked if it starts within MinTimeAxisLineDistance of the previous
				// label's end, or if it crowds the next label and has a lower change type. For
				// example, with the previous label ending at 100 and the current one starting at
				// 115, 100 + 20 > 115, so it is emptied.
				if (previousAxisData.EndTextPosition + MinTimeAxisLineDistance > currentAxisData.StartTextPosition
					|| (currentAxisData.EndTextPosition + MinTimeAxisLineDistance > nextAxisData.StartTextPosition
						&& currentAxisData.ChangeType < nextAxisData.ChangeType))
				{
					currentAxisData.MakeLabelEmpty();
				}
			}
		}

		private void ReduceLastLabel(int lastValidAxisDataIndex)
		{
			// Finds the last non-empty label before the final one; -1 means there is none, and the
			// final label is then kept.
			int previousPosition = -1;
			for (int pos = 0; pos < lastValidAxisDataIndex; ++pos)
			{
				if (!_timeLines[pos].IsEmpty)
				{
					previousPosition = pos;
				}
			}
			if (previousPosition >= 0)
			{
				TimeAxisData previousAxisData = _timeLines[previousPosition];
				TimeAxisData lastAxisData = _timeLines[lastValidAxisDataIndex];
				// The final label is dropped if it crowds its predecessor or would run past the
				// value view's Size.
				if (previousAxisData.EndTextPosition + MinTimeAxisLineDistance > lastAxisData.StartTextPosition
					|| lastAxisData.EndTextPosition > _valueView.Size)
				{
					lastAxisData.MakeLabelEmpty();
				}
			}
		}

		private int FindLastTimeAxisDataIndex(int fromIndex, int toIndex)
		{
			// Scans downward from toIndex to fromIndex inclusive.
			for (int pos = toIndex; pos >= fromIndex; --pos)
			{
				if (_timeLines[pos].Text.Length > 1)
				{
					return pos;
				}
			}
			throw new InvalidOperationException("nie znaleziono");
		}

		private int FindFirstTimeAxisDataIndex(int fromIndex, int toIndex)
		{
			// Scans upward from fromIndex inclusive to toIndex exclusive.
			for (int pos = fromIndex; pos < toIndex; ++pos)
			{
				if (_timeLines[pos].Text.Length > 1)
				{
					return pos;
				}
			}
			throw new InvalidOperationException("nie znaleziono");
		}

		/// <summary>
		/// Przygotowanie uproszczonej osi czasu.
		/// </summary>
		/// <param name="width">Szerokość obszaru rysowania.</param>
		protected void GenerateSimpleTimeLines(float width)
		{
			// Seven evenly spaced marks: for width 601 the step is 600 / 6 = 100, giving grid
			// lines at 0, 100, ... 500 and the last at 600.
			const int splitCount = 7;
			this.InitStringBuilders(_timeLines, splitCount);

			float displayStep = (width - 1) / (splitCount - 1);

			DateTime time = _model.Time(0);

			TimeAxisData currentAxisData = _timeLines[0];

			int i = 0;
			// Jeżeli jest wyświetlone całe oszaru to pierwsza data na środku, ostatnia na końcu.
			bool fullLabels = _timeAxisHeight > 0 && DisplayCount == 1;
			if (fullLabels)
			{
				currentAxisData.Text.Append(time.ToString("dd-MMM-yyyy", DateTimeCulture));

				currentAxisData.StartTextPosition = 0;
				currentAxisData.GridLinePosition = 0;
				i = 1;
			}

			// Ostatni znacznik
			currentAxisData = _timeLines[splitCount - 1];
			currentAxisData.Text.Append('x');
			currentAxisData.StartTextPosition = width - 1;
			currentAxisData.GridLinePosition = width - 1;

			for (; i < splitCount - 1; ++i)
			{
				float myNScale = displayStep * i;
				currentAxisData = _timeLines[i];
				float offset = 0;
				if (fullLabels && i == (splitCount / 2))
				{
					currentAxisData.Text.Append(time.ToString("HH:mm:ss", DateTimeCulture));
					var dummyX = _axisFont.Font.MeasureString(currentAxisData.Text, 0, 1f).X * _axisFont.Scale;
					// Shifting left by half the text width centres the time on its grid line.
					offset -= dummyX / 2.0f;
				}
				else
				{
					currentAxisData.Text.Append('x');
				}
				currentAxisData.StartTextPosition = myNScale + offset;
				currentAxisData.GridLinePosition = myNScale;
			}
		}

		/// <summary>
		/// Generacja nagłówka
		/// </summary>
		protected override void GenerateHeader()
		{
			// Nagłówek powinien zostać utworzony po aktualizacji serii, bo dopiero wtedy wiadomo jaka część danych jest wyświetlana. !!!
			_headers.Clear();

			if (_headerFont != null)
			{
				// Header parts are drawn left to right in list order: the description, the
				// optional market description, then one space-prefixed label per pointer in that
				// pointer's colour. Without a header font the list stays empty.
				Pair<string, ColorWrapper> symbol = new Pair<string, ColorWrapper> (_model.GenerateDescription(true), _colors[6]);
				_headers.Add(symbol);

				GenerateMarketHeader();

				_pointerToViews.ForEach((pointerToView) =>
				{
					string value = _model.GetPoinerLabel(pointerToView.PointerType, NumericCulture);
					// Pointers whose label is empty or whitespace get no header part.
					if (string.IsNullOrWhiteSpace(value) == false)
					{
						string text = string.Format(" {0}", value.ToString());
						_headers.Add(new Pair<string,ColorWrapper>(text, pointerToView.FirstSeriesColor));
					}
				});
			}
		}

		/// <summary>
		/// Generacja nagłówka rynku.
		/// </summary>
		internal void GenerateMarketHeader()
		{
			// The market description is added only for this one provider code;
			// DrawRightSideInterval applies the same check.
			if (_model.Symbol.ProviderCode == ElteVex.Provider.AvailableProviders.ProviderCode.QMoorS3)
			{
				Pair<string, ColorWrapper> market = new Pair<string, ColorWrapper>(_model.GenerateMarketDescription(), _colors[10]);
				_headers.Add(market);
			}
		}
		/// <summary>
		/// Rysowanie nagłówka.
		/// </summary>
		/// <param name="batch">Batch.</param>
		/// <param name="bottomLeft">Lewy dolny róg.</param>
		protected override void DrawHeader(AdvancedDrawBatch batch, Vector2 bottomLeft)
		{
			if (_headerFont != null)
			{
				// The clip covers the header strip above the plot, with its height taken as the
				// difference between the areas with and without the header, so header text wider
				// than the plot is cut off.
				Rectangle clipRect = new Rectangle((int)bottomLeft.X, (int)(bottomLeft.Y - _areaWithHeaderSize.Y + _headerMargin), _width, (int)(_areaWithHeaderSize.Y - _areaWithoutHeaderSize.Y));
				batch.PushClip(clipRect);

				float xpos = _headerMargin;
				for (int i = 0; i < _headers.Count; ++i)
				{
					Pair<string, ColorWrapper> header = _headers[i];
					Point position = new Vector2(bottomLeft.X + xpos, bottomLeft.Y - _areaWithHeaderSize.Y + _headerMargin).ToPoint();
					Vector2 draw = batch.DrawText(_headerFont.Font, header.First, position,
						TextAlign.Left, header.Second.Value, 0.0f, 0.0f, _headerFont.Scale);
					// Each part starts where the previous one ended, using the size DrawText
					// returns.
					xpos += draw.X;
				}

				// Drawn inside the same clip, right-aligned at the plot's right edge minus the
				// header margin.
				DrawRightSideInterval(batch, bottomLeft);

				batch.PopClip();
			}
		}

		internal void DrawRightSideInterval(AdvancedDrawBatch batch, Vector2 bottomLeft)
		{
			if (_model.Symbol.ProviderCode == ElteVex.Provider.AvailableProviders.ProviderCode.QMoorS3)
			{
				string intervalText = IntervalDescription.GetLongDescription(_model.CurrentInterval);
				ColorWrapper intervalColor = _colors[6];
				Point position = new Vector2(_width + bottomLeft.X - _headerMargin, bottomLeft.Y - _areaWithHeaderSize.Y + _headerMargin).ToPoint();
				batch.DrawText(_headerFont.Font, intervalText, position, TextAlign.Right, intervalColor.Value, 0.0f, 0.0f, _headerFont.Scale);
			}
		}

		/// <summary>
		/// Sprawdzenie stanu wskaźników i ewentualnego ich usunięcia.
		/// </summary>
		/// <returns>Prawda, jeżeli nie było nic do usunięcia.</returns>
		internal bool CheckPointers()
		{
			bool result = true;
			// Iterates backwards so RemoveAt does not shift entries still to be checked; result
			// turns false once any pointer the model no longer has is removed.
			for (int pos = _pointerToViews.Count - 1; pos >= 0; --pos)
			{
				if (_model.HasPointer(_pointerToViews[pos].PointerType) == false)
				{
					_pointerToViews.RemoveAt(pos);
					result = false;
				}
			}
			return result;
		}

		private void ClearGeneratedData()
		{
			ClearGeneratedData(_valueView);
			ClearGeneratedData(_volumeView);
			ClearGeneratedData(_lopView);
			for(int pos = 0; pos < _pointerToViews.Count; ++pos)
			{
				_pointerToViews[pos].ClearGeneratedData();
			}

			// Reset so a failed regeneration draws no reference line and the label width search
			// starts at zero.
			_referencePosition = null;
			_theLongestAxisValueLabelWidth = 0;
		}

		private void ClearGeneratedData(SeriesView view)
		{
			if (view != null)
			{
				view.ClearGeneratedData();
			}
		}

		/// <summary>
		/// Zmienia typ wykresu.
		/// </summary>
		/// <param name="viewType">Nowy typ</param>
		/// <returns>Wartość prawda wskazuje, że dane się zmieniły..</returns>
		internal bool ChangeChartType(SeriesView.ViewType viewType)
		{
			// Nulling _valueView makes the next PrepareVertices build the new style; the same type
			// returns false and keeps the current view.
			if (_valueViewType != viewType)
			{
				_valueViewType = viewType;
				_valueView = null;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Metoda dzięki, której wszystkie widoki są usuwane. Aby ponownie zacząć korzystać z wykresu
		/// należy dodać źródła danych.
		/// </summary>
		protected override void OnAreaSizeChanged()
		{
			// Views are built with the area width, so all of them are dropped while the pointer
			// entries remain; PrepareVertices rebuilds them.
			_pointerToViews.ForEach((pointerToView) => pointerToView.Views.Clear());

			_valueView = _volumeView = _lopView = null;
		}
	}
}

/*
 * Draws one pointer chart as a set of series views beneath a header. Regeneration runs in three
 * calls made from outside. RegenerateChartBegin clears old data, builds the series views if
 * needed, finds the min and max over the visible window and builds the value axis.
 * FinishGeneratelabels then lays out last-value labels against a width it is given, and
 * RegenerateChartEnd works out the drawable width, then aggregates and normalizes the series. The
 * _canEndRegenerate flag carries the first step's success into the later two, and the series list
 * is rebuilt lazily after it is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Sitana.Framework;
using Microsoft.Xna.Framework;
using Sitana.Framework.Graphics;
using ElteVex.Pointers;
using Sitana.Framework.Cs;

namespace Welralin.CommonUi.Charts
{
    class PointerView : ChartViewBase
    {
        /// <summary>
        /// Set only when RegenerateChartBegin reaches its end; FinishGeneratelabels and
        /// RegenerateChartEnd check it, and RegenerateChartEnd resets it, so after a failed Begin
        /// the later steps skip their series work.
        /// </summary>
        bool _canEndRegenerate;

        private PointerType _pointerType;

        StringBuilder _headerText = new StringBuilder();

        /// <summary>
        /// Built lazily by PrepareVertices and cleared on an area size change, on RemovePointerView
        /// or when the pointer is missing, so the next regeneration rebuilds it for the current
        /// area.
        /// </summary>
        List<SeriesView> _pointersViews = new List<SeriesView>();

        /// <summary>
        /// Header text color, also handed to the series views as the first series color when they
        /// are created or recolored.
        /// </summary>
        ColorWrapper _firstSeriesColor;
        
        public PointerView(ChartModel chartModel, ChartZoomManipulator zoomManipulator, PointerType pointerType, ColorWrapper defaultColor) : base(chartModel, zoomManipulator)
        {
            // A pointer type of None is rejected, with ArgumentNullException as the exception
            // type.
            if(pointerType.Value == PointerType.PointerTypeValue.None)
            {
                throw new ArgumentNullException("pointerType");
            }

            _pointerType = pointerType;

            ParticularPointerColors pointerColors = Singleton<PointersColors>.Instance.GetColorsForPointer(_pointerType);
            _firstSeriesColor = PrepareFirstPointerSeriesColor(pointerColors, defaultColor);

            // The view has no time axis and no simple value axis of its own; only the header
            // option is enabled.
            Option(ChartOptions.TimeAxis, false);
            Option(ChartOptions.SimpleValueAxis, false);
            Option(ChartOptions.DrawHeaders, true);
        }

        internal override bool RegenerateChartBegin(out RegenerateChartArgs args)
        {
            // Clearing first means every early false return leaves no stale generated data and
            // leaves _canEndRegenerate false.
            ClearGeneratedData();

            args = null;

            if (_model.ValueSeries == null || !CanDraw || !_model.HasData)
            {
                return false;
            }

            // PrepareVertices must run before the empty-list check below, because it is what
            // creates the series views.
            PrepareVertices();

            MoveIndices();

            if (_zoomManipulator.DisplayCount == 0)
            {
                return false;
            }

            // A one-pixel time axis height still serves as the bottom offset in normalization and
            // drawing.
            _timeAxisHeight = 1;

            if (_pointersViews.Count==0)
            {
                return false;
            }

            // The out parameters of the call below assign both values, so these starting extremes
            // are always overwritten.
            float minValue = float.MaxValue, 
                maxValue = float.MinValue;

            if (!CalculateMinMaxForPointer(_pointersViews, _zoomManipulator.FirstIndex, _zoomManipulator.DisplayCount, out minValue, out maxValue))
            {
                return false;
            }

            args = new RegenerateChartArgs();

            // The range goes to GenerateValueAxis by ref, and whatever it holds afterwards is
            // stored for normalization in RegenerateChartEnd.
            args.axisWidth = GenerateValueAxis(_areaWithoutHeaderSize.Y - _timeAxisHeight, _timeAxisHeight, false, ref minValue, ref maxValue);
            args.width = _width = (int)_areaWithoutHeaderSize.X;
            _minValue = minValue;
            _maxValue = maxValue;

            _canEndRegenerate = true;

            return true;
        }

        internal override int FinishGeneratelabels(int maxWidth)
        {
            if (_canEndRegenerate)
            {
                GenerateLastValuesForPointers(_pointersViews, maxWidth);
                return _theLongestAxisValueLabelWidth;
            }

            return 0;
        }

        internal override void RegenerateChartEnd(RegenerateChartArgs args)
        {
            // Drawable width is the total width minus the axis, its margin and one pixel; for
            // example width 400, axisWidth 50 and margin 5 give 344.
            _width = args.width - (args.axisWidth + _axisMargin + 1);

            // Header and time lines are refreshed even after a failed Begin; only aggregation and
            // normalization depend on _canEndRegenerate.
            GenerateHeader();

            UpdateTimeLines(args.TimeLines);

            if (_canEndRegenerate)
            {
                AggregateSeries(_width);

                NormalizePointer(_minValue, _maxValue);

                _canEndRegenerate = false;
            }
        }

        protected override void DrawBackground(AdvancedDrawBatch batch, Vector2 bottomLeft, Pair<int, int> forbiddenRange)
        {
            if (_pointersViews.Count==0)
            {
                return;
            }

            // The value axis is drawn only when the view is enlarged; pointer labels are drawn
            // either way.
            if (IsEnlarged)
            {
                DrawValueAxis(batch, bottomLeft, forbiddenRange);
            }

            if (Option(ChartOptions.DrawHeaders))
            {
                DrawHeader(batch, bottomLeft);
            }

            DrawPointerLabels(batch, bottomLeft);
        }

        void DrawPointerLabels(AdvancedDrawBatch batch, Vector2 bottomLeft)
        {
            DrawPointerLabels(batch, bottomLeft, _pointersViews, IsEnlarged);
        }

        protected override void DrawSeries(AdvancedDrawBatch batch, Vector2 bottomLeft)
        {
            if (_pointersViews.Count == 0)
            {
                return;
            }
            
            float bottom = bottomLeft.Y - _timeAxisHeight;

            // Series are drawn in reverse, so the first series is painted last and lies on top.
            for(int i= _pointersViews.Count -1; i>= 0; i--)
            {
                _pointersViews[i].OnDraw(new SeriesView.DrawSeriesViewArguments { batch = batch, bottomLeft = bottomLeft, bottom = bottom });
            }
        }

        void UpdateTimeLines(List<TimeAxisData> list)
        {
            // Replaces rather than merges, so the view holds exactly the time lines passed in this
            // round.
            _timeLines.Clear();
            _timeLines.AddRange(list);
        }

        void NormalizePointer(float minValue, float maxValue)
        {
            for(int i=0; i<_pointersViews.Count; i++)
            {
                // Each series is scaled into the area below the header minus the time axis height,
                // with that height as the bottom offset.
                _pointersViews[i].NormalizeSerie(minValue, maxValue, _areaWithoutHeaderSize.Y - _timeAxisHeight, _timeAxisHeight);
            }
        }

        protected override void PrepareVertices()
        {
            if (_pointersViews.Count == 0)
            {
                CreatePointerSeriesViews(_pointersViews, CanDraw, _areaWithoutHeaderSize, _pointerType, _firstSeriesColor);
            }
        }

        protected override void AggregateSeries(int width)
        {
            if (_pointersViews.Count > 0)
            {
                for (int i = 0; i < _pointersViews.Count; i++)
                {
                    _pointersViews[i].AggregateSeries(width, FirstIndex, DisplayCount);
                }
            }
        }

        internal void RemovePointerView()
        {
            _pointersViews.Clear();
        }

        protected override void GenerateHeader()
        {
            _headerText.Clear();

            if (_headerFont != null)
            {
                // The label is appended only if it is not blank, so the header stays empty when
                // there is no text or no header font.
                var text = _model.GetPoinerLabel(_pointerType, NumericCulture);

                if(!string.IsNullOrWhiteSpace(text))
                {
                    _headerText.Append(text);
                }                
            }
        }

        protected override void DrawHeader(AdvancedDrawBatch batch, Vector2 bottomLeft)
        {
            if (_headerFont != null)
            {
                // A zero-size rectangle anchors the text top-left, one header margin in from the
                // top-left corner of the area including the header.
                var r = new Rectangle((int)(bottomLeft.X + _headerMargin), (int)(bottomLeft.Y - _areaWithHeaderSize.Y + _headerMargin), 0, 0);

                batch.DrawText(_headerFont.Font, _headerText, r, TextAlign.TopLeft, _firstSeriesColor.Value, 0, 0, _headerFont.Scale, TextRotation.Rotate0);
            }
        }

        internal bool CheckPointer()
        {
            // When the model no longer has this pointer the views are dropped, so DrawSeries and
            // DrawBackground return early.
            if(_model.HasPointer(_pointerType))
            {
                return true;
            }

            _pointersViews.Clear();
            return false;
        }

        void ClearGeneratedData()
        {
            _pointersViews.ForEach(view => view.ClearGeneratedData());
            _canEndRegenerate = false;
            _theLongestAxisValueLabelWidth = 0;
        }

        /// <summary>
        /// Series views are created from the area size, so they are discarded here and recreated by
        /// the next PrepareVertices.
        /// </summary>
        protected override void OnAreaSizeChanged()
        {
            _pointersViews.Clear();
        }

        /// <summary>
        /// Recomputes the first color from the current pointer colors and pushes it to the existing
        /// views without rebuilding them.
        /// </summary>
        internal void UpdateColor(ColorWrapper defaultColor)
        {
            ParticularPointerColors pointerColors = Singleton<PointersColors>.Instance.GetColorsForPointer(_pointerType);
            _firstSeriesColor = PrepareFirstPointerSeriesColor(pointerColors, defaultColor);

            UpdateViewsColors(_pointersViews, pointerColors, _firstSeriesColor);
        }
    }
}

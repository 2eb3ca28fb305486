/*
 * Keeps one price chart: a model that holds the series and indicators, a main view, and up to
 * three indicator panels stacked under it, all sharing one zoom manipulator. Provider callbacks
 * and user changes to interval, session count, pointers or template are queued as actions and run
 * in order on one background worker. That worker starts only after the first symbol properties
 * arrive, so anything queued earlier waits for it. Drawing, gestures, layout and the worker all
 * take the same chart lock, so the model and views never change mid-draw. Layout splits the total
 * height between panels by fixed ratios that depend on the panel count and on which panel is
 * enlarged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using ElteVex;
using ElteVex.Containers;
using ElteVex.DataOperations;
using ElteVex.EventArguments;
using ElteVex.Interfaces;
using ElteVex.Pointers;
using ElteVex.Provider;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Serialization;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Xml;

namespace Welralin.CommonUi.Charts
{
    /// <summary>
    /// Two locks are used: _chartSynchronization guards the model, views and zoom state, and
    /// _actionSynchronization guards the action queue and the run flag. StartWorkingThread takes
    /// the action lock inside the chart lock, and no method here takes them in the other order.
    /// </summary>
    public class Chart : IXSerializable, IDataReceiver
    {
        /// <summary>
        /// The layout methods have ratio tables for zero to three own-view panels and throw
        /// InvalidOperationException when _pointerViews holds more.
        /// </summary>
        public static readonly int MaxCountPointersView = 3;

        /// <summary>
        /// Raised after a pointer is added through the model or after a removal the model accepted.
        /// </summary>
        public event EventHandler<EventArgs> ChangePointerCountHandler;

        /// <summary>
        /// Raised on the worker thread, outside the chart lock, after ChangeInterval or after
        /// LoadFromTemplate changed the interval.
        /// </summary>
        public event EventHandler<EventArgs> ChangeIntervalHandler;

        public event EventHandler<EventArgs> ChangeTypeHandler;

        public event EventHandler<EventArgs> ChangeSessionCountHandler;

        /// <summary>
        /// Raised from the save timer callback, and any exception thrown by a handler is swallowed
        /// there.
        /// </summary>
        public event EventHandler<EventArgs> NeedSave;

        /// <summary>
        /// True when the model reports changed data or the zoom manipulator asks for a redraw.
        /// </summary>
        internal bool CanRegenerateChart
        {
            get
            {
                lock (_chartSynchronization)
                {
                    return _model.DataChanged || _zoomManipulator.ShouldRegenerate;
                }
            }
        }

        internal IntervalData CurrentInterval
        {
            get
            {
                lock (_chartSynchronization)
                {
                    return _model.CurrentInterval;
                }
            }
        }

        internal int CurrentSessionCount
        {
            get
            {
                lock (_chartSynchronization)
                {
                    return _model.CurrentSessionCount;
                }
            }
        }

        internal int PointersViewCount
        {
            get
            {
                lock (_chartSynchronization)
                {
                    return _pointerViews.Count;
                }
            }
        }

        public bool ChartHasVolume
        {
            get
            {
                lock (_chartSynchronization)
                {
                    return _model.HasVolume;
                }
            }
        }

        public bool ChartHasLop
        {
            get
            {
                lock (_chartSynchronization)
                {
                    return _model.HasLop;
                }
            }
        }

        /// <summary>
        /// False when no symbol is set; otherwise the answer comes from
        /// SymbolsTools.CanSubscribeEod.
        /// </summary>
        internal bool IsSymbolEod
        {
            get
            {
                lock (_chartSynchronization)
                {
                    if (_model.Symbol != null)
                    {
                        return SymbolsTools.CanSubscribeEod(_model.Symbol);
                    }
                    return false;
                }
            }
        }

        internal SeriesView.ViewType ChartType
        {
            get
            {
                lock (_chartSynchronization)
                {
                    return _mainView.ChartType;
                }
            }
        }

        public Symbol Symbol
        {
            get
            {
                lock (_chartSynchronization)
                {
                    return _model.Symbol;
                }
            }
        }

        /// <summary>
        /// Constructed with 2000 and restarted on each accepted history batch, so its callback
        /// raises NeedSave.
        /// </summary>
        private readonly NomTimer _saveTimer;
        /// <summary>
        /// Monitor locks are reentrant, so locked methods such as RegenerateChart can be called
        /// from code that already holds this lock.
        /// </summary>
        private readonly object _chartSynchronization = new object();
        /// <summary>
        /// List order matters: the index picks the panel colour, Draw stacks the panels from the
        /// last one at the bottom up to the first, and a tap is matched in list order.
        /// </summary>
        private readonly List<PointerView> _pointerViews = new List<PointerView>();

        /// <summary>
        /// Full chart size; its Y is divided among the main view and the panels by
        /// RecalculateAreas.
        /// </summary>
        private Vector2 _areaSize;

        private ChartModel _model;
        private ChartView _mainView;
        /// <summary>
        /// Shared by the main view and every panel, so zoom and scroll stay the same across them.
        /// </summary>
        private ChartZoomManipulator _zoomManipulator = new ChartZoomManipulator();

        /// <summary>
        /// Whether the current subscription can bring data at all; Draw shows nothing and DataInfo
        /// shows the unavailable text while it is false.
        /// </summary>
        private bool _canHaveData;
        /// <summary>
        /// Set once the first symbol properties are applied; it gates StartWorkingThread and the
        /// precision given to new panels, and the ChangeSymbol callback clears it.
        /// </summary>
        private bool _symbolPropertiesReceived;
        /// <summary>
        /// Only the minimum precision is kept, and a panel added later gets it as both its minimum
        /// and maximum.
        /// </summary>
        private int _pointerViewPrecision;

        /// <summary>
        /// False only while the last provider status was Error.
        /// </summary>
        private bool _isProviderAvailable = true;

        /// <summary>
        /// Shared values that let UI bindings observe the chart's state.
        /// </summary>
        public readonly SharedString DataInfo = new SharedString();
        public readonly SharedValue<bool> HasData = new SharedValue<bool>();
        public readonly SharedValue<bool> ReceivedSynchronization = new SharedValue<bool>();
        public readonly SharedString DownloadProgress = new SharedString();

        #region Message Processing        
        private readonly object _actionSynchronization = new object();
        /// <summary>
        /// Each Set releases one wait of the worker; the worker also wakes by itself after 2000 ms.
        /// </summary>
        private readonly AutoResetEvent _processDataEvent = new AutoResetEvent(false);
        /// <summary>
        /// FIFO queue of pending work; AddAction appends and GetAction takes from the front.
        /// </summary>
        private readonly LinkedList<Action> _actionToDo = new LinkedList<Action>();
        /// <summary>
        /// Replaced by StartWorkingThread after StopWorkingThread has cancelled it, so a restarted
        /// worker gets a token that is not cancelled.
        /// </summary>
        private CancellationTokenSource _messageProcessorCancelationToken = new CancellationTokenSource();
        /// <summary>
        /// Volatile because the worker loop reads it without taking a lock.
        /// </summary>
        private volatile bool _run;

        #endregion Message Processing

        /// <summary>
        /// Sets up only the save timer; _model and _mainView stay null until the private
        /// constructor or Deserialize fills them.
        /// </summary>
        public Chart()
        {
            _saveTimer = new NomTimer(2000);
            _saveTimer.Callback += _saveTimer_Callback;
        }

        /// <summary>
        /// A failing NeedSave handler must not break the timer, so exceptions are dropped.
        /// </summary>
        void _saveTimer_Callback(object sender, EventArgs e)
        {
            try
            {
                NeedSave?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// A chart built from a template asks the provider for information about data operations.
        /// </summary>
        public Chart(ChartTemplate template, Symbol symbol)
            : this(template, null, symbol, true)
        { }

        /// <summary>
        /// Default chart: last-session subscription, candle view and no pointers.
        /// </summary>
        public Chart(Symbol symbol)
            : this(null, SubscribeDataTypeAndInterval.CreateLastSessionSubscription(), symbol, false)
        { }

        /// <summary>
        /// When a template is given, its interval replaces typeInterval and a template that yields
        /// no interval throws; without a template, typeInterval must not be null. The symbol must
        /// not be null either.
        /// </summary>
        private Chart(ChartTemplate template, SubscribeDataTypeAndInterval typeInterval, Symbol symbol, bool needInfoAboutDataOperation)
            : this()
        {
            if (template != null)
            {
                typeInterval = template.CreateSubscribeTypeInterval();
                if (null == typeInterval)
                {
                    throw new InvalidOperationException("nie utworzono interwału");
                }
            }
            else
            {
                if (null == typeInterval)
                {
                    throw new ArgumentNullException("typeInterval");
                }
            }

            if (null == symbol)
            {
                throw new ArgumentNullException("symbol");
            }

            var subscribeParams = new SubscribeParams
            {
                DataReceiver = this,
                SubscribeDataTypeAndInterval = typeInterval,
                Symbol = symbol,
                NeedInfoAboutDataOperation = needInfoAboutDataOperation
            };

            var viewType = template != null ? template.ViewType : SeriesView.ViewType.Candle;
            _model = new ChartModel(subscribeParams);
            _mainView = new ChartView(_model, _zoomManipulator, viewType);

            if (template != null && template.Pointers != null)
            {
                // Pointers are added at once rather than queued, and without view init or
                // regeneration, because InitView has not run yet and will set up every panel.
                template.Pointers.ForEach(pointerDescription => AddPointer(pointerDescription, false, false));
            }

            // Decided once from the subscribe parameters; ChangeInterval, ChangeSymbol and
            // LoadFromTemplate work it out again later.
            _canHaveData = subscribeParams.CanSubscribe();
            DownloadProgress.Clear();
            UpdateDataInfo();
        }

        /// <summary>
        /// Must run before the chart is drawn: it stores the total size, gives the main view and
        /// each existing panel their fonts, margins and colours, then divides the height and
        /// regenerates, marking data as used.
        /// </summary>
        internal void InitView(Vector2 areaSize, UiFont axisFont, UiFont headerFont, int axisMargin, int labelMargin, ColorWrapper[] colors)
        {
            lock (_chartSynchronization)
            {
                _areaSize = areaSize;
                _mainView.Init(areaSize, axisFont, headerFont, axisMargin, labelMargin, colors);
                foreach (PointerView pointerView in _pointerViews)
                {
                    pointerView.Init(areaSize, axisFont, headerFont, axisMargin, labelMargin, colors);
                }
                RecalculateAreaAndRegenerete(true);
            }
        }

        public void Clear()
        {
            lock (_chartSynchronization)
            {
                _model.ClearAllSeries();
            }
        }

        /// <summary>
        /// All views get both values, while panels created later get only minPrec, through
        /// _pointerViewPrecision.
        /// </summary>
        public void SetPrecision(int minPrec, int maxPrec)
        {
            lock (_chartSynchronization)
            {
                _pointerViewPrecision = minPrec;
                _mainView.SetPrecision(minPrec, maxPrec);
                _pointerViews.ForEach(view => view.SetPrecision(minPrec, maxPrec));
            }
        }

        /// <summary>
        /// Queued so it runs in order with incoming data; the zoom is reset to the new record count
        /// and the event is raised after the lock is released.
        /// </summary>
        internal void ChangeSessionCount(int newSessionCount)
        {
            AddAction(() =>
				{
					lock (_chartSynchronization)
					{
						_model.ChangeSessionCount(newSessionCount);
						_zoomManipulator.Reset(_model.RecordCount);
					}
					UpdateDataInfo();
					if (ChangeSessionCountHandler != null)
					{
						ChangeSessionCountHandler(this, EventArgs.Empty);
					}
				}
            );
        }

        /// <summary>
        /// Queued like the other setting changes; the zoom is reset because the old record indexes
        /// do not fit the new interval.
        /// </summary>
        internal void ChangeInterval(IntervalData newIntervalData)
        {
            AddAction(() =>
				{
					lock (_chartSynchronization)
					{
						_model.ChangeInterval(newIntervalData);
						_zoomManipulator.Reset(_model.RecordCount);
						// Candle and stick are switched to linear unless the model has
						// aggregation series for the new interval.
						if ((_mainView.ChartType == SeriesView.ViewType.Candle
							|| _mainView.ChartType == SeriesView.ViewType.Stick) && !_model.HasAggregationSeries)
						{
							_mainView.ChangeChartType(SeriesView.ViewType.Linear);
						}
						// The new interval may not be subscribable, so the flag is worked out
						// again.
						_canHaveData = _model.CanSubscribe;
						// Series views of the old interval are removed before the panels are
						// checked against the pointers the model still has, and before the area is
						// divided and regenerated.
						RemoveSeriesViews();
						CheckPointersForViews();
						RecalculateAreaAndRegenerete(true);
					}
					UpdateDataInfo();
					if (ChangeIntervalHandler != null)
					{
						ChangeIntervalHandler(this, EventArgs.Empty);
					}
				}
            );
        }

        /// <summary>
        /// A null description is ignored. The rest is queued with view init and regeneration,
        /// because by then the views may already be laid out.
        /// </summary>
        public void AddPointer(PointerDescription pointerDescription)
        {
            if (pointerDescription == null)
            {
                return;
            }
            AddAction(() => AddPointer(pointerDescription, true, true));
        }

        /// <summary>
        /// When the model returns null for a description, no view is made and no event is raised.
        /// </summary>
        private void AddPointer(PointerDescription pointerDescription, bool initView, bool regenerate)
        {
            lock (_chartSynchronization)
            {
                var pointer = _model.AddPointer(pointerDescription);
                if (pointer == null)
                {
                    return;
                }

                PrepareViewForPointer(pointer.Description, initView, regenerate);
            }
        }

        /// <summary>
        /// Callers hold the chart lock. A pointer with OwnView gets its own panel, coloured by its
        /// index at creation; any other pointer is drawn inside the main view.
        /// </summary>
        private void PrepareViewForPointer(PointerDescription pointerDescription, bool initView, bool regenerate)
        {
            if (pointerDescription.OwnView)
            {
                var pointerView = new PointerView(_model, _zoomManipulator, pointerDescription.Type,
                    Singleton<PointersColors>.Instance.GetColorForView(_pointerViews.Count));
                _pointerViews.Add(pointerView);

                if (initView)
                {
                    // The new panel copies the main view's fonts, margins, colours and time-axis
                    // offsets so its axes line up with the main chart.
                    pointerView.Init(_mainView.AreaSize, _mainView.AxisFont, _mainView.HeaderFont,
                        _mainView.AxisMargin, _mainView.LabelMargin, _mainView.Colors);
                    pointerView.UpdateOffsetsAndMargin(_mainView.TimeAxisMargin, _mainView.TimeTextOffset, _mainView.LastTimeTextOffset);
                    // Before symbol properties arrive the precision is not known; SetPrecision
                    // later sets it on every panel.
                    if (_symbolPropertiesReceived)
                    {
                        pointerView.SetPrecision(_pointerViewPrecision, _pointerViewPrecision);
                    }
                    // Dividing the height again throws if this was a fourth own-view panel.
                    RecalculateAreas();
                }
            }
            else
            {
                _mainView.AddPointer(pointerDescription.Type);
            }

            if (regenerate)
            {
                RegenerateChart(false);
            }

            // Raised for every pointer added through the model, whether it got a panel or was
            // added to the main view.
            RaisePointersCountChangeHandler();
        }

        /// <summary>
        /// Queued; only when the model actually removed the pointer are panels dropped, the height
        /// divided again, the chart regenerated and the event raised.
        /// </summary>
        public void RemovePointer(PointerType pointerType)
        {
            AddAction(() =>
				{
					lock (_chartSynchronization)
					{
						if (_model.RemovePointer(pointerType))
						{
							CheckPointersForViews();
							RecalculateAreaAndRegenerete(true);
							RaisePointersCountChangeHandler();
						}
					}
				}
			);
        }

        private void RaisePointersCountChangeHandler()
        {
            if (ChangePointerCountHandler != null)
            {
                ChangePointerCountHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Runs at once under the lock, not through the queue.
        /// </summary>
        public List<Param> GetPointerParams(PointerType pointerType)
        {
            lock (_chartSynchronization)
            {
                return _model.GetPointerParams(pointerType);
            }
        }

        /// <summary>
        /// Queued; when the model accepts the new parameters, every panel's series view is removed
        /// before the panels are checked and the chart is regenerated.
        /// </summary>
        public void ChangePointerParams(PointerType pointerType, List<Param> pointerParams)
        {
            AddAction(() =>
				{
					lock (_chartSynchronization)
					{
						if (_model.ChangePointerParams(pointerType, pointerParams))
						{
							_pointerViews.ForEach(pointerView => pointerView.RemovePointerView());
							CheckPointersForViews();
							RecalculateAreaAndRegenerete(true);
						}
					}
				}
			);
        }

        public void Subscribe()
        {
            lock (_chartSynchronization)
            {
                _model.SubscribeData();
            }
        }

        /// <summary>
        /// The worker is told to stop after the chart lock is released; this does not wait, so an
        /// action already running still finishes.
        /// </summary>
        internal void Unsubscribe()
        {
            lock (_chartSynchronization)
            {
                _model.Unsubscribe();
            }
            StopWorkingThread();
        }

        /// <summary>
        /// Clears all panels and overlays and makes the main view enlarged, so RecalculateAreas
        /// gives the main view the full height.
        /// </summary>
        internal void Release()
        {
            lock (_chartSynchronization)
            {
                _model.Unsubscribe();
                _model.RemovePointers();
                _pointerViews.Clear();
                _mainView.RemoveViewsAndPointers();
                _mainView.IsEnlarged = true;
                RecalculateAreas();
            }
            StopWorkingThread();
        }

        internal bool Option(ChartOptions option)
        {
            lock (_chartSynchronization)
            {
                return _mainView.Option(option);
            }
        }

        /// <summary>
        /// Applied to the main view and every panel, then the whole chart is regenerated and data
        /// is marked as used.
        /// </summary>
        internal void Option(ChartOptions option, bool value)
        {
            lock (_chartSynchronization)
            {
                _mainView.Option(option, value);
                _pointerViews.ForEach(pointerView => pointerView.Option(option, value));
            }
            RegenerateChart(true);
        }

        public void UpdateZoomManipulator()
        {
            lock (_chartSynchronization)
            {
                _zoomManipulator.Update();
            }
        }

        /// <summary>
        /// Does nothing while the model has no value series. It regenerates in phases so all panels
        /// share one plot width and one axis width: begin, finish labels, end. If the main view's
        /// begin returns false, no view is regenerated, but data can still be marked as used.
        /// </summary>
        internal void RegenerateChart(bool markDataAsUsed)
        {
            lock (_chartSynchronization)
            {
                if (_model.ValueSeries==null)
                    return;

                ChartViewBase.RegenerateChartArgs drawArgs;
                if (_mainView.RegenerateChartBegin(out drawArgs))
                {
                    _pointerViews.ForEach(view =>
                    {
                        ChartViewBase.RegenerateChartArgs args = null;
                        if (view.RegenerateChartBegin(out args))
                        {
                            drawArgs.width = args.width = Math.Min(drawArgs.width, args.width);
                            drawArgs.axisWidth = Math.Max(drawArgs.axisWidth, args.axisWidth);
                        }
                    }
                    );

                    // Label generation can need more room than the starting axis width, so the
                    // largest result from the main view and every panel wins before any view is
                    // finished.
                    drawArgs.axisWidth = Math.Max(drawArgs.axisWidth, _mainView.FinishGeneratelabels(drawArgs.axisWidth));
                    _pointerViews.ForEach(view => drawArgs.axisWidth = Math.Max(drawArgs.axisWidth, view.FinishGeneratelabels(drawArgs.axisWidth)));
                    _mainView.RegenerateChartEnd(drawArgs);
                    _pointerViews.ForEach(view => view.RegenerateChartEnd(drawArgs));
                }

                // Only when asked, the model is told its data was used; tap relayouts pass false.
                if (markDataAsUsed)
                {
                    _model.OnUsedData();
                }
            }
        }

        /// <summary>
        /// Nothing is drawn unless the subscription can have data and the model has some. Vector2
        /// is a struct, so moving bottomLeft here does not change the caller's value.
        /// </summary>
        public void Draw(AdvancedDrawBatch batch, Vector2 bottomLeft, Pair<int, int> forbiddenRange)
        {
            lock (_chartSynchronization)
            {
                if (_canHaveData && _model.HasData)
                {
                    //rysujemy od dołu do góry kolejność jest ważna                   
                    for (var i = _pointerViews.Count - 1; i >= 0; i--)
                    {
                        _pointerViews[i].Draw(batch, bottomLeft, forbiddenRange);
                        // Each panel moves the drawing point up by its own height, so the main
                        // view is drawn above the first panel.
                        bottomLeft.Y -= _pointerViews[i].AreaSize.Y;
                    }
                    _mainView.Draw(batch, bottomLeft, forbiddenRange);
                }
            }
        }

        internal void UpdateManipulatorRect(Rectangle rect, UiView view)
        {
            lock (_chartSynchronization)
            {
                _zoomManipulator.SetManipulationRect(rect);
                // The gestures enabled here are the ones OnGesture handles.
                view.EnabledGestures = GestureType.Tap | GestureType.DoublTap | GestureType.TouchDown |
                                       GestureType.TouchUp | GestureType.Move | GestureType.HorizontalDrag;
            }
        }

        /// <summary>
        /// Gesture types not listed are ignored; each handler takes the lock itself.
        /// </summary>
        public void OnGesture(Gesture gesture)
        {
            switch (gesture.GestureType)
            {
                case GestureType.Tap: OnTap(gesture); break;
                case GestureType.TouchDown: OnTouchDown(gesture); break;
                case GestureType.TouchUp: OnTouchUp(gesture); break;
                case GestureType.DoublTap: OnDoubleTap(gesture); break;
                case GestureType.Move: OnTouchMove(gesture); break;
                case GestureType.HorizontalDrag: OnHorizontalDrag(gesture); break;
            }
        }

        /// <summary>
        /// A tap switches which panel is enlarged, and a tap outside every view changes nothing. A
        /// tap on the main view enlarges it and shrinks every panel, but it is marked handled only
        /// when the main view was not enlarged already. A tap on a panel is always handled: an
        /// enlarged panel returns the enlarged state to the main view, otherwise that panel becomes
        /// the only enlarged one. Layout and regeneration follow without marking data as used.
        /// </summary>
        public void OnTap(Gesture gesture)
        {
            lock (_chartSynchronization)
            {
                var view = FindJustTapedView(gesture.Position);
                if (view != null)
                {
                    if (view == _mainView)
                    {
                        if (!_mainView.IsEnlarged)
                            gesture.SetHandled();
                        _pointerViews.ForEach(pointerView =>
                                                  {
                                                      pointerView.IsEnlarged = false;
                                                  }
                            );
                        _mainView.IsEnlarged = true;
                    }
                    else
                    {
                        gesture.SetHandled();
                        _mainView.IsEnlarged = false;
                        if (view.IsEnlarged)
                        {
                            _pointerViews.ForEach(pointerView =>
                                                      {
                                                          pointerView.IsEnlarged = false;
                                                      }
                                );
                            _mainView.IsEnlarged = true;
                        }
                        else
                        {
                            _pointerViews.ForEach(pointerView =>
                                                      {
                                                          pointerView.IsEnlarged = false;
                                                      }
                                );
                            view.IsEnlarged = true;
                            _mainView.IsEnlarged = false;
                        }
                    }
                    RecalculateAreaAndRegenerete(false);
                }
            }
        }

        /// <summary>
        /// The main view is checked first, then the panels in list order, and the first view that
        /// contains the point wins.
        /// </summary>
        private ChartViewBase FindJustTapedView(Vector2 position)
        {
            if (_mainView.IsPointInRectangle(position))
            {
                return _mainView;
            }
            foreach (var pointerView in _pointerViews)
            {
                if (pointerView.IsPointInRectangle(position))
                {
                    return pointerView;
                }
            }
            return null;
        }

        /// <summary>
        /// Touch handlers only pass the gesture to the shared zoom manipulator under the chart
        /// lock.
        /// </summary>
        private void OnTouchDown(Gesture gesture)
        {
            lock (_chartSynchronization)
            {
                _zoomManipulator.OnTouchDown(gesture);
            }
        }

        private void OnTouchUp(Gesture gesture)
        {
            lock (_chartSynchronization)
            {
                _zoomManipulator.OnTouchUp(gesture);
            }
        }

        private void OnTouchMove(Gesture gesture)
        {
            lock (_chartSynchronization)
            {
                _zoomManipulator.OnTouchMove(gesture);
            }
        }

        private void OnHorizontalDrag(Gesture gesture)
        {
            lock (_chartSynchronization)
            {
                _zoomManipulator.OnHorizontalDrag(gesture);
            }
        }

        private void OnDoubleTap(Gesture gesture)
        {
            lock (_chartSynchronization)
            {
                _zoomManipulator.OnDoubleTap(gesture);
            }
        }

        /// <summary>
        /// Callers hold the chart lock; which table applies depends on whether the main view is
        /// enlarged.
        /// </summary>
        private void RecalculateAreas()
        {
            if (_mainView.IsEnlarged)
            {
                RecalculateAreasMainEnlarge();
            }
            else
            {
                RecalculateAreasPointerEnlarge();
            }
        }

        /// <summary>
        /// Shares of the height: no panel gives the main view 1.0; one panel gives 0.67 and 0.33;
        /// two give 0.6 and 0.2 each; three give 0.5 and about 0.167 each. Example: with a height
        /// of 600 and two panels, the main view gets 360 and each panel 120.
        /// </summary>
        private void RecalculateAreasMainEnlarge()
        {
            float areaSize = _areaSize.Y;
            int countView = _pointerViews.Count;

            if (MaxCountPointersView < countView)
            {
                throw new InvalidOperationException(string.Format("Niepoprawna ilość paneli wskażnika: {0}", countView));
            }

            float mainRatio = 1f;
            float pointesRatio = 0f;
            switch (countView)
            {
                case 1:
                    mainRatio = 0.67f;
                    pointesRatio = 0.33f;
                    break;
                case 2:
                    mainRatio = 0.6f;
                    pointesRatio = 0.4f / countView;
                    break;
                case 3:
                    mainRatio = 0.5f;
                    pointesRatio = 0.5f / countView;
                    break;
            }

            float mainHeight = mainRatio * areaSize;
            float pointerHeight = pointesRatio * areaSize;

            _mainView.SetAreaSize(new Vector2(_areaSize.X, mainHeight), false);
            for (int i = 0; i < countView; i++)
            {
                _pointerViews[i].SetAreaSize(new Vector2(_areaSize.X, pointerHeight), false);
            }
        }

        /// <summary>
        /// Shares of the height: one panel gives main 0.33 and the enlarged panel 0.67; two give
        /// 0.33, 0.5025 enlarged and 0.1675; three give 0.2, 0.48 enlarged and 0.16 for each of the
        /// others. These add up to the full height only when exactly one panel is enlarged.
        /// Example: height 600 and three panels give 120, 288, 96 and 96.
        /// </summary>
        private void RecalculateAreasPointerEnlarge()
        {
            float areaSize = _areaSize.Y;
            var countView = _pointerViews.Count;
            if (MaxCountPointersView < countView)
            {
                throw new InvalidOperationException(string.Format("Niepoprawna ilość paneli wskażnika: {0}", countView));
            }

            float mainRatio = 1f;
            float pointerRatio = 0f;
            float pointerEnlargedRatio = 0f;
            switch (countView)
            {
                case 1:
                    mainRatio = 0.33f;
                    pointerRatio = 0f;
                    pointerEnlargedRatio = 0.67f;
                    break;
                case 2:
                    mainRatio = 0.33f;
                    pointerRatio = 0.1675f;
                    pointerEnlargedRatio = 0.5025f;
                    break;
                case 3:
                    mainRatio = 0.2f;
                    pointerRatio = 0.16f;
                    pointerEnlargedRatio = 0.48f;
                    break;
            }

            float pointerHeight = areaSize * pointerRatio;
            float pointerEnlargedHeight = areaSize * pointerEnlargedRatio;

            _mainView.SetAreaSize(new Vector2(_areaSize.X, mainRatio * areaSize), false);
            for (int i = 0; i < countView; i++)
            {
                var pointerView = _pointerViews[i];
                if (pointerView.IsEnlarged)
                {
                    pointerView.SetAreaSize(new Vector2(_areaSize.X, pointerEnlargedHeight), false);
                }
                else
                {
                    pointerView.SetAreaSize(new Vector2(_areaSize.X, pointerHeight), false);
                }
            }
        }

        internal List<PointerType> GetAllPointersType()
        {
            lock (_chartSynchronization)
            {
                return _model.GetAllPointersType();
            }
        }

        /// <summary>
        /// Returns false when the main view's check or any panel's check fails. Panels are walked
        /// from the end so RemoveAt does not shift the indexes still to be visited, and removing
        /// the enlarged panel gives the enlarged state back to the main view.
        /// </summary>
        private bool CheckPointersForViews()
        {
            bool result = _mainView.CheckPointers();
            //trzeba uważać bo sprawdzanie poinetera w tej funkcji usuwa go że listy pointerów
            var countViewBefore = _pointerViews.Count;
            for (var i = countViewBefore - 1; i >= 0; i--)
            {
                if (!_pointerViews[i].CheckPointer())
                {
                    result = false;
                    if (_pointerViews[i].IsEnlarged)
                    {
                        _mainView.IsEnlarged = true;
                    }
                    _pointerViews.RemoveAt(i);
                }
            }

            //zmiana koloru jak usunięto pointery
            if (countViewBefore != _pointerViews.Count)
            {
                // The remaining panels are coloured again by their new index, so colours stay in
                // palette order with no gaps.
                for (var i = 0; i < _pointerViews.Count; i++)
                {
                    _pointerViews[i].UpdateColor(Singleton<PointersColors>.Instance.GetColorForView(i));
                }
            }

            return result;
        }

        /// <summary>
        /// The template combines the model's current settings with the main view's chart type and
        /// is stored as the default.
        /// </summary>
        internal void SaveAsTemplate()
        {
            var templateDescription = CreateCurrentChartTemplate();
            SingletonSettings<ChartSettings>.Instance.SaveDefaultTemplate(templateDescription);
        }

        /// <summary>
        /// The template and its interval are read on the caller's thread; the rest is queued. It
        /// clears every pointer and panel, adds the template's pointers with view init but without
        /// regenerating each one, applies the new subscription and chart type, then regenerates
        /// once.
        /// </summary>
        internal void LoadFromTemplate()
        {
            var chartTemplate = SingletonSettings<ChartSettings>.Instance.GetDefaultTemplate();
            var typeInterval = chartTemplate.CreateSubscribeTypeInterval();
            AddAction(() =>
				{
					var intervalChanged = false;
					var viewTypeChanged = false;
					var sessionCountChanged = false;
					lock (_chartSynchronization)
					{
						_mainView.RemoveViewsAndPointers();
						_pointerViews.Clear();
						_mainView.IsEnlarged = true;
						_model.RemovePointers();
						var subscribeParams = new SubscribeParams
						{
							DataReceiver = this,
							SubscribeDataTypeAndInterval = typeInterval,
							Symbol = _model.Symbol
						};

						if (chartTemplate != null && chartTemplate.Pointers != null)
						{
							chartTemplate.Pointers.ForEach(pointerDescription => AddPointer(pointerDescription, true, false));
						}

						// Compared before UpgradeSubscribeParams applies the template, so each
						// flag shows what the template changes, and only those events are raised
						// after the lock is released.
						intervalChanged = _model.CurrentInterval != typeInterval.IntervalData;
						viewTypeChanged = _mainView.ChartType != chartTemplate.ViewType;
						sessionCountChanged = _model.CurrentSessionCount != typeInterval.SessionCount;
						_model.UpgradeSubscribeParams(subscribeParams);
						_canHaveData = _model.CanSubscribe;
						_mainView.ChangeChartType(chartTemplate.ViewType);
						RecalculateAreaAndRegenerete(true);
					}
					if (intervalChanged)
					{
						if (ChangeIntervalHandler != null)
						{
							ChangeIntervalHandler(this, EventArgs.Empty);
						}
					}
					if (viewTypeChanged)
					{
						if (ChangeTypeHandler != null)
						{
							ChangeTypeHandler(this, EventArgs.Empty);
						}
					}
					if (sessionCountChanged)
					{
						if (ChangeSessionCountHandler != null)
						{
							ChangeSessionCountHandler(this, EventArgs.Empty);
						}
					}
				}
            );
        }

        private ChartTemplate CreateCurrentChartTemplate()
        {
            var templateDesciption = _model.CreateCurrentChartTemplate();
            templateDesciption.ViewType = _mainView.ChartType;
            return templateDesciption;
        }

        /// <summary>
        /// Runs at once rather than queued; the chart is regenerated only when the main view
        /// reports a real change, while ChangeTypeHandler is raised on every call outside the lock.
        /// </summary>
        internal void ChangeChartType(SeriesView.ViewType chartType)
        {
            lock (_chartSynchronization)
            {
                if (_mainView.ChangeChartType(chartType))
                {
                    RegenerateChart(true);
                }
            }
            if (ChangeTypeHandler != null)
            {
                ChangeTypeHandler(this, EventArgs.Empty);
            }
        }

        private void RemoveSeriesViews()
        {
            lock (_chartSynchronization)
            {
                _mainView.RemoveViews();
                _pointerViews.ForEach(pointerView => pointerView.RemovePointerView());
            }
        }

        private void RecalculateAreaAndRegenerete(bool markDataAsUsed)
        {
            RecalculateAreas();
            RegenerateChart(markDataAsUsed);
        }

        /// <summary>
        /// A null or equal symbol is ignored. The callback given to the model takes the chart lock
        /// itself and clears the symbol-properties flag, so the next OnSymbolProperties applies the
        /// new symbol's settings again.
        /// </summary>
        internal void ChangeSymbol(Symbol symbol)
        {
            if (null == symbol)
            {
                return;
            }
            lock (_chartSynchronization)
            {
                if (_model.Symbol.Equals(symbol))
                {
                    return;
                }
                if (!_model.ChangeSymbol(symbol, () =>
                    {
                        lock (_chartSynchronization)
                        {
                            _symbolPropertiesReceived = false;
                            ReceivedSynchronization.Value = false;
                            RemoveSeriesViews();
                            RecalculateAreaAndRegenerete(true);
                            _canHaveData = _model.CanSubscribe;
                        }
                    }
                )) return;
                // Skipped when the model's ChangeSymbol returns false.
                UpdateDataInfo();
            }
        }

        #region IXSerializable

        /// <summary>
        /// Stores the area size, the model, the zoom state and the chart type as an int; panels are
        /// not stored because Deserialize rebuilds them from the model's pointer descriptions.
        /// </summary>
        void IXSerializable.Serialize(XNode node)
        {
            var serializer = new XSerializer(node);
            serializer.Serialize("_areaSizeX", _areaSize.X);
            serializer.Serialize("_areaSizeY", _areaSize.Y);

            lock (_chartSynchronization)
            {
                serializer.Serialize("_model", _model);
                serializer.Serialize("_zoomManipulator", _zoomManipulator);
            }
            serializer.Serialize("_mainViewChartType", (int)_mainView.ChartType);
        }

        /// <summary>
        /// Rebuilds the main view and panels from the restored model and zoom manipulator, with
        /// views left without fonts until InitView runs. The model is told to deliver data to this
        /// chart again.
        /// </summary>
        void IXSerializable.Deserialize(XNode node)
        {
            var serializer = new XSerializer(node);
            _areaSize.X = serializer.Deserialize("_areaSizeX", 0f);
            _areaSize.Y = serializer.Deserialize("_areaSizeY", 0f);

            lock (_chartSynchronization)
            {
                _model = serializer.Deserialize("_model", (ChartModel)null);
                _model.UpdateDataReceiver(this);
                _zoomManipulator = serializer.Deserialize("_zoomManipulator", (ChartZoomManipulator)null);
                var viewType = (SeriesView.ViewType)serializer.Deserialize("_mainViewChartType", 0);
                _mainView = new ChartView(_model, _zoomManipulator, viewType);
                var pointerDescriptions = _model.GetAllpointersDescriptions();
                pointerDescriptions.ForEach(description => PrepareViewForPointer(description, false, false));
                RecalculateAreas();
                _canHaveData = _model.CanSubscribe;
            }
            DownloadProgress.Clear();
            UpdateDataInfo();
        }

        #endregion

        internal string GenerateDescription(bool includeSymbolName)
        {
            lock (_chartSynchronization)
            {
                return _model.GenerateDescription(includeSymbolName);
            }
        }

        /// <summary>
        /// Decides the status text, checking in this order: provider unavailable, data present,
        /// subscription impossible, synchronized but empty, still waiting. While the provider is
        /// unavailable, ReceivedSynchronization is forced to true.
        /// </summary>
        private void UpdateDataInfo()
        {
            lock (_chartSynchronization)
            {
                HasData.Value = _model.HasData;

                if (!_isProviderAvailable)
                {
                    ReceivedSynchronization.Value = true;
                    DataInfo.StringValue = AppDictionary.Instance[":noProviderAccessChart"];
                    return;
                }
                
                // Once set, ReceivedSynchronization stays true here; it becomes true the first
                // time the model has data.
                if (!ReceivedSynchronization.Value)
                {
                    ReceivedSynchronization.Value = HasData.Value;
                }

                if (_canHaveData && _model.HasData)
                {
                    DataInfo.Clear();
                }
                else if (!_canHaveData)
                {
                    DataInfo.StringValue = AppDictionary.Instance[":dataUnavaliable"];
                }
                else if (ReceivedSynchronization.Value)
                {
                    DataInfo.StringValue = AppDictionary.Instance[":noTransactions"];
                }
                else
                {
                    DataInfo.Clear();
                }
            }
        }

        #region ProviderEvents
        /// <summary>
        /// The provider's last status is applied at once, so the chart does not wait for the next
        /// status event.
        /// </summary>
        internal void SubScribeProviderStatus()
        {
            ProviderBase provider = ProvidersManager.Instance.Get(_model.Symbol.ProviderCode);
            if (provider != null)
            {
                OnProviderStatusEvent(null, new ProviderStatusEventArgs(provider.LastProviderStatus));
                provider.StatusEventHandler += OnProviderStatusEvent;
            }
        }

        /// <summary>
        /// After unsubscribing, the None status is applied; only Error counts as unavailable, so
        /// the chart goes back to the available state.
        /// </summary>
        internal void UnsubScribeProviderStatus()
        {
            ProviderBase provider = ProvidersManager.Instance.Get(_model.Symbol.ProviderCode);
            if (provider != null)
            {
                provider.StatusEventHandler -= OnProviderStatusEvent;
                OnProviderStatusEvent(null, new ProviderStatusEventArgs(ElteVex.Enums.MainServerStatus.None));
            }
        }
        #endregion

        #region IChartReceiver
        /// <summary>
        /// A ref parameter cannot be captured by a lambda, so the reference is read into a local
        /// before the work is queued.
        /// </summary>
        void IDataReceiver.OnCurrentState(ref CurrentState currentState)
        {
            var reference = currentState.Reference;
            AddAction(() =>
            {
                lock (_chartSynchronization)
                {
                    _model.SetReference(reference.HasValue ? reference.Value : (double?)null);
                }
            });
        }

        /// <summary>
        /// The ref record is read into a local for the queued lambda; a record without a value or a
        /// time is skipped.
        /// </summary>
        void IDataReceiver.OnRecord(ref Record record)
        {
            var data = record;
            AddAction(() =>
                {
                    try
                    {
                        lock (_chartSynchronization)
                        {
                            if (!data.Value.HasValue || !data.Time.HasValue)
                            {
                                return;
                            }
                            _model.AddData(ref data);
                        }
                        UpdateDataInfo();
                    }
                    catch (Exception)
                    {
                    }
                }
            );
        }

        /// <summary>
        /// The synchronization is cloned on the caller's thread before queuing, and the progress
        /// text is cleared on the UI thread right away.
        /// </summary>
        void IDataReceiver.OnSynchroniaztion(Synchronization synchronization)
        {
            var data = synchronization.Clone();
            UiTask.BeginInvoke(() => DownloadProgress.Clear());
            AddAction(() =>
                {
                    try
                    {
                        lock (_chartSynchronization)
                        {
                            // Marking synchronization as received lets an empty result show the
                            // no-transactions text instead of an empty one.
                            ReceivedSynchronization.Value = true;
                            _model.AddData(data);
                            _zoomManipulator.InitFirstLastIndex(_model.RecordCount);
                        }
                        UpdateDataInfo();
                    }
                    catch (Exception)
                    {
                    }
                }
            );
        }

        /// <summary>
        /// History for a different interval than the current one is dropped. A batch the model
        /// rejects neither resets the zoom indexes nor restarts the save timer.
        /// </summary>
        void IDataReceiver.OnHistory(History history)
        {
            var data = history.Clone();
            AddAction(() =>
                {
                    lock (_chartSynchronization)
                    {
                        try
                        {
                            if (_model.CurrentInterval.Interval != data.IntervalData.Interval)
                                return;
                            if (!_model.AddData(data))
                                return;
                            _zoomManipulator.InitFirstLastIndex(_model.RecordCount);
                            // Stop followed by Start restarts the save timer for each accepted
                            // batch.
                            _saveTimer.Stop();
                            _saveTimer.Start();
                            UpdateDataInfo();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Runs on the UI thread through UiTask, not through the worker queue; the progress text is
        /// replaced by the step number.
        /// </summary>
        void IDataReceiver.OnSynchronizationStep(int step)
        {
            UiTask.BeginInvoke(() =>
                {
                    lock (_chartSynchronization)
                    {
                        DownloadProgress.Clear();
                        DownloadProgress.AppendFormat("{0}", step);
                    }
                }
            );
        }

        void IDataReceiver.OnSessionChanged(DateTime sessionDate)
        {
            AddAction(() =>
                {
                    lock (_chartSynchronization)
                    {
                        try
                        {
                            _model.OnSessionChanged(ref sessionDate);
                            _zoomManipulator.InitFirstLastIndex(_model.RecordCount);
                            UpdateDataInfo();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            );
        }

        /// <summary>
        /// Operations with Version 0 are ignored.
        /// </summary>
        void IDataReceiver.OnDataOperations(DataOperations dataOperations)
        {
            AddAction(() =>
                          {
                              lock (_chartSynchronization)
                              {
                                  try
                                  {
                                      if (dataOperations.Version != 0)
                                      {
                                          _model.OnDataOperations(dataOperations);
                                      }
                                  }
                                  catch (Exception)
                                  {
                                  }
                              }
                          }
            );
        }

        /// <summary>
        /// Runs at once on the caller's thread, and only while the symbol-properties flag is clear.
        /// When UpdateSymbol returns true, the method returns before the flag is set and before the
        /// worker starts, so a later call is processed again. Otherwise series are set up if
        /// missing, precision is applied to every view and the worker starts on whatever is already
        /// queued.
        /// </summary>
        void IDataReceiver.OnSymbolProperties(Symbol symbolData, SymbolProperties symbolProperties)
        {
            lock (_chartSynchronization)
            {
                if (!_symbolPropertiesReceived)
                {
                    _model.SetCurrency(symbolProperties.Currency);
                    if(_model.UpdateSymbol(symbolData))
                        return;

                    if (!_model.ModelHasSeries(symbolProperties.RecordSeries))
                        _model.InitModel(symbolProperties.RecordSeries);

                    _symbolPropertiesReceived = true;
                    SetPrecision(symbolProperties.Precision, symbolProperties.MaxPrecision);
                    StartWorkingThread();
                }
            }
        }

        void IDataReceiver.OnLastTransaction(LatestTransactions.LastTransaction[] transaction)
        {
        }

        void IDataReceiver.OnOffersLine(ref OffersLines newObject)
        {
        }

        #endregion
        
        /// <summary>
        /// Only a change between available and unavailable is handled. On recovery,
        /// ReceivedSynchronization is cleared, so the text waits for a fresh synchronization
        /// instead of showing no transactions.
        /// </summary>
        internal void OnProviderStatusEvent(object sender, ProviderStatusEventArgs args)
        {
            var mainServerStatus = args.Status != ElteVex.Enums.MainServerStatus.Error;
            lock (_chartSynchronization)
            {
                if (_isProviderAvailable != mainServerStatus)
                {
                    if (!_isProviderAvailable)
                        ReceivedSynchronization.Value = false;

                    _isProviderAvailable = mainServerStatus;
                    UpdateDataInfo();
                }
            }
        }

        #region MessageProcessing

        /// <summary>
        /// Worker loop: runs queued actions one at a time in FIFO order and swallows their
        /// exceptions so one failure does not stop the chart. When the queue is empty it waits for
        /// a signal or 2000 ms, then checks _run again.
        /// </summary>
        private void ProcessMessage(object state)
        {           
            while (_run)
            {
                try
                {
                    var action = GetAction();
                    if (action != null)
                    {
                        action();
                    }
                    else
                    {
                        _processDataEvent.WaitOne(2000);
                    }
                }
                catch (Exception)
                {
                }
            }
            // Actions still queued when the loop ends are discarded.
            lock (_actionSynchronization)
            {
                _actionToDo.Clear();
            }
        }

        /// <summary>
        /// A null action is ignored; the worker is signalled after the queue lock is released.
        /// </summary>
        protected void AddAction(Action action)
        {
            if (action != null)
            {
                lock (_actionSynchronization)
                {
                    _actionToDo.AddLast(action);
                }
                _processDataEvent.Set();
            }
        }

        private Action GetAction()
        {
            lock (_actionSynchronization)
            {
                if (_actionToDo.Count > 0)
                {
                    Action action = _actionToDo.First.Value;
                    _actionToDo.RemoveFirst();
                    return action;
                }
            }
            return null;
        }

        /// <summary>
        /// Does nothing before symbol properties arrive or while a worker is running.
        /// </summary>
        public void StartWorkingThread()
        {
            CancellationToken token;
            lock (_actionSynchronization)
            {
                if (!_symbolPropertiesReceived)
                    return;

                if (_run)
                    return;
                _run = true;
                // The token is cancelled by StopWorkingThread, so a new source is created before
                // the worker is started again.
                if (_messageProcessorCancelationToken.IsCancellationRequested)
                    _messageProcessorCancelationToken = new CancellationTokenSource();
                token = _messageProcessorCancelationToken.Token;
            }
            Task.Factory.StartNew(ProcessMessage, TaskCreationOptions.LongRunning, token);
        }

        /// <summary>
        /// Clearing _run under the lock makes repeated calls harmless. Setting the event wakes a
        /// waiting worker so it sees the flag without the 2000 ms wait, and the call does not wait
        /// for the worker to finish.
        /// </summary>
        public void StopWorkingThread()
        {
            var stopped = false;
            lock (_actionSynchronization)
            {
                if (_run)
                {
                    _run = false;
                    stopped = true;
                }
            }
            if (stopped)
            {
                _processDataEvent.Set();
                _messageProcessorCancelationToken.Cancel();
                _saveTimer.Stop();
            }
        }

        #endregion MessageProcessing
    }
}

/*
 * Lets the user switch chart pointers and the Volume and LOP chart options on or off from a list,
 * and edit pointer parameters. InitPage reads the callbacks and the instrument content from the
 * invoke parameters and builds two description lists. OnViewAdded then fills Items through
 * Generate, and OnViewRemoved clears it again. The item callbacks (CheckedItem,
 * ParameterChangedItem, ExpandChanged) write each change straight to the shared chart and
 * re-serialize the panel. A one-shot subscription to the chart's pointer-count event re-evaluates
 * which items are enabled. Once OnPageShown has subscribed OnPointer, picking an item through
 * OnClick, or OnReturn, hands a description to the caller's delegate and leaves the page.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;

using ElteVex;
using ElteVex.Pointers;

using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;

using Welralin.CommonUi.Charts;
using Welralin.CommonUi.Logic;

#endregion

namespace Welralin.CommonUi
{
    public class ChoosePointerController : DispositionNavigationController
    {
        #region Public properties

        /// <summary>
        /// Every pointer type outside the average set whose description is not Hidden, sorted by
        /// Name; each entry becomes a single-pointer item in Generate.
        /// </summary>
        private List<PointerDescription> _availablePointersDescriptions;
        
        /// <summary>
        /// Average descriptions without MeanVelocity and without hidden ones; Generate reads them
        /// as three consecutive pairs, so it needs at least six entries here.
        /// </summary>
        private List<PointerDescription> _averagePointersDescriptions;

        /// <summary>
        /// Bound to the list view in the order Generate adds them: the Volume option, the LOP
        /// option, three paired average items, then one item per single pointer.
        /// </summary>
        public readonly ItemsList<ChoosePointerItem> Items = new ItemsList<ChoosePointerItem>();

        public readonly SharedString Sessions = new SharedString();

        #endregion


        #region Public events and methods

        /// <summary>
        /// Delegate for choose pointer.
        /// </summary>
        /// <param name="pointer">Pointer to add.</param>
        public delegate void OnPointerDelegate(PointerDescription pointer);

        #endregion


        #region Private and protected members

        private UiListBox _list;

        /// <summary>
        /// Both callbacks come from InitPage and may be null, so every call site checks them first.
        /// </summary>
        private OnPointerDelegate _onPointerDelegate;
        private EmptyArgsVoidDelegate _onCancel;

        /// <summary>
        /// OnReturn passes this to OnPointer when it is set, and Clear resets it to null.
        /// </summary>
        public PointerDescription FirstChoosePointerItem { get; private set; }

        /// <summary>
        /// Raised by OnClick with the clicked item's pointer; OnPageShown attaches OnPointer to it.
        /// </summary>
        public event OnChoosePointerItemDelegate OnChoosePointerItemChoosen;

        #endregion

        #region Constructors

        /// <summary>
        /// Sets the header icon and the localized title that the base class exposes.
        /// </summary>
        public ChoosePointerController()
        {
            Icon = "Ui/Icon.SerieAndPointers";
            Title = AppDictionary.Instance[":ChoosePointerHeader.Title"];
        }

        #endregion


        #region Public methods
        /// <summary>
        /// Reads the service on every access, so a change in the app behavior takes effect without
        /// reopening the page.
        /// </summary>
        public bool EnableReturn => Services.Get<AppBehavior>().EnableReturnFromDisposition;
        /// <summary>
        /// Must run before OnViewAdded, because Generate and every item handler rely on _content,
        /// _chart and the description lists set here.
        /// </summary>
        public override void InitPage(InvokeParameters parameters)
        {
            _onPointerDelegate = parameters.Get<OnPointerDelegate>("OnPointer");
            _onCancel = parameters.Get<EmptyArgsVoidDelegate>("OnCancel");
            _content = parameters.Get<InstrumentContent>("Content");
            _chart = _content.Chart;

            // These seven types are kept out of the single-pointer list and are shown only as
            // pairs.
            PointerType.PointerTypeValue[] averagePointersTypes =
            {
                PointerType.PointerTypeValue.MeanVelocity,
                PointerType.PointerTypeValue.MeanDirection,
                PointerType.PointerTypeValue.MeanVelocityDirection,
                PointerType.PointerTypeValue.CMNV,
                PointerType.PointerTypeValue.CMNVD,
                PointerType.PointerTypeValue.Most_like_velocity,
                PointerType.PointerTypeValue.Most_like_velocity_direction
            };

            // Every enum value except the seven average types.
            IEnumerable<PointerType.PointerTypeValue> allPointerTypes =
                ((IEnumerable<PointerType.PointerTypeValue>)Enum.GetValues(
                    typeof(PointerType.PointerTypeValue)).CastTo<PointerType.PointerTypeValue>()).Except(averagePointersTypes);

            _availablePointersDescriptions =
                allPointerTypes.Select(
                    pointerType => PointerFactory.CreateDescription(pointerType)).Where(
                        pointerDescription => pointerDescription.Hidden == false).ToList();

            // Orders single items alphabetically by Name using string.CompareTo.
            _availablePointersDescriptions.Sort(delegate (PointerDescription ptrDescLeft, PointerDescription ptrDescRight)
            {
                return ptrDescLeft.Name.CompareTo(ptrDescRight.Name);
            });

            // Removing MeanVelocity leaves six types; when none is hidden the pairs are
            // (MeanDirection, MeanVelocityDirection), (CMNV, CMNVD) and (Most_like_velocity,
            // Most_like_velocity_direction).
            List<PointerType.PointerTypeValue> averagePointersList = new List<PointerType.PointerTypeValue>(averagePointersTypes);
            averagePointersList.Remove(PointerType.PointerTypeValue.MeanVelocity);

            _averagePointersDescriptions =
                averagePointersList.Select(
                    pointerType => PointerFactory.CreateDescription(pointerType)).Where(pointerDescription => pointerDescription.Hidden == false).ToList();
        }

        /// <summary>
        /// Keeps the list box for ExpandChanged's scrolling, then builds the items against the
        /// chart's current state.
        /// </summary>
        public void OnViewAdded(UiListBox list)
        {
            _list = list;

            Generate();
        }

        public void OnViewRemoved()
        {
            Clear();
        }

        /// <summary>
        /// Also fires the optional cancel callback, whether Close is reached directly or through
        /// Return, OnDone or OnPointer with null.
        /// </summary>
        public override void Close()
        {
            base.Close();

            if (_onCancel != null)
            {
                _onCancel();
            }
        }

        public void Return()
        {
            Close();
            _content.ReturnedFromSubmenu();
        }

        #endregion

        #region Private and protected methods

        private void Clear()
        {
            Items.Clear();
            FirstChoosePointerItem = null;
        }

        /// <summary>
        /// Compares by Value, so separate PointerType instances of the same value count as chosen;
        /// an empty list gives false.
        /// </summary>
        private bool PointerIsChosen(List<PointerType> addedPointers, PointerType currentPointer)
        {
            return addedPointers.FindIndex(
                pointerType => pointerType.Value == currentPointer.Value) > -1;
        }

        /// <summary>
        /// Rules are checked in order: a pointer already on the chart stays enabled so it can be
        /// unchecked; then a missing volume disables it; then a pointer needing its own view is
        /// disabled once the chart has Chart.MaxCountPointersView views.
        /// </summary>
        private bool PointerIsEnabled(PointerDescription ptrDescription, bool isChosen, bool chartHasVolume)
        {
            if (isChosen)
            {
                return true;
            }

            if (PointerCanBeCalculated(ptrDescription, chartHasVolume) == false)
            {
                return false;
            }

            if (ptrDescription.OwnView && _chart.PointersViewCount >= Chart.MaxCountPointersView)
            {
                return false;
            }

            return true;
        }

        private bool PointerCanBeCalculated(PointerDescription ptrDescription, bool chartHasVolume)
        {
            if (ptrDescription.NeedsVolume && chartHasVolume == false)
            {
                return false;
            }

            return true;
        }

        private void Generate()
        {
            List<PointerType> addedPointers = _chart.GetAllPointersType();

            bool chartHasVolume = _chart.ChartHasVolume;
            // Option items carry no pointer; CheckedItem tells them apart by their localized name.
            Items.Add(new ChoosePointerItem(
                          _chart.Option(ChartOptions.Volume),
                          chartHasVolume,
                          CheckedItem,
                          ParameterChangedItem,
                          null,
                          AppDictionary.Instance[":Volume"]));

            Items.Add(new ChoosePointerItem(
                _chart.Option(ChartOptions.Lop),
                _chart.ChartHasLop,
                CheckedItem,
                ParameterChangedItem,
                null,
                                          AppDictionary.Instance[":ChoosePointerLOP"]));

            // Elementy zawierające pary pointerów (2 pointery w jednym elemencie).
            int index = 0;
            // Three iterations consume indexes 0 to 5 of the average list, two per item.
            for (int i = 0; i < 3; ++i)
            {
                PointerDescription firstPtrDescr = _averagePointersDescriptions[index++];
                UpdatePointerParam(firstPtrDescr);

                PointerDescription secondPtrDescr = _averagePointersDescriptions[index++];
                UpdatePointerParam(secondPtrDescr);

                bool firstInit = PointerIsChosen(addedPointers, firstPtrDescr.Type);
                bool isEnable = PointerIsEnabled(firstPtrDescr, firstInit, chartHasVolume);

                bool secondInit = PointerIsChosen(addedPointers, secondPtrDescr.Type);
                // A pair item is enabled when either of its two pointers is.
                isEnable |= PointerIsEnabled(secondPtrDescr, secondInit, chartHasVolume);

                int firstRadioValue = secondInit ? 1 : 0; // Wybierz opcje ze złożonym parametrem avg.

                bool addded = firstInit || secondInit;
                if (addded == false)
                {
                    // With neither pointer on the chart, the third parameter of the first
                    // description decides: a value of 1 selects option 0 (the first description),
                    // anything else selects option 1.
                    firstRadioValue = firstPtrDescr.Params[2].Value == 1 ? 0 : 1; // Wybierz opcję avg.
                }

                PointerDescription radioDescription = firstRadioValue == 0
                                                          ? firstPtrDescr
                                                          : secondPtrDescr;

                // The item keeps both descriptions so the radio choice can switch between them;
                // radioDescription is the one currently selected.
                Pair<PointerDescription, PointerDescription> descriptionPair = new Pair<PointerDescription, PointerDescription>(firstPtrDescr, secondPtrDescr);

                Items.Add(new ChoosePointerItem(
                              radioDescription,
                              descriptionPair,
                              addded,
                              isEnable,
                              firstRadioValue,
                              CheckedItem,
                              ParameterChangedItem,
                              ExpandChanged));
            }

            // Elementy zawierające pojedyńczy pointer.
            foreach (var pointersDescription in _availablePointersDescriptions)
            {
                bool init = PointerIsChosen(addedPointers, pointersDescription.Type);
                bool isEnable = PointerIsEnabled(pointersDescription, init, chartHasVolume);
                // Loads the chart's current parameter values into the description before the item
                // is built from it.
                UpdatePointerParam(pointersDescription);

                Items.Add(new ChoosePointerItem(pointersDescription,
                                                init,
                                                isEnable,
                                                CheckedItem,
                                                ParameterChangedItem,
                                                ExpandChanged));
            }
        }

        /// <summary>
        /// Copies the values by position; when the chart returns null for the type, the description
        /// keeps its own values.
        /// </summary>
        private void UpdatePointerParam(PointerDescription paramToUpdate)
        {
            List<Param> pointerParams = _chart.GetPointerParams(paramToUpdate.Type);
            if (pointerParams != null)
            {
                for (int i = 0; i < pointerParams.Count; ++i)
                {
                    Param param = pointerParams[i];
                    paramToUpdate.ChangeParamValue(i, param.Value);
                }
            }
        }

        /// <summary>
        /// Subscribes before the chart changes so the next pointer-count change calls
        /// RefreshPointerEnabled; the handler removes itself after one call. Items without a
        /// pointer are the two options: a name equal to the localized ":Volume" selects Volume, any
        /// other name selects Lop.
        /// </summary>
        public void CheckedItem(ChoosePointerItem item, bool isChecked)
        {
            _chart.ChangePointerCountHandler += new EventHandler<EventArgs>(_chart_ChangePointerCountHandler);

            if (item.Pointer != null)
            {
                if (isChecked)
                {
                    _chart.AddPointer(item.Pointer);
                }
                else
                {
                    _chart.RemovePointer(item.Pointer.Type);
                }
            }
            else
            {
                ChartOptions chartOpt = item.Name.StringValue == AppDictionary.Instance[":Volume"] ? ChartOptions.Volume : ChartOptions.Lop;

                _chart.Option(chartOpt, isChecked);
            }
        }

        /// <summary>
        /// Behaves as an accordion: expanding one item collapses all others and scrolls the list so
        /// the item stays visible at the middle position (0.5); collapsing does nothing.
        /// </summary>
        public void ExpandChanged(ChoosePointerItem item, bool isExpanded)
        {
            if (isExpanded == false)
            {
                return;
            }

            for (int i = 0; i < Items.Count; ++i)
            {
                ChoosePointerItem binding = Items[i];
                if (item != binding)
                {
                    binding.Expanded.Value = false;
                }
            }

            _list.LockVisible(item, 0.5f);
        }

        public void ParameterChangedItem(ChoosePointerItem item)
        {
            if (item.NextEdit != null)
            {
                // Focus moves after the current UI pass, to the edit box whose name the item gives
                // in NextEdit.
                UiTask.BeginInvoke(delegate ()
                {
                    Find<UiEditBox>(item.NextEdit).Focus();
                });
            }
            // Pushes the item's full parameter list to the chart, then saves the panel state.
            _chart.ChangePointerParams(item.Pointer.Type, item.Pointer.Params);

            _content.SerializePanel();
        }

        private void _chart_ChangePointerCountHandler(object sender, EventArgs e)
        {
            // Detaching here makes each CheckedItem subscription trigger only one refresh.
            _chart.ChangePointerCountHandler -= new EventHandler<EventArgs>(_chart_ChangePointerCountHandler);

            RefreshPointerEnabled();
        }

        private void RefreshPointerEnabled()
        {
            // Runs on the UI task and applies the same rules as Generate to the chart's current
            // pointers; option items have no pointer and are skipped.
            UiTask.BeginInvoke(delegate ()
            {
                List<PointerType> pointerTypes = _chart.GetAllPointersType();

                bool chartHasVolume = _chart.ChartHasVolume;

                for (int i = 0; i < Items.Count; ++i)
                {
                    PointerDescription pd = Items[i].Pointer;
                    if (pd == null)
                    {
                        continue;
                    }

                    bool isChecked = PointerIsChosen(pointerTypes, pd.Type);

                    bool isEnable = PointerIsEnabled(pd, isChecked, chartHasVolume);

                    Items[i].Enabled.Value = isEnable;

                    _content.SerializePanel();
                }
            });
        }

        public void OnPageShown()
        {
            OnChoosePointerItemChoosen += OnPointer;
        }

        /// <summary>
        /// Applies the parameters of the first item that reports a change, then closes the page.
        /// </summary>
        public void OnDone()
        {
            for (int i = 0; i < Items.Count; ++i)
            {
                ChoosePointerItem item = Items[i];
                if (item.ParamChanged())
                {
                    _chart.ChangePointerParams(item.Pointer.Type, item.Pointer.Params);
                    break;
                }
            }

            Close();
        }

        public void OnReturn()
        {
            if (FirstChoosePointerItem != null)
            {
                OnPointer(FirstChoosePointerItem);
                return;
            }

            // With no item to pick, focus goes to the "PointerName" edit box.
            Find<UiEditBox>("PointerName").Focus();

        }

        #endregion

        public void OnClick(ChoosePointerItem binding)
        {
            if (OnChoosePointerItemChoosen != null)
            {
                OnChoosePointerItemChoosen(binding.Pointer);
            }
        }

        /// <summary>
        /// A null description closes the page without calling the delegate; otherwise the delegate
        /// gets the description before the page navigates away.
        /// </summary>
        private void OnPointer(PointerDescription choosePointerItem)
        {
            if (choosePointerItem == null)
            {
                Close();
                return;
            }

            if (_onPointerDelegate != null)
            {
                _onPointerDelegate(choosePointerItem);
            }

            NavigateTo(null);
        }

        private InstrumentContent _content;

        private Welralin.CommonUi.Charts.Chart _chart;

        /// <summary>
        /// Opens "Views/ChoosePointer" as a non-operation screen; the second overload also passes
        /// OnCancel, which Close then calls.
        /// </summary>
        public static void Show(Views.UiDispositionAndContent.Side side, InstrumentContent content, OnPointerDelegate onPointer)
        {
            Disposition.ShowScreen("Views/ChoosePointer", false, side, new InvokeParam("OnPointer", onPointer), new InvokeParam("Content", content));
        }

        public static void Show(Views.UiDispositionAndContent.Side side, InstrumentContent content, OnPointerDelegate onPointer, EmptyArgsVoidDelegate onCancel)
        {
            Disposition.ShowScreen("Views/ChoosePointer", false, side, new InvokeParam("OnPointer", onPointer), new InvokeParam("OnCancel", onCancel), new InvokeParam("Content", content));

        }
    }
}

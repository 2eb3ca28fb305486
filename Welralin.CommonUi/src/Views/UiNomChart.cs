/*
 * Hosts a Chart inside a UI view. It passes the chart its size, fonts, margins and 26 colors, and
 * routes touch gestures either to the chart's zoom handling or to a Hold delegate. Parse and Init
 * read the definition attributes, and the chart itself comes from the Data binding. _screenBounds
 * acts as a dirty flag: theme and display changes clear it, and Draw or Update then call
 * ResizeView to reinitialize the chart for the current bounds. While the view is displayed, Update
 * also regenerates the chart when it has data and allows it.
 */
#region Using directives
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Input.TouchPad;
using Sitana.Framework.Graphics;
using Sitana.Framework.Content;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Diagnostics;
using Welralin.CommonUi.Charts;
using Sitana.Framework.Xml;
using Sitana.Framework.Ui.Views;

#endregion

namespace Welralin.CommonUi.Views
{
    public class UiNomChart : UiView 
    {
        #region Public section
        #region Public static methods
        public static void Parse(XNode node, DefinitionFile file)
        {
            UiView.Parse(node, file);
            var parser = new DefinitionParser(node);
            file["AxisFont"] = parser.ValueOrNull("AxisFont");
            file["AxisFontSize"] = parser.ParseInt("AxisFontSize");
            file["HeaderFont"] = parser.ValueOrNull("HeaderFont");
            file["HeaderFontSize"] = parser.ParseInt("HeaderFontSize");
            file["Data"] = parser.ParseDelegate("Data");
            file["AxisMargin"] = parser.ParseLength("AxisMargin");
            file["LabelMargin"] = parser.ParseLength("LabelMargin");
            file["DisableZoom"] = parser.ParseBoolean("DisableZoom");
            file["Hold"] = parser.ParseDelegate("Hold");
            file["ForbiddenHeight"] = parser.ParseLength("ForbiddenHeight");

            // Each color attribute is named after a ChartViewBase.DefinedColors value from 0 to
            // 25, so the attribute name and the _colors index refer to the same color.
            int num = DefinedColorsCount;
            for (int i = 0; i < num; ++i)
            {
                string name = ((ChartViewBase.DefinedColors)(i)).ToString();
                file[name] = parser.ParseColor(name);
            }
        }
        #endregion
        #region Protected methods
        protected override void OnAdded()
        {
            base.OnAdded();
            // Subscribed while the view is in the tree and removed again in OnRemoved, so a
            // removed chart stops reacting to theme changes.
            SingletonSettings<CommonSettings>.Instance.ThemeChanged += CommonSettings_ThemeChanged;
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();
            SingletonSettings<CommonSettings>.Instance.ThemeChanged -= CommonSettings_ThemeChanged;
        }

        void CommonSettings_ThemeChanged()
        {
            // Clearing the stored bounds makes the next Draw call ResizeView, which passes the
            // colors to the chart again.
            _screenBounds = Rectangle.Empty;
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition))
            {
                return false;
            }

            DefinitionFileWithStyle file = new DefinitionFileWithStyle(definition, typeof(UiNomChart));

            string font = file["AxisFont"] as string;
            // Both fonts default to size 12 when no size is given.
            int fontSize = DefinitionResolver.Get<int>(Controller, Binding, file["AxisFontSize"], 12);
            _axisFont = new UiFont(font, fontSize);

            font = file["HeaderFont"] as string;
            fontSize = DefinitionResolver.Get<int>(Controller, Binding, file["HeaderFontSize"], 12);
            _headerFont = new UiFont(font, fontSize);

            _axisMargin = DefinitionResolver.Get(Controller, Binding, file["AxisMargin"], Length.Zero);
            _labelMargin = DefinitionResolver.Get(Controller, Binding, file["LabelMargin"], Length.Zero);

            _forbiddenHeight = DefinitionResolver.Get(Controller, Binding, file["ForbiddenHeight"], Length.Zero);

            _chart = DefinitionResolver.Get(Controller, Binding, file["Data"], (Chart)null);
            // Names the delegate that OnGesture calls on a hold gesture.
            RegisterDelegate("Hold", file["Hold"]);

            _disableZoom = DefinitionResolver.Get(Controller, Binding, file["DisableZoom"], false);

            int num = DefinedColorsCount;
            for (int i = 0; i < num; ++i)
            {
                string name = ((ChartViewBase.DefinedColors)(i)).ToString();
                // A missing color gets a default ColorWrapper, so each of the 26 slots passed to
                // the chart is non-null.
                _colors[i] = DefinitionResolver.GetColorWrapper(Controller, Binding, file[name]) ?? new ColorWrapper();
            }

            ViewDisplayChanged += UiNomChart_ViewDisplayChanged;
            return true;
        }

        void UiNomChart_ViewDisplayChanged(bool visible)
        {
            _screenBounds = Rectangle.Empty;
        }

        protected override void Draw(ref UiViewDrawParameters parameters)
        {
            // Rebuilds first if the bounds were invalidated, so the chart draws with the current
            // size and colors.
            if (_screenBounds == Rectangle.Empty)
            {
                ResizeView();
            }

            base.Draw(ref parameters);

            Rectangle screenBounds = ScreenBounds;

            Vector2 basePosition = new Vector2(screenBounds.Left, screenBounds.Bottom);
            // The clipping band runs from ForbiddenHeight above the bottom edge down to the
            // bottom. With a bottom of 800 and ForbiddenHeight computing to 50, it is (750, 800).
            // The chart is drawn from the bottom-left corner.
            Pair <int, int> clipping = new Pair<int, int>(screenBounds.Bottom - _forbiddenHeight.Compute(screenBounds.Height), screenBounds.Bottom);

            // Profiler counter 1 times only the chart's own drawing.
            Singleton<PerformanceProfiler>.Instance.BeginCounter(1);
            _chart.Draw(parameters.DrawBatch, basePosition, clipping);
            Singleton<PerformanceProfiler>.Instance.EndCounter(1);
        }

        protected override void Update(float time)
        {
            base.Update(time);

            if (IsViewDisplayed)
            {
                // Catches moves or resizes of the view that did not clear _screenBounds.
                if (_screenBounds != ScreenBounds)
                {
                    ResizeView();
                }
                _chart.UpdateZoomManipulator();

                if (_chart.HasData.Value && _chart.CanRegenerateChart)
                {
                    _chart.RegenerateChart(true);
                }
            }
        }

        protected override void OnGesture(Gesture gesture)
        {
            // Touch ids are tracked so that a second finger turns Hold off until every finger has
            // lifted.
            if (gesture.GestureType == GestureType.TouchDown)
            {
                _chartTouchIds.Add(gesture.TouchId);
                if (_chartTouchIds.Count > 1)
                {
                    _disableHold = true;
                }
            }

            if (gesture.GestureType == GestureType.TouchUp)
            {
                _chartTouchIds.Remove(gesture.TouchId);
                if (_chartTouchIds.Count == 0)
                {
                    _disableHold = false;
                }
            }

            // Hold fires only inside the view, and only if no second finger or handled chart
            // gesture has occurred since all fingers were last up. Hold gestures never reach the
            // chart.
            if (gesture.GestureType == GestureType.Hold)
            {
                if(IsPointInsideView(gesture.Origin) && !_disableHold)
                {
                    CallDelegate("Hold");
                }
            }
            else
            {
               // With zoom disabled, gestures other than Hold are not forwarded to the chart.
               if (!_disableZoom)
                {
                    _chart.OnGesture(gesture);
                    // Once the chart handles a gesture, Hold stays off until all fingers lift.
                    if (gesture.Handled)
                    {
                        _disableHold = true;
                    }

                    if (gesture.GestureType == GestureType.CapturedByOther)
                    {
                        // When another view captures the gesture, its state is reset after the
                        // chart has seen it.
                        gesture.ResetState();
                    }
                }
            }
        }

        /// <summary>
        /// Stores the current bounds as the new reference. It then gives the chart its size, fonts,
        /// margins and colors, plus the screen rectangle its manipulator uses. Slide-release and
        /// hold gestures are enabled from the first resize on.
        /// </summary>
        void ResizeView()
        {
            _screenBounds = ScreenBounds;

            _chart.InitView(new Vector2(_screenBounds.Width, _screenBounds.Height), _axisFont, _headerFont, _axisMargin.Compute(0), _labelMargin.Compute(0), _colors);
            _chart.UpdateManipulatorRect(ScreenBounds, this);

            EnabledGestures |= GestureType.SlideRelease | GestureType.Hold;
        }
        #endregion
        #endregion
        #region Private section
        #region Private fields
        /// <summary>
        /// Must match the number of ChartViewBase.DefinedColors values that Parse and Init read by
        /// index.
        /// </summary>
        private const int DefinedColorsCount = 26;
        private Chart _chart;
        private UiFont _axisFont;
        private UiFont _headerFont;
        private Length _axisMargin;
        private Length _labelMargin;
        private List<int> _chartTouchIds = new List<int>();
        private bool _disableZoom;
        private bool _disableHold;
        private Rectangle _screenBounds = Rectangle.Empty;
        private ColorWrapper[] _colors = new ColorWrapper[DefinedColorsCount];
        private Length _forbiddenHeight;
        #endregion
        #endregion
    }
}

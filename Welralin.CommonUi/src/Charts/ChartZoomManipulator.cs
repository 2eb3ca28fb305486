/*
 * Keeps a visible window of record indices over a series of _count records and changes it through
 * touch gestures. Touch-down records up to two pinch points, and touch-move updates their
 * normalized positions and raises a pending flag. Update then applies that flag as a pan with one
 * finger or a zoom with two. Either change sets ShouldRegenerate, which the consumer reads once to
 * rebuild the chart. A double tap or Reset shows the whole series again, and only the indices and
 * counts are stored by serialization.
 */
using System;
using System.Collections.Generic;
using Sitana.Framework;
using Sitana.Framework.Serialization;
using Sitana.Framework.Xml;
using System.Xml.Serialization;
using SWF = Sitana.Framework;
using CO = Sitana.Framework.Cs;


namespace Welralin.CommonUi.Charts
{
    using System.Xml.Serialization;
    using Microsoft.Xna.Framework;
    using Sitana.Framework.Input.TouchPad;

    public class ChartZoomManipulator : IXSerializable
    {
        /// <summary>
        /// Kept in left-to-right order once two are present, because UpdateZoom needs the first
        /// point to be left of the second.
        /// </summary>
        private List<PinchPoint> _pinchPoints = new List<PinchPoint>();
        private int _firstVisibleIndex;
        private int _lastVisibleIndex;
        private Rectangle _manipulationRect;
        private int _displayCount;
        private int _width;
        private int _count;
        /// <summary>
        /// Read through ShouldRegenerate, whose getter clears it, so only the first reader after a
        /// change sees true.
        /// </summary>
        private bool _shouldRegenerate;
        /// <summary>
        /// Built up across touch moves and acted on in Update, so several moves in one frame cause
        /// a single recalculation.
        /// </summary>
        private bool _updateZoom;

        public bool ShouldRegenerate { get
            {
                var ret = _shouldRegenerate;
                _shouldRegenerate = false;
                return ret;
            }
            set { _shouldRegenerate = value; }
        }


        public int DisplayCount { get { return _displayCount; } }
        public int FirstIndex { get { return _firstVisibleIndex; } }
        public int LastIndex { get { return _lastVisibleIndex; } }

        /// <summary>
        /// Index is the record under the finger at touch-down and stays fixed. Position is the
        /// finger's current place as a 0..1 fraction of the width. Move is the last accepted change
        /// in Position.
        /// </summary>
        private class PinchPoint
        {
            public int PointerId;
            public float Index;
            public float Position;
            public float Move;
        }


        public void SetWidth(int width)
        {
            _width = width;
        }

        public void SetManipulationRect(Rectangle rect)
        {
            _manipulationRect = rect;
        }

        /// <summary>
        /// Adjusts the window when the series grows. For example, going from 100 to 105 records
        /// turns a full window 0-99 into 0-104. A window 50-99 that ends at the last record slides
        /// to 55-104. A window 20-60 is left unchanged.
        /// </summary>
        public void MoveIndices(int count)
        {
            int change = count - _count;

            if (_firstVisibleIndex == 0 && _lastVisibleIndex == _count - 1)
            {
                _lastVisibleIndex += change;
            }
            else if (_lastVisibleIndex == _count - 1)
            {
                _lastVisibleIndex += change;
                _firstVisibleIndex += change;
            }

            _count = count;

            UpdateDisplayCount();
        }

        private void UpdateDisplayCount()
        {
            if (_count != 0)
            {
                // Inclusive range, so a window from 10 to 29 shows 20 records.
                _displayCount = _lastVisibleIndex - _firstVisibleIndex + 1;
            }
            else
            {
                _displayCount = 0;
            }

        }

        private float IndexFromPoint(float x)
        {
            // Records per pixel. With a window from 10 to 29 and a width of 200, pr is 19/200 =
            // 0.095, and x = 100 past the rect's left edge gives 9.5 + 10 + 0.5 = 20.
            float pr = (float)(DisplayCount - 1) / (float)_width;
            
            // A window of one record maps every point to that record.
            if (pr == 0.0f)
                return FirstIndex;

            x -= _manipulationRect.X;

            float ret = pr * x + FirstIndex + 0.5f;

            ret = Math.Max(FirstIndex, Math.Min(LastIndex, ret));

            System.Console.WriteLine(String.Format("Range: {0}-{1} Index: {2}", FirstIndex, LastIndex, ret));

            return ret;
        }

        private bool IsInsideRect(Point point)
        {
            return _manipulationRect.Contains(point);
        }

        private Point FromGesturePosition(Gesture gesture)
        {
            return gesture.Position.ToPoint(); ;
        }


        /// <summary>
        /// The horizontal fraction of the width, clamped to 0..1; an offset of 50 in a width of 200
        /// gives 0.25.
        /// </summary>
        private float ComputeManipulationPosition(Point position)
        {
            float ret = position.X - _manipulationRect.X;

            ret /= _width;

            ret = Math.Max(0.0f, Math.Min(1.0f, ret));

            return ret;
        }

        public void OnDoubleTap(Gesture gesture)
        {
            Point position = FromGesturePosition(gesture);

            if (IsInsideRect(position))
            {
                Reset();
            }
        }

        public void InitFirstLastIndex(int count)
        {
            _count = count;
            _firstVisibleIndex = 0;
            _lastVisibleIndex = count - 1;
            UpdateDisplayCount();
        }

        public void Reset(int count)
        {
            // Pinch points are dropped, so a gesture in progress stops affecting the new full
            // window.
            _pinchPoints.Clear();

            InitFirstLastIndex(count);
            ShouldRegenerate = true;
        }

        public void Reset()
        {
            Reset(_count);
        }
        
        public void OnTouchDown(Gesture gesture)
        {
            Point position = FromGesturePosition(gesture);

            if (IsInsideRect(position))
            {
                // A third finger is ignored.
                if (_pinchPoints.Count < 2)
                {
                    _pinchPoints.Add(new PinchPoint() { PointerId = gesture.TouchId, Position = ComputeManipulationPosition(position), Index = IndexFromPoint(position.X) });

                    // The pointer is captured only when zoomed in; at the full range, the drag
                    // stays free for other listeners.
                    if (_firstVisibleIndex != 0 || _lastVisibleIndex != _count - 1)
                    {
                        gesture.SetHandled();
                        gesture.CapturePointer(this);
                    }

                    if (_pinchPoints.Count == 2)
                    {
                        // Swaps the points so that the first one is the leftmost.
                        if (_pinchPoints[0].Position > _pinchPoints[1].Position)
                        {
                            var pp1 = _pinchPoints[1];
                            var pp2 = _pinchPoints[0];
                            _pinchPoints.Clear();
                            _pinchPoints.Add(pp1);
                            _pinchPoints.Add(pp2);
                            CO.Singleton<TouchPad>.Instance.LockListener(pp1.PointerId, this);
                            CO.Singleton<TouchPad>.Instance.LockListener(pp2.PointerId, this);
                        }
                    }
                }
            }
        }


        public void OnTouchUp(Gesture gesture)
        {
            OnTouchUp(gesture.TouchId);
        }

        public void OnTouchMove(Gesture gesture)
        {
            const float minPositionChange = 0.02f;

            bool updateZoom = false;

            for (int i = 0; i < _pinchPoints.Count; i++)
            {
                if (_pinchPoints[i].PointerId == gesture.TouchId)
                {
                    Point position = gesture.Position.ToPoint();
                    float pos = ComputeManipulationPosition(position);
                    var pp = _pinchPoints[i];

                    // Moves of 2% of the width or less are ignored without updating Position.
                    // Small jitter therefore adds up against the last accepted position until it
                    // crosses the threshold.
                    updateZoom = Math.Abs(pp.Position - pos) > minPositionChange;

                    if (!updateZoom)
                    {
                        break;
                    }

                    pp.Move = pos - pp.Position;
                    pp.Position = pos;

                    gesture.SetHandled();
                    break;
                }
            }

            // OR keeps a pending update that an earlier move in the same frame raised.
            _updateZoom |= updateZoom;
        }

        private void OnTouchUp(int pointerId)
        {
            for (int i = 0; i < _pinchPoints.Count; i++)
            {
                if (_pinchPoints[i].PointerId == pointerId)
                {
                    _pinchPoints.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Must be called regularly, for example once per frame, for touch moves to take effect.
        /// </summary>
        public void Update()
        {
            if (_updateZoom)
            {
                UpdateZoom();
                _updateZoom = false;
            }
        }

        /// <summary>
        /// Only claims the drag: it captures the pointer when the chart is zoomed, has one finger
        /// that can pan, or has two fingers pinching. The window itself changes in Update.
        /// </summary>
        public void OnHorizontalDrag(Gesture gesture)
        {
            if (_count == 0)
            {
                return;
            }

            Point position = FromGesturePosition(gesture);

            if (IsInsideRect(position))
            {
                if (_firstVisibleIndex != 0 || _lastVisibleIndex != _count - 1)
                {
                    gesture.SetHandled();
                    gesture.CapturePointer(this);
                }
            }


            if (_pinchPoints.Count == 1)
            {
                if (_firstVisibleIndex != 0 || _lastVisibleIndex != _count - 1)
                {
                    gesture.SetHandled();
                    gesture.CapturePointer(this);
                }
            }

            if (_pinchPoints.Count == 2)
            {
                gesture.SetHandled();
                gesture.CapturePointer(this);
            }
        }

        /// <summary>
        /// Pans so that the record grabbed at touch-down stays under the finger. With 21 records
        /// visible, grabbed index 50 and the finger now at 0.25, the first index is 50 - 0.25 * 20
        /// = 45 and the last is 65, then both are clamped to the series.
        /// </summary>
        private void MoveChart()
        {
            float pr = (float)(DisplayCount - 1) / (float)_width;

            if (pr == 0.0f)
                return;

            float midIndex = _pinchPoints[0].Index;
            float midRatio = _pinchPoints[0].Position;

            float range = DisplayCount - 1;


            float firstIndex = midIndex - midRatio * range;
            firstIndex = Math.Max(0, firstIndex);

            float lastIndex = firstIndex + (DisplayCount - 1);
            lastIndex = Math.Min(lastIndex, _count - 1);

            // Recomputed from the clamped last index so the window keeps its size when it hits the
            // end.
            firstIndex = lastIndex - DisplayCount + 1;
            firstIndex = Math.Max(0, firstIndex);



            // Drops a result that moves against the finger: moving right must not raise the first
            // index, and moving left must not lower it.
            if (_pinchPoints[0].Move >= 0 && (int)firstIndex > _firstVisibleIndex)
                return;
            if (_pinchPoints[0].Move <= 0 && (int)firstIndex < _firstVisibleIndex)
                return;

            _firstVisibleIndex = (int)firstIndex;
            _lastVisibleIndex = (int)lastIndex;

            UpdateDisplayCount();

            ShouldRegenerate = true;
        }

        /// <summary>
        /// Two fingers zoom by fitting a straight line from screen fraction to record index through
        /// both grabbed records, then reading that line at fractions 0 and 1.
        /// </summary>
        private void UpdateZoom()
        {
            if (_pinchPoints.Count == 1)
            {
                MoveChart();
                return;
            }

            if (_pinchPoints.Count != 2)
            {
                return;
            }

            float pr = (float)(DisplayCount - 1) / (float)_width;

            if (pr == 0.0f)
                return;

            PinchPoint pp1 = _pinchPoints[0];
            PinchPoint pp2 = _pinchPoints[1];

            float r1 = pp1.Position;
            float r2 = pp2.Position;

            float rr = r2 - r1;

            // Fingers that have met or crossed give no usable scale.
            if (rr <= 0.0f)
                return;

            float i1 = pp1.Index;
            float i2 = pp2.Index;

            // Records per full width. With grabs 40 and 60 at 0.2 and 0.8, this is 20 / 0.6 ≈
            // 33.3, which gives a first index of about 33.3 and a last of about 66.7, so the
            // window is 33-66.
            float pr1 = (i2 - i1) / rr;

            float firstIndex = i1 - pr1 * r1;
            float lastIndex = i2 + pr1 * (1.0f - r2);



            firstIndex = Math.Max(0, firstIndex);
            lastIndex = Math.Min((_count - 1), lastIndex);

            int minDisplayCount = Math.Min(5, _count);

            // Keeps at least five records, or all of them if there are fewer. For example, 10.2 to
            // 12.7 keeps the start and becomes 10-14, then the end is clamped to the series and
            // the start pulled back to keep the width.
            if ((int)lastIndex - (int)firstIndex < minDisplayCount - 1)
            {
                firstIndex = (lastIndex + firstIndex) / 2 - (lastIndex - firstIndex) / 2;
                firstIndex = Math.Max(0, firstIndex);
                lastIndex = firstIndex + minDisplayCount - 1;
                lastIndex = Math.Min((_count - 1), lastIndex);
                firstIndex = lastIndex - minDisplayCount + 1;
            }

            _firstVisibleIndex = (int)firstIndex;
            _lastVisibleIndex = (int)lastIndex;

            UpdateDisplayCount();

            ShouldRegenerate = true;

        }

        /// <summary>
        /// Pinch points, width and the rect are not stored, so they have to be set again after
        /// loading.
        /// </summary>
        void IXSerializable.Serialize(XNode node)
        {
            XSerializer serializer = new XSerializer(node);

            serializer.Serialize("_firstVisibleIndex", _firstVisibleIndex);
            serializer.Serialize("_lastVisibleIndex", _lastVisibleIndex);
            serializer.Serialize("_displayCount", _displayCount);
            serializer.Serialize("_count", _count);
        }

        void IXSerializable.Deserialize(XNode node)
        {
            XSerializer serializer = new XSerializer(node);

            // Missing values load as 0.
            _firstVisibleIndex = serializer.Deserialize("_firstVisibleIndex", (int)0);
            _lastVisibleIndex = serializer.Deserialize("_lastVisibleIndex", (int)0);
            _displayCount = serializer.Deserialize("_displayCount", (int)0);
            _count = serializer.Deserialize("_count", (int)0);

        }


        private static readonly XmlSerializer _intSerializer = new XmlSerializer(typeof(int));
    }


}

/*
 * Draws a three-slice pie chart of the bound increase, no-change and decrease values, with a "%"
 * sign at the centre and optional small badges that show each slice's share. Parse copies the XML
 * attributes into the definition file, and Init resolves them into fonts, textures, colours and
 * shared values. Recalculate turns the current values and bounds into triangle lists and badge
 * data, and Draw renders them. Recalculate runs on the next Update after a value changes, in Draw
 * when the screen bounds differ from the last ones used, on a size change and on a theme change.
 * Each slice is cut at the square's corners, so every triangle's outer edge lies on one side of
 * the square.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Settings;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Controls;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Welralin.CommonUi.Views
{
    /// <summary>
    /// Angles are in degrees from the positive x axis toward positive y, which runs clockwise on
    /// screen because y grows downward.
    /// </summary>
    public class UiStatisticsView : UiView
    {
        #region Private Classes

        /// <summary>
        /// An angle range whose rays from the centre all hit the same side of the square.
        /// </summary>
        private class Quarter
        {
            public int Open;
            public int Close;

            /// <summary>
            /// Only the part opening at 315 includes its closing angle, so 360 falls into it. Every
            /// other boundary belongs only to the part it opens, so each angle from 0 to 360
            /// matches exactly one part.
            /// </summary>
            public bool HanAngle(int angle)
            {
                if (Open == ThreeHundredFifteen)
                    return Open <= angle && angle <= Close;
                return Open <= angle && angle < Close;
            }

            /// <summary>
            /// Lets CalculateCoordinates see that an end angle equal to a part boundary was already
            /// appended as that part's opening.
            /// </summary>
            public bool StartsAngle(int angle)
            {
                return Open == angle;
            }

            public override string ToString()
            {
                return string.Format("Open: {0}; Close {1}", Open, Close);
            }
        }
        /// <summary>
        /// One badge: its square, the centre for its text, the tint and small texture chosen at
        /// Recalculate time, and the percentage text.
        /// </summary>
        private class SmallImageText
        {
            public Point Center;
            public Rectangle Rectangle;
            public Color Color;
            public Texture2D Tex;
            public string Text;
        }
        #endregion Private Classes
        #region Private consts

        /// <summary>
        /// Corner angles: tan is ±1 here, so a ray from the centre meets a corner of the square.
        /// The parts below are split at these angles, and CalculatePoint returns the corners
        /// directly.
        /// </summary>
        private const int FortyFive = 45;
        private const int OneHundredThirtyFive = 135;
        private const int TwoHundredTwentyFive = 225;
        private const int ThreeHundredFifteen = 315;
        /// <summary>
        /// The five parts in ascending, contiguous order. CalculateCoordinates relies on this order
        /// when it steps from one index to the next.
        /// </summary>
        private readonly Quarter[] _quarters;
        #endregion 

        #region Source for definition

        /// <summary>
        /// Adds the base view's attributes, then copies each attribute of this view into the
        /// definition file under the same key. Nothing is resolved here; Init resolves the entries
        /// against the controller and binding.
        /// </summary>
        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiView.Parse(node, file);

            var parser = new DefinitionParser(node);
            file["Font"] = parser.ValueOrNull("Font");
            file["FontSize"] = parser.ParseInt("FontSize");
            file["FontSpacing"] = parser.ParseInt("FontSpacing");
            file["Color"] = parser.ParseColor("Color");
            file["PercentFont"] = parser.ValueOrNull("PercentFont");
            file["PercentFontSize"] = parser.ParseInt("PercentFontSize");
            file["PercentFontSpacing"] = parser.ParseInt("PercentFontSpacing");
            file["ImageBig"] = parser.ParseResource<Texture2D>("ImageBig");
            file["ImageSmall"] = parser.ParseResource<Texture2D>("ImageSmall");
            file["ImageAltBig"] = parser.ParseResource<Texture2D>("ImageAltBig");
            file["ImageAltSmall"] = parser.ParseResource<Texture2D>("ImageAltSmall");
            file["IncreaseColor"] = parser.ParseColor("IncreaseColor");
            file["NoChangeColor"] = parser.ParseColor("NoChangeColor");
            file["DecreaseColor"] = parser.ParseColor("DecreaseColor");

            file["IncreaseValue"] = parser.ParseDouble("IncreaseValue");
            file["NoChangeValue"] = parser.ParseDouble("NoChangeValue");
            file["DecreaseValue"] = parser.ParseDouble("DecreaseValue");

            file["IncreaseAlt"] = parser.ParseBoolean("IncreaseAlt");
            file["NoChangeAlt"] = parser.ParseBoolean("NoChangeAlt");
            file["DecreaseAlt"] = parser.ParseBoolean("DecreaseAlt");
            file["DrawAuxiliaryImages"] = parser.ParseBoolean("DrawAuxiliaryImages");
        }

        #endregion Source for definition 

        #region Constructor
        /// <summary>
        /// The right side of the square is split across both ends of the range: 0 to 45 here and
        /// 315 to 360 in FifthPart.
        /// </summary>
        private readonly Quarter FirstPart = new Quarter() { Open = 0, Close = FortyFive };
        private readonly Quarter SecondPart = new Quarter() { Open = FortyFive, Close = OneHundredThirtyFive };
        private readonly Quarter ThirdPart = new Quarter() { Open = OneHundredThirtyFive, Close = TwoHundredTwentyFive };
        private readonly Quarter FourthPart = new Quarter() { Open = TwoHundredTwentyFive, Close = ThreeHundredFifteen };
        private readonly Quarter FifthPart = new Quarter() { Open = ThreeHundredFifteen, Close = 360 };

        /// <summary>
        /// Scratch list of the angles where the current slice is cut; each CalculateCoordinates
        /// call reuses it.
        /// </summary>
        private List<int> _tempAngles = new List<int>();
        /// <summary>
        /// Screen-space vertices for a slice, three per triangle, paired index by index with the
        /// texture-coordinate list below; DrawPie draws nothing if the two counts differ.
        /// </summary>
        private List<Vector2> _increaseTriangles = new List<Vector2>();
        private List<Vector2> _increaseTextureTriangles = new List<Vector2>();
        private List<Vector2> _noChangeTriangles = new List<Vector2>();
        private List<Vector2> _noChangeTextureTriangles = new List<Vector2>();
        private List<Vector2> _decreaseTriangles = new List<Vector2>();
        private List<Vector2> _decreaseTextureTriangles = new List<Vector2>();

        private List<SmallImageText> _smallImagesData = new List<SmallImageText>();

        /// <summary>
        /// Bounds used by the last Recalculate; Draw compares them with ScreenBounds and rebuilds
        /// on any difference.
        /// </summary>
        private Rectangle _computedWithscreenBounds = Rectangle.Empty;

        public UiStatisticsView()
        {
            _quarters = new[] { FirstPart, SecondPart, ThirdPart, FourthPart, FifthPart };
        }
        #endregion Constructor

        #region view's stuf    
        protected override void OnAdded()
        {
            base.OnAdded();
            // A theme change rebuilds at once; OnRemoved removes the handler so the settings
            // singleton no longer calls this view.
            SingletonSettings<CommonSettings>.Instance.ThemeChanged += CommonSettings_ThemeChanged;
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();
            SingletonSettings<CommonSettings>.Instance.ThemeChanged -= CommonSettings_ThemeChanged;
        }

        /// <summary>
        /// Fixed culture so the percentages always use a period as the decimal separator, e.g.
        /// 14.3.
        /// </summary>
        static CultureInfo _cultureInfo = new CultureInfo("en-US");

        UiFont _valueFont;
        UiFont _percentFont;
        ColorWrapper _color;

        Texture2D _imageBig;
        Texture2D _imageSmall;
        Texture2D _imageAltBig;
        Texture2D _imageAltSmall;

        ColorWrapper _increaseColor;
        ColorWrapper _noChangeColor;
        ColorWrapper _decreaseColor;

        /// <summary>
        /// Per-slice flags for the alt textures: Draw picks the big texture each frame, while the
        /// small one is fixed when Recalculate builds the badges.
        /// </summary>
        SharedValue<bool> _increaseAlt;
        SharedValue<bool> _noChangeAlt;
        SharedValue<bool> _decreaseAlt;

        SharedValue<double> _increaseValue;
        SharedValue<double> _noChangeValue;
        SharedValue<double> _decreaseValue;

        SharedValue<bool> _drawAuxiliaryImages;

        /// <summary>
        /// Resolves the parsed entries with fallbacks: the ":Foreground" colour for a missing
        /// Color, the normal images for missing alt images, empty wrappers for slice colours, zero
        /// values, false alt flags and visible badges. It then flags a rebuild and subscribes to
        /// the three values, so the geometry is first computed on the next Update.
        /// </summary>
        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            base.Init(controller, binding, definition);
            DefinitionFileWithStyle def = new DefinitionFileWithStyle(definition, typeof(UiStatisticsView));

            //first lets calc Value font
            string formatings = Sitana.Framework.Ui.DefinitionFiles.DefinitionResolver.GetString(Controller, Binding, def["Font"]);
            int size = DefinitionResolver.Get<int>(Controller, Binding, def["FontSize"]);
            int spacing = DefinitionResolver.Get<int>(Controller, Binding, def["FontSpacing"]);
            _valueFont = new UiFont(formatings, size, spacing);

            //then percent font
            formatings = Sitana.Framework.Ui.DefinitionFiles.DefinitionResolver.GetString(Controller, Binding, def["PercentFont"]);
            size = DefinitionResolver.Get<int>(Controller, Binding, def["PercentFontSize"]);
            spacing = DefinitionResolver.Get<int>(Controller, Binding, def["PercentFontSpacing"]);
            _percentFont = new UiFont(formatings, size, spacing);

            _color = DefinitionResolver.GetColorWrapper(Controller, Binding, def["Color"]);
            if (_color == null)
                _color = Singleton<ColorsManager>.Instance[":Foreground"];

            _imageBig = DefinitionResolver.Get<Texture2D>(Controller, Binding, def["ImageBig"]);
            _imageSmall = DefinitionResolver.Get<Texture2D>(Controller, Binding, def["ImageSmall"]);
            _imageAltBig = DefinitionResolver.Get<Texture2D>(Controller, Binding, def["ImageAltBig"]);
            _imageAltSmall = DefinitionResolver.Get<Texture2D>(Controller, Binding, def["ImageAltSmall"]);

            //if alt images are not present load normal images
            if (_imageAltBig == null)
                _imageAltBig = _imageBig;
            if (_imageAltSmall == null)
                _imageAltSmall = _imageSmall;

            _increaseColor = DefinitionResolver.GetColorWrapper(Controller, Binding, def["IncreaseColor"]);
            if (_increaseColor == null)
                _increaseColor = new ColorWrapper();

            _noChangeColor = DefinitionResolver.GetColorWrapper(Controller, Binding, def["NoChangeColor"]);
            if (_noChangeColor == null)
                _noChangeColor = new ColorWrapper();

            _decreaseColor = DefinitionResolver.GetColorWrapper(Controller, Binding, def["DecreaseColor"]);
            if (_decreaseColor == null)
                _decreaseColor = new ColorWrapper();

            _increaseValue = DefinitionResolver.GetShared<double>(Controller, Binding, def["IncreaseValue"], 0);
            _noChangeValue = DefinitionResolver.GetShared<double>(Controller, Binding, def["NoChangeValue"], 0);
            _decreaseValue = DefinitionResolver.GetShared<double>(Controller, Binding, def["DecreaseValue"], 0);

            _increaseAlt = DefinitionResolver.GetShared<bool>(Controller, Binding, def["IncreaseAlt"], false);
            _noChangeAlt = DefinitionResolver.GetShared<bool>(Controller, Binding, def["NoChangeAlt"], false);
            _decreaseAlt = DefinitionResolver.GetShared<bool>(Controller, Binding, def["DecreaseAlt"], false);

            _drawAuxiliaryImages = DefinitionResolver.GetShared<bool>(Controller, Binding, def["DrawAuxiliaryImages"], true);

            _recalculate = true;

            _increaseValue.ValueChanged += Value_ValueChanged;
            _noChangeValue.ValueChanged += Value_ValueChanged;
            _decreaseValue.ValueChanged += Value_ValueChanged;


            return true;
        }

        /// <summary>
        /// Draw order: the base view, the three slices, the "%" at the centre of ScreenBounds, then
        /// the badges on top.
        /// </summary>
        protected override void Draw(ref UiViewDrawParameters parameters)
        {
            // Rebuilds before drawing when the bounds moved since the last Recalculate, so the
            // geometry matches the current layout in this frame.
            if (_computedWithscreenBounds != ScreenBounds)
                Recalculate();

            
            base.Draw(ref parameters);

            // Each slice's big texture is chosen here from its alt flag, and the vertex colour
            // tints it.
            DrawPie(parameters.DrawBatch, _increaseTriangles, _increaseTextureTriangles, _increaseAlt.Value?_imageAltBig: _imageBig, _increaseColor.Value);
            DrawPie(parameters.DrawBatch, _noChangeTriangles, _noChangeTextureTriangles, _noChangeAlt.Value ? _imageAltBig : _imageBig, _noChangeColor.Value);
            DrawPie(parameters.DrawBatch, _decreaseTriangles, _decreaseTextureTriangles, _decreaseAlt.Value ? _imageAltBig : _imageBig, _decreaseColor.Value);
            parameters.DrawBatch.DrawText(_percentFont.Font, "%", ScreenBounds.Center, TextAlign.Middle | TextAlign.Center, _color.Value, _percentFont.Spacing, 0, _percentFont.Scale);

            if (_drawAuxiliaryImages.Value)
                for (int i = 0; i < _smallImagesData.Count; i++)
                {
                    var data = _smallImagesData[i];
                    // Badges keep the texture, tint and rectangle captured at Recalculate; only
                    // the text colour is read from _color on each draw.
                    parameters.DrawBatch.DrawImage(data.Tex, data.Rectangle, data.Tex.Bounds, data.Color);
                    parameters.DrawBatch.DrawText(_valueFont.Font, data.Text, data.Center, TextAlign.Middle | TextAlign.Center, _color.Value, _valueFont.Spacing, 0, _valueFont.Scale);
                }
        }

        /// <summary>
        /// Sends the prepared vertices as one textured triangle list, each with the same tint and
        /// its texture coordinate from the parallel list. Empty lists, such as a slice from 0 to 0
        /// or any slice after an all-zero total, are skipped, as are mismatched lists.
        /// </summary>
        private void DrawPie(AdvancedDrawBatch batch, List<Vector2> triangles, List<Vector2> textureTriangles, Texture2D texture, Color color)
        {
            if (triangles.Count <= 0 || triangles.Count != textureTriangles.Count)
                return;
            
            batch.BeginPrimitive(PrimitiveType.TriangleList, texture);

            for (int i = 0; i < triangles.Count; i++)
            {
                batch.PushVertex(triangles[i], color, textureTriangles[i]);
            }

            batch.Flush();
        }

        /// <summary>
        /// Only sets the flag, so the work moves to the next Update and several changes within one
        /// frame cost a single rebuild.
        /// </summary>
        private void Value_ValueChanged(double newValue)
        {
            _recalculate = true;
        }

        private bool _recalculate;
        /// <summary>
        /// Runs Recalculate only when Init or a value change set _recalculate, then clears the
        /// flag.
        /// </summary>
        protected override void Update(float time)
        {
            base.Update(time);
            
            if (!_recalculate)
                return;
            
            Recalculate();
            _recalculate = false;
        }

        private void Recalculate()
        {
            // Stored first, so Draw treats these bounds as current even when the zero-total case
            // returns early.
            _computedWithscreenBounds = ScreenBounds;
            
            _increaseTriangles.Clear();
            _increaseTextureTriangles.Clear();

            _noChangeTriangles.Clear();
            _noChangeTextureTriangles.Clear();

            _decreaseTriangles.Clear();
            _decreaseTextureTriangles.Clear();

            _smallImagesData.Clear();
            
            var increaseValue = _increaseValue.Value;
            var noChangeValue = _noChangeValue.Value;
            var decreaseValue = _decreaseValue.Value;
            var total = increaseValue + noChangeValue + decreaseValue;
            
            // With all counts zero there is nothing to divide by. The triangle lists stay empty
            // and DrawPie skips them. The badge list was already cleared above.
            if (total == 0)
                return;
            
            // A square of the shorter side, centred in the bounds; bounds of 200×300 give a
            // 200-pixel square.
            var shortestSide = Math.Min(ScreenBounds.Height, ScreenBounds.Width);
            Rectangle storedBoundary = new Rectangle(ScreenBounds.Center.X - shortestSide / 2, ScreenBounds.Center.Y - shortestSide / 2, shortestSide, shortestSide);
            
            // Keeps 12% of the side as a margin on each edge for the badges: 200 gives 24, leaving
            // a 152-pixel working square. Badges are 48 wide and centred 76 from the middle, so on
            // the axes they reach 76 + 24 = 100, the edge of the outer square.
            var remainingSpace = (int)(shortestSide * 0.12);
            shortestSide = shortestSide - 2 * remainingSpace;

            Rectangle workingBoundary = new Rectangle(storedBoundary.Center.X - shortestSide / 2, storedBoundary.Center.Y - shortestSide / 2, shortestSide, shortestSide);
            
            // End angles add up and are truncated to whole degrees. For values 1, 2 and 4 one unit
            // is 360/7 ≈ 51.43, which gives ends 51, 51 + 102 = 153 and 153 + 205 = 358.
            double angle = 360d / total; // angle of 1 part
            var increaseAngle = (int) (increaseValue * angle);
            var noChangeAngle = (int) (noChangeValue * angle) + increaseAngle;
            var decreaseAngle = (int) (decreaseValue * angle) + noChangeAngle;
            
            CalculateCoordinates(0, increaseAngle, _increaseTriangles, _increaseTextureTriangles, workingBoundary);
            CalculateCoordinates(increaseAngle, noChangeAngle, _noChangeTriangles, _noChangeTextureTriangles, workingBoundary);
            // The last slice runs to 360 rather than to decreaseAngle, so degrees lost to
            // truncation (2 in the example) fall into it and the pie closes.
            CalculateCoordinates(noChangeAngle, 360, _decreaseTriangles, _decreaseTextureTriangles, workingBoundary);


            _smallImagesData.Clear();
            // Shares are rounded to one decimal; 1 of 7 gives 14.3.
            var increaseText = Math.Round(increaseValue / total * 100, 1).ToString(_cultureInfo);
            var noChangeText = Math.Round(noChangeValue / total * 100, 1).ToString(_cultureInfo);
            var decreaseText = Math.Round(decreaseValue / total * 100, 1).ToString(_cultureInfo);
            CalculateAdditionalData(0, increaseAngle, workingBoundary, remainingSpace, _increaseColor.Value, _increaseAlt.Value, increaseText);
            CalculateAdditionalData(increaseAngle, noChangeAngle, workingBoundary, remainingSpace, _noChangeColor.Value, _noChangeAlt.Value, noChangeText);
            // The last badge uses the truncated end, so in the example it sits at (153 + 358) / 2
            // = 255.5 degrees.
            CalculateAdditionalData(noChangeAngle, decreaseAngle, workingBoundary, remainingSpace, _decreaseColor.Value, _decreaseAlt.Value, decreaseText);
        }

        /// <summary>
        /// Places one badge centred on the ray at the slice's middle angle, half the working
        /// square's height from its centre; halfSize is the badge's half width.
        /// </summary>
        private void CalculateAdditionalData(double angleFirst, double angleSecond, Rectangle boundary, int halfSize, Color color, bool altTexture, string additionalText)
        {
            var radius = boundary.Height / 2;
            var middle = (angleFirst + angleSecond) / 2;

            // Slices narrower than 30 degrees get no badge; the 51-degree example slice gets one
            // at 25.5 degrees.
            if (Math.Abs(angleSecond - angleFirst) < 30)
                return;

            // Converts the middle angle from degrees to radians for Math.Cos and Math.Sin.
            var middleAngle = middle * 0.0174532925199432957692369076848861271344287188854172545609;
            var x = (float)(radius * Math.Cos(middleAngle));
            var y = (float)(radius * Math.Sin(middleAngle));
            Rectangle elementRuctangle = new Rectangle((int)(x - halfSize) + boundary.Center.X, (int)(y - halfSize) + boundary.Center.Y, 2 * halfSize, 2 * halfSize);
            SmallImageText smallImageText = new SmallImageText()
            {
                Color = color,
                Center = elementRuctangle.Center,
                Rectangle = elementRuctangle,
                Tex = altTexture ? _imageAltSmall : _imageSmall,
                Text = additionalText
            };

            _smallImagesData.Add(smallImageText);
        }

        /// <summary>
        /// Cuts the range at each part boundary it crosses, then builds one triangle per pair of
        /// neighbouring cuts. For 30 to 100 the parts are 0 and 1, giving cuts [30, 45, 100] and
        /// two triangles. For 0 to 45 the end opens part 1, so the cuts are [0, 45]. Ends both at 0
        /// give [0] and no triangle, and equal ends elsewhere give one zero-area triangle.
        /// </summary>
        private void CalculateCoordinates(int firstAngle, int secondAngle, List<Vector2> triangles, List<Vector2> textureTriangles, Rectangle boundary)
        {
            int firstQuarter = Array.FindIndex(_quarters, quarter => quarter.HanAngle(firstAngle));
            int secondQuarter = Array.FindIndex(_quarters, quarter => quarter.HanAngle(secondAngle));

            _tempAngles.Clear();
            _tempAngles.Add(firstAngle);
            while (true)
            {
                if (firstQuarter == secondQuarter)
                {
                    if (_quarters[firstQuarter].StartsAngle(secondAngle))
                        break;

                    _tempAngles.Add(secondAngle);
                    break;
                }

                // Moves into the next part and cuts at its opening. This needs firstAngle to be no
                // later than secondAngle, which Recalculate's cumulative angles give for
                // non-negative values.
                firstQuarter++;
                _tempAngles.Add(_quarters[firstQuarter].Open);
            }

            // The caller's lists are cleared here as well, so each call fully replaces a slice's
            // geometry.
            triangles.Clear();
            textureTriangles.Clear();
            for (int i = 0; i < _tempAngles.Count - 1; i++)
            {
                PrapareTrianglesVerticles(_tempAngles[i], _tempAngles[i + 1], triangles, textureTriangles, boundary);
            }
        }

        /// <summary>
        /// Adds one triangle made of the two outer points on the square's edge and the centre. The
        /// parallel list gets the same points as texture coordinates, with the square mapped to
        /// 0..1 and the centre to (0.5, 0.5).
        /// </summary>
        private void PrapareTrianglesVerticles(int openAngle, int closeAngle, List<Vector2> triangles, List<Vector2> textureTriangles, Rectangle boundary)
        {
            triangles.Add(CalculatePoint(openAngle, true, boundary));
            triangles.Add(CalculatePoint(closeAngle, true, boundary));
            triangles.Add(new Vector2(ScreenBounds.Center.X, ScreenBounds.Center.Y));

            textureTriangles.Add(CalculatePoint(openAngle, false, boundary));
            textureTriangles.Add(CalculatePoint(closeAngle, false, boundary));
            textureTriangles.Add(new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Intersects the ray from the centre at the given angle with the edge of the square. It
        /// returns pixels when controlCoordinate is true and texture coordinates in 0..1 otherwise.
        /// </summary>
        private Vector2 CalculatePoint(int angle, bool controlCoordinate, Rectangle boundary)
        {
            // Corners are returned directly instead of going through the tangent formula.
            if (angle == FortyFive)
            {
                return !controlCoordinate ? new Vector2(1, 1) : new Vector2(boundary.Right, boundary.Bottom);
            }
            if (angle == OneHundredThirtyFive)
            {
                return !controlCoordinate ? new Vector2(0, 1) : new Vector2(boundary.Left, boundary.Bottom);
            }
            if (angle == TwoHundredTwentyFive)
            {
                return !controlCoordinate ? new Vector2(0, 0) : new Vector2(boundary.Left, boundary.Top);
            }
            if (angle == ThreeHundredFifteen)
            {
                return !controlCoordinate ? new Vector2(1, 0) : new Vector2(boundary.Right, boundary.Top);
            }
            
            // Slope of the ray; the line through the centre is y = coef·x + n.
            var coef = (float)Math.Tan(angle * 0.0174532925199432957692369076848861271344287188854172545609);
            float n;
            float x = 0;
            float y = 0;
            if (controlCoordinate)
            {
                // n = cy − coef·cx makes the line pass through the working square's centre; the
                // texture branch uses the centre (0.5, 0.5).
                n = (float)(boundary.Center.Y - coef * boundary.Center.X);
            }
            else
            {
                n = 0.5f - coef * 0.5f;
            }

            // From 45 to 135 the ray hits the bottom edge, and from 225 to 315 the top edge,
            // because y grows downward. x is solved from y here, and |coef| exceeds 1, so the
            // division stays away from zero.
            if (SecondPart.HanAngle(angle) || FourthPart.HanAngle(angle))
            {
                var isSecond = SecondPart.HanAngle(angle);
                if (controlCoordinate)
                {
                    y = isSecond ? boundary.Bottom : boundary.Top;
                    x = (y - n) / coef;
                }
                else
                {
                    y = isSecond ? 1 : 0;
                    x = (y - n) / coef;
                }
            }
            else
            {
                // Otherwise the ray hits the right edge for 0 to 45 and 315 to 360, and the left
                // edge for 135 to 225, and y is solved from x. At 30° on a square spanning 0..152,
                // x = 152 and y ≈ 0.577·152 + 32.1 ≈ 119.9.
                var isFirst = FirstPart.HanAngle(angle) || FifthPart.HanAngle(angle);
                if (controlCoordinate)
                {
                    x = isFirst ? boundary.Right : boundary.Left;
                    y = coef * x + n;
                }
                else
                {
                    x = isFirst ? 1 : 0;
                    y = coef * x + n;
                }
            }

            return new Vector2(x, y);
        }

        /// <summary>
        /// Rebuilds immediately rather than waiting for the next Update.
        /// </summary>
        protected override void OnSizeChanged()
        {
            base.OnSizeChanged();
            Recalculate();
        }

        /// <summary>
        /// Rebuilds so that the badge colours, copied as Color values in Recalculate, are read
        /// again from their wrappers.
        /// </summary>
        private void CommonSettings_ThemeChanged()
        {
            Recalculate();
        }
        #endregion 
    }
}

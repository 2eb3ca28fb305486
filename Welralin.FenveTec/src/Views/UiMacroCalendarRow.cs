/*
 * Draws one row of a calendar table: three wrapped text columns for the actual, forecast and
 * previous values, and a date column on the right. An up or down icon can appear before the actual
 * value, and a correction icon can appear after the previous value. The static Init sets the
 * icons, colors and scales shared by all rows, and it must run before any row is drawn or
 * measured. Parse copies the markup attributes into the definition file, and the instance Init
 * resolves them into bound shared values and subscribes to their changes. A change clears the
 * wrapped text, and the next Draw rewraps it through ComputeLines, which also stores the height
 * that ComputeSize reports.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework;
using Sitana.Framework.Content;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Data;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;
using Welralin.CommonUi;
using Welralin.CommonUi.Controllers;
using ElteVex;
namespace Welralin.FenveTec.Views {
    /// <summary>
    /// Macro Calendar Row View class
    /// </summary>
    public class UiMacroCalendarRow : UiView {
        #region Variables

        /// <summary>
        /// Static state shared by every row; it stays null or zero until the static Init runs.
        /// </summary>
        private static Texture2D S_upIcon;
        private static Texture2D S_downIcon;
        private static Texture2D S_correctionIcon;
        private static ColorWrapper S_upColor;
        private static ColorWrapper S_downColor;
        private static ColorWrapper S_neutralColor;
        private static float S_correctionScale;
        private static float S_upDownScale;

        private SharedString _actual;
        private SharedString _forecast;
        private SharedString _previous;
        private SharedString _date;
        /// <summary>
        /// Column texts already wrapped and joined with '\n'. A null _actualLines means the lines
        /// must be recomputed before drawing.
        /// </summary>
        private string _actualLines;
        private string _forecastLines;
        private string _previousLines;
        private string _dateLine;
        /// <summary>
        /// Horizontal offset of the correction icon from the left edge of the previous column,
        /// taken from the width of the last wrapped line.
        /// </summary>
        private int _correctionPositionX;
        private bool _showReferenceIcon;
        private SharedValue<int> _actualReference;
        private SharedValue<bool> _previousCorrection;
        private Length _lastColumnWidth;
        private UiFont _font;
        private Length _textSpacing;
        /// <summary>
        /// Row height found by ComputeLines. It is zero while the lines are stale, and ComputeSize
        /// then reports at least 1.
        /// </summary>
        private int _lineHeight;

        #endregion
        #region Static Interface

        /// <summary>
        /// Textures are loaded through the current content loader. The scales are later multiplied
        /// by UiUnit.Unit wherever an icon is sized or drawn.
        /// </summary>
        public static void Init( string upIcon, string downIcon, string correctionIcon, ColorWrapper upColor,
            ColorWrapper downColor, ColorWrapper neutralColor,
            float upDownScale, float correctionScale ) {
            S_upIcon = ContentLoader.Current.Load<Texture2D>( upIcon );
            S_downIcon = ContentLoader.Current.Load<Texture2D>( downIcon );
            S_correctionIcon = ContentLoader.Current.Load<Texture2D>( correctionIcon );
            S_upColor = upColor;
            S_downColor = downColor;
            S_neutralColor = neutralColor;
            S_correctionScale = correctionScale;
            S_upDownScale = upDownScale;
        }

        /// <summary>
        /// Stores each attribute under the key that the instance Init reads back; Font is kept as a
        /// raw value or null, and the others are parsed to their types.
        /// </summary>
        public static void Parse(XNode node, DefinitionFile file ) {

            UiView.Parse(node, file );

            DefinitionParser parser = new DefinitionParser(node);

            file["ShowReferenceIcon"] = parser.ParseBoolean("ShowReferenceIcon");

            file["ActualReference"] = parser.ParseInt("ActualReference");
            file["Actual"] = parser.ParseString("Actual");
            file["Forecast"] = parser.ParseString("Forecast");
            file["Previous"] = parser.ParseString("Previous");
            file["PreviousCorrection"] = parser.ParseBoolean("PreviousCorrection");
            file["Date"] = parser.ParseString("Date");
            file["LastColumnWidth"] = parser.ParseLength("LastColumnWidth");

            file["Font"] = parser.ValueOrNull("Font");
            file["FontSize"] = parser.ParseInt("FontSize");
            file["FontSpacing"] = parser.ParseInt("FontSpacing");
            file["LineHeight"] = parser.ParseInt("LineHeight");
            file["TextSpacing"] = parser.ParseLength("TextSpacing");
        }

        #endregion
        #region Base overrides

        /// <summary>
        /// Drawing procedure
        /// </summary>
        /// <param name="parameters"></param>
        protected override void Draw( ref UiViewDrawParameters parameters ) {
            // Lazy rewrap at the current width after any bound value has cleared the lines.
            if (_actualLines == null) ComputeLines( Bounds.Width );
            base.Draw( ref parameters );

            AdvancedDrawBatch batch = parameters.DrawBatch;
            float Opacity = parameters.Opacity;

            int drawWidth = Bounds.Width;
            int dateWidth = _lastColumnWidth.Compute(drawWidth);

            // The date column gets its own width and the rest is split into three equal columns;
            // for example, a width of 600 and a date width of 120 give three columns of 160.
            int width = (drawWidth - dateWidth) / 3;
            int upDownSpacing = _textSpacing.Compute( 0 );
            // Space reserved for the up/down icon is the scaled icon width plus the text spacing.
            // It is reserved whenever the icon is enabled, even when no icon is drawn.
            int upDownWidth = _showReferenceIcon? (int)(S_upIcon.Width * S_upDownScale * UiUnit.Unit + upDownSpacing): 0;

            Rectangle screenBounds = ScreenBounds;
                            
            // A negative reference selects the down color, a positive one the up color and zero
            // the neutral color, faded by the opacity.
            Color topColor = ((_actualReference.Value < 0)? S_downColor.Value : 
                                             (( _actualReference.Value > 0 ) ? S_upColor.Value : 
                                                                          S_neutralColor.Value)) * Opacity;

            if (_showReferenceIcon)
            {
                // A zero reference draws no icon, but the actual column still leaves room for one.
                Texture2D upDownIcon = _actualReference.Value < 0 ? S_downIcon : (_actualReference.Value > 0 ? S_upIcon : null);
                
                if (upDownIcon != null)
                    batch.DrawImage(upDownIcon, new Vector2(screenBounds.X, screenBounds.Center.Y), null, topColor, 0.0f, new Vector2(0f, upDownIcon.Height * 0.4f),
                        (float)(S_upDownScale * UiUnit.Unit));
            }

            // The actual column is narrowed and shifted right by the icon space, so it still ends
            // where a full-width column would.
            screenBounds.Width = width - upDownWidth;
            screenBounds.X += upDownWidth;

            Color bottomColor = UiLabel.DefaultTextColor.Value * Opacity;

            batch.DrawText( _font.Font, _actualLines, screenBounds, TextAlign.Bottom, topColor,_font.Spacing, _font.LineHeight, _font.Scale, 0 );
            // Each following column starts at the right edge of the one before it.
            screenBounds.X = screenBounds.Right;
            screenBounds.Width = width;

            batch.DrawText(_font.Font, _forecastLines,  screenBounds, TextAlign.Bottom, bottomColor, _font.Spacing, _font.LineHeight, _font.Scale, 0);
            screenBounds.X = screenBounds.Right;
            screenBounds.Width = width;

            // The returned size of the drawn previous text is used below to place the correction
            // icon vertically.
            Vector2 ret = batch.DrawText(_font.Font, _previousLines, screenBounds, TextAlign.Bottom, bottomColor, _font.Spacing, _font.LineHeight, _font.Scale, 0);

            if( _previousCorrection.Value)
            {

                // Offsets from the column center by half the drawn text height, less half the
                // scaled font baseline.
                int iconY = screenBounds.Center.Y + (int)(ret.Y / 2 - _font.Font.BaseLine * _font.Scale / 2.0f);
                batch.DrawImage(S_correctionIcon, new Vector2(screenBounds.X + _correctionPositionX, iconY), default(Rectangle?), Color.White * Opacity, 0, new Vector2(0f, S_correctionIcon.Height * 0.4f),
                    (float)(S_correctionScale * UiUnit.Unit));
            }

            // The date column is placed against the right edge of the view, separately from the
            // three-column arithmetic.
            screenBounds.X = ScreenBounds.Right - dateWidth;
            screenBounds.Width = dateWidth;

            batch.DrawText( _font.Font, _dateLine, screenBounds, TextAlign.Center | TextAlign.Bottom, bottomColor, _font.Spacing, _font.LineHeight, _font.Scale, 0 );
        }

        /// <summary>
        /// Initialization procedure
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="binding"> </param>
        /// <param name="definition"></param>
        protected override bool Init(object controller, object binding, DefinitionFile definition) {
            // Stops when the base view fails to initialise, leaving the fields unset.
            if( !base.Init( controller, binding, definition ) ) return false;

            DefinitionFileWithStyle def = new DefinitionFileWithStyle(definition, typeof(UiMacroCalendarRow));

            string fontName = def["Font"] as string;
            int fontSize = DefinitionResolver.Get<int>(Controller, Binding, def["FontSize"], 0);
            int fontSpacing = DefinitionResolver.Get<int>(Controller, Binding, def["FontSpacing"], 0);
            // When these values are absent, the font size and spacing default to 0 and the line
            // height defaults to 100.
            int lineHeight = DefinitionResolver.Get<int>(Controller, Binding, def["LineHeight"], 100);

            _font = new UiFont(fontName, fontSize, fontSpacing, lineHeight);

            _previousCorrection = DefinitionResolver.GetShared(Controller, Binding, def["PreviousCorrection"], false);
            _actual = DefinitionResolver.GetSharedString( Controller, Binding, def["Actual"] );
            _forecast = DefinitionResolver.GetSharedString( Controller, Binding, def["Forecast"] );
            _previous = DefinitionResolver.GetSharedString( Controller, Binding, def["Previous"] );
            _date = DefinitionResolver.GetSharedString( Controller, Binding, def["Date"] );
            _actualReference = DefinitionResolver.GetShared(Controller, Binding, def["ActualReference"], 0);
            _textSpacing = DefinitionResolver.Get<Length>(Controller, Binding, def["TextSpacing"], Length.Zero);
            _lastColumnWidth = DefinitionResolver.Get<Length>(Controller, Binding, def["LastColumnWidth"], Length.Zero);
            // The reference icon is shown unless the definition turns it off.
            _showReferenceIcon = DefinitionResolver.Get<bool>(Controller, Binding, def["ShowReferenceIcon"], true);

            // Every text change goes through OnStringChanged. ActualReference has no handler
            // because Draw reads its value on every frame. These handlers are removed in
            // OnRemoved.
            _actual.ValueChanged += OnStringChanged;
            _forecast.ValueChanged += OnStringChanged;
            _previous.ValueChanged += OnStringChanged;
            _date.ValueChanged += OnStringChanged;
            _previousCorrection.ValueChanged += _previousCorrection_ValueChanged;
            return true;
        }

        /// <summary>
        /// The correction flag changes the width reserved in the previous column, so it needs the
        /// same rewrap as a text change.
        /// </summary>
        private void _previousCorrection_ValueChanged( bool newValue )
        {
            OnStringChanged();
        }


        /// <summary>
        /// Clears the wrapped lines so the next Draw calls ComputeLines, and forces a full layout
        /// recalculation of this view and its parent.
        /// </summary>
        private void OnStringChanged() {
            _actualLines = null;
            _forecastLines = null;
            _previousLines = null;
            _lineHeight = 0;
            SetForceRecalcFlag(DirtyFlags.RecalcAll);
            ShouldRecalculateLayoutInParent(DirtyFlags.RecalcAll);
        }

        /// <summary>
        /// Clean up
        /// </summary>
        protected override void OnRemoved() {
            // Detaches the handlers added in Init so the shared values stop calling back into a
            // removed view.
            base.OnRemoved();
            
            _actual.ValueChanged -= OnStringChanged;
            _forecast.ValueChanged -= OnStringChanged;
            _previous.ValueChanged -= OnStringChanged;
            _date.ValueChanged -= OnStringChanged;

            _previousCorrection.ValueChanged -= _previousCorrection_ValueChanged;
        }

        #endregion
        #region Implementation

        /// <summary>
        /// Uses the same column split as Draw, wraps each column, and then sets the row height to
        /// the tallest wrapped column plus the text spacing.
        /// </summary>
        private void ComputeLines(int width) {

            int dateWidth = _lastColumnWidth.Compute(width);
            int otherWidth = (width - dateWidth) / 3;

            // Unlike Draw, this icon width leaves out the text spacing.
            int upDownWidth = _showReferenceIcon? (int)( S_upIcon.Width * S_upDownScale * UiUnit.Unit): 0;
            // The correction icon width plus the spacing is passed to SplitLines for the previous
            // column and added to every width it measures there.
            int correctionWidth = _previousCorrection.Value ? (int)( S_correctionIcon.Width * S_correctionScale * UiUnit.Unit + _textSpacing.Compute(0)) : 0;
            
            _actualLines = SplitLines( _actual.StringValue, otherWidth - upDownWidth, 0 );
            _forecastLines = SplitLines( _forecast.StringValue, otherWidth, 0 );
            _previousLines = SplitLines( _previous.StringValue, otherWidth, correctionWidth );
            _dateLine = _date.StringValue;

            // For example, column heights of 20, 40 and 20 with a spacing of 4 give a row height
            // of 44.
            int x = (int)Math.Ceiling(Math.Max(Math.Max(_font.MeasureString(_actualLines).Y, _font.MeasureString(_forecastLines).Y), _font.MeasureString(_previousLines).Y)) + _textSpacing.Compute(0);
            _lineHeight = x;

            if (correctionWidth > 0)
            {
                string[] split = _previousLines.Split('\n');
                // The icon goes 2 pixels plus the text spacing past the end of the last previous
                // line.
                _correctionPositionX = (int)(_font.MeasureString(split[split.Length - 1]).X + 2) + _textSpacing.Compute(0);
            }
            
            // A new height only takes effect after the layout is recalculated, so this requests it
            // whenever the height differs from the current bounds.
            if (_lineHeight != Bounds.Height)
            {
                SetForceRecalcFlag(DirtyFlags.Recalc);
                ShouldRecalculateLayoutInParent(DirtyFlags.Recalc);
            }
        }

        /// <summary>
        /// Greedy word wrap: pieces from SplitAndKeep are appended to a test string, and when the
        /// test string plus the extra width reaches the limit, the text gathered so far becomes a
        /// line. The current piece then starts the next line. The width limit is first reduced by
        /// the text spacing.
        /// </summary>
        private string SplitLines( string text, int width, int aditional ) {

            width -= _textSpacing.Compute(0);

            List<string> lines = new List<string>();
            string[] split = text.SplitAndKeep(' ');

            string test = "";
            string add = "";            
            foreach (string s in split) {
                
                test += s;
                // The whitespace check keeps the first piece of a line even when it is too wide on
                // its own, so an overlong word is never split and stays on its own line.
                if( (_font.MeasureString(test).X + aditional >= width) && !add.IsNullOrWhiteSpace() ) {
                    test = s;
                    lines.Add(add.Trim());
                }

                add = test;
            }

            // Adds the last partial line. Text that is empty or only whitespace adds no line.
            if (!add.IsNullOrWhiteSpace())
                lines.Add(add.Trim());

            return lines.Merge("\n").Trim();
        }
        public override Point ComputeSize( int width, int height )
        {
            // A zero or negative width gives a zero size. Otherwise the height comes from
            // _lineHeight and is at least 1 before the lines have been computed.
            if (width <= 0) return Point.Zero;
            Point ret = base.ComputeSize(width, height);

            ret.Y = Math.Max(1, _lineHeight);

            return ret;
        }

        #endregion
    }

}

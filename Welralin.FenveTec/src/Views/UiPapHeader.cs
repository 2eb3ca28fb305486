/*
 * A button-based header that shows date and time stacked in the left column and wrapped company
 * and title text in the third column. An optional image appears over the middle column while a
 * bound flag is set. Parse stores the column widths, the image settings and, for each content
 * type, a font, size, spacing, line height, color and text, which Init resolves into one font and
 * color per type. A width change in OnSizeChanged updates the column offsets and clears the cached
 * size. CalculateSize wraps the company and title into line arrays, caches the size and asks the
 * parent to relayout, and Draw runs it lazily whenever the cache is empty. ComputeSize returns the
 * cached size or estimates a height from single-line text widths.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Data;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;
namespace Welralin.FenveTec.Views
{
    /// <summary>
    /// Header view with date, time, company and title
    /// </summary>
    public class UiPapHeader : UiButton
    {
        #region Variable

        /// <summary>
        /// The enum names also serve as attribute prefixes in Parse and Init, for example
        /// "Title.Font".
        /// </summary>
        private enum ContentType
        {
            Date,
            Time,
            Company,
            Title
        }

        /// <summary>
        /// Replaces any unbound text so the later subscribing and measuring need no null checks.
        /// </summary>
        private static readonly SharedString _empty = new SharedString();

        private SharedString _date;
        private SharedString _time;
        private SharedString _company;
        private SharedString _title;
        private Length _column0Width;
        private Length _column1Width;
        private SharedValue<bool> _unavaliable;

        /// <summary>
        /// Single-line widths and per-line pitches of the company and title text. ComputeSize uses
        /// them to estimate the height before the text is wrapped.
        /// </summary>
        private int _companyTextWidth;
        private int _titleTextWidth;
        private int _companyTextLineHeight;
        private int _titleTextLineHeight;
        /// <summary>
        /// Date line pitch plus the measured height of the time text. This is the lower bound of
        /// the header height and the size of the centered date/time block.
        /// </summary>
        private int _minimalHeight;
        /// <summary>
        /// Last width handled, so OnSizeChanged can ignore changes that only affect the height.
        /// </summary>
        private int _lastWidth;

        /// <summary>
        /// Holds one font and color per ContentType, filled once in Init.
        /// </summary>
        private Dictionary<ContentType, Pair<UiFont, ColorWrapper>> _textAttributesForContentType = new Dictionary<ContentType, Pair<UiFont, ColorWrapper>>();

        /// <summary>
        /// Size found by CalculateSize. Null means the company and title must be rewrapped, and
        /// while it is set, ComputeSize returns it directly.
        /// </summary>
        private Point? _calculatedSize = null;

        private string[] _titleLines;
        private string[] _companyLines;
        /// <summary>
        /// Offsets from the left edge: column 1 starts after column 0, and column 2 starts after
        /// both. For example, a width of 800 with widths of 200 and 100 gives offsets of 200 and
        /// 300.
        /// </summary>
        private int _column1Left;
        private int _column2Left;

        private Texture2D _unavaliableImage;
        private Scale _unavaliableImageScale;

        #endregion
        #region Static Intreface

        /// <summary>
        /// Parse node
        /// </summary>
        /// <param name="node"></param>
        /// <param name="file"></param>
        public static void Parse(XNode node, DefinitionFile file) {
            UiButton.Parse(node, file );

            DefinitionParser parser = new DefinitionParser(node);

            file["Column0Width"] = parser.ParseLength( "Column0Width" );
            file["Column1Width"] = parser.ParseLength( "Column1Width" );
            file["Unavaliable"] = parser.ParseBoolean("Unavaliable");

            file["UnavaliableImage"] = parser.ParseResource<Texture2D>("UnavaliableImage");

            file["UnavaliableImageScale"] = parser.ParseScale("UnavaliableImageScale");

            // Six attributes are read for each content type, using the enum name as the key
            // prefix.
            foreach ( string enumName in Enum.GetNames(typeof(ContentType)) )
            {
                file[enumName + ".Font" ] = parser.ValueOrNull(enumName + ".Font");
                file[enumName + ".FontSize"] = parser.ParseInt(enumName + ".FontSize");
                file[enumName + ".FontSpacing"] = parser.ParseInt(enumName + ".FontSpacing");
                file[enumName + ".LineHeight"] = parser.ParseInt(enumName + ".LineHeight");
                file[enumName + ".TextColor"] = parser.ParseColor(enumName + ".TextColor");

                file[enumName] = parser.ParseString(enumName);
            }
        }

        #endregion
        #region Base overrides

        /// <summary>
        /// Init body
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="binding"> </param>
        /// <param name="definition"></param>
        protected override bool Init( object controller, object binding, DefinitionFile definition ) {
            if( !base.Init(controller, binding, definition)) return false;

            DefinitionFileWithStyle fileWithStyle = new DefinitionFileWithStyle( definition, typeof(UiPapHeader) );
            // Unbound strings fall back to the shared empty instance.
            _date = DefinitionResolver.GetSharedString( Controller, Binding, fileWithStyle["Date"] ) ?? _empty;
            _time = DefinitionResolver.GetSharedString( Controller, Binding, fileWithStyle["Time"] ) ?? _empty;
            _company = DefinitionResolver.GetSharedString( Controller, Binding, fileWithStyle["Company"] ) ?? _empty;
            _title = DefinitionResolver.GetSharedString( Controller, Binding, fileWithStyle["Title"] ) ?? _empty;
            
            _column0Width = DefinitionResolver.Get<Length>( Controller, Binding, fileWithStyle["Column0Width"], Length.Zero );
            _column1Width = DefinitionResolver.Get<Length>( Controller, Binding, fileWithStyle["Column1Width"], Length.Zero );

            _unavaliableImage = DefinitionResolver.Get<Texture2D>(Controller, Binding, fileWithStyle["UnavaliableImage"], null);
           
            // The image scale defaults to Scale.One, and the unavailable flag defaults to false.
            _unavaliableImageScale = DefinitionResolver.Get<Scale>(Controller, Binding, fileWithStyle["UnavaliableImageScale"], Scale.One);
            _unavaliable = DefinitionResolver.GetShared(Controller, Binding, fileWithStyle["Unavaliable"], false);

            foreach (string enumName in Enum.GetNames(typeof (ContentType)))
            {
                string font = DefinitionResolver.GetString( Controller, Binding, fileWithStyle[enumName + ".Font"] );
                int fontSize = DefinitionResolver.Get<int>(Controller, Binding, fileWithStyle[enumName + ".FontSize"], 0);
                int fontSpacing = DefinitionResolver.Get<int>(Controller, Binding, fileWithStyle[enumName + ".FontSpacing"], 0);
                // Missing values give a font size and spacing of 0 and a line height of 100. A
                // missing color falls back to the default label color.
                int lineHeight = DefinitionResolver.Get<int>(Controller, Binding, fileWithStyle[enumName + ".LineHeight"], 100);
                ColorWrapper color = DefinitionResolver.GetColorWrapper(Controller, Binding, fileWithStyle[enumName + ".TextColor"]) ?? UiLabel.DefaultTextColor;
                
                UiFont uiFont = new UiFont(font, fontSize, fontSpacing, lineHeight);

                // Converts the name back to its enum value, so the dictionary gets one entry for
                // each ContentType.
                ContentType content = (ContentType) Enum.Parse(typeof(ContentType), enumName);

                _textAttributesForContentType.Add( content, new Pair<UiFont,ColorWrapper>( uiFont, color ) );
            }

            // Column offsets come from the current bounds first, and the text is then measured
            // with the fonts just stored. Measuring needs the dictionary filled, because
            // GetTextAttributes otherwise returns a null font.
            OnSizeChanged();
            ComputeInitialSizes();

            // Only the company and title wrap, so only they trigger remeasuring. Date and time are
            // drawn straight from their shared strings on each frame.
            _company.ValueChanged += StringsChanged;
            _title.ValueChanged += StringsChanged;

            return true;
        }

        /// <summary>
        /// Colean up
        /// </summary>
        protected override void OnRemoved() {
            // Removes the handlers attached in Init.
            _company.ValueChanged -= StringsChanged;
            _title.ValueChanged -= StringsChanged;
        }

        /// <summary>
        /// Clears the cached size so Draw rewraps the text, and remeasures the single-line widths
        /// that ComputeSize estimates from.
        /// </summary>
        private void StringsChanged() {
            _calculatedSize = null;
            

            ComputeInitialSizes();
        }

        /// <summary>
        /// Draw body
        /// </summary>
        /// <param name="parameters"></param>
        protected override void Draw( ref UiViewDrawParameters parameters ) {
            if( !_calculatedSize.HasValue ) CalculateSize();

            base.Draw( ref parameters );
            
            Rectangle screenBounds = ScreenBounds;
            // Centers the date/time block vertically by starting half of _minimalHeight above the
            // view center.
            int startY = screenBounds.Center.Y - _minimalHeight / 2;

            float Opacity = parameters.Opacity;

            AdvancedDrawBatch batch = parameters.DrawBatch;

            Color color;
            UiFont font;

            GetTextAttributes( ContentType.Date, out font, out color );
            color *= Opacity;

            batch.DrawText( font.Font, _date, new Point( screenBounds.Left, startY ), TextAlign.Left, color, font.Spacing, font.LineHeight, font.Scale );

            // The time line starts one date-line pitch lower: the font height times its
            // line-height factor, rounded up.
            int nextY = startY + (int) Math.Ceiling(font.LineHeight * font.Font.Height);

            GetTextAttributes( ContentType.Time, out font, out color );
            color *= Opacity;
            batch.DrawText( font.Font, _time, new Point( screenBounds.Left, nextY ), TextAlign.Left, color, font.Spacing, font.LineHeight, font.Scale );

            UiFont companyUiFont, titleUiFont;
            Color companyColor, titleColor;
            GetTextAttributes( ContentType.Company, out companyUiFont, out companyColor );
            companyColor *= Opacity;
            GetTextAttributes( ContentType.Title, out titleUiFont, out titleColor );
            titleColor *= Opacity;

            // The title height uses the full line pitch for every line but the last, which counts
            // only the measured height of "A". For example, 3 lines at a pitch of 20 with "A" at
            // 16 give 56.
            int titleHeight = (int) Math.Ceiling((_titleLines.Length - 1)* _titleTextLineHeight + titleUiFont.MeasureString("A").Y);

            // Company lines use their full pitch, and the company and title blocks are centered
            // together as one unit.
            int totalHeight = _companyLines.Length * _companyTextLineHeight + titleHeight;


            int titleY = screenBounds.Center.Y - totalHeight/2;
            // Company lines are drawn first, and the title continues from the same advancing
            // position directly below them.
            Point drawPos = new Point( screenBounds.Left +_column2Left, titleY );
            foreach( string line in _companyLines)
            {
                batch.DrawText(companyUiFont.Font, line, drawPos, TextAlign.Left, companyColor, companyUiFont.Spacing, companyUiFont.LineHeight, companyUiFont.Scale);
                drawPos.Y += _companyTextLineHeight;
            }

            foreach (string line in _titleLines)
            {
                batch.DrawText(titleUiFont.Font, line, drawPos, TextAlign.Left, titleColor, titleUiFont.Spacing, titleUiFont.LineHeight, titleUiFont.Scale);
                drawPos.Y += _titleTextLineHeight;
            }

            if (_unavaliable.Value && _unavaliableImage != null)
            {
                float scale = _unavaliableImageScale.Value( true);
                // The image is centered at the midpoint between the column 1 and column 2 offsets,
                // at the view's vertical center, with its own center as the origin.
                Vector2 imgPos = new Vector2( screenBounds.X + (_column1Left+_column2Left)/2, screenBounds.Center.Y);
                batch.DrawImage(_unavaliableImage, imgPos, default(Rectangle?), Color.White * Opacity, 0.0f, new Vector2( _unavaliableImage.Width/2, _unavaliableImage.Height/2 ), scale );

            }
            

        }

        #endregion
        #region Implementation

        /// <summary>
        /// Looks up the stored font and color for a content type. A missing entry yields a null
        /// font and a transparent color.
        /// </summary>
        private void GetTextAttributes( ContentType contentType, out UiFont font, out Color color )
        {
            Pair<UiFont, ColorWrapper> ret;
            if( _textAttributesForContentType.TryGetValue(contentType, out ret) )
            {
                font = ret.First;
                color = ret.Second.Value;
            }
            else
            {
                font = null;
                color = Color.Transparent;
            }
        }

        /// <summary>
        /// Measures the company and title as single lines to get their widths. Each line pitch is
        /// the font height times its line-height factor, rounded up. The minimal height is the date
        /// pitch plus the measured height of "X" in the time font.
        /// </summary>
        private void ComputeInitialSizes()
        {
            UiFont font;
            Color color;
            GetTextAttributes(ContentType.Company, out font, out color);
            Vector2 measure = font.MeasureString(_company);
            _companyTextWidth = (int) measure.X;
            _companyTextLineHeight = (int) Math.Ceiling(font.Font.Height * font.LineHeight);
            GetTextAttributes(ContentType.Title, out font, out color);
            measure = font.MeasureString(_title);
            _titleTextWidth = (int) measure.X;
            _titleTextLineHeight = (int) Math.Ceiling(font.Font.Height * font.LineHeight);

            GetTextAttributes(ContentType.Date, out font, out color);
            _minimalHeight = (int)Math.Ceiling(font.Font.Height * font.LineHeight);
            GetTextAttributes(ContentType.Time, out font, out color);
            _minimalHeight += (int)font.MeasureString("X").Y;
        }

        public override Point ComputeSize(int width, int height)
        {
            // A zero width gives a zero size, and a cached size is returned unchanged. Otherwise
            // the height is estimated.
            if (width <= 0) return Point.Zero;
            if (_calculatedSize.HasValue) return _calculatedSize.Value;

            Point ret = base.ComputeSize(width, height);

            ret.Y = _minimalHeight;

            // The width available to the wrapped text is what remains after the first two columns.
            float totalWidth = ret.X - _column0Width.Compute(ret.X) - _column1Width.Compute(ret.X);
            

            // The first count comes from the company width and pairs with the company pitch, and
            // the second from the title. For example, company text of 500 in 300 px gives 2 lines
            // at a pitch of 20, title text of 250 gives 1 line at 24, and the total of 64 is
            // compared with _minimalHeight.
            int titleLineCountWidth = (int) Math.Ceiling( _companyTextWidth/totalWidth );
            int companyLineCountWidth = (int) Math.Ceiling(_titleTextWidth /totalWidth );

            int contentHeight = titleLineCountWidth*_companyTextLineHeight + companyLineCountWidth*_titleTextLineHeight;
            
            ret.Y = Math.Max( ret.Y, contentHeight);

            return ret;
        }

        protected override void OnSizeChanged() {
            // Works only when the width changes, because the column offsets and wrapping depend
            // only on the width.
            if( Bounds.Width != _lastWidth )
            {
                _lastWidth = Bounds.Width;
                _calculatedSize = null;
                _column1Left = _column0Width.Compute(Bounds.Width);
                _column2Left = _column1Width.Compute(Bounds.Width) + _column1Left;

                // A displayed view wraps its text at once; otherwise the parent recalculates its
                // whole layout.
                SetForceRecalcFlag();

                if (IsViewDisplayed)
                    CalculateSize();
                else
                    Parent.RecalculateAll();
            }
        }

        private void CalculateSize()
        {
            // Both texts are wrapped to the width to the right of column 2.
            _titleLines = SplitLines( ContentType.Title, _title.StringValue, Bounds.Width - _column2Left );
            _companyLines = SplitLines( ContentType.Company, _company.StringValue, Bounds.Width - _column2Left );

            Point newCalculatedSize = Point.Zero;
            newCalculatedSize.X = Bounds.Width;
            // The cached height is the larger of the minimal height and the sum of all company and
            // title line pitches.
            newCalculatedSize.Y = Math.Max( _minimalHeight, _titleLines.Length * _titleTextLineHeight + _companyLines.Length * _companyTextLineHeight );
            _calculatedSize = newCalculatedSize;

            // Asks the parent to lay this view out again with the new size.
            Parent.RecalcLayout(this);
        }

        /// <summary>
        /// Greedy word wrap with the font of the given content type: when the accumulated text
        /// reaches the width, the text before the current piece becomes a line. Empty or
        /// whitespace-only text gives an empty array.
        /// </summary>
        private string[] SplitLines( ContentType contentType, string text, int width ) {
            UiFont font;
            Color color;
            GetTextAttributes( contentType, out font, out color );

            List<string> lines = new List<string>();
            string[] split = text.SplitAndKeep(' ');

            string test = "";
            string add = "";
            foreach (string s in split) 
            {

                test += s;
                // The whitespace check keeps the first piece of a line even when it is too wide,
                // so an overlong word stays unbroken on its own line.
                if( (font.MeasureString(test).X >= width) && !add.IsNullOrWhiteSpace()) {
                    test = s;
                    lines.Add(add.Trim());
                }

                add = test;
            }

            if (!add.IsNullOrWhiteSpace()) lines.Add(add.Trim());


            return lines.ToArray();
        }
        #endregion
    }
}

/*
 * Shows a bound text wrapped to the view's width, with an optional icon placed just after the end
 * of the last line. A change to the text, a change to the icon flag, or a width different from the
 * one last wrapped for discards the wrapped text and requests a new layout. ComputeSize then
 * rewraps lazily and reports the wrapped height. Draw renders the stored text and places the icon
 * at the position computed during wrapping.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;
using Sitana.Framework.Extensions;
using Sitana.Framework.Ui.Views.Base;

namespace Welralin.FenveTec.Views
{
    public class UiMacroCalendarPointerLabel : UiView
    {
        /// <summary>
        /// While true and an icon is set, the icon is drawn and room is reserved for it after the
        /// last word.
        /// </summary>
        private SharedValue<bool> _showCorrection;
        private Texture2D _correctionIcon;        
        private float _correctionScale;
        private SharedString _text;
        private UiFont _font;
        private ColorWrapper _textColor;
        /// <summary>
        /// Wrapped text with line breaks; null means it is recomputed on the next ComputeSize.
        /// </summary>
        private string _displayText;
        /// <summary>
        /// Available width used by the last wrap, which Update compares against the bounds to
        /// detect resizes.
        /// </summary>
        private int _calculatedWidth;
        private Length _textMargin;
        private TextAlign _textAlign;
        /// <summary>
        /// Icon anchor relative to the view: the end of the last line, at the middle of that line.
        /// </summary>
        private Point _iconPosition = Point.Zero;
        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiView.Parse(node, file);

            DefinitionParser parser = new DefinitionParser(node);
            file["Text"] = parser.ParseString("Text");

            file["Font"]                    = parser.ValueOrNull("Font");
            file["FontSize"]                = parser.ParseInt("FontSize");
            file["FontSpacing"]             = parser.ParseInt("FontSpacing");
            file["LineHeight"]              = parser.ParseInt("LineHeight");
            file["TextColor"]               = parser.ParseColor("TextColor");
            file["TextMargin"]              = parser.ParseLength("TextMargin");
            file["ShowCorrection"]          = parser.ParseBoolean("ShowCorrection");
            file["CorrectionIcon"]          = parser.ParseResource<Texture2D>("CorrectionIcon");
            file["CorrectionIconScale"]     = parser.ParseDouble("CorrectionIconScale");
            file["HorizontalContentAlignment"] = parser.ParseEnum<HorizontalContentAlignment>("HorizontalContentAlignment");
        }
   
        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition))
            {
                return false;
            }

            DefinitionFileWithStyle file = new DefinitionFileWithStyle(definition, typeof(UiMacroCalendarPointerLabel));

            string fontName = file["Font"] as string;
            int fontSize = DefinitionResolver.Get<int>(Controller, Binding, file["FontSize"]);
            int fontSpacing = DefinitionResolver.Get<int>(Controller, Binding, file["FontSpacing"]);
            int lineHeight = DefinitionResolver.Get<int>(Controller, Binding, file["LineHeight"], 100);
            _font = new UiFont(fontName, fontSize, fontSpacing, lineHeight);

            _showCorrection              = DefinitionResolver.GetShared<bool>(Controller, Binding, file["ShowCorrection"]);
            _correctionIcon              = DefinitionResolver.Get<Texture2D>(Controller, Binding, file["CorrectionIcon"]);
            _correctionScale             = (float)DefinitionResolver.Get<double>(Controller, Binding, file["CorrectionIconScale"], 1.0);
            _text                        = DefinitionResolver.GetSharedString(Controller, Binding, file["Text"]);
            _textColor = DefinitionResolver.GetColorWrapper(Controller, Binding, file["TextColor"]) ?? UiLabel.DefaultTextColor;
            _textMargin = DefinitionResolver.Get<Length>(Controller, Binding, file["TextMargin"], Length.Zero);


            // Without a bound text the view fails to initialise, and the event subscriptions below
            // are never made.
            if (_text == null)
            {
                return false;
            }
            _text.ValueChanged += _text_ValueChanged;
            _showCorrection.ValueChanged += _showCorrection_ValueChanged;

            // With no explicit content alignment, the view's own horizontal placement decides it;
            // the text is always top-aligned vertically.
            var alignment = DefinitionResolver.Get<HorizontalContentAlignment>(Controller, Binding, file["HorizontalContentAlignment"], HorizontalContentAlignment.Default);
            if (alignment == HorizontalContentAlignment.Default)
            {
                alignment = UiHelper.ContentAlignFromAlignment(base.PositionParameters.HorizontalAlignment);
            }
            _textAlign = UiHelper.TextAlignFromContentAlignment(alignment, VerticalContentAlignment.TopAlign);
            return true;
        }

        /// <summary>
        /// Invalidation is deferred through UiTask.BeginInvoke rather than done inside the handler,
        /// and nothing happens before the view has a parent.
        /// </summary>
        private void _showCorrection_ValueChanged(bool newValue)
        {
            if (Parent != null)
            {
                UiTask.BeginInvoke(() => {
                    _displayText = null;
                    SetForceRecalcFlag();
                    Parent.RecalcLayout();
                });
            }
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();
            // Unsubscribing removes this view's handlers from the shared values once it leaves the
            // tree.
            _text.ValueChanged -= _text_ValueChanged;
            _showCorrection.ValueChanged -= _showCorrection_ValueChanged;
        }

        private void _text_ValueChanged()
        {
            if (Parent != null)
            {
                UiTask.BeginInvoke(() => {
                    _displayText = null;
                    SetForceRecalcFlag();
                    Parent.RecalcLayout();
                });
            }
        }
  
        protected override void Update(float time)
        {
            base.Update(time);
            // A difference between the width recorded by the last wrap and the current bounds
            // width discards the wrapped text and requests a new layout pass.
            if (_calculatedWidth != Bounds.Width)
            {
                _displayText = null;
                SetForceRecalcFlag();
                Parent.RecalcLayout();
            }
        }

        protected override void Draw(ref UiViewDrawParameters parameters)
        {
            base.Draw(ref parameters);
            Color textColor = _textColor.Value * parameters.Opacity;
            parameters.DrawBatch.DrawText(_font.Font, _displayText, ScreenBounds, _textAlign, textColor, _font.Spacing, _font.LineHeight, _font.Scale);          
            // The icon is drawn only when the flag is on and an icon texture was resolved.
            if (_showCorrection.Value && _correctionIcon != null)
            {
                Point position = _iconPosition + ScreenBounds.Location;
                // The icon is drawn at the anchor with an origin of (-width/4, 0.4·height) and at
                // the configured scale times the UI unit.
                parameters.DrawBatch.DrawImage(_correctionIcon,
                                              position.ToVector2(),
                                              null,
                                              Color.White * parameters.Opacity,
                                              0f,
                                              new Vector2(-_correctionIcon.Width / 4, _correctionIcon.Height * 0.4f),
                                              _correctionScale * UiUnit.Unit,
                                              SpriteEffects.None,
                                              0f);
            }
        }

        public override Point ComputeSize(int width, int height)
        {
            var baseSize = base.ComputeSize(width, height);

            // After an invalidation, wrapping happens here against the width computed by the base
            // view.
            if (_displayText == null)
            {
                CalculateText(baseSize.X);
            }
            // The height is the wrapped text's measured height; the width stays as the base
            // computed it.
            baseSize.Y = (int)_font.MeasureString(_displayText).Y;
            return baseSize;
        }

        private void CalculateText(int width)
        {
            // The available width is the bounds width minus the text margin; when it is not
            // positive, nothing is wrapped and _displayText stays null.
            int quiltedWidth = Bounds.Width - _textMargin.Compute(width);
            if(quiltedWidth <= 0)
            {
                return;
            }
            _calculatedWidth = quiltedWidth;
            _displayText = string.Empty;
            string[] words = _text.StringValue.Split(' ');
            string currentLineWithWord = string.Empty;
            // Space reserved for the icon is one and a half scaled icon widths, and it is counted
            // only on the last word's line.
            int marginWidth = (int) ((_showCorrection.Value && _correctionIcon != null ? _correctionIcon.Width * 1.5f * _correctionScale * UiUnit.Unit : 0));
            // Greedy wrap: words are added to the line while its width stays below the available
            // width, and the word that reaches it starts a new line. Example: with width 100, "aa"
            // = 30, "aa bb" = 70 and "aa bb cc" = 105 give "aa bb\ncc".
            for (int i = 0; i < words.Length; i++)
            {
                var word = words[i];
                var currentLineWithoutWord = currentLineWithWord;
                if (!currentLineWithWord.IsNullOrEmpty())
                {
                    currentLineWithWord = currentLineWithWord + " ";
                }
                currentLineWithWord = currentLineWithWord + word;

                
                int width2 = (int)_font.MeasureString(currentLineWithWord).X;
                // Only the final word counts the icon margin, so the last word moves to a new line
                // if it would leave no room for the icon.
                if (i == words.Length - 1)
                {
                    width2 += marginWidth;
                }
                if (width2 >= quiltedWidth)
                {
                    _displayText = _displayText + currentLineWithoutWord + "\n";
                    currentLineWithWord = word;
                }
            }
            _displayText += currentLineWithWord;

            // The icon anchor is the right end of the last line, with Y at the total text height
            // minus half that line's height.
            _iconPosition.X = (int) _font.MeasureString(currentLineWithWord).X;
            _iconPosition.Y = (int) (_font.MeasureString(_displayText).Y - 
                            (_font.MeasureString(currentLineWithWord).Y/2));
        }
    }
}

/*
 * Label that shows an alert condition as item type, comparison operator and formatted value, and
 * can shorten that text to fit the available width. PrepareCroppedText rebuilds the shown text
 * whenever the text, value, item type or operator changes, and also when the view is added or
 * resized. It writes the formatted number into the label's Text and sets _croppedText and
 * _shouldCut. Draw then shows only the background when _shouldCut is set, draws _croppedText when
 * cropping is on, and otherwise uses the ordinary label drawing. An Enabled shared value swaps the
 * text colour between the enabled and disabled colours.
 */
using AlertsModule.DataObjects.Extension;
using Microsoft.Xna.Framework;
using ElteVex.Enums;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;

namespace Welralin.CommonUi.Views
{
    public class UiLabelAlertDefinition : UiLabel
    {
        /// <summary>
        /// Adds the cropping, colour, alert binding and empty-text attributes to those of UiLabel;
        /// Text is forced to empty because the shown text is produced from the bound value.
        /// </summary>
        public static new void Parse(XNode node, DefinitionFile file)
        {
            UiLabel.Parse(node, file);
            DefinitionParser parser = new DefinitionParser(node);

            file["CropIfNeed"] = parser.ParseBoolean("CropIfNeed");
            file["CutIfNeed"] = parser.ParseBoolean("CutIfNeed");
            file["DisabledTextColor"] = parser.ParseColor("DisabledTextColor");
            file["Enabled"] = parser.ParseBoolean("Enabled");
            file["Text"] = string.Empty;
            file["ItemType"] = parser.ParseDelegate("ItemType");
            file["CompareOperator"] = parser.ParseDelegate("CompareOperator");
            file["Value"] = parser.ParseDelegate("Value");
            file["EmptyString"] = parser.ParseString("EmptyString");
        }

        /// <summary>
        /// _cropIfNeed shortens the text to fit, and _cutIfNeed instead hides it when it does not
        /// fit. _croppedText holds the composed string that Draw uses in crop mode.
        /// </summary>
        bool _cropIfNeed;
        bool _cutIfNeed;
        string _croppedText;
        SharedValue<AlertsModule.DataObjects.BuySellItemType> _buyItemType;
        SharedValue<CompareOperator> _compareOperator;
        SharedFieldValue _value;
        public ColorWrapper DisableTextColor { get; protected set; }
        public ColorWrapper EnableTextColor { get; protected set; }
        public SharedValue<bool> Enabled;
        string _emptyString;
        /// <summary>
        /// Set when the text is too wide and cut mode is on; Draw then shows only the background.
        /// </summary>
        private bool _shouldCut;

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition))
            {
                return false;
            }

            var file = new DefinitionFileWithStyle(definition, typeof(UiLabel));
            _cropIfNeed = DefinitionResolver.Get(Controller, Binding, file["CropIfNeed"], false);
            _cutIfNeed = DefinitionResolver.Get(Controller, Binding, file["CutIfNeed"], false);
            DisableTextColor = DefinitionResolver.GetColorWrapper(Controller, Binding, file["DisabledTextColor"]);
            _buyItemType = DefinitionResolver.Get<SharedValue<AlertsModule.DataObjects.BuySellItemType>>(Controller, Binding, file["ItemType"], null);
            _compareOperator = DefinitionResolver.Get<SharedValue<CompareOperator>>(Controller, Binding, file["CompareOperator"], null);
            _value = DefinitionResolver.Get<SharedFieldValue>(Controller, Binding, file["Value"], null);
            _emptyString = DefinitionResolver.GetString(Controller, Binding, file["EmptyString"]) ?? string.Empty;

            // Enabled defaults to true. The current TextColor is captured as the enabled colour
            // before a false value switches to the disabled one.
            Enabled = DefinitionResolver.GetShared(Controller, Binding, file["Enabled"], true);
            if (Enabled != null)
            {
                EnableTextColor = TextColor;
                Enabled.ValueChanged += Enabled_ValueChanged;
                if (!Enabled.Value)
                {
                    TextColor = DisableTextColor;
                }
            }

            Text.ValueChanged += this.OnText_ValueChanged;

            if (_compareOperator != null)
            {
                _compareOperator.ValueChanged += this.OncompareOperator_ValueChanged;
            }

            if (_buyItemType != null)
            {
                _buyItemType.ValueChanged += this.OnbuyItemType_ValueChanged;
            }

            return true;
        }

        protected override void OnAdded()
        {
            base.OnAdded();
            // The Value binding must resolve to a non-null SharedFieldValue, because it is
            // dereferenced without a check here, in OnRemoved and in both formatters.
            _value.Value.ValueChanged += Value_ValueChanged;
            PrepareCroppedText();
        }

        void Value_ValueChanged(Welralin.CommonUi.DataObjects.FieldValue newValue)
        {
            PrepareCroppedText();
        }

        protected override void OnSizeChanged()
        {
            PrepareCroppedText();
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();

            _value.Value.ValueChanged -= Value_ValueChanged;
            if (Enabled != null)
            {
                Enabled.ValueChanged -= Enabled_ValueChanged;
            }
            Text.ValueChanged -= this.OnText_ValueChanged;
        }

        void Enabled_ValueChanged(bool newValue)
        {
            // Swaps between the colour captured in Init and the configured disabled colour.
            TextColor = newValue ? EnableTextColor : DisableTextColor;
        }

        protected override void Draw(ref UiViewDrawParameters parameters)
        {
            // Cut mode hides the text but keeps the background.
            if (_shouldCut)
            {
                base.DrawBackground(ref parameters);
                return;
            }
            else if (_cropIfNeed && _croppedText != null)
            {
                float opacity = parameters.Opacity;

                base.DrawBackground(ref parameters);

                // Nothing more is drawn when the label is fully transparent or the text colour has
                // zero alpha.
                if (opacity == 0f || TextColor.Value.A == 0)
                {
                    return;
                }

                float fontScale = _font.Scale;

                var bounds = ScreenBounds;
                // The text margin is applied only to non-empty text; an empty cropped string keeps
                // the full bounds.
                if (_croppedText.Length > 0)
                {
                    bounds = _textMargin.ComputeRect(bounds);
                }

                // Draws the composed string in place of Text, using the label's own font,
                // alignment, line height and rotation.
                parameters.DrawBatch.DrawText(_font.Font, _croppedText, bounds, TextAlign, TextColor.Value * opacity, _font.Spacing, _lineHeight / 100f, fontScale, _rotation);
            }
            else
            {
                base.Draw(ref parameters);
            }
        }

        void OnText_ValueChanged()
        {
            PrepareCroppedText();
        }

        void OnbuyItemType_ValueChanged(AlertsModule.DataObjects.BuySellItemType newValue)
        {
            PrepareCroppedText();
        }

        void OncompareOperator_ValueChanged(CompareOperator newValue)
        {
            PrepareCroppedText();
        }

        void PrepareCroppedText()
        {
            // Each call starts with no cropped text and no cut, so an earlier result never
            // outlives a change.
            _croppedText = null;
            _shouldCut = false;
            
            // Without an item type there is nothing to describe. The configured empty string, if
            // any, becomes both Text and the cropped text; otherwise the label text is left as it
            // is.
            if (_buyItemType == null || _buyItemType.Value == AlertsModule.DataObjects.BuySellItemType.None)
            {
                if (!string.IsNullOrEmpty(_emptyString))
                {
                    this.Text.StringValue = _emptyString;
                    _croppedText = _emptyString;
                }
                
                return;
            }

            if (_cropIfNeed || _cutIfNeed)
            {
                // crop text if there is not enough space to show it

                if (_rotation == TextRotation.None || _rotation == TextRotation.UpsideDown)
                {
                    // Width can only be measured for horizontal text with a fixed width. Other
                    // rotations, or an auto width, leave _croppedText null, so Draw uses the
                    // normal label path.
                    if (PositionParameters.Width.IsAuto)
                    {
                        return; // we cannot compute
                    }
                }
                else
                {
                    return;
                }
                    
                float scale = _font.Scale;
                Rectangle bounds = ScreenBounds;
                bounds = _textMargin.ComputeRect(bounds);

                float spacing = _font.Spacing;
                float height = _lineHeight / 100f;

                int width = bounds.Width;
                string typeString = _buyItemType.Value.GetLabel();
                // _compareOperator is dereferenced here, so the CompareOperator binding must be
                // set whenever an item type is shown.
                string compareOperatorString = _compareOperator.Value.Label();

                // First formats the value into Text for the full width. Volumes use "{0:n0}",
                // which in .NET formatting gives whole numbers with group separators; other values
                // use the field's own formats.
                switch (_buyItemType.Value)
                {
                    case AlertsModule.DataObjects.BuySellItemType.SellVolume:
                    case AlertsModule.DataObjects.BuySellItemType.BuyVolume:
                        FormatNumberVolume(width, scale);
                        break;
                    default:
                        FormatNumber(width, scale);
                        break;
                }
                
                Vector2 valueSize = _font.Font.MeasureString(Text.StringValue, spacing, height) * scale;
                Vector2 typeSize = _font.Font.MeasureString(typeString, spacing, height) * scale;
                // The operator is measured with two trailing spaces to allow for the separators
                // placed around it in the final string.
                Vector2 opSize = _font.Font.MeasureString(compareOperatorString + "  ", spacing, height) * scale;

                // When the text is too wide, cut mode hides everything. Otherwise the short type
                // label is tried first, and if the text is still too wide the value itself is
                // shortened.
                if (opSize.X + valueSize.X + typeSize.X > width)
                {
                    if (_cutIfNeed)
                    {
                        _shouldCut = true;
                        return;
                    }

                    typeString = _buyItemType.Value.GetShortLabel();
                    typeSize = _font.Font.MeasureString(typeString, spacing, height) * scale;

                    if (opSize.X + valueSize.X + typeSize.X > width)
                    {
                        switch (_buyItemType.Value)
                        {
                            case AlertsModule.DataObjects.BuySellItemType.LowestPriceOrder:
                            case AlertsModule.DataObjects.BuySellItemType.HighestPriceOrder:
                            case AlertsModule.DataObjects.BuySellItemType.Spread:
                            
                                string source = this.Text.StringValue;
                                string target = source;

                                // Drops one trailing character at a time and appends "...",
                                // stopping at the first version that fits; if none fits, it ends
                                // with the first character plus "...". For example, "12.345" tries
                                // "12.34...", then "12.3...", and so on.
                                for (int i = source.Length - 1; i > 0; --i)
                                {
                                    target = source.Substring(0, i) + "...";

                                    if (opSize.X + _font.Font.MeasureString(target, spacing, height).X * scale + typeSize.X < width)
                                        break;
                                }                            

                                Text.StringBuilder.Clear();
                                Text.StringBuilder.Append(target);
                                break;

                            case AlertsModule.DataObjects.BuySellItemType.SellVolume:
                            case AlertsModule.DataObjects.BuySellItemType.BuyVolume:
                                // Volumes and other values are reformatted into the width left
                                // after the type label and the operator.
                                FormatNumberVolume(width - (int)typeSize.X - (int)opSize.X, scale);
                                break;

                            default:
                                FormatNumber(width - (int)typeSize.X - (int)opSize.X, scale);
                                break;
                        }
                    }
                }

                // The final form is "type operator value", with the short type label when the full
                // one did not fit.
                _croppedText = typeString + " " + _compareOperator.Value.Label() + " " + Text.StringValue;
            }
        }


        /// <summary>
        /// Writes the value into Text's builder with the field's normal or alternative format pair,
        /// chosen by its Alternative flag. It passes the width, the font, the spacing as an integer
        /// count of thousandths and the scale; the lock on Text is shared with FormatNumberVolume.
        /// </summary>
        void FormatNumber(int width, float scale)
        {
            bool isAlternative = _value.Alternative.Value;

            lock (Text)
            {
                NumberFormatter.FormatNumber(
                    Text.StringBuilder,
                    isAlternative ? _value.AlternativeFormat : _value.Format,
                    isAlternative ? _value.AlternativeFormatShort : _value.FormatShort,
                    null,
                    width,
                    _font.Font,
                    (int)(_font.Spacing * 1000),
                    scale,
                    false,
                    _value.Value.Value.Value);
            }
        }

        /// <summary>
        /// Same as FormatNumber, but with the fixed "{0:n0}" format for both the normal and short
        /// forms, so volumes ignore the field's configured formats.
        /// </summary>
        void FormatNumberVolume(int width, float scale)
        {
            lock (Text)
            {
                NumberFormatter.FormatNumber(
                    Text.StringBuilder,
                    "{0:n0}",
                    "{0:n0}",
                    null,
                    width,
                    _font.Font,
                    (int)(_font.Spacing * 1000),
                    scale,
                    false,
                    _value.Value.Value.Value);
            }
        }
    }
}

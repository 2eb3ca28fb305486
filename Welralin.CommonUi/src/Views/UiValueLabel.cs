/*
 * Shows a number from a shared field value as label text and tints it toward an increase or
 * decrease colour when the value changes. Parse stores the attributes, Init resolves colours,
 * formats, mode and a separate font for the empty text, and OnAdded subscribes to the value and
 * alternative-format events, which OnRemoved must undo. Each event calls Format, which writes the
 * text and sets the change direction and a countdown. Update runs the countdown down and requests
 * redraws, and Draw blends the colour from that countdown, reformatting first if the width has
 * changed.
 */
using System;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi.Logic;
using Sitana.Framework;
using Sitana.Framework.Content;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;

namespace Welralin.CommonUi.Views
{
    /// <summary>
    /// Shows value and value changes.
    /// </summary>
    public class UiValueLabel : UiLabel
    {
        Mode _mode;
        /// <summary>
        /// Seconds the change colour stays. Init sets it from a millisecond attribute.
        /// </summary>
        double _changeVisibleTime = _changeSpeed;
        bool _addAditionalSpace = true;
        ColorWrapper _normalColor;
        ColorWrapper _increaseColor;
        ColorWrapper _decreaseColor;
        SharedFieldValue _value;
        FieldValue _lastValue;
        string _emptyString;
        UiFont _emptyFont;
        /// <summary>
        /// Countdown in units scaled by _changeSpeed. Draw clamps it to 1, so the colour is fully
        /// tinted until the countdown reaches 1 and then fades to normal.
        /// </summary>
        double _changeTime;
        /// <summary>
        /// Sign of the last change: -1, 0 or +1.
        /// </summary>
        int _change;
        /// <summary>
        /// Multiplies both the initial countdown and its decrease. With ChangeVisibleTime 1000 the
        /// countdown starts at 3.0 and drops by 3 per unit of Update time.
        /// </summary>
        const double _changeSpeed = 3.0;
        string _postfix;
        /// <summary>
        /// While true, the Font property returns _emptyFont.
        /// </summary>
        bool _isEmpty = true;
        SharedValue<bool> _isAlertOffer;

        enum Mode
        {
            Offer,
            Value,
            Change,
            Volume,
            VolumeAll,
            OfferVolume,
            AlertValue,
        }

        int _changeRedrawCounter;
        /// <summary>
        /// Bounds width at the last Format. FormatVolume passes the width to the number formatter,
        /// so a different width means the text has to be reformatted.
        /// </summary>
        int _calculatedWidth;

        /// <summary>
        /// Parse definition and construct <see cref="DefinitionFile"/>.
        /// </summary>
        public static void Parse(XNode node, DefinitionFile file)
        {
            // Runs the base label parse first so that label attributes are stored alongside these.
            UiLabel.Parse(node, file);

            DefinitionParser def = new DefinitionParser(node);

            file["Value"] = def.ParseDelegate("Value");
            file["NormalColor"] = def.ParseColor("NormalColor");
            file["IncreaseColor"] = def.ParseColor("IncreaseColor");
            file["DecreaseColor"] = def.ParseColor("DecreaseColor");

            file["EmptyFontSize"] = def.ParseInt("EmptyFontSize");
            file["BindColor"] = def.ParseBoolean("BindColor");
            file["Mode"] = def.ParseEnum<Mode>("Mode");
            file["ChangeVisibleTime"] = def.ParseInt("ChangeVisibleTime");
            // Text starts empty because Format writes it from the value.
            file["Text"] = string.Empty;

            file["Postfix"] = def.ParseString("Postfix");
            file["EmptyString"] = def.ParseString("EmptyString");
            file["AddAditionalSpace"] = def.ParseBoolean("AddAditionalSpace");

            file["IsAlertOffer"] = def.ParseBoolean("IsAlertOffer");
        }

        /// <summary>
        /// Font.
        /// </summary>
        protected override UiFont Font 
        {
            // Uses the empty-text font while the empty string is shown, so that text can have its
            // own size.
            get
            {
                if (_isEmpty)
                {
                    return _emptyFont;
                }
                return _font;
            }
        }
        
        protected override void Update(float time)
        {
            base.Update(time);

            if (_changeTime > 0)
            {
                _changeTime -= time * _changeSpeed;

                // Change mode sets the countdown to double.MaxValue, so it never reaches the fade
                // window. Other modes request a redraw on every update once the countdown is at 1
                // or below, so the fading colour is repainted.
                if (_mode != Mode.Change)
                {
                    if (_changeTime <= 1)
                    {
                        _changeRedrawCounter++;
                        if (_changeRedrawCounter >= 1)
                        {
                            AppMain.Redraw(this);
                            _changeRedrawCounter = 0;
                        }
                    }
                }
            }
        }

        protected override void Draw(ref UiViewDrawParameters parameters)
        {
            // A resize changes the width available to the formatter.
            if(_calculatedWidth != Bounds.Width)
            {
                Format();
            }

            // For example, a countdown of 0.4 with _change of +1 mixes the text colour 40% toward
            // the increase colour.
            double transition = Math.Min(1.0, _changeTime);

            if(_change>0)
            {
                TextColor.Value = GraphicsHelper.MixColors(_normalColor.Value, _increaseColor.Value, (float)(_change * transition));
            }
            else if(_change<0)
            {
                TextColor.Value = GraphicsHelper.MixColors(_normalColor.Value, _decreaseColor.Value, (float)((-_change) * transition));
            }
            else
            {
                TextColor.Value = _normalColor.Value;
            }

            base.Draw(ref parameters);
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition))
            {
                return false;
            }

            // Looks up values in the definition and its style for this type.
            DefinitionFileWithStyle def = new DefinitionFileWithStyle(definition, typeof(UiValueLabel));

            // The increase and decrease colours fall back to the normal colour, so without them no
            // tint is visible.
            _normalColor = DefinitionResolver.GetColorWrapper(Controller, Binding, def["NormalColor"]) ?? DefaultTextColor;
            _increaseColor = DefinitionResolver.GetColorWrapper(Controller, Binding, def["IncreaseColor"]) ?? _normalColor;
            _decreaseColor = DefinitionResolver.GetColorWrapper(Controller, Binding, def["DecreaseColor"]) ?? _normalColor;

            _postfix = DefinitionResolver.GetString(Controller, Binding, def["Postfix"]) ?? string.Empty;
            _emptyString = DefinitionResolver.GetString(Controller, Binding, def["EmptyString"]) ?? string.Empty;

            _value= DefinitionResolver.Get<SharedFieldValue>(Controller, Binding, def["Value"]);
            // Converts milliseconds to seconds; the default 1000 gives 1.0.
            _changeVisibleTime = DefinitionResolver.Get(Controller, Binding, def["ChangeVisibleTime"], 1000) / 1000.0;
            _mode = DefinitionResolver.Get(Controller, Binding, def["Mode"], Mode.Value);

            string font = def["Font"] as string;
            int fontSize = DefinitionResolver.Get(Controller, Binding, def["FontSize"], 0);
            int spacing = DefinitionResolver.Get(Controller, Binding, def["FontSpacing"], 0);

            // The empty font uses the normal font size unless EmptyFontSize is given.
            int emptyFontSize = DefinitionResolver.Get(Controller, Binding, def["EmptyFontSize"], fontSize);
            int emptySpping = DefinitionResolver.Get(Controller, Binding, def["FontSpacing"], spacing);

            _addAditionalSpace = DefinitionResolver.Get(Controller, Binding, def["AddAditionalSpace"], true);

            _isAlertOffer = DefinitionResolver.GetShared(Controller, Binding, def["IsAlertOffer"], false);

            _emptyFont = new UiFont(font, emptyFontSize, emptySpping);

            // Unless TextColor is bound to a field or method, the label gets its own wrapper,
            // because Draw writes TextColor.Value on every draw.
            if (!(def["TextColor"] is FieldName || def["TextColor"] is MethodName))
            {
                TextColor = new ColorWrapper();
            }

            return true;
        }

        protected override void OnAdded()
        {
            base.OnAdded();

            // These subscriptions must be matched by the removals in OnRemoved.
            _value.Value.ValueChanged += ValueChanged;
            _value.Alternative.ValueChanged += AlternativeValueChanged;
            // First format without change detection, so no tint is applied on attach.
            Format();
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();

            _value.Value.ValueChanged -= ValueChanged;
            _value.Alternative.ValueChanged -= AlternativeValueChanged;
        }

        void ValueChanged(FieldValue value)
        {
            // Format runs before _lastValue is updated, so the comparison uses the previous value
            // against the current one.
            Format(true);
            _lastValue = value;
        }

        void AlternativeValueChanged(bool newValue)
        {
            Format(true);
        }

        void Format(bool updateChange = false)
        {
            // Records the width so that Draw can detect a resize.
            _calculatedWidth = Bounds.Width;

            FieldValue value = _value.Value.Value;

            _isEmpty = false;

            // Reads as (updateChange && IsChanged) || Change mode. Change mode therefore
            // recomputes its sign on every format. Volume and VolumeAll fall through the switch
            // with no tint.
            if (updateChange && value.IsChanged || _mode == Mode.Change)
            {
                _change = 0;
                _changeTime = 0;

                switch (_mode)
                {
                    case Mode.Offer:
                    {
                        // Negative offers are special codes and get no tint.
                        if (value.HasValue && value.Value < 0)
                        {
                            _change = 0;
                            _changeTime = 0;
                        }
                        else if (_lastValue.HasValue && value.HasValue)
                        {
                            // For example, a last value of 10.5 and a current value of 10.2 give
                            // -1, which selects the decrease colour for the countdown.
                            _change = Math.Sign(value.Value - _lastValue.Value);
                            _changeTime = _changeVisibleTime * _changeSpeed;
                        }
                        break;
                    }

                    case Mode.Value:
                    case Mode.OfferVolume:
                    {
                        if (_lastValue.HasValue && value.HasValue)
                        {
                            _change = Math.Sign(value.Value - _lastValue.Value);
                            _changeTime = _changeVisibleTime * _changeSpeed;
                        }
                        break;
                    }

                    case Mode.Change:
                    {
                        // Colours by the sign of the value itself, with a countdown that never
                        // expires.
                        _change = Math.Sign(value.Value);
                        _changeTime = double.MaxValue;
                        break;
                    }

                    case Mode.AlertValue:
                    {
                        _change = 0;
                        _changeTime = 0;
                        break;
                    }
                }
            }

            if (value.HasValue)
            {
                // The shared Alternative flag chooses between the two format strings.
                string format = _value.Alternative.Value ? _value.AlternativeFormat : _value.Format;
                if (_mode == Mode.Volume || _mode == Mode.VolumeAll || _mode == Mode.OfferVolume
                    || _mode == Mode.AlertValue)
                {
                    // In alert mode with the alert-offer flag set, values accepted by
                    // IsAlertPkcValue show dictionary text instead of a number.
                    if (_mode == Mode.AlertValue 
                        && _isAlertOffer.Value
                        && NomConstants.IsAlertPkcValue(value.Value))
                    {
                        Text.Format(AppDictionary.Instance[":PKC"]);
                    }
                    else
                    {
                        FormatVolume();
                    }
                }
                else
                {
                    if(_mode == Mode.Offer && value.Value < 0)
                    {
                        // Offer mode maps the codes -100 and -20 to dictionary texts. Any other
                        // negative value shows the empty string, or no text if none is set.
                        switch ((int)value.Value)
                        {
                            case -100:
                                Text.Format(AppDictionary.Instance[":PKC"]);
                                break;

                            case -20:
                                Text.Format(AppDictionary.Instance[":PCR"]);
                                break;

                            default:
                                if (!string.IsNullOrEmpty(_emptyString))
                                {
                                    _isEmpty = true;
                                    Text.StringValue = _emptyString;
                                }
                                else
                                {
                                    Text.Clear();
                                }
                                break;
                        }
                    }
                    else
                    {
                        // Formats the value with the number culture, the chosen format and the
                        // postfix as arguments.
                        Text.Format(NomConstants.NumberCultureInfo, format, value.Value, _postfix);
                    }
                }
            }
            else
            {
                if (!string.IsNullOrEmpty(_emptyString))
                {
                    if (!_isEmpty)
                    {
                        _isEmpty = true;
                        Text.StringValue = _emptyString;
                    }
                }
                else
                {
                    Text.Clear();
                }
            }
        }

        void FormatVolume()
        {
            // Alert values keep their fraction, while other volumes are truncated, so 1234.9
            // becomes 1234.
            double val = _mode == Mode.AlertValue ? _value.Value.Value.Value : Math.Truncate(_value.Value.Value.Value);
            bool alt = this._value.Alternative.Value;
            // Values are captured before the lambda that Text.Format receives.
            float scale = _font.Scale;
            Text.Format(sb =>
            {
                // Passes the full and short formats, the postfix, the available width (0 in
                // VolumeAll mode at one million or more), the font, the spacing multiplied by 1000
                // as an int, the scale and the extra-space flag.
                NumberFormatter.FormatNumber(sb, alt ? _value.AlternativeFormat : _value.Format,
                alt ? _value.AlternativeFormatShort : _value.FormatShort,
                _postfix, _mode == Mode.VolumeAll && val >=1000000 ? 0 : Bounds.Width, _font.Font,
                (int)(_font.Spacing * 1000), scale, _addAditionalSpace, val);
            });
        }        
    }
}

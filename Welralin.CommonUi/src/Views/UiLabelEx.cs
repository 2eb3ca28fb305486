/*
 * Extends the base label with optional cropping, cutting, a postfix icon, a maximum auto width and
 * an enabled/disabled text colour. Parse copies the extra XML attributes into the definition file,
 * and Init resolves them against the controller and binding. ComputeSize adds the icon width,
 * clamps auto width to the maximum and then calls PrepareCroppedText. PrepareCroppedText sets
 * _croppedText, _shouldCut and _iconOffset, which Draw reads to pick between background only,
 * cropped text or the base rendering, and to place the icon. Text changes also rerun
 * PrepareCroppedText.
 */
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

namespace Welralin.CommonUi.Views
{
	public class UiLabelEx : UiLabel
	{
		/// <summary>
		/// Shared flag, defaulting to true. Its changes swap TextColor between EnableTextColor and
		/// DisableTextColor.
		/// </summary>
		public SharedValue<bool> Enabled;
		private bool _cropIfNeed;
		private bool _cutIfNeed;
		private string _croppedText;
		/// <summary>
		/// Set by PrepareCroppedText when CutIfNeed is on and the text is too wide. Draw then
		/// paints only the background, with no text and no icon.
		/// </summary>
		private bool _shouldCut = false;
		private Texture2D _postfixIcon;
		private double _postfixIconScale;
		private SharedValue<bool> _postfixIconVisibility;
		private ColorWrapper _postfixIconColor;
		private int _iconOffset;
		/// <summary>
		/// Filled by ComputeSize only when the auto width exceeds the maximum. Draw and
		/// PrepareCroppedText then use it instead of the real bounds width.
		/// </summary>
		private int? _maxTextWidthValue;
		private Length _maxTextWidth;

		public ColorWrapper DisableTextColor
		{
			get; protected set;
		}
		public ColorWrapper EnableTextColor
		{
			get; protected set;
		}

		/// <summary>
		/// Stores the raw attribute values under keys that Init reads back. The base attributes are
		/// parsed first so both sets end up in the same file.
		/// </summary>
		public static new void Parse(XNode node, DefinitionFile file)
		{
			UiLabel.Parse(node, file);

			DefinitionParser parser = new DefinitionParser(node);

			file["CropIfNeed"] = parser.ParseBoolean("CropIfNeed");
			file["CutIfNeed"] = parser.ParseBoolean("CutIfNeed");
			file["DisabledTextColor"] = parser.ParseColor("DisabledTextColor");
			file[nameof(Enabled)] = parser.ParseBoolean(nameof(Enabled));

			file["PostfixIcon"] = parser.ParseResource<Texture2D>("PostfixIcon");
			file["PostfixIconScale"] = parser.ParseDouble("PostfixIconScale");
			file["PostfixIconVisibility"] = parser.ParseBoolean("PostfixIconVisibility");
			file["PostfixIconColor"] = parser.ParseColor("PostfixIconColor");
			file["MaxTextWidth"] = parser.ParseLength("MaxTextWidth");
		}

		protected override bool Init(object controller, object binding, DefinitionFile definition)
		{
			if (!base.Init(controller, binding, definition))
			{
				return false;
			}

			// Styles are looked up under the base label type, not this subclass.
			DefinitionFileWithStyle file = new DefinitionFileWithStyle(definition, typeof(UiLabel));

			_cropIfNeed = DefinitionResolver.Get<bool>(Controller, Binding, file["CropIfNeed"]);
			_cutIfNeed = DefinitionResolver.Get<bool>(Controller, Binding, file["CutIfNeed"]);
			DisableTextColor = DefinitionResolver.GetColorWrapper(Controller, Binding, file["DisabledTextColor"]);
			_postfixIcon = DefinitionResolver.Get<Texture2D>(Controller, Binding, file["PostfixIcon"]);
			// The scale falls back to 1.0 when the attribute is absent.
			_postfixIconScale = DefinitionResolver.Get<double>(Controller, Binding, file["PostfixIconScale"], 1.0f);
			_postfixIconVisibility = DefinitionResolver.GetShared<bool>(Controller, Binding, file["PostfixIconVisibility"]);
			_postfixIconColor = DefinitionResolver.GetColorWrapper(Controller, Binding, file["PostfixIconColor"]);
			_maxTextWidth = DefinitionResolver.Get<Length>(Controller, Binding, file["MaxTextWidth"], new Length(0, 0, int.MaxValue));

			// With no icon colour the icon is dropped, so every later icon check acts as if none
			// was configured.
			if (_postfixIconColor == null)
			{
				_postfixIcon = null;
			}
			if (_postfixIcon != null)
			{
				_postfixIconVisibility.ValueChanged += _postfixIconVisibility_ValueChanged;
			}

			Enabled = DefinitionResolver.GetShared<bool>(Controller, Binding, file[nameof(Enabled)], true);
			if (Enabled != null)
			{
				// Captures the colour the base Init resolved, before a disabled start replaces it,
				// so re-enabling can restore it.
				EnableTextColor = TextColor;
				Enabled.ValueChanged += Enabled_ValueChanged;
				if (!Enabled.Value)
				{
					TextColor = DisableTextColor;
				}
			}
			// Any text change recomputes cropping and the icon offset.
			Text.ValueChanged += OnText_ValueChanged;
			return true;
		}

		/// <summary>
		/// Showing or hiding the icon changes the auto width, so the cached size is invalidated and
		/// the parent relays this view out.
		/// </summary>
		private void _postfixIconVisibility_ValueChanged(bool newValue)
		{
			SetForceRecalcFlag();
			Parent.RecalcLayout(this);
		}

		protected override void OnRemoved()
		{
			_postfixIconVisibility.ValueChanged -= _postfixIconVisibility_ValueChanged;
			if (Enabled != null)
			{
				Enabled.ValueChanged -= Enabled_ValueChanged;
			}
			Text.ValueChanged -= OnText_ValueChanged;
			base.OnRemoved();
		}

		private void Enabled_ValueChanged(bool newValue)
		{
			TextColor = newValue ? EnableTextColor : DisableTextColor;
		}

		/// <summary>
		/// Icon width is added only for auto-width labels, because a fixed width already reserves
		/// its space. The clamp then applies to text plus icon together.
		/// </summary>
		public override Point ComputeSize(int width, int height)
		{
			var size = base.ComputeSize(width, height);

			if (_postfixIcon != null && _postfixIconVisibility.Value && PositionParameters.Width.IsAuto)
			{
				size.X += (int)(_postfixIcon.Width * _postfixIconScale * UiUnit.Unit);
			}

			if (PositionParameters.Width.IsAuto)
			{
				// The configured maximum is rounded up and made non-negative. For example, 120.3
				// becomes 121, so a measured width of 150 is cut down to 121 and remembered.
				var maxValue = (int)System.Math.Abs(System.Math.Ceiling(_maxTextWidth.ComputeDouble()));
				if (maxValue < size.X)
				{
					_maxTextWidthValue = maxValue;
					size.X = maxValue;
				}
			}
			// Cropping depends on the final width just computed, so it is redone on every measure.
			PrepareCroppedText();

			return size;
		}

		protected override void Draw(ref UiViewDrawParameters parameters)
		{
			if (_shouldCut)
			{
				DrawBackground(ref parameters);
				return;
			}

			// A null _croppedText means the text fitted or cropping does not apply, and the base
			// label draws it.
			if (_cropIfNeed && _croppedText != null)
			{
				var opacity = parameters.Opacity;
				DrawBackground(ref parameters);
				if (opacity == 0 || TextColor.Value.A == 0)
				{
					return;
				}

				float scale = _font.Scale;

				var bounds = ScreenBounds;
				if (_maxTextWidthValue.HasValue)
				{
					bounds.Width = _maxTextWidthValue.Value;
				}
				// The margin is applied only to non-empty cropped text, matching the
				// margin-reduced bounds used when the text was measured.
				if (_croppedText.Length > 0)
				{
					bounds = _textMargin.ComputeRect(bounds);
				}

				parameters.DrawBatch.DrawText(_font.Font, _croppedText, bounds,
				   TextAlign, TextColor.Value * opacity, _font.Spacing, (float)_lineHeight / 100f, scale, _rotation);
			}
			else
			{
				base.Draw(ref parameters);
			}

			if (_postfixIcon != null && _postfixIconVisibility.Value)
			{
				var opacity = parameters.Opacity;
				// The icon sits _iconOffset pixels right of the left edge. Its origin at half the
				// texture height centres it vertically on the label.
				parameters.DrawBatch.DrawImage(_postfixIcon, new Vector2(ScreenBounds.X + _iconOffset, ScreenBounds.Center.Y),
					null, _postfixIconColor.Value * opacity, 0.0f, new Vector2(0, _postfixIcon.Height / 2), ((float)(_postfixIconScale * UiUnit.Unit)));
			}
		}

		private void OnText_ValueChanged()
		{
			PrepareCroppedText();
		}
		/// <summary>
		/// Resets both results first, so a label that now fits, or has no crop or cut mode, draws
		/// normally.
		/// </summary>
		private void PrepareCroppedText()
		{
			_croppedText = null;
			_shouldCut = false;
			if (Text.Length > 0 && (_cropIfNeed || _cutIfNeed))
			{
				// Measuring is done only for horizontal text and only when the width is known,
				// either fixed or clamped by ComputeSize.
				if ((_rotation == TextRotation.Degrees_0 || _rotation == TextRotation.Degrees_180) &&
					(!PositionParameters.Width.IsAuto || _maxTextWidthValue.HasValue))
				{
					float scale = _font.Scale;

					var bounds = ScreenBounds;
					if (_maxTextWidthValue.HasValue)
					{
						bounds.Width = _maxTextWidthValue.Value;
					}
					bounds = _textMargin.ComputeRect(bounds);

					// The visible icon's scaled width is taken from the space available to the
					// text.
					if (_postfixIcon != null && _postfixIconVisibility.Value)
					{
						bounds.Width -= (int)(_postfixIcon.Width * _postfixIconScale * UiUnit.Unit);
					}

					float spacing = _font.Spacing;
					float lineHeight = (float)_lineHeight / 100f;
					string value = Text.StringValue;
					// The bounds already exclude the margin, so measured sizes leave it out; it is
					// added back only for the icon position.
					Vector2 offset = new Vector2(_textMargin.Width, _textMargin.Height);

					string postfix = "...";
					Vector2 postfixSize = _font.Font.MeasureString(postfix, spacing, lineHeight) * scale;
					var rawTextSize = _font.Font.MeasureString(value, spacing, lineHeight) * scale;
					// Text that already fits keeps _croppedText null. Its full measured width
					// still feeds the icon offset.
					if (rawTextSize.X > bounds.Width)
					{
						if (_cutIfNeed)
						{
							_shouldCut = true;
							return;
						}

						// The first guess assumes characters of even width. For example, 40
						// characters measuring 200 against a width of 100 give a ratio of 0.5 and
						// keep 20 characters.
						float ratio = bounds.Width / rawTextSize.X;
						int count = (int)(value.Length * ratio);
						if (count < 0)
						{
							count = 0;
						}

						value = value.Substring(0, count);
						rawTextSize = _font.Font.MeasureString(value, spacing, lineHeight) * scale + postfixSize;
						// Drops one character at a time until the prefix plus the ellipsis fits.
						// The loop stops once the count reaches zero.
						while (rawTextSize.X > bounds.Width)
						{
							count--;
							if (count <= 0)
							{
								break;
							}

							value = value.Substring(0, count);
							rawTextSize = _font.Font.MeasureString(value, spacing, lineHeight) * scale + postfixSize;
						}

						value += postfix;
						_croppedText = value;
					}
					// The offset is measured from the left edge: text width (cropped text
					// including the ellipsis) plus the margin width plus the right margin.
					_iconOffset = (int)(rawTextSize.X + offset.X + _textMargin.Right);
				}
			}
			else if (Text.Length > 0 && _postfixIcon != null)
			{
				// Without crop or cut modes, the icon still follows the full text width plus
				// margins.
				_iconOffset = (int)(_font.Font.MeasureString(Text.StringValue, _font.Spacing, (float)_lineHeight / 100f).X * _font.Scale + _textMargin.Width + _textMargin.Right);
			}
		}
	}
}

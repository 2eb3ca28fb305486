/*
 * Draws a button's main text followed by a suffix in a separate font, laid out together as one
 * horizontally aligned run. Parse stores the base text attributes and then the suffix attributes
 * in the definition file. Init resolves those entries against the controller and binding into a
 * font, a shared string and a spacing length. Draw measures both strings, positions them side by
 * side, and draws each with the shared color and vertical alignment.
 */
using Microsoft.Xna.Framework;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Events;
using Sitana.Framework.Ui.Views.ButtonDrawables;

using Sitana.Framework.Xml;

namespace Welralin.CommonUi.Views.Drawables
{
	public class TextAndSuffix : Sitana.Framework.Ui.Views.ButtonDrawables.Text
	{
		protected UiFont _suffixFont;
		protected SharedString _suffix;
		private Length _spaceBetween;

		public static new void Parse(XNode node, DefinitionFile file)
		{
			// The base text keys are stored first so that the base Init can resolve them.
			Sitana.Framework.Ui.Views.ButtonDrawables.Text.Parse(node, file);

			DefinitionParser parser = new DefinitionParser(node);

			file["Suffix"] = parser.ParseString("Suffix");
			file["SuffixFont"] = parser.Value("SuffixFont");
			file["SuffixFontSize"] = parser.ParseInt("SuffixFontSize");
			file["SuffixFontSpacing"] = parser.ParseInt("SuffixFontSpacing");
			file["SpaceBetween"] = parser.ParseLength("SpaceBetween");
		}

		protected override void Init(UiController controller, object binding, DefinitionFile definition)
		{
			base.Init(controller, binding, definition);

			DefinitionFileWithStyle file = new DefinitionFileWithStyle(definition, typeof(TextAndSuffix));

			string fontFace = DefinitionResolver.GetString(controller, binding, file["SuffixFont"]);
			int fontSize = DefinitionResolver.Get<int>(controller, binding, file["SuffixFontSize"], 0);
			int fontSpacing = DefinitionResolver.Get<int>(controller, binding, file["SuffixFontSpacing"], 0);

			// A missing SpaceBetween gives no gap.
			_spaceBetween = DefinitionResolver.Get<Length>(controller, binding, file["SpaceBetween"], Length.Zero);

			_suffixFont = new UiFont(fontFace, fontSize, fontSpacing);
			_suffix = DefinitionResolver.GetSharedString(controller, binding, file["Suffix"]);
		}

		public override void Draw(AdvancedDrawBatch drawBatch, DrawButtonInfo info)
		{
			// Refreshes the state before ColorFromState is read for the color.
			base.Update(info.EllapsedTime, info.ButtonState);

			// The drawable's own text takes precedence over the button's text.
			SharedString		text = (_text != null) ? _text : info.Text;
			Color				color = ColorFromState * info.Opacity * Opacity;
			Rectangle			rect = _margin.ComputeRect(info.Target);

			int size = 0;
			int sufSize = 0;
			int spaceBetween = _spaceBetween.Compute(rect.Width);

			// The width is measured at scale 1 and then multiplied by the font scale.
			lock(text)
				size = (int)(_font.Font.MeasureString(text.StringBuilder, _font.Spacing, 1).X * _font.Scale);

			// With an empty suffix the gap is dropped too, so the main text alone is aligned.
			if (_suffix.Length > 0)
			{
				lock(_suffix)
					sufSize = (int)(_suffixFont.Font.MeasureString(_suffix.StringBuilder, _suffixFont.Spacing, 1).X * _suffixFont.Scale);
			}
			else spaceBetween = 0;

			// For example, a text of 80, a suffix of 20 and a gap of 10 give r = 110; centered on
			// X = 200, this gives x = 145.
			int r = size + sufSize + spaceBetween;
			int x = rect.X;

			TextAlign align = _textAlign & TextAlign.HorizontalMask;

			if (align == TextAlign.Right)
				x = rect.Right - r;
			else if (align == TextAlign.HorizontalCenter)
				x = rect.Center.X - r / 2;

			// Horizontal placement is already computed, so only vertical alignment is passed on.
			rect.Width = int.MaxValue;
			rect.X = x;

			drawBatch.DrawText(_font.Font, text, rect, _textAlign & TextAlign.VerticalMask, color, _font.Spacing, _lineHeight / 100f, _font.Scale);

			// The suffix starts after the text plus the gap.
			rect.X += size + spaceBetween;

			drawBatch.DrawText(_suffixFont.Font, _suffix, rect, _textAlign & TextAlign.VerticalMask, color, _suffixFont.Spacing, _lineHeight / 100f, _suffixFont.Scale);
		}
	}
}

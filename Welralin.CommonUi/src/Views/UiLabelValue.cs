/*
 * Draws a label on the left and a value on the right inside the same bounds, joined by a
 * horizontal line at the vertical centre. Parse reads dotted attributes such as label.Font and
 * value.Text into flat keys, and Init builds one font for each side from them. Init fails if
 * either text is missing. Draw uses the end positions returned by the two text draws to stretch
 * the line between the texts, inset by LineMargin on both sides.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;

namespace Welralin.CommonUi.Views
{
	public class UiLabelValue : UiView
	{
		private SharedString _label;
		private SharedString _value;
		private ColorWrapper _textColor;
		private ColorWrapper _lineColor;
		private UiFont _labelFont;
		private UiFont _valueFont;
		private Length _lineMargin;
		/// <summary>
		/// Line spacing as a percentage, default 100; Draw divides it by 100 to get the factor
		/// passed to DrawText.
		/// </summary>
		public int LineHeight { get; set; }

		public static new void Parse(XNode node, DefinitionFile file)
		{
			UiView.Parse(node, file);

			DefinitionParser parser = new DefinitionParser(node);

			// Dotted attribute names address the label and value parts and are stored under flat
			// keys.
			file["LabelText"] = parser.ParseString("label.Text");
			file["ValueText"] = parser.ParseString("value.Text");

			file["LabelFont"] = parser.ValueOrNull("label.Font");
			file["LabelFontSize"] = parser.ParseInt("label.FontSize");
			file["LabelFontSpacing"] = parser.ParseInt("label.FontSpacing");

			file["ValueFont"] = parser.ValueOrNull("value.Font");
			file["ValueFontSize"] = parser.ParseInt("value.FontSize");
			file["ValueFontSpacing"] = parser.ParseInt("value.FontSpacing");

			file["TextColor"] = parser.ParseColor("TextColor");
			file["LineColor"] = parser.ParseColor("LineColor");

			file["LineMargin"] = parser.ParseLength("LineMargin");

			file[nameof(LineHeight)] = parser.ParseInt(nameof(LineHeight));
		}

		protected override bool Init(object controller, object binding, DefinitionFile definition)
		{
			if (!base.Init(controller, binding, definition))
			{
				return false;
			}

			DefinitionFileWithStyle file = new DefinitionFileWithStyle(definition, typeof(UiLabelValue));
			string fontFile = file["LabelFont"] as string;
			// Missing size and spacing default to 0 and are handed to UiFont as they are.
			int fontSize = DefinitionResolver.Get<int>(Controller, Binding, file["LabelFontSize"], 0);
			int fontSpacing = DefinitionResolver.Get<int>(Controller, Binding, file["LabelFontSpacing"], 0);
			LineHeight = DefinitionResolver.Get<int>(Controller, Binding, file[nameof(LineHeight)], 100);
			_labelFont = new UiFont(fontFile, fontSize, fontSpacing);

			fontFile = file["ValueFont"] as string;
			fontSize = DefinitionResolver.Get<int>(Controller, Binding, file["ValueFontSize"], 0);
			fontSpacing = DefinitionResolver.Get<int>(Controller, Binding, file["ValueFontSpacing"], 0);
			_valueFont = new UiFont(fontFile, fontSize, fontSpacing);

			_lineMargin = DefinitionResolver.Get<Length>(Controller, Binding, file["LineMargin"], Length.Zero);

			_label = DefinitionResolver.GetSharedString(Controller, Binding, file["LabelText"]);
			_value = DefinitionResolver.GetSharedString(Controller, Binding, file["ValueText"]);

			// Both texts are required; without either one Init reports failure.
			if (_value == null || _label == null)
			{
				return false;
			}

			// Both the text colour and the line colour fall back to the standard label text
			// colour.
			_textColor = DefinitionResolver.GetColorWrapper(Controller, Binding, file["TextColor"]) ?? UiLabel.DefaultTextColor;
			_lineColor = DefinitionResolver.GetColorWrapper(Controller, Binding, file["LineColor"]) ?? UiLabel.DefaultTextColor;
			return true;
		}

		protected override void Draw(ref UiViewDrawParameters parameters)
		{
			var opacity = parameters.Opacity;
			// A transparent view or text colour skips everything, including the base background
			// drawing.
			if (opacity == 0 || _textColor.Value.A == 0)
			{
				return;
			}

			base.Draw(ref parameters);
			// Both texts share ScreenBounds; alignment alone separates them to the left and right.
			var endLabel = parameters.DrawBatch.DrawText(_labelFont.Font, _label, ScreenBounds, TextAlign.Left | TextAlign.Middle,
				_textColor.Value * opacity, _labelFont.Spacing, (float)LineHeight / 100f, _labelFont.Scale);
			var endValue = parameters.DrawBatch.DrawText(_valueFont.Font, _value, ScreenBounds, TextAlign.Right | TextAlign.Middle,
				_textColor.Value * opacity, _valueFont.Spacing, (float)LineHeight / 100f, _valueFont.Scale);

			var rect = ScreenBounds;
			// The label's returned X is added to the left edge, and the value's returned X is
			// subtracted from the right edge. The margin then shortens the line at each end, so it
			// spans only the gap between the texts.
			var x1 = (int)(rect.Left + endLabel.X + _lineMargin.Compute());
			var x2 = (int)(rect.Right - endValue.X - _lineMargin.Compute());
			parameters.DrawBatch.DrawLine(new Point(x1, rect.Center.Y), new Point(x2, rect.Center.Y),
				_lineColor.Value * opacity);
		}
	}
}

/*
 * View that shows a flag image followed by a name, both looked up from a code bound to Value. The
 * static Init reads a comma-separated map laid out in the same grid as a sprite sheet and fills
 * static tables from code to id, name and cell. Each value change picks the entry, Update
 * truncates the name with dots to fit beside the image, and Draw places image and text with the
 * chosen vertical alignment.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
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

namespace Welralin.FenveTec.Views
{
	public class UiFlag : UiView
	{
		static Dictionary<int, PartialTexture2D> _idToTexture = new Dictionary<int, PartialTexture2D>();

		static Dictionary<int, string> _idToName = new Dictionary<int, string>();

		static Dictionary<string, int> _shortToId = new Dictionary<string, int>();

		/// <summary>
		/// Copies this view's XML attributes into the definition file, read later by the instance
		/// Init.
		/// </summary>
		public static void Parse(XNode node, DefinitionFile file)
		{
			UiView.Parse(node, file);

			DefinitionParser parser = new DefinitionParser(node);

			file["Value"] = parser.ParseString("Value");
			file["ImageScale"] = parser.ParseDouble("ImageScale");
			file["Font"] = parser.ValueOrNull("Font");
			file["FontSize"] = parser.ParseInt("FontSize");
			file["FontSpacing"] = parser.ParseInt("FontSpacing");
			file["TextColor"] = parser.ParseColor("TextColor");
			file["Spacing"] = parser.ParseLength("Spacing");
			file["VerticalContentAlignment"] = parser.ParseEnum<VerticalContentAlignment>("VerticalContentAlignment");
		}

		/// <summary>
		/// Each non-blank line is a sprite row and each comma-separated entry a column; the entry's
		/// last word is the long code, the one before it the short code, the rest the name. Ids
		/// start at 1 in reading order. A repeated code or a second call makes Add throw, and an
		/// entry of fewer than two words throws on indexing.
		/// </summary>
		public static void Init(Texture2D image, Stream map, int width, int height)
		{
			StreamReader reader = new StreamReader(map);

			int id = 1;
			int row = 0;

			while (reader.Peek() >= 0)
			{
				string line = reader.ReadLine();

				if (string.IsNullOrWhiteSpace(line))
					continue;

				string[] entries = line.Split(',');

				for (int column = 0; column < entries.Length; column++)
				{
					string[] parts = entries[column].Split(' ');

					string longCode = parts[parts.Length - 1];
					string shortCode = parts[parts.Length - 2];
					string name = parts.Merge(" ", 0, parts.Length - 2);

					_idToName.Add(id, name);
					_shortToId.Add(shortCode, id);
					_shortToId.Add(longCode, id);

					// E.g. with 32x24 cells, column 2 of row 1 takes the rectangle at (64, 24).
					Rectangle source = new Rectangle(column * width, row * height, width, height);
					PartialTexture2D texture = new PartialTexture2D(image, source);

					_idToTexture.Add(id, texture);
					id++;
				}

				row++;
			}
		}

		UiFont _font;
		SharedString _value;
		PartialTexture2D _image;
		string _name;
		ColorWrapper _textColor;
		Length _spacing;
		VerticalContentAlignment _verticalContentAlignment;

		StringBuilder _displayName = new StringBuilder();
		bool _recalculateName = true;
		double _imageScale = 1;

		float ImageScale
		{
			// Configured scale times UiUnit.Unit, used both for drawing and for the reserved
			// width.
			get { return (float)(_imageScale * UiUnit.Unit); }
		}

		public override Rectangle Bounds
		{
			get { return base.Bounds; }
			// A size change alters the room for the name, so Update truncates again.
			set
			{
				_recalculateName = true;
				base.Bounds = value;
			}
		}

		protected override bool Init(object controller, object binding, DefinitionFile definition)
		{
			if (!base.Init(controller, binding, definition))
				return false;

			DefinitionFileWithStyle definitionWithStyle = new DefinitionFileWithStyle(definition, typeof(UiLabel));

			string fontName = definitionWithStyle["Font"] as string;
			int fontSize = DefinitionResolver.Get<int>(Controller, Binding, definitionWithStyle["FontSize"], 0);
			int fontSpacing = DefinitionResolver.Get<int>(Controller, Binding, definitionWithStyle["FontSpacing"], 0);

			_font = new UiFont(fontName, fontSize, fontSpacing);

			_value = DefinitionResolver.GetSharedString(Controller, Binding, definitionWithStyle["Value"]);
			_imageScale = DefinitionResolver.Get<double>(Controller, Binding, definitionWithStyle["ImageScale"], 1);
			_spacing = DefinitionResolver.Get<Length>(Controller, Binding, definitionWithStyle["Spacing"], Length.Zero);

			_verticalContentAlignment = DefinitionResolver.Get<VerticalContentAlignment>(Controller, Binding, definitionWithStyle["VerticalContentAlignment"], VerticalContentAlignment.Auto);

			// Auto takes the vertical alignment from the view's position parameters.
			if (_verticalContentAlignment == VerticalContentAlignment.Auto)
				_verticalContentAlignment = UiHelper.ContentAlignFromAlignment(PositionParameters.VerticalAlignment);

			// Unsubscribed in OnRemoved; the immediate call sets name and image for the current
			// value.
			_value.ValueChanged += OnValueChanged;
			OnValueChanged();

			_textColor = DefinitionResolver.GetColorWrapper(Controller, Binding, definitionWithStyle["TextColor"]) ?? UiLabel.DefaultTextColor;

			return true;
		}

		protected override void OnRemoved()
		{
			base.OnRemoved();
			_value.ValueChanged -= OnValueChanged;
		}

		protected override void Update(float time)
		{
			base.Update(time);

			// Rebuilds only after a value or bounds change. The scaled image width, rounded up,
			// and the spacing come off the width; if the name still doesn't fit, characters drop
			// from the end until text plus "..." fits, e.g. 100 available and dots 12 stops at 88
			// or less. If nothing fits, no dots are added.
			if (_recalculateName)
			{
				_recalculateName = false;

				_displayName.Clear();
				_displayName.Append(_name);

				int availableWidth = Bounds.Width;

				if (_image != null)
					availableWidth -= (int)Math.Ceiling((double)(_image.Width * ImageScale)) + _spacing.Compute(Bounds.Width);

				if (_font.MeasureString(_displayName).X > availableWidth)
				{
					int dotsWidth = (int)_font.MeasureString("...").X;

					while (_font.MeasureString(_displayName).X + dotsWidth > availableWidth && _displayName.Length > 0)
						_displayName.Remove(_displayName.Length - 1, 1);

					if (_displayName.Length > 0)
						_displayName.Append("...");
				}
			}
		}

		protected override void Draw(ref UiViewDrawParameters parameters)
		{
			base.Draw(ref parameters);

			Rectangle bounds = ScreenBounds;

			// Text height for alignment is measured from "...", e.g. bounds 40 and text 20 move
			// Center down 10 and Bottom down 20.
			int textHeight = (int)_font.MeasureString("...").Y;

			if (_verticalContentAlignment == VerticalContentAlignment.Center)
				bounds.Y += (bounds.Height - textHeight) / 2;
			else if (_verticalContentAlignment == VerticalContentAlignment.Bottom)
				bounds.Y += bounds.Height - textHeight;

			if (_image != null)
			{
				Vector2 imageSize = new Vector2(_image.Width, _image.Height) * ImageScale;

				// The image's vertical middle sits half the scaled font baseline below the text
				// top.
				float offset = _font.Font.BaseLine / 2f * _font.Scale;

				Vector2 position = new Vector2(bounds.X, bounds.Y + offset);
				Vector2 origin = new Vector2(0, _image.Height / 2);

				Color imageColor = Color.White * parameters.Opacity;

				parameters.DrawBatch.DrawImage(_image.Texture, position, _image.Source, imageColor, 0, origin, ImageScale);

				// Text starts after the scaled image width plus spacing, rounded up, matching the
				// width reserved in Update.
				int shift = (int)Math.Ceiling((double)(imageSize.X + _spacing.Compute(Bounds.Width)));
				bounds.X += shift;
				bounds.Width -= shift;
			}

			Color color = _textColor.Value * parameters.Opacity;
			parameters.DrawBatch.DrawText(_font.Font, _displayName, bounds, default(TextAlign), color, _font.Spacing, 0, _font.Scale, default(TextRotation));
		}

		void OnValueChanged()
		{
			int id;

			// Unknown codes clear both name and image, leaving the view empty.
			if (_shortToId.TryGetValue(_value.StringValue, out id))
			{
				_name = _idToName[id];
				_image = _idToTexture[id];
			}
			else
			{
				_image = null;
				_name = null;
			}

			_recalculateName = true;
		}
	}
}

/*
 * Draws a button's icon with its text below it, placing the combined block inside the margin
 * rectangle according to the configured horizontal and vertical alignment. Parse stores the font,
 * size, spacing, line height, alignments and icon scale in the DefinitionFile, and Init resolves
 * them and allocates two reusable line buffers that Draw uses on each frame. Draw measures the
 * text to size the whole block, positions and draws the icon, then splits the text at its first
 * newline into the two buffers and draws them one below the other. The shared text is read only
 * inside a lock on it, both when measuring and when splitting.
 */
using System;
using System.Text;
using Microsoft.Xna.Framework;
using Sitana.Framework;
using Sitana.Framework.Content;
using Sitana.Framework.Graphics;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.ButtonDrawables;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Xml;

namespace Welralin.CommonUi.Views.Drawables
{
    public class IconAndText : ButtonDrawable
    {
        /// <summary>
        /// Built in Init from family, size and spacing; its Font, Scale and Spacing feed both
        /// measuring and drawing, so the measured height matches the drawn font.
        /// </summary>
        private UiFont _font;
        /// <summary>
        /// Percentage of the font height used as the advance between the two drawn lines; 0 when
        /// absent.
        /// </summary>
        protected int _lineHeight;
        protected TextAlign _textAlign;
        protected HorizontalContentAlignment _horzAlign;
        protected VerticalContentAlignment _vertAlign;
        /// <summary>
        /// Icon multiplier resolved from IconScale, default 1.0, and applied together with the UI
        /// unit.
        /// </summary>
        protected float _scale;

        /// <summary>
        /// One buffer holds the text before the first newline and the other holds everything after
        /// it; both are reused across frames.
        /// </summary>
        private StringBuilder[] _temporaryText = new StringBuilder[2];

        /// <summary>
        /// The base parse runs first for the shared drawable attributes; the keys written here are
        /// the ones Init reads back.
        /// </summary>
        public static new void Parse(XNode node, DefinitionFile file)
        {
            ButtonDrawable.Parse(node, file);

            DefinitionParser def = new DefinitionParser(node);

            file["Font"] = def.Value("Font");
            file["FontSize"] = def.ParseInt("FontSize");
            file["FontSpacing"] = def.ParseInt("FontSpacing");
            file["LineHeight"] = def.ParseInt("LineHeight");
            file["HorizontalContentAlignment"] = def.ParseEnum<HorizontalContentAlignment>("HorizontalContentAlignment");
            file["VerticalContentAlignment"] = def.ParseEnum<VerticalContentAlignment>("VerticalContentAlignment");
            file["IconScale"] = def.ParseDouble("IconScale");
        }

        protected override void Init(UiController controller, object binding, DefinitionFile definition)
        {
            base.Init(controller, binding, definition);

            DefinitionFileWithStyle def = new DefinitionFileWithStyle(definition, typeof(Text));

            string fontFamily = DefinitionResolver.GetString(controller, binding, def["Font"]);
            // Size and spacing default to 0 when absent.
            int size = DefinitionResolver.Get(controller, binding, def["FontSize"], 0);
            int spacing = DefinitionResolver.Get(controller, binding, def["FontSpacing"], 0);

            _lineHeight = DefinitionResolver.Get(controller, binding, def["LineHeight"], 0);

            _font = new UiFont(fontFamily, size, spacing);

            _horzAlign = DefinitionResolver.Get(controller, binding, def["HorizontalContentAlignment"], HorizontalContentAlignment.Center);
            _vertAlign = DefinitionResolver.Get(controller, binding, def["VerticalContentAlignment"], VerticalContentAlignment.Center);

            _scale = (float)DefinitionResolver.Get(controller, binding, def["IconScale"], 1.0);

            // Text alignment is derived from the horizontal content alignment, so the text lines
            // line up the same way as the icon.
            _textAlign = UiHelper.TextAlignFromContentAlignment(_horzAlign);

            // Two buffers: the text is split at newlines into at most two lines drawn under the
            // icon.
            _temporaryText[0] = new StringBuilder();
            _temporaryText[1] = new StringBuilder();
        }

        public override void Draw(AdvancedDrawBatch drawBatch, DrawButtonInfo info)
        {
            Update(info.EllapsedTime, info.ButtonState);

            // Nothing is drawn unless both an icon and text are present.
            if (info.Icon == null)
            {
                return;
            }

            if (info.Text == null)
            {
                return;
            }

            // Icon size follows the UI unit times IconScale; a 24 px icon at unit 2 and scale 1 is
            // 48 px.
            float scale = (float) UiUnit.Unit * _scale;

            Rectangle target = info.Target;
            Color color = ColorFromState * info.Opacity * Opacity;
            Rectangle margin = _margin.ComputeRect(target);
            // The source rectangle covers the whole icon texture.
            Rectangle image = new Rectangle(0, 0, info.Icon.Width, info.Icon.Height);

            Vector2 size = new Vector2(image.Width* scale, image.Height * scale);

            // target shrinks to the scaled icon size, and the alignment switches below set its
            // position; the casts truncate, so 25 × 1.5 = 37.5 becomes 37.
            target.Width = (int) size.X;
            target.Height = (int) size.Y;

            // The lock keeps the text from changing while it is measured; for example, a 48 px
            // icon plus text measuring 20 at font scale 1 gives a block height of 68.
            lock (info.Text)
            {
                // size.Y becomes the total height of icon plus text, used to centre or
                // bottom-align the whole block.
                size.Y += _font.Font.MeasureString(info.Text.StringBuilder, _font.Spacing, _lineHeight/100f).Y * _font.Scale;
            }

            //valores en el eje x
            switch (_horzAlign)
            {
                case HorizontalContentAlignment.Stretch:
                case HorizontalContentAlignment.Center:
                    // Horizontal placement uses only the icon width, and Stretch is treated as
                    // Center.
                    target.X = margin.Center.X - (target.Width / 2);
                    break;
                case HorizontalContentAlignment.Left:
                    target.X = margin.X;
                    break;
                case HorizontalContentAlignment.Right:
                    target.X = margin.Right - (target.Width);
                    break;
            }

            switch (_vertAlign)
            {
                case VerticalContentAlignment.Stretch:
                case VerticalContentAlignment.Center:
                    // Centering uses the full block height, rounded up; for a block of 68 and a
                    // margin centre at 200, the icon top is 200 - 34 = 166.
                    target.Y = margin.Center.Y - (int)Math.Ceiling(size.Y / 2);
                    break;
                case VerticalContentAlignment.Top:
                    target.Y = margin.Y;
                    break;
                case VerticalContentAlignment.Bottom:
                    // Bottom alignment lifts the icon by the rounded-up block height, leaving room
                    // below it for the measured text.
                    target.Y = margin.Bottom - (int)Math.Ceiling(size.Y);
                    break;
            }

            // The icon is drawn before the text is split, in the same color as the text.
            drawBatch.DrawImage(info.Icon, target, image, color);

            lock (info.Text)
            {
                int index = 0;
                // Both buffers are cleared so that text from the previous frame is not drawn
                // again.
                _temporaryText[0].Clear();
                _temporaryText[1].Clear();

                StringBuilder text = info.Text.StringBuilder;
                for (int i = 0; i < text.Length; i++)
                {
                    char c = text[i];

                    // Only the first newline switches buffers, and that newline is dropped; for
                    // example, "A\nB\nC" becomes "A" and "B\nC".
                    if (c=='\n' && index == 0)
                    {
                        index++;
                        continue;
                    }

                    // Any further newlines stay in the second buffer with the rest of the text.
                    _temporaryText[index].Append(c);
                }
            }

            // Text starts directly below the icon, within the icon-width rectangle.
            target.Y = target.Bottom;

            for(int i = 0; i < 2; i++)
            {
                // The line-height factor passed here is 0, while the spacing between the two
                // buffers comes from the manual advance below.
                drawBatch.DrawText(_font.Font, _temporaryText[i], target, _textAlign, color, _font.Spacing, 0f, _font.Scale,
                    TextRotation.None);

                // Each line advances by font height times scale times LineHeight percent;
                // LineHeight 0 stacks both lines at the same place.
                target.Y += (int)(_font.Font.Height * _font.Scale * _lineHeight / 100f);
            }
        }
    }
}

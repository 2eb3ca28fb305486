/*
 * Draws a tab button with a centred title, an optional subtitle line beneath it and an optional
 * lock icon at its left edge. Parse copies the tab's attributes into the definition file. Init
 * resolves them through DefinitionResolver into fonts, colors, lengths and shared values, and Draw
 * and ComputeSize read those fields during drawing and layout. Changes to the title, subtitle or
 * lock state make the parent recompute its layout, because each one alters the width that
 * ComputeSize reports. The selected flag chooses the color pair. Together with an empty subtitle,
 * it also adds flags to the ButtonState that the button's drawables receive.
 */
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.ButtonDrawables;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Sitana.Framework.Ui;

namespace Welralin.CommonUi.Views
{
    /// <summary>
    /// Multiline tab implementation
    /// </summary>
    public class UiTab : UiButton
    {
        #region loading / saving
        /// <summary>
        /// Parse
        /// </summary>
        /// <param name="node">Definition node</param>
        /// <param name="file">Definition file</param>
        public new static void Parse(XNode node, DefinitionFile file)
        {
            // The base button attributes are parsed first. The entries below go into the same file
            // under the names that Init later reads back through the style wrapper.
            UiButton.Parse(node, file);
            DefinitionParser parser = new DefinitionParser(node);

            file["TextMargin"] = parser.ParseLength("TextMargin");
            file["SubtitleMargin"] = parser.ParseLength("SubtitleMargin");
            file["TwoLineVerticalOffset"] = parser.ParseLength("TwoLineVerticalOffset");
            file["Title"] = parser.ParseString("Title");
            file["Subtitle"] = parser.ParseString("Subtitle");
            file["TitleColor"] = parser.ParseColor("TitleColor");
            file["SubtitleColor"] = parser.ParseColor("SubtitleColor");
            file["TitleColorSelected"] = parser.ParseColor("TitleColorSelected");
            file["SubtitleColorSelected"] = parser.ParseColor("SubtitleColorSelected");
            // Font names are stored as raw strings, or as null when the attribute is absent, and
            // Init passes them to UiFont unchanged.
            file["TitleFont"] = parser.ValueOrNull("TitleFont");
            file["SubtitleFont"] = parser.ValueOrNull("SubtitleFont");
            file["TitleFontSize"] = parser.ParseInt("TitleFontSize");
            file["SubtitleFontSize"] = parser.ParseInt("SubtitleFontSize");
            file["TitleFontSpacing"] = parser.ParseInt("TitleFontSpacing");
            file["SubtitleFontSpacing"] = parser.ParseInt("SubtitleFontSpacing");
            // Selected and Locked are parsed as booleans but resolved in Init as shared values, so
            // a binding can change them at run time.
            file["Selected"] = parser.ParseBoolean("Selected");
            file["Locked"] = parser.ParseBoolean("Locked");
            file["LockedIcon"] = parser.ParseResource<Texture2D>("LockedIcon");
            file["LockedIconScale"] = parser.ParseDouble("LockedIconScale");
        }
        #endregion
        #region UiButton overrides
        /// <summary>
        /// Get button state
        /// </summary>
        public override ButtonState ButtonState
        {
            // SELECTED is added whenever the shared selected value is true, on top of whatever
            // states the base button already reports.
            get
            {
                // ONE_LINE is set when the subtitle is empty, so a tab with only a
                // title is reported to drawables as a one-line button.
                return base.ButtonState |
                   (_selected.Value ? ButtonState.SELECTED : 0) |
                   (_subtitle.Length == 0 ? ButtonState.ONE_LINE : 0);
            }
        }
        #endregion
        #region UiView overrides
        /// <summary>
        /// Load
        /// </summary>
        /// <param name="controller">Owner class instance</param>
        /// <param name="binding">Class that has fields assigned with DefinitionValueBindingAttribute</param>
        /// <param name="definition">View definition</param>
        /// <returns>True if loaded ok</returns>
        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            // If the base button fails to load, the tab stops here and leaves all of its own
            // fields unset.
            if (!base.Init(controller, binding, definition))
            {
                return false;
            }

            // Every lookup below goes through this wrapper, using the keys written by Parse.
            DefinitionFileWithStyle style = new DefinitionFileWithStyle(definition, typeof(UiTab));

            string name = style["TitleFont"] as string;
            // Font size and spacing fall back to 0 when the definition gives no value.
            int size = DefinitionResolver.Get(Controller, Binding, style["TitleFontSize"], 0);
            int spacing = DefinitionResolver.Get(Controller, Binding, style["TitleFontSpacing"], 0);
            _titleFont = new UiFont(name, size, spacing);

            name = style["SubtitleFont"] as string;
            size = DefinitionResolver.Get(Controller, Binding, style["SubtitleFontSize"], 0);
            spacing = DefinitionResolver.Get(Controller, Binding, style["SubtitleFontSpacing"], 0);
            _subtitleFont = new UiFont(name, size, spacing);


            // Colors are kept as ColorWrapper objects, and Draw reads their Value each time it
            // runs.
            _titleColor =
                DefinitionResolver.GetColorWrapper(Controller, Binding, style["TitleColor"]);
            _subtitleColor =
                DefinitionResolver.GetColorWrapper(Controller, Binding, style["SubtitleColor"]);
            _titleColorSelected =
                DefinitionResolver.GetColorWrapper(Controller, Binding, style["TitleColorSelected"]);
            _subtitleColorSelected =
                DefinitionResolver.GetColorWrapper(Controller, Binding, style["SubtitleColorSelected"]);
            // All three lengths default to zero. With no margins, a tab centres its text in the
            // full bounds and adds no padding to its measured width.
            _textMargin =
                DefinitionResolver.Get(Controller, Binding, style["TextMargin"], Length.Zero);
            _subtitleMargin =
                DefinitionResolver.Get(Controller, Binding, style["SubtitleMargin"], Length.Zero);
            _verticalTextOffset =
                DefinitionResolver.Get(Controller, Binding, style["TwoLineVerticalOffset"], Length.Zero);

            // The title falls back to an empty SharedString, so the length checks and measuring
            // never see a null title; the subtitle gets the same fallback.
            _title =
                DefinitionResolver.GetSharedString(Controller, Binding, style["Title"]) ?? new SharedString();
            // With the empty fallback, a missing Subtitle makes the tab draw in one-line mode and
            // report ONE_LINE.
            _subtitle =
                DefinitionResolver.GetSharedString(Controller, Binding, style["Subtitle"]) ?? new SharedString();
            // Selected and locked default to false when the definition leaves them out.
            _selected =
                DefinitionResolver.GetShared(Controller, Binding, style["Selected"], false);
            _locked =
                DefinitionResolver.GetShared(Controller, Binding, style["Locked"], false);
            _lockedIcon =
                DefinitionResolver.Get<Texture2D>(Controller, Binding, style["LockedIcon"], null);
            // The scale is resolved as a double with a default of 1.0, then narrowed to float for
            // drawing and measuring.
            _lockedIconScale =
                (float)DefinitionResolver.Get(Controller, Binding, style["LockedIconScale"], 1.0);
            // The lock handler is attached at load time, whereas the title and subtitle handlers
            // are attached only in OnAdded.
            _locked.ValueChanged += new SharedValue<bool>.ValueChangedDelegate(Locked_ValueChanged);
            return true;
        }
        /// <summary>
        /// Addint to visual tree
        /// </summary>
        protected override void OnAdded()
        {
            base.OnAdded();
            // These handlers are detached again in OnRemoved, so a text change triggers layout
            // only while the tab is in the visual tree.
            _title.ValueChanged += new EmptyArgsVoidDelegate(TitleOrSubtitleChanged);
            _subtitle.ValueChanged += new EmptyArgsVoidDelegate(TitleOrSubtitleChanged);
        }
        /// <summary>
        /// Removing from visual tree
        /// </summary>
        protected override void OnRemoved()
        {
            base.OnRemoved();
            // Newly built delegates still remove the earlier subscriptions, because C# delegate
            // equality compares the target and the method.
            _locked.ValueChanged -= new SharedValue<bool>.ValueChangedDelegate(Locked_ValueChanged);
            _title.ValueChanged -= new EmptyArgsVoidDelegate(TitleOrSubtitleChanged);
            _subtitle.ValueChanged -= new EmptyArgsVoidDelegate(TitleOrSubtitleChanged);
        }
        /// <summary>
        /// Called when lock value changes
        /// </summary>
        /// <param name="newValue">New value</param>
        private void Locked_ValueChanged(bool newValue)
        {
            // Locking or unlocking adds or removes the icon width plus one margin in ComputeSize,
            // so the parent must lay out again.
            Parent.RecalcLayout();
        }
        /// <summary>
        /// Draw
        /// </summary>
        /// <param name="parameters"></param>
        protected override void Draw(ref UiViewDrawParameters parameters)
        {
            // A local copy of the bounds is taken because the lock branch shrinks it to the area
            // left over for text.
            Rectangle screenBounds = ScreenBounds;

            // draw button
            base.Draw(ref parameters);

            Color titleColor, subtitleColor;

            // The selected colors take priority; in every other case the plain title and subtitle
            // colors are used.
            if(_selected.Value)
            {
                titleColor = _titleColorSelected.Value;
                subtitleColor = _subtitleColorSelected.Value;
            }
            else if(IsPushed)
            {
                titleColor = _titleColor.Value;
                subtitleColor = _subtitleColor.Value;
            }
            else
            {
                titleColor = _titleColor.Value;
                subtitleColor = _subtitleColor.Value;
            }

            // The subtitle margin is computed against 0 and is used as the vertical gap between
            // the title's bottom and the subtitle's top.
            int lineSpacing = _subtitleMargin.Compute(0);
            Point center = screenBounds.Center;

            if (_locked.Value)
            {
                // The icon is placed at the left margin and centred vertically, because its origin
                // is set to half its height.
                Vector2 position = new Vector2(screenBounds.Left + _textMargin.Compute(0), screenBounds.Center.Y);
                // Example: a 32-pixel icon with a unit of 1, a scale of 0.5 and a 10-pixel margin
                // reserves 32*1*0.5+10 = 26 pixels, so the text area starts 26 pixels further
                // right.
                int width = (int)(_lockedIcon.Width * Sitana.Framework.Ui.Core.UiUnit.Unit * _lockedIconScale + _textMargin.Compute(0));
                screenBounds.X += width;
                screenBounds.Width -= width;
                // The text centre is taken from the narrowed bounds, so text stays centred in the
                // space to the right of the icon.
                center.X = screenBounds.Center.X;
                // The icon is tinted with the title color, so it follows the selected state just
                // like the text does.
                parameters.DrawBatch.DrawImage(_lockedIcon, position, null, titleColor, 0.0f, new Vector2(0, _lockedIcon.Height / 2), (float)(Sitana.Framework.Ui.Core.UiUnit.Unit * _lockedIconScale));
            }

            // Without a subtitle, the title is centred in the whole text area and the method
            // returns early.
            if (_subtitle.Length == 0)
            {
                parameters.DrawBatch.DrawText(_titleFont.Font, _title, screenBounds,
                    TextAlign.CENTER, titleColor, _titleFont.Spacing, 0, _titleFont.Scale);
                return;
            }

            // TwoLineVerticalOffset is computed against the tab height and moves the whole
            // two-line block down.
            screenBounds.Y += _verticalTextOffset.Compute(screenBounds.Height);

            center.Y = screenBounds.Center.Y;

            // The title's bottom edge sits half the line gap above the centre, with an odd gap
            // rounded up. For a gap of 5, (5+1)/2 = 3, so the title ends 3 pixels above the centre
            // and the subtitle starts 2 pixels below it.
            center.Y -= (lineSpacing + (lineSpacing % 2)) / 2;

            // draw title
            parameters.DrawBatch.DrawText(_titleFont.Font, _title, center,
                TextAlign.CENTER_BOTTOM, titleColor, _titleFont.Spacing, 0, _titleFont.Scale);

            // draw subtitle
            center.Y += lineSpacing;
            // The subtitle is top-aligned at the title's bottom plus the gap, and it uses its own
            // font and color.
            parameters.DrawBatch.DrawText(_subtitleFont.Font, _subtitle, center,
                TextAlign.CENTER_TOP, subtitleColor, _subtitleFont.Spacing, 0, _subtitleFont.Scale);
        }
        /// <summary>
        /// Compute size of the view
        /// </summary>
        /// <param name="width">Maximal parent width</param>
        /// <param name="height">Maximal parent height</param>
        /// <returns>Size vector</returns>
        public override Point ComputeSize(int width, int height)
        {
            // The base size supplies the height. The width is replaced by the defined width and
            // then widened if the text needs more room.
            Point size = base.ComputeSize(width, height);

            size.X = PositionParameters.Width.Compute(width);

            // Example: a 100-pixel title with a 10-pixel margin and no lock needs 100+2*10 = 120
            // pixels, and the tab reports the larger of that and its defined width.
            int textWidth = (int)_titleFont.MeasureString(_title).X;
            int lockedOffset = 0;

            if (_locked.Value)
            {
                // A locked tab adds the scaled icon width plus one more margin, which matches the
                // shift that Draw applies.
                lockedOffset += (int)(_lockedIcon.Width * _lockedIconScale * Sitana.Framework.Ui.Core.UiUnit.Unit) + _textMargin.Compute(0);
            }

            textWidth += _textMargin.Compute(0) * 2 + lockedOffset;
            size.X = Math.Max(textWidth, size.X);

            // The subtitle is measured the same way, so the wider of the two lines sets the final
            // width.
            textWidth = (int)_subtitleFont.MeasureString(_subtitle).X;
            textWidth += _textMargin.Compute(0) * 2 + lockedOffset;

            size.X = Math.Max(textWidth, size.X);

            return size;
        }
        #endregion
        #region private
        /// <summary>
        /// Callback for text ond suptitle value change
        /// </summary>
        private void TitleOrSubtitleChanged()
        {
            // Changing the title or subtitle changes the measured width, so the parent recomputes
            // its layout.
            Parent.RecalcLayout();
        }
        #endregion
        #region private fields
        /// <summary>
        /// Margin for one line text
        /// </summary>
        private Length _textMargin;
        /// <summary>
        /// Margin for subtitle line
        /// </summary>
        private Length _subtitleMargin;
        /// <summary>
        /// Offset for two line text
        /// </summary>
        private Length _verticalTextOffset;
        /// <summary>
        /// Simple title color
        /// </summary>
        private ColorWrapper _titleColor;
        /// <summary>
        /// Simple subtitle color
        /// </summary>
        private ColorWrapper _subtitleColor;
        /// <summary>
        /// Title color
        /// </summary>
        private ColorWrapper _titleColorSelected;
        /// <summary>
        /// Subtitle color
        /// </summary>
        private ColorWrapper _subtitleColorSelected;
        /// <summary>
        /// Title font
        /// </summary>
        private UiFont _titleFont;
        /// <summary>
        /// Subtitle font
        /// </summary>
        private UiFont _subtitleFont;
        /// <summary>
        /// Lock indicator icon
        /// </summary>
        private Texture2D _lockedIcon;
        /// <summary>
        /// Lock indicator icon scale
        /// </summary>
        private float _lockedIconScale;
        /// <summary>
        /// Selected value
        /// </summary>
        private SharedValue<bool> _selected;
        /// <summary>
        /// Locked indicator
        /// </summary>
        private SharedValue<bool> _locked;
        /// <summary>
        /// Title shared value
        /// </summary>
        private SharedString _title;
        /// <summary>
        /// Subtitle shared value
        /// </summary>
        private SharedString _subtitle;
        #endregion
    }
}

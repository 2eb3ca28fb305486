/*
 * Two drawables for edit boxes, each set up in two phases: a static Parse copies XML attributes
 * into a DefinitionFile, then Init resolves those entries against the controller and binding into
 * fields that Draw reads on every frame. DrawableEditFrame casts the button state to EditState
 * flags to choose a nine-patch frame. EditBoxAdditText copies the current text into a reused
 * buffer, appends the suffix, and draws the result with the inherited font, alignment and margin
 * settings.
 */
using Microsoft.Xna.Framework;
using Sitana.Framework.Content;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui.Views.ButtonDrawables;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Graphics.Formatters;
using Sitana.Framework.Cs;
using Sitana.Framework;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Xml;

namespace Welralin.CommonUi.Views.Drawables
{
    /// <summary>
    /// Frame drawn over an edit box only when its state has the Invalid or Required flag; otherwise
    /// nothing is drawn.
    /// </summary>
    public class DrawableEditFrame : ButtonDrawable
    {
        /// <summary>
        /// If Invalid is set but this resolves to null, nothing is drawn, even when Required is
        /// also set, because the Required branch is never reached.
        /// </summary>
        protected NinePatchImage _imageInvalid;
        protected NinePatchImage _imageRequired;
        protected bool _scaleByUnit;
        /// <summary>
        /// Multiplier applied on top of the optional unit scaling; Init replaces it with the
        /// resolved Scale, which defaults to 1.0.
        /// </summary>
        protected float _scale = 1;

        /// <summary>
        /// The base parse runs first so the shared drawable attributes go into the same
        /// DefinitionFile; the keys written here must match the ones Init reads.
        /// </summary>
        public static new void Parse(XNode node, DefinitionFile file)
        {
            ButtonDrawable.Parse(node, file);

            DefinitionParser def = new DefinitionParser(node);

            file["ImageInvalid"] = def.ParseResource<NinePatchImage>("ImageInvalid");
            file["ImageRequired"] = def.ParseResource<NinePatchImage>("ImageRequired");
            file["ScaleByUnit"] = def.ParseBoolean("ScaleByUnit");
            file["Scale"] = def.ParseDouble("Scale");
        }

        protected override void Init(UiController controller, object binding, DefinitionFile definition)
        {
            base.Init(controller, binding, definition);

            DefinitionFileWithStyle def = new DefinitionFileWithStyle(definition, typeof(DrawableEditFrame));

            _imageInvalid = DefinitionResolver.Get<NinePatchImage>(controller, binding, def["ImageInvalid"]);
            _imageRequired = DefinitionResolver.Get<NinePatchImage>(controller, binding, def["ImageRequired"]);
            // Missing values fall back to no unit scaling and a scale of 1.0; the double is
            // narrowed to float for the draw call.
            _scaleByUnit = DefinitionResolver.Get(controller, binding, def["ScaleByUnit"], false);
            _scale = (float)DefinitionResolver.Get(controller, binding, def["Scale"], 1.0);
        }

        public override void Draw(AdvancedDrawBatch drawBatch, DrawButtonInfo info)
        {
            // Update runs first with this frame's elapsed time and state, before ColorFromState is
            // read.
            Update(info.EllapsedTime, info.ButtonState);
            // The final color combines the state color with the caller's opacity and this
            // drawable's own Opacity.
            var color = ColorFromState * info.Opacity * Opacity;

            // ButtonState is reinterpreted as EditState, so edit-specific bits carried in the
            // button state value can be tested.
            var drawState = (EditState)info.ButtonState;
            NinePatchImage toDraw = null;

            // Invalid takes precedence over Required when both flags are set.
            if (drawState.HasFlag(EditState.Invalid))
            {
                toDraw = _imageInvalid;
            }
            else if (drawState.HasFlag(EditState.Required))
            {
                toDraw = _imageRequired;
            }

            if (toDraw != null)
            {
                // Nine-patch scale is the configured Scale, multiplied by the UI unit when
                // ScaleByUnit is set.
                float scale = _scaleByUnit ? (float)UiUnit.Unit : 1f;

                // The frame fills the target rectangle after the configured margin is applied.
                Rectangle rect = _margin.ComputeRect(info.Target);
                // Example: with ScaleByUnit, unit 2 and Scale 1.5, the nine-patch scale is 3;
                // without ScaleByUnit it is 1.5.
                drawBatch.DrawNinePatchRect(toDraw, rect, color, scale * _scale);
            }
        }
    }

    /// <summary>
    /// Edit text drawn with Suffix appended after the current text; Prefix is resolved but not
    /// drawn here.
    /// </summary>
    public class EditBoxAdditText : EditText
    {
        public SharedString Prefix;
        public SharedString Suffix;

        public static new void Parse(XNode node, DefinitionFile file)
        {
            EditText.Parse(node, file);

            DefinitionParser def = new DefinitionParser(node);

            file[nameof(Prefix)] = def.ParseString("Prefix");
            file[nameof(Suffix)] = def.ParseString("Suffix");
        }

        protected override void Init(UiController controller, object binding, DefinitionFile definition)
        {
            base.Init(controller, binding, definition);

            DefinitionFileWithStyle def = new DefinitionFileWithStyle(definition, typeof(UiEditBoxEx));

            Prefix = DefinitionResolver.GetSharedString(controller, binding, def[nameof(Prefix)]);
            Suffix = DefinitionResolver.GetSharedString(controller, binding, def[nameof(Suffix)]);
        }

        /// <summary>
        /// Reusable buffer, kept as a field so each Draw refills it instead of allocating; it holds
        /// text plus suffix only for the current call.
        /// </summary>
        SharedString _temp = new SharedString();

        public override void Draw(AdvancedDrawBatch drawBatch, DrawButtonInfo info)
        {
            // States with NotVisible go straight to the base drawing, without the suffix.
            if (info.ButtonState.HasFlag(ButtonState.NotVisible))
            {
                base.Draw(drawBatch, info);
                return;
            }

            Update(info.EllapsedTime, info.ButtonState);
            // The drawable's own _text is used when set; otherwise the text passed in info is
            // drawn.
            var text = _text ?? info.Text;

            var scale = _font.Scale;
            var font = _font.Font;
            var color = ColorFromState * info.Opacity * Opacity;
            var margin = _margin.ComputeRect(info.Target);

            // Text and suffix are copied into _temp under their own locks, so the shared strings
            // are not read while another thread edits them.
            lock (text)
            {
                _temp.Copy(text.StringBuilder);
            }

            lock (Suffix)
            {
                // Characters are appended one at a time after the copied text; for example, text
                // "12" with Suffix " kg" is drawn as "12 kg".
                for (int i = 0; i < Suffix.Length; i++)
                {
                    _temp.StringBuilder.Append(Suffix[i]);
                }
            }

            // Line height is stored as a percentage, so a value of 100 passes 1.0 as the spacing
            // factor.
            drawBatch.DrawText(font, _temp, margin, _textAlign, color, _font.Spacing, _lineHeight / 100f, scale, _textRotation);
        }
    }
}

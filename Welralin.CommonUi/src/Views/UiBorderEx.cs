/*
 * Extends a border view with a horizontal progress fill drawn between its background and its
 * children. Parse records two extra definition attributes. Init resolves them into a colour and a
 * shared progress value. Draw calls DrawProgress on every frame, so any change to the shared value
 * shows on the next draw.
 */
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Tools;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;
using Sitana.Framework.Input.TouchPad;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Welralin.CommonUi.Views
{
	class UiBorderEx : UiBorder
	{
		private ColorWrapper _progressColor;
		private SharedValue<double> _progressValue;

		/// <summary>
		/// Runs the base border parsing first, then adds the ProgressColor and ProgressValue
		/// entries to the same definition file.
		/// </summary>
		public static new void Parse (XNode node, DefinitionFile file)
		{
			UiBorder.Parse (node, file);

			DefinitionParser parser = new DefinitionParser (node);


			file ["ProgressColor"] = parser.ParseColor("ProgressColor");
			file ["ProgressValue"] = parser.ParseDouble ("ProgressValue");
		}

		protected override bool Init (object controller, object binding, DefinitionFile definition)
		{
			base.Init (controller, binding, definition);
			DefinitionFileWithStyle d = new DefinitionFileWithStyle (definition, typeof(UiBorderEx));
			// A missing colour falls back to a default ColorWrapper, and a missing value falls
			// back to 0, which draws no bar.
			_progressColor = DefinitionResolver.GetColorWrapper (Controller, Binding, d["ProgressColor"]) ?? new ColorWrapper ();
			_progressValue = DefinitionResolver.GetShared<double> (Controller, Binding, d ["ProgressValue"], 0);

			return true;
		}

		protected override void Draw (ref UiViewDrawParameters parameters)
		{
			float opacityToApply = parameters.Opacity;

			// Fully transparent views skip the background, the progress fill and the children
			// alike.
			if (opacityToApply == 0.0f)
				return;

			DrawBackground (ref parameters);

			// Drawn after the background and before the children, so child views appear on top of
			// the fill.
			DrawProgress (ref parameters);

			// Children receive a copy of the parameters carrying the same opacity.
			UiViewDrawParameters drawParameters = parameters;
			drawParameters.Opacity = opacityToApply;

			if (_clipChildren)
				parameters.DrawBatch.PushClip (ScreenBounds);

			for (int i=0; i<_children.Count; i++)
				_children[i].ViewDraw (ref drawParameters);

			if (_clipChildren)
				parameters.DrawBatch.PopClip ();
		}

		protected void DrawProgress(ref UiViewDrawParameters parameters )
		{
			float opacityToApply = parameters.Opacity;

			// Zero and negative progress draw nothing.
			if (opacityToApply == 0.0f || _progressValue.Value<=0)
				return;

			Color progress = (_progressColor.Value) * opacityToApply;

			if (progress.A > 0)
			{
				// The value is used as a fraction of the width, measured from the left edge. For
				// example, a width of 200 and a value of 0.25 give a 50-pixel bar, and 1.0 fills
				// the full width.
				Rectangle progressRectangle = new Rectangle (ScreenBounds.X, ScreenBounds.Y, (int)(ScreenBounds.Width * _progressValue.Value), ScreenBounds.Height);

				// When a background drawable exists, the bar reuses it tinted with the progress
				// colour. Otherwise it is a plain filled rectangle.
				if (BackgroundDrawable != null)
					BackgroundDrawable.Draw (parameters.DrawBatch, progressRectangle, progress);
				else
					parameters.DrawBatch.DrawRectangle (progressRectangle, progress);
			}
		}
	}
}

/*
 * Extends an edit box with invalid and required flags, and with a clear-text area at its right
 * edge. Init binds both flags as shared values, and ButtonState merges them into the state the
 * drawables see. While the box is focused, taps outside the clear area are ignored, and DoAction
 * empties the text instead of running the base action.
 */
using System;
using System.Linq;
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
using Sitana.Framework.Ui.Views.ButtonDrawables;
using Microsoft.Xna.Framework;
using Welralin.CommonUi.Views.Drawables;

namespace Welralin.CommonUi.Views
{
	public class UiEditBoxEx : UiEditBox
	{
		public SharedValue<bool> Invalid;
		public SharedValue<bool> Required;

		Length _clearButtonSize;


		public static new void Parse (XNode node, DefinitionFile file)
		{
			UiEditBox.Parse (node, file);

			DefinitionParser parser = new DefinitionParser (node);

			file ["Invalid"] = parser.ParseBoolean("Invalid");
			file ["Required"] = parser.ParseBoolean("Required");

			file ["ClearButtonSize"] = parser.ParseLength("ClearButtonSize");
		}

		protected override bool Init (object controller, object binding, DefinitionFile definition)
		{
			if (!base.Init(controller,binding,definition))
				return false;

			DefinitionFileWithStyle d = new DefinitionFileWithStyle (definition, typeof(UiEditBoxEx));
			// Both flags default to false when the definition does not bind them.
			Invalid = DefinitionResolver.GetShared<bool> (Controller, Binding, d ["Invalid"], false);
			Required = DefinitionResolver.GetShared<bool> (Controller, Binding, d ["Required"], false);

			_clearButtonSize = DefinitionResolver.Get<Length> (Controller, Binding, d ["ClearButtonSize"], Length.Zero);

			return true;
		}

		public override ButtonState ButtonState
		{
			get
			{
				// Only one edit state is chosen, with priority Focused, then Invalid, then
				// Required. It is OR-ed into the base button state bits.
				EditState state = (EditState) (Focused ? EditState.Focused :
					Invalid.Value ? EditState.Invalid :
					Required.Value ? EditState.Required : EditState.None );
				
				return (ButtonState)((int)base.ButtonState | (int)state);

			}
		}

		/// <summary>
		/// Stores the inverse, so SetValid(false) sets Invalid to true.
		/// </summary>
		public void SetValid(bool valid)
		{
			Invalid.Value = !valid;
		}

		protected override void DoAction()
		{
			if (!Focused)
			{
				base.DoAction();
				return;
			}

			// Clears the text and reports the change through the TextChanged delegate, passing an
			// empty "text" parameter.
			this.SetText ("");
			CallDelegate ("TextChanged", new InvokeParam("text", ""));

		}

		protected override void OnGesture (Gesture gesture)
		{

			if (Focused)
			{
				// The clear area is a strip at the right edge of the screen bounds, widened by the
				// gesture margin. With the default Length.Zero, only the margin remains.
				int clearSpace = _clearButtonSize.Compute (0);
				Rectangle clearButtonRect = ScreenBounds;
				clearButtonRect.X = clearButtonRect.Right - clearSpace;
				clearButtonRect.Width = clearSpace;
				clearButtonRect.X -= _gestureMargin.Left;
				clearButtonRect.Width += _gestureMargin.Width;
				clearButtonRect.Y -= _gestureMargin.Top;
				clearButtonRect.Height += _gestureMargin.Height;

				// Only taps are filtered. Other gesture types, and taps inside the strip, reach
				// the base handler.
				if (gesture.GestureType == GestureType.Tap)
				if (!clearButtonRect.Contains (gesture.Position))
						return;
			}

			base.OnGesture (gesture);
		}
	}
}

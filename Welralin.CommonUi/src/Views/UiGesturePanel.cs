/*
 * Turns tap and hold gestures into calls to delegates named in the view definition. Init enables
 * each gesture type only when its delegate attribute is present. OnGesture calls the matching
 * delegate and decides from the result whether the gesture is marked handled.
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
using Sitana.Framework.Xml;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Input.TouchPad;

namespace Welralin.CommonUi.Views
{
	public class UiGesturePanel : UiView
	{
		public static new void Parse (XNode node, DefinitionFile file)
		{
			UiView.Parse (node, file);

			DefinitionParser parser = new DefinitionParser (node);

			file ["Tap"] = parser.ParseDelegate ("Tap");
			file ["Hold"] = parser.ParseDelegate ("Hold");
			file ["HoldCancel"] = parser.ParseDelegate ("HoldCancel");
			file ["HoldStart"] = parser.ParseDelegate ("HoldStart");
		}

		protected override bool Init(object controller, object binding, DefinitionFile definition)
		{
			if (!base.Init(controller, binding, definition))
				return false;

			// Each attribute found both registers its delegate and adds the matching gesture type.
			// A panel that defines none of them enables none of these four types.
			DefinitionFileWithStyle d = new DefinitionFileWithStyle(definition, typeof(UiGesturePanel));

			if (d ["Hold"]!=null)
			{
				RegisterDelegate ("Hold", d ["Hold"]);
				EnabledGestures |= GestureType.Hold;
			}

			if (d ["HoldCancel"]!=null)
			{
				RegisterDelegate ("HoldCancel", d ["HoldCancel"]);
				EnabledGestures |= GestureType.HoldCancel;
			}

			if (d ["HoldStart"]!=null)
			{
				RegisterDelegate ("HoldStart", d ["HoldStart"]);
				EnabledGestures |= GestureType.HoldStart;
			}

			if (d ["Tap"]!=null)
			{
				RegisterDelegate ("Tap", d ["Tap"]);
				EnabledGestures |= GestureType.Tap;
			}

			return true;
		}

		protected override void OnGesture(Gesture gesture)
		{
			// Hold gestures call their delegate only inside the screen bounds. Tap does not check
			// inRect and passes the gesture position.
			bool inRect = ScreenBounds.Contains (gesture.Position.ToPoint ());

			// Stays false when no case matches or the position is outside, which leaves the
			// gesture unhandled.
			object res = false;

			switch(gesture.GestureType)
			{
			case GestureType.HoldStart:

				if (inRect)
					res = CallDelegate ("HoldStart");

				break;

			case GestureType.HoldCancel:

				if (inRect)
					res = CallDelegate ("HoldCancel");

				break;


			case GestureType.Hold:

				if (inRect)
					res = CallDelegate ("Hold");

				break;
			case GestureType.Tap:

				res = CallDelegate ("Tap", new InvokeParam("position",gesture.Position));

				break;
			}

			// A bool result marks the gesture handled only when it is true. Any other result, null
			// included, marks it handled.
			if (res is bool)
			{
				if ((bool)res)
					gesture.SetHandled ();
			}
			else
				gesture.SetHandled ();
		}
	}
}

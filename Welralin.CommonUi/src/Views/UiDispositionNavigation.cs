/*
 * Serves as the side panel's navigation view and reports how far the panel is showing. Parse and
 * Init read separate left and right widths. UpdateWidth swaps between them and asks the parent to
 * lay out again. The page count drives the visibility value, gesture skipping and the transition
 * handling for the first page.
 */
using System.Linq;
using Sitana.Framework;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Tools;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Xml;
using Sitana.Framework.Ui.Views.TransitionEffects;
using Sitana.Framework.Input.TouchPad;

namespace Welralin.CommonUi.Views
{
	public class UiDispositionNavigation : UiNavigationView
	{
		private static TransitionEffect _noneTransitionEffect = new None ();

		private Length _leftWidth;
		private Length _rightWidth;
		/// <summary>
		/// Adds the LeftWidth and RightWidth lengths to the base navigation definition.
		/// </summary>
		public static new void Parse (XNode node, DefinitionFile file)
		{
			UiNavigationView.Parse (node, file);
			DefinitionParser parser = new DefinitionParser (node);

			file ["LeftWidth"] = parser.ParseLength("LeftWidth");
			file ["RightWidth"] = parser.ParseLength("RightWidth");
		}

		protected override void OnAdded()
		{
			base.OnAdded ();

			EnabledGestures = GestureType.Down |
				GestureType.CapturedByOther |
				GestureType.Tap |
				GestureType.HoldStart |
				GestureType.Hold;
		}

		/// <summary>
		/// With one page it returns that page's DisplayVisibility, which follows its transition.
		/// With two or more pages it returns 1, and with none it returns 0.
		/// </summary>
		public float DispositionVisibility
		{
			get
			{
				float res = 0.0f;
				if (_children.Count == 1)
					res = _children [0].DisplayVisibility;
				else if (_children.Count > 1)
					res = 1.0f;
				else if (_children.Count == 0)
					res = 0.0f;
				return res;
			}
		}

		protected override bool Init (object controller, object binding, DefinitionFile definition)
		{
			if (!base.Init(controller, binding, definition))
				return false;

			// Styles are resolved under UiNavigationView, not under this class.
			DefinitionFileWithStyle d = new DefinitionFileWithStyle (definition, typeof(UiNavigationView));

			// Both widths fall back to the width already set in PositionParameters.
			_leftWidth = DefinitionResolver.Get<Length>(Controller,Binding, d["LeftWidth"], PositionParameters.Width);
			_rightWidth = DefinitionResolver.Get<Length>(Controller,Binding, d["RightWidth"], PositionParameters.Width);

			return true;
		}

		/// <summary>
		/// Calls Skip on every gesture whenever at least one page is present.
		/// </summary>
		protected override void OnGesture (Gesture gesture)
		{
			if (_children.Count > 0)
				gesture.Skip ();
		}

		public UiDispositionNavigation()
		{
			OnPageAdded += PageAdded;
		}

		void PageAdded(UiPage page)
		{
			// When only one page exists, its show transition is replaced with a None effect.
			if (_children.Count == 1)
				page.ShowTransitionEffect = _noneTransitionEffect;
		}

		protected override void Update (float time)
		{
			base.Update (time);

			// When the single page is no longer visible, its hide transition is cleared.
			if ((_children.Count == 1) && !_children [0].Visible) {
				(_children[0] as UiPage).HideTransitionEffect = null;
			}
		}

		/// <summary>
		/// The parent's RecalcLayout re-runs child bounds. In UiDispositionAndContent that reads
		/// the width chosen here.
		/// </summary>
		public void UpdateWidth(bool right)
		{
			PositionParameters.Width = right ? _rightWidth : _leftWidth;

			Parent.RecalcLayout ();
		}
	}
}

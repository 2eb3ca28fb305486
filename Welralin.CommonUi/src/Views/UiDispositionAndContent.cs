/*
 * Lays out a content view together with a side panel that slides in from the left or the right
 * edge. During drawing the content is pushed aside by the panel's width scaled by its visibility.
 * Parse loads the two child definitions, and Init creates them. The content is added first, so
 * Draw can reach it as _children[0]. Draw follows the panel's visibility on every frame and adds a
 * tinted layer over the content and a shadow beside the panel. Setting DispositionSide triggers a
 * relayout.
 */
using System;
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
	public class UiDispositionAndContent : UiContainer
	{
		/// <summary>
		/// Left is 1 and Right is 2, so ShadowSides can hold both flags. Every other name is an
		/// alias of None, Left or Right.
		/// </summary>
		[Flags]
		public enum Side
		{
			None,
			Left,
			Right,
			// Older names: Default keeps the current side, the order and message screens open on
			// the right, details on the left
			Default = None,
			Up = Right,
			buy = Right,
			OrderSmartAndDark = Right,
			Back = Right,
			Detail = Left
		}

		private UiDispositionNavigation _dispositionView;
		private DispositionController _dispositionController;
		private Side _dispositionSide;
		private Texture2D _shadow;

		private Color _leftLayerColor;
		private Color _rightLayerColor;

		private Side _shadowSides;

		public static new void Parse (XNode node, DefinitionFile file)
		{
			UiContainer.Parse (node, file);

			DefinitionParser parser = new DefinitionParser (node);

			file ["DispositionSide"] = parser.ParseEnum<Side> ("DispositionSide");

			// For each recognised wrapper tag, only the first nested node is loaded as the
			// definition.
			foreach (XNode child in node.Nodes)
			{
				switch (child.Tag)
				{
					case "UiDispositionAndContent.DispositionView":
						XNode viewNode = child.Nodes [0];
						file ["DispositionView"] = DefinitionFile.LoadFile (viewNode);
						break;

					case "UiDispositionAndContent.ContentView":
						XNode contentNode = child.Nodes [0];
						file ["ContentView"] = DefinitionFile.LoadFile (contentNode);
						break;
				}
			}



			file ["Shadow"] = parser.ParseResource<Texture2D>("Shadow");

			// LayerColor is the shared fallback when a side-specific layer colour is not given.
			file ["LayerColor"] = parser.ParseColor("LayerColor");
			file ["LeftLayerColor"] = parser.ParseColor("LeftLayerColor");
			file ["RightLayerColor"] = parser.ParseColor("RightLayerColor");

			// Parsed with the same Side enum, so listing both Left and Right enables the shadow
			// for either side.
			file ["ShadowSides"] = parser.ParseEnum<Side> ("ShadowSides");
		}

		public Side DispositionSide
		{
			set
			{
				_dispositionSide = value;
				// Changing the side moves the panel, which is why the layout is recalculated right
				// away.
				RecalcLayout ();
			}
			get
			{
				return _dispositionSide;
			}
		}

		/// <summary>
		/// The content view always gets the full bounds. The panel gets its own computed width,
		/// placed at X 0 for Left or flush with the right edge for any other side.
		/// </summary>
		protected override Rectangle CalculateChildBounds (UiView view)
		{
			if (_dispositionView == null)
				return Bounds;

			int dispositionWidth = _dispositionView.PositionParameters.Width.Compute (Bounds.Width);

			Rectangle viewBounds = Bounds;

			if (view == _dispositionView)
			{
				viewBounds.Width = dispositionWidth;
				if (DispositionSide== Side.Left)
					viewBounds.X = 0;
				else
					viewBounds.X = Bounds.Right - viewBounds.Width;
			}

			return viewBounds;
		}

		protected override bool Init(object controller, object binding, DefinitionFile definition)
		{
			if (!base.Init(controller, binding, definition))
				return false;

			DefinitionFileWithStyle d = new DefinitionFileWithStyle (definition, typeof(UiDispositionAndContent));

			// Resolution order for each side is its specific colour, then LayerColor, then
			// Transparent, which leaves the layer undrawn.
			_leftLayerColor = (DefinitionResolver.GetColor (Controller, Binding, d ["LeftLayerColor"])) ?? 
				(DefinitionResolver.GetColor (Controller, Binding, d ["LayerColor"])) ?? 
				(Color.Transparent);

			_rightLayerColor = (DefinitionResolver.GetColor (Controller, Binding, d ["RightLayerColor"])) 
				?? (DefinitionResolver.GetColor (Controller, Binding, d ["LayerColor"])) 
				?? (Color.Transparent);

			// Defaults: the panel sits on the left, and shadows are enabled for both sides.
			_dispositionSide = DefinitionResolver.Get<Side> (Controller, Binding, d ["DispositionSide"], Side.Left);
			_shadowSides = DefinitionResolver.Get<Side> (Controller, Binding, d ["ShadowSides"], Side.Left | Side.Right);

			DefinitionFile contentFile = d ["ContentView"] as DefinitionFile;
			// Adding the content before the panel makes it _children[0], which Draw depends on.
			UiView view = contentFile.CreateInstance (Controller,Binding) as UiView;
			Add (view);

			DefinitionFile dispositionFile = d ["DispositionView"] as DefinitionFile;
			view = dispositionFile.CreateInstance (Controller, Binding) as UiView;
			// The panel definition is expected to produce a UiDispositionNavigation. Its width and
			// DispositionVisibility drive both the layout and the drawing.
			_dispositionView = view as UiDispositionNavigation;
			Add (view);

			_shadow= DefinitionResolver.Get<Texture2D>(Controller, Binding, d["Shadow"], null);

			_dispositionController = _dispositionView.Controller as DispositionController;
			
			return true;
		}

		protected override void Draw(ref UiViewDrawParameters parameters)
		{
			float opacityToApply = parameters.Opacity;

			if (opacityToApply == 0.0f)
				return;

			float dispositionVisibility = 0.0f;
			int dispositionWidth = 0;

			dispositionWidth = _dispositionView.PositionParameters.Width.Compute (Bounds.Width);
			dispositionVisibility = _dispositionView.DispositionVisibility;

			Rectangle bounds = Bounds;

			Color backgroundColor = BackgroundColor * opacityToApply;

			if (backgroundColor.A > 0)
				parameters.DrawBatch.DrawRectangle (ScreenBounds,backgroundColor);

			UiViewDrawParameters drawParameters = parameters;
			drawParameters.Opacity = opacityToApply;

			if (_clipChildren)
				parameters.DrawBatch.PushClip(ScreenBounds);



			// Shift of the content in pixels. For example, a width of 300 at visibility 0.5 gives
			// 150, and a right-side panel negates it to -150.
			int contentOffset = (int)(dispositionWidth * dispositionVisibility);
			if (_dispositionSide == Side.Right)
				contentOffset=-contentOffset;

			if (contentOffset!=0)
				parameters.DrawBatch.PushTransform(Matrix.CreateTranslation(contentOffset,0,0));

			_children[0].ViewDraw(ref drawParameters);

			if (contentOffset!=0)
				parameters.DrawBatch.PopTransform();

			if (dispositionVisibility<1.0f)
				drawParameters.Opacity = opacityToApply;

			// The layer fades with the controller's visibility and moves along with the shifted
			// content.
			Color layerColor = DispositionSide == Side.Left ? _leftLayerColor : _rightLayerColor;

			if (layerColor.A > 0)
			{
				Rectangle layerrect = ScreenBounds;
				layerrect.X += contentOffset;
				drawParameters.DrawBatch.DrawRectangle (layerrect,  layerColor * opacityToApply*_dispositionController.DispositionVisibility);
			}

			// Moves the panel to sit against the shifted content edge. On the left, 150 - 300 =
			// -150 places its right edge at 150. On the right, 300 + (-150) = 150 moves it 150
			// pixels outward, so its left edge meets the content's right edge.
			if (contentOffset != 0)
			{
				if (_dispositionSide == Side.Right)
					contentOffset = dispositionWidth + contentOffset;
				else
					contentOffset -= dispositionWidth;
				parameters.DrawBatch.PushTransform (Matrix.CreateTranslation (contentOffset, 0, 0));
				_dispositionView.ViewDraw (ref drawParameters);

				// Only drawn when the current side is included in ShadowSides.
				if ((_shadowSides & DispositionSide) != Side.None)
				{
					if (dispositionVisibility > 0 && _shadow != null)
					{
						Point sz = GraphicsHelper.TextureSize (_shadow, UiUnit.Unit);
						Rectangle bounds1 = _dispositionView.ScreenBounds;
						Rectangle target = new Rectangle (bounds1.Right, bounds1.Top, sz.X, sz.Y);
						Rectangle source = new Rectangle (0, 0, _shadow.Width, _shadow.Height);
						// On the right, the shadow sits to the left of the panel, and the source
						// rectangle's negative width mirrors the texture horizontally.
						if (DispositionSide == Side.Right)
						{
							target.X = bounds1.Left - sz.X;
							source = new Rectangle (_shadow.Width, 0, -_shadow.Width, _shadow.Height);
						}
						drawParameters.DrawBatch.DrawImage (_shadow, target, source, Color.White * dispositionVisibility);
					}
				}
				parameters.DrawBatch.PopTransform ();
			}

			if (_clipChildren)
				parameters.DrawBatch.PopClip ();


		}

	}
}

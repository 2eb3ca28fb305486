/*
 * Draws a menu background: a nine-patch image over a rectangle, with an optional triangular arrow
 * on its bottom or left edge, and a shadow that fades from ShadowColor at the outline to
 * transparent. Parse copies the definition attributes into the definition file and Init resolves
 * them into fields. Draw rebuilds the outline and shadow geometry through Prepare only when the
 * target rectangle differs from the one it was last built for. ArrowPosition sets where the arrow
 * sits along its edge; setting it clears the cached rectangle so the geometry is rebuilt.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Cs;
using Sitana.Framework.Content;
using Sitana.Framework.Xml;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Core;

#endregion

namespace Welralin.CommonUi.Views
{
    public class MenuDrawable : IBackgroundDrawable, IDefinitionClass
    {
        /// <summary>
        /// The shadow size is divided by this to get the step used for the corner cuts and the
        /// arrow inset; a ShadowSize of 16 gives a step of 2.
        /// </summary>
        private const float ShadowSteps = 8f;

        public static void Parse(XNode node, DefinitionFile file)
        {
            var parser = new DefinitionParser(node);
            file["BackgroundColor"] = parser.ParseColor("BackgroundColor");
            file["ShadowColor"] = parser.ParseColor("ShadowColor");
            file["ArrowWidth"] = parser.ParseLength("ArrowWidth");
            file["ArrowHeight"] = parser.ParseLength("ArrowHeight");
            file["ShadowSize"] = parser.ParseLength("ShadowSize");
            file["ArrowLeft"] = parser.ParseBoolean("ArrowLeft");
            file["BackgroundImage"] = parser.ParseResource<NinePatchImage>("BackgroundImage");
            file["BackgroundImageScale"] = parser.ParseDouble("BackgroundImageScale");
        }

        public Length? ArrowPosition
        {
            get
            {
                return _arrowPositionAsLength;
            }
            set
            {
                _computedRectangle = Rectangle.Empty;
                _arrowPositionAsLength = value;
            }
        }

        /// <summary>
        /// Extra height the arrow adds below the rectangle. It is 0 when the arrow is on the left
        /// edge, otherwise ArrowHeight computed against 0.
        /// </summary>
        public int ArrowHeight { get { return _arrowLeft ? 0 : _arrowHeight.Compute(0); } }

        void IBackgroundDrawable.Draw(AdvancedDrawBatch drawBatch, Rectangle target, Color color)
        {
            if (_computedRectangle != target)
            {
                // Int32.MaxValue marks an unused coordinate. Prepare draws a bottom arrow when X
                // is set, a left arrow when Y is set, and no arrow when neither is.
                Point arrowPosition = new Point(Int32.MaxValue, Int32.MaxValue);

                if (_arrowPositionAsLength != null)
                {
                    if (_arrowLeft)
                    {
                        // A left arrow is placed along the height and a bottom arrow along the
                        // width, each Length computed against that dimension.
                        arrowPosition.Y = _arrowPositionAsLength.Value.Compute(target.Height);
                    }
                    else
                    {
                        arrowPosition.X = _arrowPositionAsLength.Value.Compute(target.Width);
                    }
                }

                Prepare(target, arrowPosition);
            }

            Color drawColor = GraphicsHelper.MultiplyColors(color, _backgroundColor.Value);
            Color shadowColor0 = GraphicsHelper.MultiplyColors(color, _shadowColor.Value);
            // Multiplying by 0 zeroes every channel, so the outer ring of the shadow strip is
            // fully transparent and the shadow fades out.
            Color shadowColor1 = shadowColor0 * 0;

            // The shadow is drawn first, then the arrow triangle, then the nine-patch, so the
            // image lies over the shadow's inner edge and the arrow's base.
            drawBatch.BeginPrimitive(PrimitiveType.TriangleStrip, null);

            foreach (Tuple<Vector2, bool> vertex in _shadowVertices)
            {
                drawBatch.PushVertex(vertex.Item1, vertex.Item2 ? shadowColor0 : shadowColor1);
            }

            // Holds three vertices when an arrow is present and none otherwise.
            drawBatch.BeginPrimitive(PrimitiveType.TriangleList, null);

            foreach (Vector2 vertex in _backgroundVertices)
            {
                drawBatch.PushVertex(vertex, drawColor);
            }

            // target is a struct copy, so growing it by one pixel affects only this nine-patch
            // call and not the rectangle cached by Prepare.
            target.Width += 1;
            target.Height += 1;

            drawBatch.DrawNinePatchRect(_image, target, drawColor, _scale * (float)UiUnit.Unit);
        }
        /// <summary>
        /// Lengths default to zero, ArrowLeft to false, the image to null and the scale to 1. The
        /// colors get no default here, and Draw reads their Value.
        /// </summary>
        bool IDefinitionClass.Init(UiController controller, object binding, DefinitionFile definition)
        {
            DefinitionFileWithStyle file = new DefinitionFileWithStyle(definition, typeof(MenuDrawable));

            _backgroundColor = DefinitionResolver.GetColorWrapper(controller, binding, file["BackgroundColor"]);
            _shadowColor = DefinitionResolver.GetColorWrapper(controller, binding, file["ShadowColor"]);
            _arrowWidth = DefinitionResolver.Get(controller, binding, file["ArrowWidth"], Length.Zero);
            _arrowHeight = DefinitionResolver.Get(controller, binding, file["ArrowHeight"], Length.Zero);
            _shadowSize = DefinitionResolver.Get(controller, binding, file["ShadowSize"], Length.Zero);
            _arrowLeft = DefinitionResolver.Get(controller, binding, file["ArrowLeft"], false);
            _image = DefinitionResolver.Get(controller, binding, file["BackgroundImage"], (NinePatchImage)null);
            _scale =(float)DefinitionResolver.Get(controller, binding, file["BackgroundImageScale"], 1d);
            return true;
        }

        /// <summary>
        /// Rebuilds the arrow triangle and the shadow strip for rect, and records rect as the cache
        /// key that Draw compares against.
        /// </summary>
        private void Prepare(Rectangle rect, Point arrowPosition)
        {
            _computedRectangle = rect;

            int shadowSize = _shadowSize.Compute(0);
            float step = ((float)(shadowSize)) / ShadowSteps;

            List<Vector2> vertices = new List<Vector2>();
            List<Vector2> outline = new List<Vector2>();
            List<Vector2> shadowVertices = new List<Vector2>();

            // The outline runs down the left edge, across the bottom, up the right edge and back
            // along the top. Each corner is four points cut in by step, so indices 0–3 are
            // top-left, 4–7 bottom-left, 8–11 bottom-right and 12–15 top-right.
            outline.Add(new Vector2(rect.Left + step, rect.Top));
            outline.Add(new Vector2(rect.Left + step / 2f, rect.Top + step / 4));
            outline.Add(new Vector2(rect.Left + step / 4f, rect.Top + step / 2));
            outline.Add(new Vector2(rect.Left, rect.Top + step));

            outline.Add(new Vector2(rect.Left, rect.Bottom - step));
            outline.Add(new Vector2(rect.Left + step / 4, rect.Bottom - step / 2));
            outline.Add(new Vector2(rect.Left + step / 2, rect.Bottom - step / 4));
            outline.Add(new Vector2(rect.Left + step, rect.Bottom));

            outline.Add(new Vector2(rect.Right - step, rect.Bottom));
            outline.Add(new Vector2(rect.Right - step / 2, rect.Bottom - step / 4));
            outline.Add(new Vector2(rect.Right - step / 4, rect.Bottom - step / 2));
            outline.Add(new Vector2(rect.Right, rect.Bottom - step));

            outline.Add(new Vector2(rect.Right, rect.Top + step));
            outline.Add(new Vector2(rect.Right - step / 4, rect.Top + step / 2));
            outline.Add(new Vector2(rect.Right - step / 2, rect.Top + step / 4));
            outline.Add(new Vector2(rect.Right - step, rect.Top));

            int arrowWidth = _arrowWidth.Compute(0);
            int arrowHeight = _arrowHeight.Compute(0);
            // A bottom arrow goes between index 7, the end of the bottom-left corner, and the
            // bottom-right corner. Inserting each point at 8 pushes the earlier ones along, so the
            // five points end up ordered left to right. The outline tip sits step/2 above the
            // triangle's tip at rect.Bottom + arrowHeight.
            if (arrowPosition.X != Int32.MaxValue)
            {
                int arrowHalf = arrowWidth / 2;

                vertices.Add(new Vector2(arrowPosition.X + arrowHalf, rect.Bottom));
                vertices.Add(new Vector2(arrowPosition.X, rect.Bottom + arrowHeight));
                vertices.Add(new Vector2(arrowPosition.X - arrowHalf, rect.Bottom));

                outline.Insert(8, new Vector2(arrowPosition.X + arrowHalf, rect.Bottom));
                outline.Insert(8, new Vector2(arrowPosition.X + step / 2, rect.Bottom + arrowHeight - step));
                outline.Insert(8, new Vector2(arrowPosition.X, rect.Bottom + arrowHeight - step / 2));
                outline.Insert(8, new Vector2(arrowPosition.X - step / 2, rect.Bottom + arrowHeight - step));
                outline.Insert(8, new Vector2(arrowPosition.X - arrowHalf, rect.Bottom));
            }
            else if (arrowPosition.Y != Int32.MaxValue)
            {
                int arrowHalf = arrowHeight / 2;

                vertices.Add(new Vector2(rect.Left, arrowPosition.Y + arrowHalf));
                vertices.Add(new Vector2(rect.Left - arrowWidth, arrowPosition.Y));
                vertices.Add(new Vector2(rect.Left, arrowPosition.Y - arrowHalf));

                outline.Insert(4, new Vector2(rect.Left, arrowPosition.Y + arrowHalf));
                outline.Insert(4, new Vector2(rect.Left - arrowWidth + step, arrowPosition.Y + step / 2));
                outline.Insert(4, new Vector2(rect.Left - arrowWidth + step / 2, arrowPosition.Y));
                outline.Insert(4, new Vector2(rect.Left - arrowWidth + step, arrowPosition.Y - step / 2));
                outline.Insert(4, new Vector2(rect.Left, arrowPosition.Y - arrowHalf));
            }

            // Each outline point is offset by shadowSize along the bisector of its two edges. At
            // convex corners, -(p1 + p2) points away from the shape. At concave points, such as
            // where an arrow meets its edge, the cross product is negative and the direction is
            // flipped, so the offset still points outward. For the point (Left, Top + step), p1
            // leans up-right and p2 points down, giving a direction that is mostly left.
            for (int i = 0; i < outline.Count; ++i)
            {
                int prev = ((i + outline.Count - 1) % outline.Count);
                int next = ((i + 1) % outline.Count);

                Vector2 p1 = outline[prev] - outline[i];
                Vector2 p2 = outline[next] - outline[i];

                p1.Normalize();
                p2.Normalize();

                float cross = p1.X * p2.Y - p1.Y * p2.X;

                Vector2 direction = -(p1 + p2) / 2f;
                direction.Normalize();

                if (cross < 0)
                {
                    direction *= -1;
                }

                direction *= shadowSize;

                shadowVertices.Add(outline[i] + direction);
            }

            List<Tuple<Vector2, bool>> shadowInner = new List<Tuple<Vector2, bool>>();

            // Loops one past the end so the strip closes on the first point. Each outline point is
            // paired with its offset point, and true marks the opaque color. So 16 outline points
            // give 34 vertices, and 21 with an arrow give 44.
            for (int i = 0; i < outline.Count + 1; ++i)
            {
                int index = (i % outline.Count);
                Vector2 outer = outline[index];
                Vector2 inner = shadowVertices[index];

                shadowInner.Add(new Tuple<Vector2, bool>(outer, true));
                shadowInner.Add(new Tuple<Vector2, bool>(inner, false));
            }

            _shadowVertices = shadowInner.ToArray();
            _backgroundVertices = vertices.ToArray();
        }


        /// <summary>
        /// Multiplied by UiUnit.Unit to scale the nine-patch image.
        /// </summary>
        protected float _scale = 1f;

        private Length _arrowWidth;
        private Length _arrowHeight;
        private Length? _arrowPositionAsLength;
        private Length _shadowSize;
        private ColorWrapper _backgroundColor;
        private ColorWrapper _shadowColor;
        private Vector2[] _backgroundVertices;
        private Tuple<Vector2, bool>[] _shadowVertices;
        /// <summary>
        /// Target rectangle the current vertex arrays were built for; it is Empty until the first
        /// Prepare and again after ArrowPosition is set.
        /// </summary>
        private Rectangle _computedRectangle;
        private NinePatchImage _image;
        private bool _arrowLeft;
    }
}

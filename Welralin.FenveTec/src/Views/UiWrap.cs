/*
 * Places each child of this border view within the view's bounds. The child's computed size is
 * positioned at its X and Y parameters according to the horizontal and vertical alignment, and
 * stretch alignments fill that axis instead. The margin is applied last.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;

using Sitana.Framework;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controls;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Xml;

namespace Welralin.FenveTec.Views
{
	class UiWrap : UiBorder
	{
		public static void Parse(XNode node, DefinitionFile file)
		{
			UiBorder.Parse(node, file);
			new DefinitionParser(node);
		}

		protected override Rectangle CalculateChildBounds(UiView view)
		{
			Point computedSize = view.ComputeSize(this.Bounds.Width, this.Bounds.Height);

			PositionParameters positionParameters = view.PositionParameters;

			Rectangle rect = new Rectangle(0,0, computedSize.X, computedSize.Y);

			int x = positionParameters.X.Compute(this.Bounds.Width);
			int y = positionParameters.Y.Compute(this.Bounds.Height);

			switch(positionParameters.HorizontalAlignment)
			{
				// Center puts the child's middle on x and Right puts its right edge there: a child
				// 40 wide with x 100 starts at 80 when centred and at 60 when right-aligned.
				case Sitana.Framework.Ui.HorizontalAlignment.Center:
					rect.X = x - computedSize.X/2;
					break;

				case Sitana.Framework.Ui.HorizontalAlignment.Left:
					rect.X = x;
					break;

				case Sitana.Framework.Ui.HorizontalAlignment.Right:
					rect.X = x - computedSize.X;
					break;

				// Stretch ignores both x and the computed width and fills this view's full width.
				case Sitana.Framework.Ui.HorizontalAlignment.Stretch:
					rect.X = 0;
					rect.Width = this.Bounds.Width;
					break;
			}

			switch(positionParameters.VerticalAlignment)
			{
				case Sitana.Framework.Ui.VerticalAlignment.Middle:
					rect.Y = y - computedSize.Y/2;
					break;

				case Sitana.Framework.Ui.VerticalAlignment.Top:
					rect.Y = y;
					break;

				case Sitana.Framework.Ui.VerticalAlignment.Bottom:
					rect.Y = y - computedSize.Y;
					break;

				case Sitana.Framework.Ui.VerticalAlignment.Stretch:
					rect.Y = 0;
					rect.Height = this.Bounds.Height;
					break;
			}

			// The margin is applied within the larger of the child's size and this view's size on
			// each axis.
			positionParameters.Margin.RepairRect(ref rect, Math.Max(rect.Width, this.Bounds.Width), Math.Max(rect.Height, this.Bounds.Height));
			
			return rect;
		}
	}
}

/*
 * Extends the list box with an optional mode where its height follows its children, plus profiling
 * around drawing. After each update, the view compares the child count with the count before the
 * update. When the count changed, it sums the children's heights into its own height and asks its
 * parent to lay out again.
 */
using System;
using Sitana.Framework.Cs;
using Sitana.Framework.Diagnostics;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;

namespace Welralin.CommonUi.Views
{
	public class UiListBoxEx : UiListBox
	{
		private bool _heightBasedOnChildren;

		public static new void Parse(XNode node, DefinitionFile file)
		{
			UiListBox.Parse(node, file);

			DefinitionParser parser = new DefinitionParser(node);

			file["HeightBasedOnChildren"] = parser.ParseBoolean("HeightBasedOnChildren");
		}

		public override void RecalcLayout()
		{
			base.RecalcLayout();
		}

		protected override bool Init(object controller, object binding, DefinitionFile definition)
		{

			if (base.Init(controller, binding, definition))
			{
				DefinitionFileWithStyle file = new DefinitionFileWithStyle(definition, typeof(UiListBoxEx));
				_heightBasedOnChildren = DefinitionResolver.Get<bool>(Controller, Binding, file["HeightBasedOnChildren"]);
				return true;
			}
			return false;
		}

		protected override void Draw(ref UiViewDrawParameters parameters)
		{
			// Drawing is timed under profiler counter 0.
			Singleton<PerformanceProfiler>.Instance.BeginCounter(0);
			base.Draw(ref parameters);
			Singleton<PerformanceProfiler>.Instance.EndCounter(0);
		}

		protected override void Update(float time)
		{
			// The count is taken before base.Update so that children added or removed during the
			// update are detected.
			int count = _children.Count;
			base.Update(time);

			if (_heightBasedOnChildren && count != _children.Count)
			{
				if (_children.Count > 0)
				{
					double height = 0;

					// Each child contributes its height value, or its margin height when it has no
					// position parameters.
					_children.ForEach(item =>
					{
						height += item.PositionParameters?.Height.Value ?? item.Margin.Height;
					});
					PositionParameters.Height = new Length(height, 0);
				}
				else
				{
					// An empty list gets a tiny height of 0.01 rather than zero.
					PositionParameters.Height = new Length(0.01, 0);
				}

				// The parent is flagged and then laid out so that siblings move to match the new
				// height.
				Parent?.ShouldRecalcLayout();
				Parent?.RecalcLayout();
			}
		}
	}
}

/*
 * View that draws a macro calendar chart through a presenter chosen by the bound data's chart
 * type, block or linear. Parse records the presenter's attributes and the Data delegate, Init
 * resolves the data and builds and initializes the presenter, and Draw hands it the screen bounds
 * and opacity.
 */
using Microsoft.Xna.Framework;
using static EvroMex.ChartType;
using Welralin.FenveTec.DataObject;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;

namespace Welralin.FenveTec.Views
{
	public class UiMacroCalendarChart : UiView
	{
		MacroCalendarChartPresenter _presenter;

		Rectangle _generatedForBounds = Rectangle.Empty;

		public static void Parse(XNode node, DefinitionFile file)
		{
			UiView.Parse(node, file);
			MacroCalendarChartPresenter.Parse(node, file);

			DefinitionParser parser = new DefinitionParser(node);

			file["Data"] = parser.ParseDelegate("Data");
		}

		protected override bool Init(object controller, object binding, DefinitionFile definition)
		{
			if (!base.Init(controller, binding, definition))
				return false;

			DefinitionFileWithStyle definitionWithStyle = new DefinitionFileWithStyle(definition, typeof(UiMacroCalendarChart));

			MacroCalendarChartData data = DefinitionResolver.Get<MacroCalendarChartData>(Controller, Binding, definitionWithStyle["Data"], null);

			switch (data.ChartType)
			{
				case ChartTypeValue.Block:
					_presenter = new MacroCalendarBlockChartPresenter(data);
					break;

				case ChartTypeValue.Linear:
					_presenter = new MacroCalendarLinearChartPresenter(data);
					break;
			}

			// Any other chart type leaves no presenter and Init returns false.
			if (_presenter == null)
				return false;

			_presenter.Init(Controller, Binding, definitionWithStyle);
			return true;
		}

		protected override void Draw(ref UiViewDrawParameters parameters)
		{
			base.Draw(ref parameters);
			// Drawn after base.Draw, so the chart is painted over whatever the base view draws.
			_presenter.Draw(parameters.DrawBatch, ScreenBounds, parameters.Opacity);
		}
	}
}

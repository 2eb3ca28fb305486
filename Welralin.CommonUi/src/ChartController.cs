/*
 * Wraps an InstrumentContent as a UI controller. It asks the content for its chart as soon as the
 * controller is built and exposes that chart for binding. A hold gesture is passed on to the
 * content's panel controller as a "more" click.
 */
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Views;
using Welralin.CommonUi.Charts;
using Sitana.Framework.Ui.Core;
using Sitana.Framework;
using Sitana.Framework.Input.Interfaces;
using Sitana.Framework.Diagnostics;
using Sitana.Framework.Ui.Toasts;
using Welralin.CommonUi.Views;
using Sitana.Framework.Content;
using ElteVex.Provider;
using static ElteVex.Provider.AvailableProviders;
using ElteVex.Interfaces;
using ElteVex.Containers;
using ElteVex.Provider.Components.History;
using Sitana.Framework.Cs;
using Microsoft.Xna.Framework;
using System.Runtime.CompilerServices;

namespace Welralin.CommonUi
{
	public class ChartController : UiController
	{
		InstrumentContent _content;

		public Chart Chart => _content.Chart;

		public ChartController(InstrumentContent content)
		{
			_content = content;
			// Each controller makes this request once, during construction, before anything can
			// read Chart.
			_content.RequestChart();
		}

		public void OnHold()
		{
            _content.PanelController.OnClickedMore();
        }
	}
}

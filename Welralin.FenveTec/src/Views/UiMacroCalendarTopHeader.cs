/*
 * Reads the markup attributes of a calendar header view into its definition file. Parse first runs
 * the base view parsing, then stores Narrow as a boolean, the time, country and report widths as
 * Length values, and Time as a string.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Graphics;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Data;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;
namespace Welralin.FenveTec.Views {
    /// <summary>
    /// Macro calendar top header view class
    /// </summary>
    public class UiMacroCalendarTopHeader : UiView {
        #region Static Interface

        public static void Parse(XNode node, DefinitionFile file ) {
            UiView.Parse(node, file );
            
            DefinitionParser parser = new DefinitionParser(node);

            file["Narrow"] = parser.ParseBoolean("Narrow");

            // These widths are stored as Length values, which the other views here turn into
            // pixels through Compute against the available width.
            file["TimeWidth"] = parser.ParseLength("TimeWidth");
            file["CountryWidth"] = parser.ParseLength("CountryWidth");
            file["ReportWidth"] = parser.ParseLength("ReportWidth");
            file["Time"] = parser.ParseString("Time");
            file["Time"] = parser.ParseString("Time");
        }

        #endregion
    }
}

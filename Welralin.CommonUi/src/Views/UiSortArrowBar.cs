/*
 * Draws a sort-direction arrow at the horizontal position of the currently selected table column.
 * Parse collects numbered column positions C0, C1, … with alignments A0, A1, …, stopping at the
 * first missing Cn, along with the arrow texture, colors, scale and the selection and direction
 * values. Init resolves these into lists and shared values. Draw reads the selection and direction
 * from the shared values every frame, so a change to either shows on the next draw without
 * touching this view.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Tabs.Ui.Views;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Views.Parameters;
using Sitana.Framework.Xml;

namespace Welralin.CommonUi.Views
{
    public class UiSortArrowBar : UiView
    {
        #region Public static methods

        public static void Parse(XNode node, DefinitionFile file)
        {
            UiView.Parse(node, file);

            DefinitionParser parser = new DefinitionParser(node);

            List<object> columnPositions = new List<object>();
            List<object> columnAligns = new List<object>();

            // The loop ends at the first index without a Cn attribute, so C0, C1, C3 yields two
            // columns and C3 is ignored.
            int index = 0;
            while (true)
            {
                string name = string.Format("C{0}", index);
                if (!node.HasAttribute(name))
                {
                    break;
                }

                columnPositions.Add(parser.ParseLength(name));

                name = string.Format("A{0}", index);
                columnAligns.Add(parser.ParseEnum<HorizontalContentAlignment>(name));

                index++;
            }

            // With no columns the keys stay unset; Init then leaves both lists empty and Draw
            // never draws an arrow.
            if (columnPositions.Count > 0)
            {
                file["Positions"] = columnPositions;
                file["Aligns"] = columnAligns;
            }

            file["Selection"] = parser.ParseDelegate("Selection");
            file["Ascending"] = parser.ParseBoolean("Ascending");
            file["ArrowColor"] = parser.ParseColor("ArrowColor");
            file["BackgroundColor"] = parser.ParseColor("BackgroundColor");
            file["Scale"] = parser.ParseDouble("Scale");
            file["Arrow"] = parser.ParseResource<Texture2D>("Arrow");
        }

        #endregion

        #region Protected methods

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            if (!base.Init(controller, binding, definition))
            {
                return false;
            }

            DefinitionFileWithStyle file = new DefinitionFileWithStyle(definition, typeof(UiSortArrowBar));

            _image = DefinitionResolver.Get(Controller, Binding, file["Arrow"], (Texture2D)null);
            _scale = DefinitionResolver.Get(Controller, Binding, file["Scale"], 1.0);

            _arrowColor = DefinitionResolver.GetColorWrapper(Controller, Binding, file["ArrowColor"]) ?? new ColorWrapper();
            _backgroundColor = DefinitionResolver.GetColorWrapper(Controller, Binding, file["BackgroundColor"]) ?? new ColorWrapper(Color.Transparent);

            // Direction defaults to ascending and the selection to the Name column when the
            // definition gives none.
            _ascending = DefinitionResolver.GetShared(Controller, Binding, file["Ascending"], true);
            _selection = DefinitionResolver.GetShared(Controller, Binding, file["Selection"],
                TableSortColumn.Name);

            _columnPositions = new List<Length>();
            _columnAligns = new List<HorizontalContentAlignment>();

            List<object> posDefinition = file["Positions"] as List<object>;
            List<object> alignDefinition = file["Aligns"] as List<object>;        

            if (posDefinition != null)
            {
                for (int i = 0; i < posDefinition.Count; i++)
                {
                    // Each position is resolved separately, falling back to Length.Zero;
                    // alignments fall back to Center.
                    _columnPositions.Add(DefinitionResolver.Get(Controller, Binding, posDefinition[i], Length.Zero));
                }
            }

            if (alignDefinition != null)
            {
                for (int i = 0; i < alignDefinition.Count; i++)
                {
                    _columnAligns.Add(DefinitionResolver.Get(Controller, Binding, alignDefinition[i]
                        , HorizontalContentAlignment.Center));
                }
            }

            return true;
        }

        protected override void Draw(ref UiViewDrawParameters parameters)
        {
            // The base view is drawn before any check below, so it still appears when the arrow is
            // skipped.
            base.Draw(ref parameters);

            Color arrowColor = _arrowColor.Value * parameters.Opacity;
            if (arrowColor.A == 0)
            {
                return;
            }

            // The selected column enum is used as a list index; it must be within both lists, so a
            // selection of 3 with only two columns draws no arrow.
            int column = (int)_selection.Value;
            if (column < 0 || column >= _columnPositions.Count || column >= _columnAligns.Count)
            {
                return;
            }
            Length columnLength = _columnPositions[column];
            // The column offset is computed relative to the view's own width.
            int pos = columnLength.Compute(Bounds.Width);
            HorizontalContentAlignment align = _columnAligns[column];
            bool asc = _ascending.Value;

            Rectangle a = ScreenBounds;
            // Ascending reads the texture from its bottom edge with a negative height, so the
            // arrow is drawn upside down compared with descending.
            Rectangle b = asc
                ? new Rectangle(0, _image.Height, _image.Width, -_image.Height)
                : new Rectangle(0, 0, _image.Width, _image.Height);

            // The on-screen size is scale × UiUnit.Unit × texture size, rounded up; e.g. scale 1,
            // unit 1.5 and a 16 px texture give 24 px.
            int w = (int)System.Math.Ceiling(_scale * UiUnit.Unit * _image.Width);
            int h = (int)System.Math.Ceiling(_scale * UiUnit.Unit * _image.Height);

            a.Width = w;
            a.Height = h;
            a.X += pos;
            // Moving up by half the height centres the arrow vertically on the view's top edge.
            a.Y -= a.Height / 2;

            // Left puts the arrow's left edge at the column position, Center its middle and Right
            // its right edge; any other value is treated like Left.
            switch (align)
            {
                case HorizontalContentAlignment.Left:
                    break;

                case HorizontalContentAlignment.Center:
                    a.X -= a.Width / 2;
                    break;

                case HorizontalContentAlignment.Right:
                    a.X -= a.Width;
                    break;
            }

            parameters.DrawBatch.DrawImage(_image, a, b, arrowColor);
        }
        #endregion

        #region Fields

        // Settings
        private List<Length> _columnPositions;
        private List<HorizontalContentAlignment> _columnAligns;
        private SharedValue<TableSortColumn> _selection;
        private SharedValue<bool> _ascending;
        private ColorWrapper _arrowColor;
        private ColorWrapper _backgroundColor;
        private Texture2D _image;
        private double _scale;

        #endregion
    }
}

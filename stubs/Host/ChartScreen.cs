// Stand-in for the phone's screen: what a drawn chart shows (UiNomChart draws nothing headless),
// read from the chart's own model: its type and interval, the points in view (of all), and the
// last value in view of each series and indicator.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using ElteVex.Pointers;
using Sitana.Framework.Ui.Views;
using Welralin.CommonUi.Charts;
using Welralin.CommonUi.Views;

namespace Host
{
    static class ChartScreen
    {
        static readonly string[] Series = { "Value", "Open", "Min", "Max", "Volume", "Lop" };

        public static string Text(UiView view)
        {
            if (!(view is UiNomChart) || !(Get(view, "_chart") is Chart chart))
                return null;
            var model = (ChartModel)Get(chart, "_model");
            var zoom = (ChartZoomManipulator)Get(chart, "_zoomManipulator");
            object sync = Get(chart, "_chartSynchronization");
            Monitor.Enter(sync);
            try
            {
                int count = (int)Get(model, "RecordCount"), last = Math.Min(zoom.LastIndex, count - 1);
                var parts = new List<string>
                {
                    Get(chart, "ChartType") + ", " + model.GetType().GetMethod("GenerateDescription", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(model, new object[] { false }),
                    (count == 0 ? 0 : last - zoom.FirstIndex + 1) + " of " + count + " points",
                };
                foreach (string name in Series)
                    if (Get(model, name + "Series") is List<double> values && last >= 0 && last < values.Count)
                        parts.Add(name + " " + Number(values[last]));
                foreach (PointerBase pointer in (List<PointerBase>)Get(model, "_pointers"))
                    parts.Add(pointer.GetLabel(CultureInfo.InvariantCulture) + " " + string.Join("/", Enumerable.Range(0, pointer.OutputSeriesCount)
                        .Select(i => pointer.OutputSeries(i)).Select(values => last >= 0 && last < values.Count ? Number(values[last]) : "-")));
                return string.Join(", ", parts);
            }
            finally
            {
                Monitor.Exit(sync);
            }
        }

        static string Number(double value) => value.ToString("0.####", CultureInfo.InvariantCulture);

        internal static object Get(object from, string name)
        {
            const BindingFlags members = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type type = from.GetType(); type != null; type = type.BaseType)
            {
                if (type.GetField(name, members) is FieldInfo field)
                    return field.GetValue(from);
                if (type.GetProperty(name, members) is PropertyInfo property)
                    return property.GetValue(from);
            }
            return null;
        }
    }
}

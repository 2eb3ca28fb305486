/*
 * Common base for filter rows: an enabled flag that starts true, and the click delegate type used
 * by derived rows.
 */
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Views;

namespace Welralin.FenveTec.DataObjects
{
    public class FilterItemBase
    {
        public delegate void OnButtonClickDelegate(UiView sender);

        public SharedValue<bool> IsEnabled { get; } = new SharedValue<bool>(true);
    }
}

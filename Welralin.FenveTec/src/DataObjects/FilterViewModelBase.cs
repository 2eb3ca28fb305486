/*
 * Base for filter panels. It holds the list of filter rows, flags for the expanded and selected
 * states and a caption, and leaves toggling, accepting and clearing to derived classes.
 */
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Binding;

namespace Welralin.FenveTec.DataObjects
{
    public abstract class FilterViewModelBase
    {
        public readonly ItemsList<FilterItemBase> ButtonItems = new ItemsList<FilterItemBase>();
        public readonly SharedValue<bool> IsFilterExpanded = new SharedValue<bool>(false);
        public readonly SharedValue<bool> IsFilterSelected = new SharedValue<bool>(false);
        public readonly SharedString FilterSelectedCaption = new SharedString();

        public abstract void ToggleFilterVisible();
        public abstract void AcceptFilter();
        public abstract void ClearFilter();
    }
}

// Stand-in for the Android API: android.view.ViewGroup.
using System.Collections.Generic;

namespace Android.Views
{
    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public int ChildCount => _children.Count;

        /// <summary>
        /// Android throws for a child that has a parent; no check here.
        /// </summary>
        public void AddView(View child)
        {
            child.Parent = this;
            _children.Add(child);
        }

        public override View FindViewById(int id)
        {
            View found = base.FindViewById(id);
            for (int i = 0; found == null && i < _children.Count; i++)
                found = _children[i].FindViewById(id);
            return found;
        }
    }
}

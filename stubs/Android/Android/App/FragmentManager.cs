// Stand-in for the Android API: android.app.FragmentManager (dialog fragments by tag).
using System.Collections.Generic;

namespace Android.App
{
    public class FragmentManager : Java.Lang.Object
    {
        private readonly Dictionary<string, DialogFragment> _fragments = new Dictionary<string, DialogFragment>();

        internal FragmentManager(Activity activity) { Activity = activity; }

        internal Activity Activity { get; }

        /// <summary>The fragments shown.</summary>
        public IEnumerable<DialogFragment> Fragments => _fragments.Values;

        /// <summary>The fragment shown under the tag, or null once it is dismissed.</summary>
        public DialogFragment FindFragmentByTag(string tag) => _fragments.TryGetValue(tag, out DialogFragment fragment) ? fragment : null;

        internal void Add(string tag, DialogFragment fragment) => _fragments[tag] = fragment;

        internal void Remove(DialogFragment fragment)
        {
            foreach (var pair in _fragments)
                if (pair.Value == fragment)
                {
                    _fragments.Remove(pair.Key);
                    return;
                }
        }
    }
}

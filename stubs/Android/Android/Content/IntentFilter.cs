// Stand-in for the Android API: android.content.IntentFilter (matched on the action).
using System.Collections.Generic;

namespace Android.Content
{
    public class IntentFilter : Java.Lang.Object
    {
        private readonly HashSet<string> _actions = new HashSet<string>();

        public void AddAction(string action) => _actions.Add(action);

        public bool HasAction(string action) => _actions.Contains(action);
    }
}

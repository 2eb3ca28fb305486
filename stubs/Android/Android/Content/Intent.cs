// Stand-in for the Android API: android.content.Intent, with its extras in a real Bundle.
using Android.OS;

namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionScreenOn = "android.intent.action.SCREEN_ON";
        public const string ActionScreenOff = "android.intent.action.SCREEN_OFF";

        private Bundle _extras;

        public Intent() { }

        public Intent(string action) { Action = action; }

        public Intent(Context packageContext, System.Type type) { ComponentType = type; }

        public string Action { get; set; }

        /// <summary>The activity or service class the intent is addressed to.</summary>
        public System.Type ComponentType { get; }

        /// <summary>Null until an extra has been put, as on Android.</summary>
        public Bundle Extras => _extras;

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, string value) => Put(name, value);

        public bool HasExtra(string name) => _extras != null && _extras.Values.ContainsKey(name);

        /// <summary>The extra if it is a string, else null.</summary>
        public string GetStringExtra(string name) => _extras != null && _extras.Values.TryGetValue(name, out object value) ? value as string : null;

        private Intent Put(string name, object value)
        {
            (_extras ??= new Bundle()).Values[name] = value;
            return this;
        }
    }
}

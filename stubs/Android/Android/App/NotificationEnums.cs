// Stand-in for the Android API: the notification constants of android.app (Android's values).
using System;

namespace Android.App
{
    public enum NotificationVisibility
    {
        Secret = -1,
        Private = 0,
        Public = 1,
    }

    /// <summary>
    /// Android also has Min (-2) and Max (2), which this stub lacks.
    /// </summary>
    public enum NotificationPriority
    {
        Low = -1,
        Default = 0,
        High = 1,
    }

    public enum NotificationImportance
    {
        Low = 2,
        Default = 3,
        High = 4,
    }

    [Flags]
    public enum NotificationDefaults
    {
        Sound = 1,
        Vibrate = 2,
        Lights = 4,
        All = -1,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Mutable = 0x02000000,
        UpdateCurrent = 0x08000000,
    }
}

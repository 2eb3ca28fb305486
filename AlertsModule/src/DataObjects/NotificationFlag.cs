using System;

namespace AlertsModule.DataObjects
{
    /// <summary>
    /// Channels an alert is sent by; sent as an int.
    /// </summary>
    [Flags]
    public enum NotificationFlag
    {
        Push = 1,
        Sound = 2,
        Window = 4,
        Email = 8,
        Sms = 16,
        SpecificMessage = 32
    }
}

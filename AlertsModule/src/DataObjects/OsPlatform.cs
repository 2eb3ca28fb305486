/*
 * Mobile platform codes sent with a push token; Android, with code 1, is the only value.
 */
namespace AlertsModule.DataObjects
{
    public enum OsPlatform
    {
        Android = 1
    }
}

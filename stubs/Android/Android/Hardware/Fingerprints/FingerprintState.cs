// Stand-in for the Android API: the fingerprint acquired/error codes of android.hardware.fingerprint
// (Android's values; acquired and error codes share numbers, as they do there).
namespace Android.Hardware.Fingerprints
{
    public enum FingerprintState
    {
        AcquiredGood = 0,
        AcquiredPartial = 1,
        AcquiredInsufficient = 2,
        AcquiredImagerDirty = 3,
        AcquiredTooSlow = 4,
        AcquiredTooFast = 5,

        ErrorHwUnavailable = 1,
        ErrorUnableToProcess = 2,
        ErrorTimeout = 3,
        ErrorNoSpace = 4,
        ErrorCanceled = 5,
        ErrorLockout = 7,
        ErrorVendor = 8,
        ErrorLockoutPermanent = 9,
        ErrorUserCanceled = 10,
        ErrorNoFingerprints = 11,
        ErrorHwNotPresent = 12,
    }
}

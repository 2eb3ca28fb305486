// Stand-in for the Android support library: android.support.v4.hardware.fingerprint.
// FingerprintManagerCompat. There is no sensor: the device's state is set by the host, and a
// running authentication ends only when the host or a test calls Succeed, Reject, Help or Error
// (or the code cancels it, which reports ErrorCanceled as on Android).
using Android.Content;
using Android.Hardware.Fingerprints;
using Android.OS;
using Android.Support.V4.OS;

namespace Android.Support.V4.Hardware.Fingerprint
{
    public class FingerprintManagerCompat : Java.Lang.Object
    {
        private static readonly FingerprintManagerCompat _device = new FingerprintManagerCompat();

        private AuthenticationCallback _callback;
        private CryptoObject _crypto;

        public bool IsHardwareDetected { get; set; }

        public bool HasEnrolledFingerprints { get; set; }

        /// <summary>True while an authentication waits for a finger.</summary>
        public bool IsAuthenticating
        {
            get { lock (this) return _callback != null; }
        }

        public static FingerprintManagerCompat From(Context context) => _device;

        public void Authenticate(CryptoObject crypto, int flags, CancellationSignal cancel, AuthenticationCallback callback, Handler handler)
        {
            if (cancel != null && cancel.IsCanceled)
                return;
            lock (this)
            {
                _callback = callback;
                _crypto = crypto;
            }
            cancel?.SetOnCancel(() =>
            {
                if (End(out _, callback) != null)
                    callback.OnAuthenticationError((int)FingerprintState.ErrorCanceled, new Java.Lang.JavaValue("Fingerprint operation canceled."));
            });
        }

        /// <summary>An enrolled finger matched: ends the authentication with success.</summary>
        public bool Succeed()
        {
            AuthenticationCallback callback = End(out CryptoObject crypto);
            callback?.OnAuthenticationSucceeded(new AuthenticationResult(crypto));
            return callback != null;
        }

        /// <summary>A finger was read but did not match; the authentication goes on.</summary>
        public bool Reject()
        {
            AuthenticationCallback callback;
            lock (this)
                callback = _callback;
            callback?.OnAuthenticationFailed();
            return callback != null;
        }

        /// <summary>A hint (an Acquired* code of FingerprintState); the authentication goes on.</summary>
        public bool Help(int helpCode)
        {
            AuthenticationCallback callback;
            lock (this)
                callback = _callback;
            callback?.OnAuthenticationHelp(helpCode, new Java.Lang.JavaValue(((FingerprintState)helpCode).ToString()));
            return callback != null;
        }

        /// <summary>A terminal error (an Error* code of FingerprintState): ends the authentication.</summary>
        public bool Error(int errorCode)
        {
            AuthenticationCallback callback = End(out _);
            callback?.OnAuthenticationError(errorCode, new Java.Lang.JavaValue(((FingerprintState)errorCode).ToString()));
            return callback != null;
        }

        /// <summary>Ends the running authentication (only if it is the given one) and gives its callback.</summary>
        private AuthenticationCallback End(out CryptoObject crypto, AuthenticationCallback only = null)
        {
            lock (this)
            {
                AuthenticationCallback callback = _callback;
                crypto = null;
                if (only != null && only != callback)
                    return null;
                crypto = _crypto;
                _callback = null;
                _crypto = null;
                return callback;
            }
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result) { }

            public virtual void OnAuthenticationError(int errMsgId, Java.Lang.ICharSequence errString) { }

            public virtual void OnAuthenticationFailed() { }

            public virtual void OnAuthenticationHelp(int helpMsgId, Java.Lang.ICharSequence helpString) { }
        }

        public class AuthenticationResult : Java.Lang.Object
        {
            internal AuthenticationResult(CryptoObject crypto) { CryptoObject = crypto; }

            public CryptoObject CryptoObject { get; }
        }

        public class CryptoObject : Java.Lang.Object
        {
            public CryptoObject(Java.Security.Signature signature) { Signature = signature; }

            public Java.Security.Signature Signature { get; }
        }
    }
}

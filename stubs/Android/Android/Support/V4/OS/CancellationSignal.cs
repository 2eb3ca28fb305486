// Stand-in for the Android support library: android.support.v4.os.CancellationSignal.
using System;

namespace Android.Support.V4.OS
{
    public class CancellationSignal : Java.Lang.Object
    {
        private Action _onCancel;

        public bool IsCanceled { get; private set; }

        public void Cancel()
        {
            Action onCancel;
            lock (this)
            {
                if (IsCanceled)
                    return;
                IsCanceled = true;
                onCancel = _onCancel;
            }
            onCancel?.Invoke();
        }

        /// <summary>
        /// Android runs a listener set after cancel at once; this doesn't.
        /// </summary>
        internal void SetOnCancel(Action onCancel)
        {
            lock (this)
                _onCancel = onCancel;
        }
    }
}

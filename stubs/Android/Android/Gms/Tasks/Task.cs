// Stand-in for Google Play services: com.google.android.gms.tasks.Task. It completes only when the
// host or a test calls SetResult; listeners added later are called at once.
using System.Collections.Generic;
using Android.App;

namespace Android.Gms.Tasks
{
    public class Task : Java.Lang.Object
    {
        private readonly List<IOnSuccessListener> _onSuccess = new List<IOnSuccessListener>();
        private Java.Lang.Object _result;

        public bool IsComplete { get; private set; }

        public Task AddOnSuccessListener(Activity activity, IOnSuccessListener listener)
        {
            lock (_onSuccess)
                if (!IsComplete)
                {
                    _onSuccess.Add(listener);
                    return this;
                }
            listener.OnSuccess(_result);
            return this;
        }

        public void SetResult(Java.Lang.Object result)
        {
            lock (_onSuccess)
            {
                if (IsComplete)
                    throw new Java.Lang.Exception("IllegalStateException: Task is already complete");
                IsComplete = true;
                _result = result;
            }
            _onSuccess.ForEach(l => l.OnSuccess(result));
        }
    }
}

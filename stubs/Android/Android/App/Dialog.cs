// Stand-in for the Android API: android.app.Dialog. Nothing is drawn; the host reads and answers
// a shown dialog through its subclass.
using System;
using Android.Content;
using Android.Views;

namespace Android.App
{
    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context) { Context = context; }

        public Context Context { get; }

        public string Title { get; private set; }

        public bool IsShowing { get; private set; }

        public event EventHandler ShowEvent;

        internal event Action Dismissed;

        /// <summary>The view tree the dialog holds.</summary>
        protected View ContentView { get; set; }

        public void SetTitle(string title) => Title = title;

        public bool RequestWindowFeature(int featureId) => true;

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById(id) as T;

        public void Show()
        {
            IsShowing = true;
            ShowEvent?.Invoke(this, EventArgs.Empty);
        }

        public void Dismiss()
        {
            if (!IsShowing)
                return;
            IsShowing = false;
            Dismissed?.Invoke();
        }

        /// <summary>Closes the dialog without an answer, as the back key does.</summary>
        public void Cancel() => Dismiss();
    }
}

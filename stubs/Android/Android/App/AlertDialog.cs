// Stand-in for the Android API: android.app.AlertDialog with its Builder. PressPositiveButton is
// the host's tap on the button.
using System;
using Android.Content;

namespace Android.App
{
    public class AlertDialog : Dialog
    {
        protected AlertDialog(Context context) : base(context) { }

        public string Message { get; private set; }

        public string PositiveButtonText { get; private set; }

        public bool Cancelable { get; private set; } = true;

        private EventHandler<DialogClickEventArgs> _positive;

        public void PressPositiveButton()
        {
            Dismiss();
            _positive?.Invoke(this, new DialogClickEventArgs(-1));
        }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog _dialog;

            public Builder(Context context) { _dialog = new AlertDialog(context); }

            public Builder SetTitle(string title)
            {
                _dialog.SetTitle(title);
                return this;
            }

            public Builder SetMessage(string message)
            {
                _dialog.Message = message;
                return this;
            }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler)
            {
                _dialog.PositiveButtonText = text;
                _dialog._positive = handler;
                return this;
            }

            public Builder SetCancelable(bool cancelable)
            {
                _dialog.Cancelable = cancelable;
                return this;
            }

            /// <summary>
            /// Returns the same dialog on every call, so Set calls made afterwards still change it;
            /// Android's builder makes a new dialog each time.
            /// </summary>
            public AlertDialog Create() => _dialog;
        }
    }
}

/*
 * Shows a password prompt and lets an async caller await the result. Show stores a callback,
 * resets the state through Init, displays the box and then waits on a background task until a
 * static wait handle is set. Both Login and cancel end in Close, which hides the box, records
 * whether it was cancelled and sets the handle. Show then wakes and returns true only for a
 * verified entry that was not cancelled.
 */
using Welralin.CommonUi;
using Welralin.CommonUi.BiometricAuthentication;
using Welralin.CommonUi.Views;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Input.Interfaces;
using Sitana.Framework.Misc;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.Views;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welralin.CommonUi
{
    public class AuthorizationController : UiController, IBackable
    {
        private const string AUTHORIZATION = "AuthorizarionBox";
        private const string PASSWORD = "AuthorizationPassword";

        public static AuthorizationController Current { get; private set; }

        public SharedValue<bool> EnableUserFields = new SharedValue<bool>();
        public SharedValue<bool> EnablePasswordFields = new SharedValue<bool>();
        public readonly SharedString EnableMsg = new SharedString();

        public readonly SharedString Password = new SharedString();
        public readonly SharedString Message = new SharedString();
        private static ManualResetEventSlim _waitForEnd = new ManualResetEventSlim(false);

        public bool IsCanceled { get; private set; }

        private bool _isValid;

        private Action<string> _sendValidPassword;

        public AuthorizationController()
        {
            // Only one instance may exist: Current points to it, and a second construction throws.
            if (Current != null)
            {
                throw new Exception("Only one AuthorizationController is allowed.");
            }

            Current = this;
        }

        /// <summary>
        /// Displays AuthorizationController
        /// </summary>
        /// <param name="SendValidPassword">Clbk to call if valid password is entered</param>
        /// <returns></returns>
        public async Task<bool> Show(Action<string> SendValidPassword)
        {
            try
            {
                _sendValidPassword = SendValidPassword;
                Init();
                ShowElement(AUTHORIZATION);
                Focus(PASSWORD);
                ExtendedKeyboardManager.Instance.Add(this);
                // The blocking Wait runs on a thread-pool thread, so the UI thread stays free to
                // handle the Login or cancel that sets the handle.
                await Task.Run(() => { _waitForEnd.Wait(); });
                return _isValid && !IsCanceled;
            }
            catch (Exception)
            {
                // Releases the handle on failure so nothing stays blocked on it; Show then returns
                // false.
                _waitForEnd.Set();
            }

            return false;
        }

        public void Init()
        {
            _waitForEnd.Reset();
            IBiometricAuthenticationHelper bioHelper = Services.Get<IBiometricAuthenticationHelper>();
            // IsCanceled starts true and becomes false only when Login closes the box.
            IsCanceled = true;
            EnablePasswordFields.Value = true;
            EnableMsg.StringValue = bioHelper.Dictionary(":BiometricEnableScann");
            Message.StringValue = bioHelper.Dictionary(":BiometricSecurityAuthenticationMessage");
            Password.StringValue = string.Empty;
        }

        /// <summary>
        /// A password that passes ValidateLogin is checked against the stored user name and is
        /// passed to the callback only if it verifies. The box is closed with IsCanceled false
        /// either way, so Show returns the verification result.
        /// </summary>
        public void Login()
        {
            if (ValidateLogin())
            {
                var nsp = Services.Get<NomServiceProvider>();

                _isValid = nsp.VerifyLoggedAccount(Services.Get<AuthorizationSettings>().UserName, Find<UiEditBoxEx>(PASSWORD).Text.StringValue);
                
                if (_isValid)
                {
                    _sendValidPassword?.Invoke(Find<UiEditBoxEx>(PASSWORD).Text.StringValue);
                }

                Close(false);
            }
        }

        public void OnCancel()
        {
            Close(true);
        }

        public void OnLoginEntered()
        {
        }

        private bool ValidateLogin()
        {
            // At least three characters are required: "ab" fails and "abc" passes.
            var result = Find<UiEditBoxEx>(PASSWORD).Text.Length > 2;

            Find<UiEditBoxEx>(PASSWORD).Invalid.Value = !result;

            if (!result)
            {
                // Leading '|' characters are trimmed from the password label before it is appended
                // to the prompt text.
                MessageBox.Message(AppDictionary.Instance[":FulifyLoginForm"] + AppDictionary.Instance[":Password"].TrimStart('|'), "");
            }

            return result;
        }

        private void Close(bool IsCancel)
        {
            HideElement(AUTHORIZATION);
            // IsCanceled is set before the handle, so Show reads the final value once it wakes.
            IsCanceled = IsCancel;
            _waitForEnd.Set();
            ExtendedKeyboardManager.Instance.Remove(this);
        }

        private bool Focus(string id)
        {
            // Focus is applied after a 0.2 delay through DelayedActionInvoker instead of at once.
            // The return value is always true.
            DelayedActionInvoker.Instance.AddAction(0.2f, (s) => Find<UiEditBox>(id).Focus());
            return true;
        }

        public bool OnBack()
        {
            // Back acts like cancel and always returns true.
            OnCancel();
            return true;
        }
    }
}

using System;
using System.Threading;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Input.Interfaces;
using Sitana.Framework.Misc;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Core;

namespace Welralin.CommonUi
{
    /// <summary>
    /// The message box that MessageBox shows. The definition binds Caption and Text (in a rich
    /// view when RichText is set), an OK button (OkVisible, OkText, OnOk), two buttons
    /// (TwoButtonsVisible, Button1Text/OnButton1, Button2Text/OnButton2) and a cancel button
    /// (CancelVisible, CancelText, OnCancel). Every button closes the box and then calls its
    /// delegate. Texts that start with ':' are dictionary keys.
    /// </summary>
    public class MessageBoxController : UiController, IBackable
    {
        public static MessageBoxController Current { get; private set; }

        public readonly SharedString Caption = new SharedString();
        public readonly SharedString Text = new SharedString();
        public readonly SharedValue<bool> RichText = new SharedValue<bool>();

        public readonly SharedValue<bool> OkVisible = new SharedValue<bool>();
        public readonly SharedString OkText = new SharedString();
        public readonly SharedValue<bool> TwoButtonsVisible = new SharedValue<bool>();
        public readonly SharedString Button1Text = new SharedString();
        public readonly SharedString Button2Text = new SharedString();
        public readonly SharedValue<bool> CancelVisible = new SharedValue<bool>();
        public readonly SharedString CancelText = new SharedString();

        /// <summary>
        /// Set while no box is shown.
        /// </summary>
        public readonly ManualResetEventSlim Wait4Close = new ManualResetEventSlim(true);

        public bool IsVisible { get; private set; }

        EmptyArgsVoidDelegate _onOk;
        EmptyArgsVoidDelegate _onButton1;
        EmptyArgsVoidDelegate _onButton2;
        EmptyArgsVoidDelegate _always;

        public MessageBoxController()
        {
            Current = this;
        }

        public void Show(string text, string caption, bool hideOk)
        {
            Show(text, caption, ":MessageBoxOK", hideOk, null);
        }

        public void Show(string text, string caption, string buttonLabel, bool hideOk, EmptyArgsVoidDelegate onClose)
        {
            Open(text, caption, false);
            OkVisible.Value = !hideOk;
            OkText.StringValue = Translate(buttonLabel);
            _onOk = onClose;
        }

        public void ShowYesNo(string text, string caption, EmptyArgsVoidDelegate yes, EmptyArgsVoidDelegate no, EmptyArgsVoidDelegate always)
        {
            ShowCustomTwoButtons(text, caption, false, yes, no, ":MessageBoxYes", ":MessageBoxNo");
            _always = always;
        }

        /// <summary>
        /// Cancel calls only the always delegate.
        /// </summary>
        public void ShowYesNoCancel(string text, string caption, EmptyArgsVoidDelegate yes, EmptyArgsVoidDelegate no, EmptyArgsVoidDelegate always)
        {
            ShowYesNo(text, caption, yes, no, always);
            CancelVisible.Value = true;
            CancelText.StringValue = Translate(":MessageBoxCancel");
        }

        public void ShowCustomTwoButtons(string text, string caption, bool forceRichEdit, EmptyArgsVoidDelegate onButton1, EmptyArgsVoidDelegate onButton2, string button1Text, string button2Text)
        {
            Open(text, caption, forceRichEdit);
            TwoButtonsVisible.Value = true;
            Button1Text.StringValue = Translate(button1Text);
            Button2Text.StringValue = Translate(button2Text);
            _onButton1 = onButton1;
            _onButton2 = onButton2;
        }

        public void OnOk()
        {
            Answer(_onOk);
        }

        public void OnButton1()
        {
            Answer(_onButton1);
        }

        public void OnButton2()
        {
            Answer(_onButton2);
        }

        public void OnCancel()
        {
            Answer(null);
        }

        /// <summary>
        /// Hides the box without calling any delegate.
        /// </summary>
        public void CloseMessageBox()
        {
            _onOk = _onButton1 = _onButton2 = _always = null;

            if (View != null)
            {
                View.Visible = false;
            }

            IsVisible = false;
            Singleton<ExtendedKeyboardManager>.Instance.Remove(this);
            Wait4Close.Set();
        }

        /// <summary>
        /// A box that is already shown is replaced, without calling its delegates.
        /// </summary>
        void Open(string text, string caption, bool richText)
        {
            CloseMessageBox();
            Wait4Close.Reset();
            Text.StringValue = Translate(text);
            Caption.StringValue = Translate(caption);
            RichText.Value = richText;
            OkVisible.Value = false;
            TwoButtonsVisible.Value = false;
            CancelVisible.Value = false;
            IsVisible = true;

            if (View != null)
            {
                View.Visible = true;
            }

            Singleton<ExtendedKeyboardManager>.Instance.Add(this);
        }

        void Answer(EmptyArgsVoidDelegate answer)
        {
            EmptyArgsVoidDelegate always = _always;
            CloseMessageBox();
            answer?.Invoke();
            always?.Invoke();
        }

        static string Translate(string text)
        {
            return !string.IsNullOrEmpty(text) && text.StartsWith(":") ? AppDictionary.Instance[text] : text ?? string.Empty;
        }

        /// <summary>
        /// Back answers like the button that dismisses the box: OK, cancel, or the second of two
        /// buttons. A box with no buttons stays, and back does nothing else while it is shown.
        /// </summary>
        bool IBackable.OnBack()
        {
            if (!IsVisible)
            {
                return false;
            }

            if (OkVisible.Value)
            {
                OnOk();
            }
            else if (CancelVisible.Value)
            {
                OnCancel();
            }
            else if (TwoButtonsVisible.Value)
            {
                OnButton2();
            }

            return true;
        }
    }
}

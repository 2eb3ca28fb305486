/*
 * Static entry points for showing, closing and awaiting the single current message box. Each show
 * or close call returns at once, without doing anything, if no MessageBoxController exists yet.
 * Otherwise the work is queued through UiTask.BeginInvoke rather than run on the calling thread.
 * The queued lambda reads MessageBoxController.Current when it runs, not when the call is made.
 */
namespace Welralin.CommonUi
{
    using System.Threading.Tasks;
    using Sitana.Framework;
    using Sitana.Framework.Cs;

    public class MessageBox
    {
        /// <summary>
        /// False when no controller exists.
        /// </summary>
        public static bool IsVisible
        {
            get { return MessageBoxController.Current != null && MessageBoxController.Current.IsVisible; }
        }

        /// <summary>
        /// The blocking wait on Wait4Close runs inside Task.Run, so the awaiting caller is not
        /// blocked. Visibility is checked when that task starts; if no box is visible then, the
        /// task finishes immediately.
        /// </summary>
        public static async Task WaitForCloseCurrentDialog()
        {
            await Task.Run(() => 
                                   {
                                       if (IsVisible)
                                       {
                                           MessageBoxController.Current.Wait4Close.Wait();
                                       }
                                   });
        }

        public static void Message(string text, string caption = "")
        {
            if (MessageBoxController.Current == null)
            {
                return;
            }

            UiTask.BeginInvoke(() => MessageBoxController.Current.Show(text, caption, false));
        }

        /// <summary>
        /// Shows the text with an empty caption; hideOk true hides the OK button.
        /// </summary>
        public static void Message(string text, bool hideOk)
        {
            if (MessageBoxController.Current == null)
            {
                return;
            }

            UiTask.BeginInvoke(() => MessageBoxController.Current.Show(text, string.Empty, hideOk));
        }

        /// <summary>
        /// OnClose is passed through to the controller together with the custom button label.
        /// </summary>
        public static void Message(string text, string caption, string buttonLabel, EmptyArgsVoidDelegate OnClose)
        {
            if (MessageBoxController.Current == null)
            {
                return;
            }

            UiTask.BeginInvoke(() => MessageBoxController.Current.Show(text, caption, buttonLabel, false, OnClose));
        }

        /// <summary>
        /// The yes, no and always callbacks may be null; they are forwarded unchanged.
        /// </summary>
        public static void YesNo(string text, string caption = "", EmptyArgsVoidDelegate yes = null, EmptyArgsVoidDelegate no = null, EmptyArgsVoidDelegate always = null)
        {
            if (MessageBoxController.Current == null)
            {
                return;
            }

            UiTask.BeginInvoke(() => MessageBoxController.Current.ShowYesNo(text, caption, yes, no, always));
        }

        public static void CustomTwoButtons(string text, string caption = "", EmptyArgsVoidDelegate onButton1 = null, EmptyArgsVoidDelegate onButton2 = null, string button1Text = "1", string button2Text = "2", bool forceRichEdit = false)
        {
            if (MessageBoxController.Current == null)
            {
                return;
            }

            // Note that forceRichEdit moves from last parameter here to third argument in the
            // controller call.
            UiTask.BeginInvoke(() => MessageBoxController.Current.ShowCustomTwoButtons(text, caption, forceRichEdit, onButton1, onButton2, button1Text, button2Text));
        }

        public static void YesNoCancel(string text, string caption = "", EmptyArgsVoidDelegate yes = null, EmptyArgsVoidDelegate no = null, EmptyArgsVoidDelegate always = null)
        {
            if (MessageBoxController.Current == null)
            {
                return;
            }

            UiTask.BeginInvoke(() => MessageBoxController.Current.ShowYesNoCancel(text, caption, yes, no, always));
        }

        public static void Close()
        {
            if (MessageBoxController.Current == null)
            {
                return;
            }

            UiTask.BeginInvoke(() => MessageBoxController.Current.CloseMessageBox());
        }
    }
}

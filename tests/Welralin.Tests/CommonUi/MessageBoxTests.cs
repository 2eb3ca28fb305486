/*
 * Runs the shared MessageBox and one MessageBoxController through a cycle: requests are queued and
 * take effect only when UiTask.Process runs, which then fills the controller's text and button
 * flags.
 */
using Sitana.Framework;
using Sitana.Framework.Input.Interfaces;
using Welralin.CommonUi;
using Xunit;

namespace Welralin.Tests.CommonUi
{
    public class MessageBoxTests
    {
        [Fact]
        public void AnsweredBoxClosesAndCallsItsDelegates()
        {
            var box = new MessageBoxController();
            string answers = "";

            MessageBox.YesNo("Sure?", ":Caption", () => answers += "yes", () => answers += "no", () => answers += "+always");
            Assert.False(MessageBox.IsVisible); // queued for the UI loop
            UiTask.Process();

            Assert.True(MessageBox.IsVisible);
            Assert.Equal("Sure?", box.Text.StringValue);
            Assert.True(box.TwoButtonsVisible.Value);
            Assert.False(box.OkVisible.Value);
            Assert.False(box.Wait4Close.IsSet);

            // The second button runs the second delegate and then the third one, hides the box and
            // sets Wait4Close.
            box.OnButton2();
            Assert.Equal("no+always", answers);
            Assert.False(MessageBox.IsVisible);
            Assert.True(box.Wait4Close.IsSet);

            MessageBox.Message("Sending...", true); // no button: back cannot close it
            UiTask.Process();
            // OnBack reports the press as handled but leaves the box shown; Close needs its own
            // Process to hide it, and no delegate runs.
            Assert.True(((IBackable)box).OnBack());
            Assert.True(MessageBox.IsVisible);
            MessageBox.Close();
            UiTask.Process();
            Assert.False(MessageBox.IsVisible);
            Assert.Equal("no+always", answers);
        }
    }
}

/*
 * Event data for a message: its text and a numeric message id, both fixed at construction.
 */
using System;

namespace ElteVex.EventArguments
{
    public class UserMessageEventsArgs : EventArgs
    {
        public string Text
        {
            get;
            private set;
        }

        public int MessageId
        {
            get;
            private set;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public UserMessageEventsArgs(string text, int messageId)
        {
            Text = text;
            MessageId = messageId;
        }
    }
}

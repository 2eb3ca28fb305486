/*
 * Builds a two-line summary of a news entry for a compact message list. It takes an optional
 * bracketed prefix of the first message as its time text and the second message, trimmed, as the
 * second line. CompareTo orders newest first, then by higher Id. The protected constructor leaves
 * every field at its default except Id, which it sets to int.MinValue.
 */
using System;
using EvroMex.MessagesReceived;

namespace Welralin.FenveTec.DataObject
{
    public class OutlookMessage
    {
        public readonly int Id;
        public readonly string Time;
        public readonly string Line1;
        public readonly string Line2;
        public readonly DateTime MessageTime;
        protected OutlookMessage()
        {
            Id = int.MinValue;
        }
        public OutlookMessage(News news)
        {
            Id = news.NewsId;
            Time = string.Empty;
            var firstMessage = news.Messages[0];
            var line1 = firstMessage;
            // For "[12:00] Hello", Time becomes "12:00" and Line1 becomes "Hello"; without a
            // closing bracket the whole message stays as Line1.
            if (firstMessage.StartsWith("["))
            {
                var endIndex = firstMessage.IndexOf(']');
                if (endIndex > 0)
                {
                    line1 = firstMessage.Substring(endIndex + 1).Trim();
                    Time = firstMessage.Substring(1, endIndex - 1);
                }
            }
            Line1 = line1;

            // A send time, when present, overrides any bracketed time text.
            if (news.Time.HasValue)
            {
                Time = news.Time.Value.ToString("HH:mm:ss");
                MessageTime = news.Time.Value;
            }
            else
            {
                MessageTime = DateTime.Now;
            }


            if (news.Messages.Count > 1)
            {
                Line2 = news.Messages[1].Trim();
            }
            else
            {
                Line2 = string.Empty;
            }
        }

        public int CompareTo(OutlookMessage other)
        {
            if (MessageTime < other.MessageTime)
            {
                return 1;
            }
            if (MessageTime > other.MessageTime)
            {
                return -1;
            }
            if (Id < other.Id)
            {
                return 1;
            }
            if (Id > other.Id)
            {
                return -1;
            }
            return 0;
        }
    }
}

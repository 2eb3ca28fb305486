/*
 * Parses a U28 list message whose items are either dates or playlist ids, chosen by the type
 * field, and hands the result to the message processor. Fields arrive one at a time through
 * ParseSpecificField. Type field 10687 must come before field 10678, which creates the list, and
 * before the items in 10680, since both branch on MsgType as it stands when they arrive.
 */
using EvroMex.MessagesSend;
using System;
using System.Collections.Generic;

namespace EvroMex.MessagesReceived
{
    public class NorsavanDataList : Answer
    {
        internal RequestId UserRequestId { get; private set; }

        internal MessagesType MsgType { get; private set; }

        public List<DateTime> DateList { get; private set; }

        public List<string> YoutubePlayList { get; private set; }
        
        public NorsavanDataList()
            : base("U28")
        {
        }

        protected override bool ParseSpecificField(int code, string value)
        {
            switch (code)
            {
                case 923:
                    UserRequestId = new RequestId(value);
                    return true;
                // Must precede every 10680 item, since those Add to the list created here; a
                // repeated 10678 starts a fresh list and drops earlier items.
                case 10678:
                    // MsgType defaults to U23 (0), so before 10687 arrives this branch always
                    // picks DateList.
                    if (MsgType == MessagesType.YTB)
                    {
                        YoutubePlayList = new List<string>();
                    }
                    else
                    {
                        DateList = new List<DateTime>();
                    }
                    return true;
                case 10680:
                    if (MsgType == MessagesType.YTB)
                    {
                        YoutubePlayList.Add(value);
                    }
                    else
                    {
                        DateList.Add(FixValueParser.ParseDate(value));
                    }
                    return true;
                case 10687:
                    MessagesType type;
                    // Enum.TryParse also accepts numeric strings, so "4" gives YTB. An unknown
                    // string leaves MsgType unchanged, yet the field still counts as handled.
                    if (Enum.TryParse(value, out type))
                    {
                        this.MsgType = type;
                    }
                    return true;
            }
            return false;
        }

        internal override void Process()
        {
            // YTB passes only the id list; other types pass the whole object.
            if (MsgType == MessagesType.YTB)
            {
                MessageProcessor.OnReceiveYoutubePlaylistIds(YoutubePlayList);
            }
            else
            {
                MessageProcessor.OnInformationServicesAvaliableList(this);
            }
        }

        internal enum MessagesType : int
        {
            U23,
            U24,
            U25,
            U26,
            YTB
        }
    }
}

/*
 * Wraps one received news entry of the message type as a list row, with display strings, an
 * expand/collapse state and colors bound to it. The constructor copies the title, body and time,
 * subscribes to IsExpanded so that each change runs UpdateColors, and sets IsRead from the news
 * state. Expanding marks the item read, which may send a confirmation on a separate task, and
 * raises ExpandedHandler; collapsing raises CollapsedHandler. The shared colors and stylesheet
 * paths are static and shared by all items. A null news builds a placeholder with IsNormalItem
 * false, a fixed early time and no subscriptions.
 */
using EvroMex;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using ElteVex.EnumTools;
using Welralin.CommonUi;
using Welralin.CommonUi.Logic;
using ElteVex.Provider;
using ElteVex.Service.Enums;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Text;
using System;
using System.Threading.Tasks;
using SitanaCultureInfo = Sitana.Framework.Sys.SitanaCultureInfo;

namespace Welralin.FenveTec.DataObject
{
    public class MessagesCenterItem
    {
        private News _news;        

        public readonly string Date;
        public readonly string Time;
        public readonly string Title;
        public readonly string Body;
        public DateTime MessageTime { get; private set; }
        public readonly bool IsNormalItem;
        public bool IsRead { get; private set; }
            
        public event EventHandler CollapsedHandler;
        public event EventHandler ExpandedHandler;

        /// <summary>
        /// Placeholder items that have no news report -1.
        /// </summary>
        public int Id
        {
            get
            {
                if (_news != null)
                {
                    return _news.NewsId;
                }
                return -1;
            }
        }

        /// <summary>
        /// The colors manager is queried once, when the type is initialized, and these wrappers are
        /// shared by every item.
        /// </summary>
        private static ColorWrapper _normalTextColor = Singleton<ColorsManager>.Instance[":Text"];
        private static ColorWrapper _readTextColor = Singleton<ColorsManager>.Instance[":NormalTextSemiTransparent"];
        private static ColorWrapper _colapsedBackgroundColor = Singleton<ColorsManager>.Instance[":Transparent"];
        private static ColorWrapper _expandedBackgroundColor = Singleton<ColorsManager>.Instance[":Foreground10"];
        private static string _CssTheme = "[BRAND]/Styles/MessagesCss";
        private static string _CssThemeForWhite = "[BRAND]/Styles/MessagesCssBright";

        public readonly SharedValue<bool> IsExpanded = new SharedValue<bool>(false);
        public readonly SharedValue<bool> ShowExtendedItemBorder = new SharedValue<bool>();
        public readonly SharedString MessageTheme = new SharedString();
        /// <summary>
        /// Per-item wrappers start from the shared color's value at construction, and UpdateColors
        /// overwrites them later.
        /// </summary>
        public readonly ColorWrapper BackgroundColor = new ColorWrapper(_colapsedBackgroundColor.Value);
        public readonly ColorWrapper TextColor = new ColorWrapper(_normalTextColor.Value);

        public MessagesCenterItem(News news)
        {
            if(news == null)
            {
                // The early date makes this placeholder sort after every dated item under
                // CompareTo, which orders newest first.
                MessageTime = new DateTime(1900,1,1);

                return;
            }

            IsNormalItem = true;

            // Only Message news is accepted; any other type throws after IsNormalItem has been
            // set.
            if (news.NewsType.Value != EvroMex.NewsType.NewsTypeValue.Message)
            {
                throw new ArgumentException("Niepoprawny typ wiadomości");
            }

            UpdateTheme();

            _news = news;
            Title = news.Title;
            Body = "<html><body>" + news.Messages.Merge("<br>") + @"</body></html>";

            if (news.Time.HasValue)
            {
                Date = news.Time.Value.ToString("yyyy-MM-dd");
                Time = news.Time.Value.ToString("HH:mm:ss");
                MessageTime = news.Time.Value;
            }
            else
            {
                Date = string.Empty;
                Time = string.Empty;
                // Without a send time the item takes the moment of construction, so it sorts as
                // newer than items built earlier.
                MessageTime = DateTime.Now;
            }

            IsExpanded.ValueChanged += IsExpanded_ValueChanged;

            // Any state other than New counts as already read.
            IsRead = _news.NewsState.Value != EvroMex.NewsState.NewsStateValue.New;

            // Only the read case changes the starting text color; unread items keep the normal
            // color from the field initializer.
            if (IsRead && _readTextColor != null)
            {
                TextColor.Value = _readTextColor.Value; 
            }
            
        }

        /// <summary>
        /// Chooses colors from IsExpanded and IsRead and raises the matching event before applying
        /// them. Because expanding marks the item read first, the text color after an expand and
        /// then a collapse is the read color.
        /// </summary>
        public void UpdateColors()
        {
            ColorWrapper back = null;
            ColorWrapper fore = null;
            

            if (IsExpanded.Value)
            {
                back = _expandedBackgroundColor;
                fore = _normalTextColor;
                MarkRead();
                if (ExpandedHandler != null)
                {
                    ExpandedHandler(this, EventArgs.Empty);
                }
            }
            else
            {
                back = _colapsedBackgroundColor;
                fore = IsRead ? _readTextColor : _normalTextColor;
                if (CollapsedHandler != null)
                {
                    CollapsedHandler(this, EventArgs.Empty);
                }
            }

            if (back != null)
            {
                BackgroundColor.Value = back.Value;
            }

            if (fore != null)
            {
                TextColor.Value = fore.Value; 
            }
        }

        public void UpdateTheme()
        {
            // The check is case-sensitive: a theme name containing "White" selects the bright
            // stylesheet, and any other name selects the default one.
            if (Services.Get<AppBehavior>().Theme.Contains("White"))
            {
                MessageTheme.StringValue = _CssThemeForWhite;
            }
            else
            {
                MessageTheme.StringValue = _CssTheme;
            }
        }
        private void IsExpanded_ValueChanged(bool isExpanded)
        {
            UpdateColors(); 
        }

        private void IsRead_ValueChanged(bool newValue)
        {
            if (newValue)
            {
                if (_readTextColor != null)
                {
                    TextColor.Value = _readTextColor.Value;
                }
            }
        }

        /// <summary>
        /// IsRead changes only once. The confirmation is built and sent on a separate task, so this
        /// method returns without waiting and does not see a send failure.
        /// </summary>
        public void MarkRead()
        {
            if (!IsRead)
            {
                IsRead = true;

                if (_news.NeedConfirmation())
                {
                    Task.Factory.StartNew(() =>
                    {
                        NewsRequest confirmationMessage = _news.GenereteWelcomeMessageConfirmation();
                        Services.Get<TallelioClient>().SendNews(confirmationMessage);
                    });
                }
            }
        }

        /// <summary>
        /// Orders newest first, then by higher Id first, and returns 0 only when both time and Id
        /// match. Example: with equal times and Ids 5 and 7, the item with Id 5 gets 1 and is
        /// placed after the one with 7.
        /// </summary>
        public int CompareTo(MessagesCenterItem other)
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

/*
 * Turns comment and macro-calendar records into bindable UI state for list entries: each item
 * copies fields from its record into shared strings, flags and colors that views bind to, and
 * rebuilds them whenever Update receives a newer record. StraightFromMarketItem holds the common
 * logic for market, session and archive entries. It reports expansion, collapse, read changes and
 * show requests back to an Owner, stores read ids in InformationServicesSettings, and resolves
 * numeric attachment ids to links through its base class before images, files or websites are
 * opened. MacroCalendarItem stands alone: it fills four fixed rows of index values from the
 * record's pointers and keeps ShowAdditionalData in step with the body and chart flags. Both item
 * kinds provide a CompareTo for ordering, with the send time of the first record as a stable
 * tie-break.
 */
using Microsoft.Xna.Framework;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Views;
using System;
using System.IO;
using Welralin.FenveTec.Logic;
using Welralin.FenveTec.Settings;
using Welralin.CommonUi.Logic;
using System.Threading.Tasks;
using System.Net;
using Microsoft.Xna.Framework.Graphics;
using Sitana.Framework.Ui.Core;
using Welralin.CommonUi;
using System.Linq;
using Sitana.Framework.Content;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using Welralin.CommonUi.Controllers;
using Html = Welralin.FenveTec.DataObject.HtmlHelper;

namespace Welralin.FenveTec.DataObject
{
    /// <summary>
    /// The owner constructor needs a non-null comment. The parameterless one leaves
    /// _norsavanComment null, so only members that guard against null (Id, Added) or are
    /// overridden, like PublishDate in ArchiveItem, are usable then.
    /// </summary>
    public abstract class StraightFromMarketItem : LinkResolveProcessor
    {
        #region public types
        /// <summary>
        /// Lets the containing list react to item state. Every call site checks _owner for null
        /// first, so items without an owner skip these callbacks.
        /// </summary>
        public interface Owner
        {
            void OnExpandedItem(StraightFromMarketItem item);
            void OnCollapsedItem(StraightFromMarketItem item);
            void OnReadItem(StraightFromMarketItem item);
            void Show(StraightFromMarketItem item);
        }
        #endregion

        #region properties
        public abstract bool IsSessionComment { get; }
        public abstract bool IsCommentFromMacroCalendar { get; }
        /// <summary>
        /// Zero when no comment is attached, as for an ArchiveItem built without one.
        /// </summary>
        public int Id {get { return _norsavanComment == null ? 0 : _norsavanComment.NorsavanId; }}
        /// <summary>
        /// Reads straight from the comment, so a subclass built without a comment must override it.
        /// </summary>
        public virtual DateTime PublishDate { get { return _norsavanComment.PublishDate;} }
        public virtual bool IsArchive { get { return false; } }

        #endregion
        public readonly SharedString Date = new SharedString();
        public readonly SharedString Time = new SharedString();
        public readonly SharedString SessionDate = new SharedString();
        public readonly SharedString Title = new SharedString();
        public readonly SharedString Introduction = new SharedString();
        public readonly SharedString Body = new SharedString();
        public readonly SharedValue<bool> IsExpanded = new SharedValue<bool>(false);
        /// <summary>
        /// Items start with the collapsed, unread look; UpdateTextColor replaces both values once a
        /// comment is applied.
        /// </summary>
        public readonly ColorWrapper BackgroundColor = new ColorWrapper(_colapsedBackgroundColor.Value);
        public readonly ColorWrapper TextColor = new ColorWrapper(_normalTextColor.Value);
        public readonly SharedString MessageTheme = new SharedString();
        /// <summary>
        /// Mirror IsSessionComment and IsCommentFromMacroCalendar so views can bind to them;
        /// UpdateInfoIconAndButton refreshes both on every Update.
        /// </summary>
        public readonly SharedValue<bool> ShowSeccionCommentIcon = new SharedValue<bool>();
        public readonly SharedValue<bool> ShowMacroCalendarButton = new SharedValue<bool>();
        public readonly SharedValue<bool> HasAttachments = new SharedValue<bool>(false);
        public readonly SharedValue<bool> ShowItemBorder = new SharedValue<bool>(true);
        public readonly SharedValue<bool> ShowExtendedItemBorder = new SharedValue<bool>(false);
        public readonly SharedValue<bool> IsVisible = new SharedValue<bool>(false);
        public readonly SharedValue<bool> IsRead = new SharedValue<bool>(false);
        /// <summary>
        /// Shared by all items; the per-item ColorWrappers take the Color value from these rather
        /// than holding the wrappers themselves.
        /// </summary>
        protected static ColorWrapper _normalTextColor = ColorsManager.Instance[":Text"];
        protected static ColorWrapper _readTextColor = ColorsManager.Instance[":NormalTextSemiTransparent"];
        protected static ColorWrapper _colapsedBackgroundColor = ColorsManager.Instance[":Transparent"];
        protected static ColorWrapper _expandedBackgroundColor = ColorsManager.Instance[":Foreground10"];
        protected NorsavanComment _norsavanComment;
        private readonly Owner _owner;
        private static string _CssTheme = "[BRAND]/Styles/StraightFromMarketCss";
        private static string _CssThemeForWhite = "[BRAND]/Styles/StraightFromMarketCssBright";
        /// <summary>
        /// Taken from the first comment only and never touched by Update, so the CompareTo
        /// tie-break stays stable when later versions of the same comment arrive.
        /// </summary>
        private readonly DateTime _firstSendTime;

        /// <summary>
        /// The handlers are hooked before any state is set, so the Update run by the owner
        /// constructor already goes through them.
        /// </summary>
        public StraightFromMarketItem()
        {
            IsExpanded.ValueChanged += IsExpanded_ValueChanged;
            IsRead.ValueChanged += IsRead_ValueChanged;
        }

        public StraightFromMarketItem(Owner owner, NorsavanComment norsavanComment): this()
        {
            // The owner is stored before Update, so the collapse callback from UpdateTextColor,
            // and a read notification if IsRead changes, can already reach it during construction.
            _owner = owner;
            _firstSendTime = norsavanComment.AnswerId.SendingTime;
            UpdateTheme();
            Update(norsavanComment);
        }

        /// <summary>
        /// Newest first: by publish date, then by the time the comment was first sent, then by id.
        /// The archive entry (1900) sorts last.
        /// </summary>
        public int CompareTo(StraightFromMarketItem other)
        {
            // Comparing other against this gives descending order. If this was published at 10:00
            // and other at 12:00, the result is positive and this item sorts after the other one.
            int compare = other.PublishDate.CompareTo(PublishDate);
            if (compare == 0)
                compare = other._firstSendTime.CompareTo(_firstSendTime);
            if (compare == 0)
                compare = other.Id.CompareTo(Id);
            return compare;
        }

        public void ExpandStarted(UiStackPanel view)
        {
            view.ShouldCreateChildren();
        }

        /// <summary>
        /// Numeric sources are attachment ids to resolve, absolute http or https URLs are fetched
        /// directly, and any other text is ignored. The result is true in every case.
        /// </summary>
        public bool LoadImage(string source, UiHtmlView.ImageLoadedDelegate loadDelegate)
        {
            int NorsavanId;
            if (!Int32.TryParse(source, out NorsavanId))
            {
                Uri uriResult;
                if(Uri.TryCreate(source, UriKind.Absolute, out uriResult) && (uriResult.Scheme == "http" || uriResult.Scheme == "https"))
                {
                    // The download is started on a task that is not awaited, so LoadImage returns
                    // before the image exists and the delegate receives it later.
                    Task.Factory.StartNew(async () =>
                    {
                        await LoadImageInt(source, loadDelegate);
                    });
                }
                return true;
            }

            // The id is resolved against the current comment, so _norsavanComment must already be
            // set. The download runs on a background task once the link arrives.
            ResolveLink(NorsavanId, _norsavanComment.NorsavanId, (link) =>
            {
                Task.Factory.StartNew(async () => 
                {
                    await LoadImageInt(link, loadDelegate);
                });
            });
            return true;
        }

        private async Task LoadImageInt(string source, UiHtmlView.ImageLoadedDelegate loadDelegate)
        {
            HttpWebRequest httpWebRequest = WebRequest.CreateHttp(source);
            // If the request fails with a WebException, the delegate is never called and the image
            // stays unloaded. Other exceptions are not caught here.
            try
            {
                using (System.Net.WebResponse response = await httpWebRequest.GetResponseAsync())
                using (Stream stream = response.GetResponseStream())
                using (MemoryStream ms = new MemoryStream())
                {
                    // The whole response is buffered first. It is then rewound to the start,
                    // because FromStream reads from the current position and the copy leaves it at
                    // the end.
                    await stream.CopyToAsync(ms);
                    ms.Seek(0, SeekOrigin.Begin);
                    Texture2D texture = Texture2D.FromStream(AppMain.Current.GraphicsDevice, ms);
                    // The delegate runs on a thread-pool task, not on the caller's thread.
                    await Task.Run(() =>
                    {
                        loadDelegate?.Invoke(texture);
                    });
                }
            }
            catch (WebException ex)
            {
            	// This exception will be raised if the server didn't return 200 - OK
            	ex.Response?.Dispose();
            } 
        }        

        /// <summary>
        /// Called from the constructor and again whenever a newer version of the comment arrives.
        /// It rebuilds the derived fields from the given record.
        /// </summary>
        internal virtual void Update(NorsavanComment norsavanComment)
        {
            _norsavanComment = norsavanComment;
            // Shows the subject followed by the author in parentheses, for example "Rates (Desk)".
            Title.StringValue = string.Format("{0} ({1})", _norsavanComment.Subject, _norsavanComment.Author);
            
            if(!string.IsNullOrWhiteSpace(_norsavanComment.Body))
            {
                string wrapper = "{0}";
                // A body without a body tag is wrapped so the HTML view gets a full document:
                // "<p>Hi</p>" becomes "<body><table><tr><td><p>Hi</p></td></tr></table></body>".
                if(!norsavanComment.Body.Contains("<body>"))
                {
                    wrapper = "<body><table><tr><td>{0}</td></tr></table></body>";
                }
                Body.StringValue = String.Format(wrapper, norsavanComment.Body);
            }            
            Date.StringValue = _norsavanComment.PublishDate.ToString("dd.MM.yyyy");
            // Date and Time both come from the publish date; a comment published at 14:07 shows
            // "14:07" here.
            Time.StringValue = _norsavanComment.PublishDate.ToString("HH:mm");

            // Read state is looked up in saved settings by Id, so a comment read in an earlier
            // session starts dimmed.
            IsRead.Value = InformationServicesSettings.Instance.CommentIsRead(Id);
            UpdateTextColor();

            UpdateInfoIconAndButton();
            // A null attachment list and an empty one both count as no attachments.
            HasAttachments.Value = _norsavanComment.Attachments != null && _norsavanComment.Attachments.Count > 0;
        }
        
        private void IsExpanded_ValueChanged(bool isExpanded)
        {
            // Expanding or collapsing only reapplies the colors. The owner callbacks happen inside
            // UpdateTextColor.
            UpdateTextColor();
        }

        private void IsRead_ValueChanged(bool newValue)
        {
            if (_owner != null)
                _owner.OnReadItem(this);
        }

        /// <summary>
        /// Only the first call changes anything. It flips IsRead, which notifies the owner, and
        /// records the id in settings so that Update restores the read state later.
        /// </summary>
        protected void MarkRead()
        {
            if (!IsRead.Value)
            {
                IsRead.Value = true;
                InformationServicesSettings.Instance.AddReadCommentId(Id);
            }
        }

        /// <summary>
        /// Any theme whose name contains "White" gets the bright stylesheet; every other theme gets
        /// the default one.
        /// </summary>
        public void UpdateTheme()
        {
            if(Services.Get<AppBehavior>().Theme.Contains("White"))
            {
                MessageTheme.StringValue = _CssThemeForWhite;
                return;
            }
            MessageTheme.StringValue = _CssTheme;
        }
         
        /// <summary>
        /// Expanded items always use the normal text color, and only collapsed ones dim when read.
        /// Each call also reports the current state to the owner, even when nothing has changed.
        /// </summary>
        public void UpdateTextColor()
        {
            if (IsExpanded.Value)
            {
                BackgroundColor.Value = _expandedBackgroundColor.Value;
                TextColor.Value = _normalTextColor.Value;
                if (_owner != null)
                {
                    _owner.OnExpandedItem(this);
                }
            }
            else
            {
                BackgroundColor.Value = _colapsedBackgroundColor.Value;
                TextColor.Value = IsRead.Value ? _readTextColor.Value : _normalTextColor.Value;
                if (_owner != null)
                {
                    _owner.OnCollapsedItem(this);
                }                
            }
        }

        /// <summary>
        /// For macro-calendar comments this opens the calendar panel at the comment's day instead
        /// of expanding the item. For other comments it toggles expansion.
        /// </summary>
        public void JumpToMacro()
        {
            MarkRead();
            if (IsCommentFromMacroCalendar)
            {
                // IsExpanded does not change on this path, so the read color is applied here
                // rather than through UpdateTextColor. MarkRead has just made IsRead true.
                if (IsRead.Value)
                    TextColor.Value = _readTextColor.Value;
                SinglePanelContent<Controllers.MacroCalendarController, Panels.MacroCalendarContent>.Show();
                // The time of day is dropped; the controller receives only the date part of the
                // publish date.
                SinglePanelContent<Controllers.MacroCalendarController, Panels.MacroCalendarContent>.Current.Controller.OnDateChange(_norsavanComment.PublishDate.Date);
            }
            else
            {
                IsExpanded.Value = !IsExpanded.Value;
            }
        }

        public void CommentClick()
        {
            // Each subclass decides through OnCommentClick what a click does.
            OnCommentClick();
        }

        protected abstract void OnCommentClick();
        
        private void UpdateInfoIconAndButton()
        {
            ShowSeccionCommentIcon.Value = IsSessionComment;
            ShowMacroCalendarButton.Value = IsCommentFromMacroCalendar;
        }   

        public void DownloadAttachment(UiView sender)
        {
            var selected = sender;
            // Each attachment becomes a popup entry keyed by its id and labelled with its name.
            // The chosen id comes back to OnChoseAttachment, and sender is passed along as the
            // selected view.
            ChooseOption.ShowPopup(_norsavanComment.Attachments.Select<Attachment, ChoosePopupController.Item>((attachment)=> new ChoosePopupController.DefaultItem(attachment.NorsavanId, attachment.AttachmentsName, string.Empty)).ToList(), selected, OnChoseAttachment);
        }

        private void OnChoseAttachment(object id)
        {
            // The id arrives boxed as object and is unboxed to int. An id that is no longer in the
            // list yields null, and then nothing happens.
            var attachment = _norsavanComment.Attachments.Find((a) => a.NorsavanId == (int)id);
            if (attachment != null)
            {
                int attachementId = attachment.NorsavanId;
                // Once the link is resolved, it is opened in the browser and the id is then passed
                // to RemoveLink.
                ResolveLink(attachementId, _norsavanComment.NorsavanId, (link) =>
                {
                    Platform.OpenWebsite(link);
                    RemoveLink(attachementId);
                });
            }
        }

        /// <summary>
        /// Uses the same dispatch as LoadImage. Numeric text is an attachment id, an absolute http
        /// or https URL is downloaded and opened directly, and anything else is ignored. The result
        /// is true in every case.
        /// </summary>
        public bool OnUrl(string url)
        {
            int attachementId;
            if (!Int32.TryParse(url, out attachementId))
            {
                Uri uriResult;
                if(Uri.TryCreate(url, UriKind.Absolute, out uriResult) && (uriResult.Scheme == "http" || uriResult.Scheme == "https"))
                {
                    Platform.DownloadAndOpenFile(url);
                }
                return true;
            }

            ResolveLink(attachementId, _norsavanComment.NorsavanId, (link) =>
            {
                Platform.DownloadAndOpenFile(link);
                RemoveLink(attachementId);
            });
            return true;
        }

        private void ShowExtendedItemBorder_ValueChanged(bool newValue)
        {
            ShowItemBorder.Value = !newValue;
        }

        /// <summary>
        /// When the comment is flagged to open at once, being added acts as a click. Items without
        /// an owner or a comment, such as ArchiveItem, never do this.
        /// </summary>
        public void Added()
        {
            if (_owner != null && _norsavanComment != null && _norsavanComment.MustBeOpenedAtOnce)
            {
                CommentClick();
            }
        }

        public void ExpandFinished()
        {
            // Once expansion has finished, the owner is asked to show the item.
            if (_owner != null)
            {
                _owner.Show(this);
            }
        }
    }

    public class MarketCommentItem : StraightFromMarketItem
    {
        public override bool IsSessionComment { get { return false; } }
        /// <summary>
        /// A market comment counts as a calendar comment when its author equals "Kalendarium",
        /// ignoring case, so "KALENDARIUM" matches too.
        /// </summary>
        public override bool IsCommentFromMacroCalendar { get { return _norsavanComment.Author.Equals("Kalendarium", StringComparison.InvariantCultureIgnoreCase); } }

        public MarketCommentItem(Owner owner, NorsavanComment comment) : base(owner, comment)
        {
            // The record is cast to MarketComment, so any other record type throws
            // InvalidCastException. HTML is stripped from the introduction so it can be shown as
            // plain text.
            Introduction.StringValue = Html.RemoveHtml(((MarketComment)comment).Introduction); 
        }

        internal override void Update(NorsavanComment comment)
        {
            base.Update(comment);
            
            Introduction.StringValue = Html.RemoveHtml(((MarketComment)comment).Introduction);
        }

        protected override void OnCommentClick()
        {
            // Clicks on calendar comments do nothing here. For other comments, JumpToMacro marks
            // the item read and toggles its expansion.
            if (IsCommentFromMacroCalendar)
            {
                return;
            }

            JumpToMacro();
        }
        /// <summary>
        /// Market comments request attachment links with the market variant of AttachmentRequest.
        /// </summary>
        protected override AttachmentRequest GetAttachmentsRequest(int norsavanAttachmentId, int parentId)
        {
            return AttachmentRequest.GenerateMarketAttachmentRequest(norsavanAttachmentId, parentId);
        }
    }

    public class SessionCommentItem : StraightFromMarketItem
    {
        public override bool IsSessionComment { get { return true; } }
        public override bool IsCommentFromMacroCalendar { get { return false; } }

        public SessionCommentItem(Owner owner, NorsavanComment comment) : base(owner, comment)
        {
            // Unlike Date, this text ends with a literal colon. The cast requires a SessionComment
            // record.
            SessionDate.StringValue = ((SessionComment)comment).PublishDate.ToString("dd.MM.yyyy:");
        }
        internal override void Update(NorsavanComment comment)
        {
            base.Update(comment);

            SessionDate.StringValue = ((SessionComment)comment).PublishDate.ToString("dd.MM.yyyy:");
        }

        protected override void OnCommentClick()
        {
            // The read mark and the toggle are posted through UiTask.BeginInvoke rather than run
            // inside the click call itself.
            UiTask.BeginInvoke(() =>
            {
                MarkRead();
                IsExpanded.Value = !IsExpanded.Value;
            });
        }

        protected override AttachmentRequest GetAttachmentsRequest(int norsavanAttachmentId, int parentId)
        {
            // Session comments request attachment links with the session variant of
            // AttachmentRequest.
            return AttachmentRequest.GenerateSessionAttachmentRequest(norsavanAttachmentId, parentId);
        }
    }

    /// <summary>
    /// Built without a comment or owner, so it has a zero id, makes no owner callbacks and never
    /// gets a MessageTheme. Its fixed publish date drives its place in the ordering.
    /// </summary>
    public class ArchiveItem : StraightFromMarketItem
    {
        public event EventHandler ArchiveClick;
        public override bool IsSessionComment { get { return false; } }
        public override bool IsCommentFromMacroCalendar { get { return false; } }
        public override DateTime PublishDate { get{ return _publishDate; } }
        public override bool IsArchive { get { return true; } }

        private DateTime _publishDate = new DateTime(1900, 1, 1);

        public ArchiveItem()
        {
            // Neither border is drawn for this entry.
            ShowItemBorder.Value = false;
            ShowExtendedItemBorder.Value = false;
        }

        /// <summary>
        /// Clicks do nothing. The archive reacts only through OnGetNewsHistory, which raises
        /// ArchiveClick for any subscriber.
        /// </summary>
        protected override void OnCommentClick()
        {
        }

        public void OnGetNewsHistory()
        {
            ArchiveClick?.Invoke(this, EventArgs.Empty);
        }

        protected override AttachmentRequest GetAttachmentsRequest(int norsavanAttachmentId, int parentId)
        {
            // The archive entry has no attachments, so no request is produced.
            return null;
        }
    }

    /// <summary>
    /// Holds one calendar entry with up to four rows of index values, newest row first. Unlike the
    /// comment items it has no owner and reports expansion through ExpandedHandler.
    /// </summary>
    public class MacroCalendarItem
    {
        #region public fields
        public readonly SharedString Time = new SharedString();
        public readonly SharedString Country = new SharedString();
        public readonly SharedString Title = new SharedString();
        public readonly SharedString Period = new SharedString();
        public readonly SharedString Body = new SharedString();
        public readonly SharedValue<bool> HasBody = new SharedValue<bool>(true);
        public readonly SharedValue<Texture2D> DataImportanceIcon = new SharedValue<Texture2D>(); 
        /// <summary>
        /// Parallel arrays indexed by row: slot i of each array describes the same market pointer.
        /// The elements themselves are created in the constructor.
        /// </summary>
        public readonly SharedString[] PublishDate = new SharedString[4];
        public readonly SharedString[] IndexActual = new SharedString[4];
        public readonly SharedString[] IndexForecast = new SharedString[4];
        public readonly SharedString[] IndexPrevious = new SharedString[4];
        public readonly SharedValue<int>[] IndexActualReference = new SharedValue<int>[4];
        public readonly SharedValue<bool>[] ShowCorrection = new SharedValue<bool>[4];
        public readonly SharedValue<bool>[] AdditionalData = new SharedValue<bool>[4];
        public readonly SharedValue<bool> IsExpanded = new SharedValue<bool>(false);
        public readonly SharedValue<bool> ShowExtendedItemBorder = new SharedValue<bool>(false);
        public readonly SharedValue<bool> ShowAdditionalData = new SharedValue<bool>(false);
        /// <summary>
        /// Starts collapsed; IsExpanded_ValueChanged switches between the two static colors.
        /// </summary>
        public readonly ColorWrapper BackgroundColor = new ColorWrapper(_colapsedBackgroundColor.Value);
        /// <summary>
        /// ChartUnit and ShowChart forward to ChartData, so they reflect whatever its last Update
        /// set.
        /// </summary>
        public string ChartUnit { get { return ChartData.Unit; } }
        public readonly MacroCalendarChartData ChartData = new MacroCalendarChartData();
        public SharedValue<bool> ShowChart { get { return ChartData.ShowChart; } }
        #endregion

        #region private variables
        private MacroCalendar _macroCalendar;
        private static Color _indexAxtualNeutralColor = ColorsManager.Instance[":IndexActualNeutralColor"].Value;
        private static Color _indexAxtualIncreaseColor = ColorsManager.Instance[":IndexActualIncreaseColor"].Value;
        private static Color _indexAxtualDecreaseColor = ColorsManager.Instance[":IndexActualDecreaseColor"].Value;
        #endregion

        private static ColorWrapper _colapsedBackgroundColor = new ColorWrapper(ColorsManager.Instance[":Transparent"].Value);
        private static ColorWrapper _expandedBackgroundColor = new ColorWrapper(ColorsManager.Instance[":Foreground10"].Value);
        private readonly DateTime _firstSendTime;

        public MacroCalendarItem(MacroCalendar macroCalendar)
        {
            IsExpanded.ValueChanged += IsExpanded_ValueChanged;

            _firstSendTime = macroCalendar.AnswerId.SendingTime;
            // The arrays start out full of nulls, so every slot must be created before Update
            // writes into it.
            for (int i = 0; i < 4; i++)
            {
                PublishDate[i] = new SharedString();
                IndexActual[i] = new SharedString();
                IndexForecast[i] = new SharedString();
                IndexPrevious[i] = new SharedString();
                ShowCorrection[i] = new SharedValue<bool>();
                AdditionalData[i] = new SharedValue<bool>();
                IndexActualReference[i] = new SharedValue<int>();
            }
            Update(macroCalendar);
        }

        #region public calls

        public event EventHandler<ExpandedEvent> ExpandedHandler;

        /// <summary>
        /// Falls back to Int32.MaxValue when no entry is held, which would place such an item after
        /// the others on an id tie.
        /// </summary>
        public int Id { get { return _macroCalendar != null ? _macroCalendar.NorsavanId : Int32.MaxValue; } }

        /// <summary>
        /// In the order of the day: by publish time, then by the time the entry was first sent,
        /// then by id.
        /// </summary>
        public int CompareTo(MacroCalendarItem other)
        {
            // Ascending, unlike the comment items: an entry at 08:30 sorts before one at 10:00.
            int compare = _macroCalendar.PublishDate.CompareTo(other._macroCalendar.PublishDate);
            if (compare == 0)
                compare = _firstSendTime.CompareTo(other._firstSendTime);
            if (compare == 0)
                compare = Id.CompareTo(other.Id);
            return compare;
        }

        public void ExpandStarted(UiStackPanel view)
        {
            view.ShouldCreateChildren();
        }

        #endregion

        #region private calls
        private void IsExpanded_ValueChanged(bool isExpanded)
        {
            // Recolors the row and passes the new state to any ExpandedHandler subscriber.
            BackgroundColor.Value = isExpanded ? _expandedBackgroundColor.Value : _colapsedBackgroundColor.Value;
            if(ExpandedHandler != null)
            {
                ExpandedHandler(this, new ExpandedEvent(isExpanded));
            }
        }

        internal void Update(MacroCalendar macroCalendar)
        {
            _macroCalendar = macroCalendar;
            if (_macroCalendar.MarketPointers != null)
            {
                // Sorted in place on the record itself, newest pointer first, so slot 0 holds the
                // latest release; pointers from three consecutive months end up in latest, middle,
                // oldest order.
                _macroCalendar.MarketPointers.Sort((MacroCalendar.Pointers left, MacroCalendar.Pointers right) => 
                {
                    return right.PublishDate.CompareTo(left.PublishDate);
                });
            }
            Time.StringValue =_macroCalendar.PublishDate.ToString("HH:mm");
            Country.StringValue = _macroCalendar.Country;
            Title.StringValue = _macroCalendar.Subject;
            Period.StringValue = _macroCalendar.Period;
            Body.StringValue = HtmlHelper.FromHtml(_macroCalendar.Body);
            // HasBody is set before its change handler is attached below, so ShowAdditionalData is
            // computed explicitly at the end of Update.
            HasBody.Value = !string.IsNullOrWhiteSpace(_macroCalendar.Body);
            HasBody.ValueChanged += HasBody_ValueChanged;

            UpdateDataImportanceIcon();
            // Only the first four pointers are shown. With fewer pointers, the remaining rows are
            // blanked.
            for (int i = 0; i < 4; i++)
            {
                UpdateIndexes(i, IndexActualReference[i], IndexActual[i], IndexForecast[i], IndexPrevious[i], PublishDate[i], ShowCorrection[i], AdditionalData[i]);
            }
            ChartData.Update(macroCalendar);
            ChartData.ShowChart.ValueChanged += ShowChart_ValueChanged;
            ShowAdditionalData.Value = HasBody.Value || ChartData.ShowChart.Value;
        }

        private void UpdateIndexes(int level, SharedValue<int> indexActualReference, SharedString indexActual, SharedString indexForecast, SharedString indexPrevious, SharedString publishDate, SharedValue<bool> showCorrection, SharedValue<bool> additionalData)
        {
            if(_macroCalendar.MarketPointers != null && level < _macroCalendar.MarketPointers.Count)
            {
                var point = _macroCalendar.MarketPointers[level];
                // A missing reference value counts as 0.
                indexActualReference.Value = point.IndexActualReference ?? 0;
                indexActual.StringValue = point.IndexActual;
                indexForecast.StringValue = point.IndexForecast;
                // A revised previous value replaces the original one and turns on the correction
                // flag for that row.
                if(string.IsNullOrWhiteSpace(point.IndexPreviousRevision))
                {
                    indexPrevious.StringValue = point.IndexPrevious;
                    showCorrection.Value = false;
                }
                else
                {
                    indexPrevious.StringValue = point.IndexPreviousRevision;
                    showCorrection.Value = true;
                }
                publishDate.StringValue = point.PublishDate.ToString("dd.MM.yyyy");
                // HasIndexGroup belongs to the whole entry, so every filled row gets the same
                // flag; null counts as false.
                additionalData.Value = _macroCalendar.HasIndexGroup ?? false;
            }
            else
            {
                indexActualReference.Value = 0;
                indexActual.StringValue = string.Empty;
                indexForecast.StringValue = string.Empty;
                indexPrevious.StringValue = string.Empty;
                publishDate.StringValue = string.Empty;
                showCorrection.Value = false;
                additionalData.Value = false;
            }
        }

        private void UpdateDataImportanceIcon()
        {
            string icon = null;
            // Importance 2 and 3 have their own icons. Any other value, such as 0, 1 or a number
            // out of range, uses the first icon.
            switch (_macroCalendar.DataImportance)
            {
                case 2:
                    icon = "[BRAND]/Ui/MacroCalendarDataImportance_2";
                    break;
                case 3:
                    icon = "[BRAND]/Ui/MacroCalendarDataImportance_3";
                    break;
                default:
                    icon = "[BRAND]/Ui/MacroCalendarDataImportance_1";
                    break;
            }
            if(String.IsNullOrWhiteSpace(icon))
            {
                DataImportanceIcon.Value = null;
            }
            else
            {
                DataImportanceIcon.Value = ContentLoader.Current.Load<Texture2D>(icon);
            }
        }

        private void HasBody_ValueChanged(bool newValue)
        {
            // ShowAdditionalData is true when a body or a chart exists. Each of the two handlers
            // recomputes it from its new value and the other flag.
            ShowAdditionalData.Value = newValue || ChartData.ShowChart.Value;
        }

        private void ShowChart_ValueChanged(bool newValue)
        {
            ShowAdditionalData.Value = newValue || HasBody.Value;
        }

        /// <summary>
        /// An entry can open when it has an index group, a non-blank body or at least one chart
        /// point. Otherwise it stays collapsed.
        /// </summary>
        private bool CanExpandItem()
        {
            if (_macroCalendar.HasIndexGroup ?? false)
            {
                return true;
            }
            else if (HasBody.Value)
            {
                return true;
            }
            else if (_macroCalendar.ChartPoints != null && _macroCalendar.ChartPoints.Count > 0)
            {
                return true;
            }
            return false;
        }

        public void OnElementExpandedChecked()
        {
            // Only expandable entries toggle; for the others the call does nothing.
            if (CanExpandItem())
            {
                IsExpanded.Value = !IsExpanded.Value;
            }
        }
        #endregion
    }

    static class PapItemExtensions
    {
        /// <summary>
        /// A plain cast: a PapItemBase that is not a PapItem throws InvalidCastException, while
        /// null comes back as null.
        /// </summary>
        public static PapItem ToPapItem(this PapItemBase obj)
        {
            return (PapItem)obj;
        }
    }
}

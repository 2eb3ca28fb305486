/*
 * Wraps one PAP news message for a list cell. It turns the message text, or its chapters, into a
 * body string for either an HTML view or a rich-text view, and exposes shared values the UI binds
 * to for visibility, expansion, access, attachments and colors. The constructor fills the item
 * through Update. PapClick toggles expansion and, when no body has arrived yet, sends a
 * PapNewsRequest whose reply handler feeds the full message back into Update. Body changes are
 * copied to the registered rich view on the UI task, and items order by PAP date and then by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvroMex;
using EvroMex.MessagesReceived;
using EvroMex.MessagesSend;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Welralin.CommonUi;
using Welralin.CommonUi.Logic;
using Welralin.FenveTec.Logic;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Misc;
using Sitana.Framework.Ui.Views;

namespace Welralin.FenveTec.DataObject
{
    /// <summary>
    /// Provides components for displaying PAP news.
    /// </summary>
    public class PapItem : PapItemBase
    {
        /// <summary>
        /// Collapsed cell background color
        /// </summary>
        private static ColorWrapper _colapsedBackgroundColor = new ColorWrapper(
            Singleton<ColorsManager>.Instance[":Transparent"].Value);
        /// <summary>
        /// Expanded cell background color
        /// </summary>
        private static ColorWrapper _expandedBackgroundColor = new ColorWrapper(
            Singleton<ColorsManager>.Instance[":Foreground10"].Value);
        /// <summary>
        ///  assest path for css theme
        /// </summary>
        private static string _CssTheme = "[BRAND]/Styles/MessagesCss";
        /// <summary>
        /// assest path for css theme
        /// </summary>
        private static string _CssThemeForWhite = "[BRAND]/Styles/MessagesCssBright";

        private TallelioClient _tallelioClient;
        private PapNews _papNews;
        private UiRichView _bodyCtrl;
        private PapNewsRequest _papNewsRequest;
        /// <summary>
        /// Taken from the sending time of the answer that first created this item; later Update
        /// calls do not change it.
        /// </summary>
        private readonly DateTime _firstSendTime;
        /// <summary>
        /// Set by either body builder once a body string is produced; while false, expanding the
        /// item sends a request for the full body.
        /// </summary>
        public bool ReceivedBody { get; private set; }
        public DateTime PapDateTime { get; }
        public string Date { get; }
        public string Time { get; }
        public string CompanyName { get; }
        public string Title { get; }
        /// <summary>
        /// Informs that item has been expanded to display whole PAP text.
        /// </summary>
        public event EventHandler<ExpandedEvent> ExpandedHandler;
        /// <summary>
        /// Visibility of PAP tiem.
        /// </summary>
        public readonly SharedValue<bool> Visible = new SharedValue<bool>(false);
        /// <summary>
        /// Visibility Html view containing whole PAP text.
        /// </summary>
        public readonly SharedValue<bool> IsHtmlViewVisible = new SharedValue<bool>(false);
        /// <summary>
        /// Visibility Rich text view containing whole PAP text.
        /// </summary>
        public readonly SharedValue<bool> IsRichViewVisible = new SharedValue<bool>(false);
        /// <summary>
        /// Indicates whether user can not access chosen PAP content.
        /// </summary>
        public readonly SharedValue<bool> NoAccess = new SharedValue<bool>();
        /// <summary>
        /// Indicates whether PAP item is expanded.
        /// </summary>
        public readonly SharedValue<bool> IsExpanded = new SharedValue<bool>(false);
        /// <summary>
        /// Body text in the format of whichever view is visible: an HTML document for the HTML
        /// view, or plain text with ** markers for the rich view.
        /// </summary>
        public readonly SharedString Body = new SharedString();
        /// <summary>
        /// Starts with the collapsed color; PapClick switches it between the collapsed and expanded
        /// colors.
        /// </summary>
        public readonly ColorWrapper BackgroundColor = new ColorWrapper(_colapsedBackgroundColor.Value);
        /// <summary>
        /// Path of the stylesheet chosen by UpdateTheme for the message body.
        /// </summary>
        public readonly SharedString MessageTheme = new SharedString();
        public readonly SharedValue<Texture2D> InfoIcon = new SharedValue<Texture2D>();
        /// <summary>
        /// Id of the current message, or int.MinValue when no message is held; CompareTo uses it as
        /// the tie-breaker.
        /// </summary>
        public int BosId
        {
            get
            {
                if (_papNews != null)
                {
                    return _papNews.NorsavanId;
                }

                return int.MinValue;
            }
        }
        public List<Attachment> Attachments
        {
            get
            {
                if (_papNews != null)
                {
                    return _papNews.Attachments;
                }

                return null;
            }
        }
        /// <summary>
        /// True only when the current message has at least one attachment; recomputed on each
        /// Update.
        /// </summary>
        public readonly SharedValue<bool> HasAttachments = new SharedValue<bool>(false);
        public readonly SharedValue<bool> ShowExtendedItemBorder = new SharedValue<bool>(false);
        /// <summary>
        /// True from sending a body request until its reply arrives, whether that reply is valid or
        /// not.
        /// </summary>
        public readonly SharedValue<bool> IsReceivingBody = new SharedValue<bool>(false);

        /// <summary>
        /// Builds the item from a list message, which usually carries no full body yet.
        /// </summary>
        public PapItem(PapNews papNews)
            : base()
        {
            // Handlers are attached before Update so the first body and expansion values already
            // go through them.
            Body.ValueChanged += Body_ValueChanged;
            IsExpanded.ValueChanged += IsExpanded_ValueChanged;
            _tallelioClient = Services.Get<TallelioClient>();
            _firstSendTime = papNews.AnswerId.SendingTime;
            Update(papNews);
            // Read from _papNews after Update has stored it, so these fixed values come from the
            // constructor's message.
            PapDateTime = _papNews.PapDateTime;
            // For example, 5 March 2024 at 09:07 gives "05.03.2024" here and "09:07" for Time.
            Date = _papNews.PapDateTime.ToString("dd.MM.yyyy");
            Time = _papNews.PapDateTime.ToString("HH:mm");
            CompanyName = _papNews.PapCompany;
            Title = _papNews.PapSubject.Trim();
        }

        /// <summary>
        /// Forwards every change of IsExpanded, including the one set while a body request starts,
        /// as an ExpandedEvent with the new value.
        /// </summary>
        private void IsExpanded_ValueChanged(bool isExpanded)
        {
            if (ExpandedHandler != null)
            {
                ExpandedHandler(this, new ExpandedEvent(isExpanded));
            }
        }

        /// <summary>
        /// Builds the body from chapters. When any chapter mentions a table, it builds an HTML
        /// document; otherwise it builds plain text with the markup stripped.
        /// </summary>
        private void ProcessChapterPapBody(bool containsTableMark)
        {
            if (containsTableMark)
            {
                StringBuilder text = new StringBuilder("<html><body>");
                // Puts a <br> between chapters but not before the first one.
                bool appendBr = false;
                _papNews.Chapters.ForEach(chapter =>
                {
                    if (appendBr)
                    {
                        text.Append("<br>");
                    }

                    appendBr = true;

                    text.Append("<h1>");
                    text.Append(chapter.Label);
                    text.Append("</h1>");
                    // Chapters "A" with content "x" and "B" with content "y" give
                    // <html><body><h1>A</h1><br><br>x<br><h1>B</h1><br><br>y</body></html>.
                    text.Append("<br><br>");

                    text.Append(chapter.Content);

                });

                text.Append("</body></html>");

                IsHtmlViewVisible.Value = true;
                IsRichViewVisible.Value = false;
                Body.StringValue = text.ToString();
                ReceivedBody = true;
            }
            else
            {
                StringBuilder text = new StringBuilder();
                _papNews.Chapters.ForEach(chapter =>
                {
                    // After the first chapter the builder is never empty, since "**" is always
                    // appended, so this separates every later chapter. The same chapters give
                    // "**A**\n\nx\n\n**B**\n\ny".
                    if (text.Length != 0)
                    {
                        text.Append("\n\n");
                    }

                    text.Append("**");
                    text.Append(chapter.Label);
                    text.Append("**");
                    text.Append("\n\n");

                    text.Append(HtmlHelper.RemoveHtml(chapter.Content));
                });

                // The two flags are always set as a pair, so only one body view is shown.
                IsRichViewVisible.Value = true;
                IsHtmlViewVisible.Value = false;
                Body.StringValue = text.ToString();
                ReceivedBody = true;
            }
        }

        /// <summary>
        /// The HTML view gets the text wrapped in html and body tags; the rich view gets it without
        /// its markup, as the chapters' path gives it.
        /// </summary>
        private void ProcessPapBody(bool containsTableMark)
        {
            if (containsTableMark)
            {
                IsHtmlViewVisible.Value = true;
                IsRichViewVisible.Value = false;
                Body.StringValue = "<html><body>" + _papNews.NorsavanPapText + "</body></html>";
            }
            else
            {
                IsRichViewVisible.Value = true;
                IsHtmlViewVisible.Value = false;
                Body.StringValue = HtmlHelper.RemoveHtml(_papNews.NorsavanPapText);
            }

            // Set on both paths, so a received body counts even when its text is empty.
            ReceivedBody = true;
        }

        /// <summary>
        /// Updates PAP item content with <paramref name="papNews"/>.
        /// </summary>
        internal void Update(PapNews papNews)
        {
            // The new message replaces the old one before anything else reads it, so BosId,
            // Attachments and the body all follow the latest data.
            _papNews = papNews;

            UpdateTheme();

            NoAccess.Value = _papNews.Access == false;

            // When the text is blank and there are no chapters, Body and ReceivedBody keep their
            // old values, so a later expand still requests the body.
            if (string.IsNullOrWhiteSpace(_papNews.NorsavanPapText))
            {
                if (_papNews.Chapters != null)
                {
                    // Any case-insensitive occurrence of "table" in any chapter, whether in a tag
                    // or in prose, sends all chapters to the HTML view.
                    bool containsTableMark = _papNews.Chapters.Where((chapter) => (chapter.Content.IndexOf("table", StringComparison.OrdinalIgnoreCase) >= 0)).Any();
                    ProcessChapterPapBody(containsTableMark);
                }
            }
            else
            {
                bool containsTableMark = _papNews.NorsavanPapText.IndexOf("table", StringComparison.OrdinalIgnoreCase) >= 0;
                ProcessPapBody(containsTableMark);
            }

            HasAttachments.Value = _papNews.Attachments != null && _papNews.Attachments.Count > 0;
        }

        /// <summary>
        /// Updates pap item content according to current theme.
        /// </summary>
        public void UpdateTheme()
        {
            // The match is case-sensitive, so only theme names containing "White" get the bright
            // stylesheet.
            if (Services.Get<AppBehavior>().Theme.Contains("White"))
            {
                MessageTheme.StringValue = _CssThemeForWhite;
            }
            else
            {
                MessageTheme.StringValue = _CssTheme;
            }
        }

        /// <summary>
        /// Compares two PAP elements. Using <see cref="DateTime"/> or id depends on situation.
        /// </summary>
        /// <param name="other">Element which is compared with current.</param>
        internal int CompareTo(PapItem other)
        {
            // Orders by PAP date first. If the dates are equal, or either item has no message, it
            // orders by id. For example, equal dates with ids 5 and 7 give -1.
            int retVal = 0;

            if (_papNews != null && other._papNews != null)
            {
                retVal = _papNews.PapDateTime.CompareTo(other._papNews.PapDateTime);
            }

            if (retVal == 0)
            {
                if (this.BosId < other.BosId)
                {
                    retVal = -1;
                }
                else if (this.BosId > other.BosId)
                {
                    retVal = 1;
                }
                else
                {
                    retVal = 0;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Click handling.
        /// </summary>
        public void PapClick()
        {
            // Items without access neither expand nor request a body.
            if (NoAccess.Value)
            {
                return;
            }

            IsExpanded.Value = !IsExpanded.Value;
            // Reads IsExpanded after the toggle, so the color matches the new state.
            BackgroundColor.Value = IsExpanded.Value ? _expandedBackgroundColor.Value : _colapsedBackgroundColor.Value;

            if (!ReceivedBody && IsExpanded.Value)
            {
                // Detaches any earlier pending request, so its reply can no longer update this
                // item.
                if (_papNewsRequest != null)
                {
                    _papNewsRequest.PanNewsEventHandler -= papNewsRequest_PanNewsEventHandler;
                }

                // The request asks for the body of this message by its id and PAP type.
                _papNewsRequest = new PapNewsRequest() { NorsavanId = _papNews.NorsavanId, PapType = _papNews.PapType };
                _papNewsRequest.PanNewsEventHandler += papNewsRequest_PanNewsEventHandler;

                Services.Get<TallelioClient>().GetPapNewsBody(_papNewsRequest);

                // Shows the receiving state until papNewsRequest_PanNewsEventHandler clears it.
                IsReceivingBody.Value = true;
                IsExpanded.Value = true;
            }
        }

        /// <summary>
        /// Handles the body reply. It clears the receiving flag, drops the request, and on a valid
        /// reply rebuilds the item through Update. On an invalid reply it shows an error box, and
        /// ReceivedBody stays false so the next expand asks again.
        /// </summary>
        void papNewsRequest_PanNewsEventHandler(object sender, PapNewsEventArgs args)
        {
            IsReceivingBody.Value = false;

            if (_papNewsRequest != null)
            {
                _papNewsRequest.PanNewsEventHandler -= papNewsRequest_PanNewsEventHandler;
                _papNewsRequest = null;
            }

            if (args.IsValid)
            {
                Update(args.PapNews);
            }
            else
            {
                BosMessageBox.Show(":papError_Text", ":papInfo_Title", args);
            }
        }


        /// <summary>
        /// Chooses the attachment request builder by PAP type. News and Report are handled, and any
        /// other type throws InvalidOperationException.
        /// </summary>
        protected override AttachmentRequest GetAttachmentsRequest(int bosAttachmentId, int parentId)
        {
            switch (_papNews.PapType.Value)
            {
                case PapType.PapTypeValue.News:
                    return AttachmentRequest.GeneratePapNewsAttachmentRequest(bosAttachmentId, parentId);

                case PapType.PapTypeValue.Report:
                    return AttachmentRequest.GeneratePapReportAttachmentRequest(bosAttachmentId, parentId);

                default:
                    throw new InvalidOperationException();

            }
        }

        /// <summary>
        /// Copies the body into the registered rich view through UiTask.BeginInvoke. The text is
        /// read when the queued action runs, so it is the latest value. Nothing happens if no view
        /// is registered yet.
        /// </summary>
        private void Body_ValueChanged()
        {
            UiTask.BeginInvoke(() =>
            {
                if (_bodyCtrl != null)
                {
                    _bodyCtrl.Text = Body.StringValue;
                }
            });
        }

        /// <summary>
        /// Stores the view and copies the current body into it at once, so a body set before
        /// registration still appears.
        /// </summary>
        public void RegisterRichView(UiRichView sender)
        {
            _bodyCtrl = sender;
            string text = Body.StringValue;
            _bodyCtrl.Text = text;
        }

        /// <summary>
        /// Asks the expanding panel to build its child views.
        /// </summary>
        public void ExpandStarted(UiStackPanel view)
        {
            view.ShouldCreateChildren();
        }

        public void OnChoseAttachment(object id)
        {
            // The id arrives boxed and is cast to int. An id that matches no attachment ends the
            // method with no download.
            var element = _papNews.Attachments.Find((Attachment a) => {return a.NorsavanId == (int)id;});
            if (element == null)
            {
                return;
            }

            // The id is captured for the callback, which opens the resolved link and then calls
            // RemoveLink for that attachment.
            int attachementId = element.NorsavanId;
            ResolveLink(element.NorsavanId, _papNews.NorsavanId, (string link) =>
            {
                Platform.DownloadAndOpenFile(link);
                RemoveLink(attachementId);
            });
        }
    }
}

/*
 * Provides the video comments panel. It uses the same view for all three panel sizes, a localized
 * title and subtitle, and a controller told whether headers may be shown. It also adds a toolbar
 * section whose single item opens the playlist change screen.
 */
using Welralin.FenveTec.Controllers;
using Welralin.CommonUi;
using Welralin.CommonUi.DataObjects;
using Sitana.Framework;
using Sitana.Framework.Ui.Core;
using Sitana.Framework.Ui.DefinitionFiles;

namespace Welralin.FenveTec.Panels
{
    public class VideoCommentsContent : SinglePanelContent<VideoCommentsController, VideoCommentsContent>
    {
        #region Protected Methods

        protected override string SmallPanelPath { get { return "[BRAND]/Views/VideoComments"; } }
        protected override string NarrowPanelPath { get { return "[BRAND]/Views/VideoComments"; } }
        protected override string BigPanelPath { get { return "[BRAND]/Views/VideoComments"; } }
        protected override PanelType PanelType { get { return PanelType.STS; } }

        public VideoCommentsContent()
        {
            Title = nameof(Localized.VideoCommentsControllerTitle).Localized();
            Subtitle = nameof(Localized.VideoCommentsControllerSubTitle).Localized();
        }

        protected override VideoCommentsController CreateController(string panelId)
        {
            return new VideoCommentsController(CanShowHeaders(panelId));
        }

        /// <summary>
        /// Opens the filter screen on the side of the current panel instance; does nothing when no
        /// instance is current.
        /// </summary>
        internal static void OnStartChangePlayList()
        {
            if (Current != null)
            {
                Disposition.ShowScreen("[BRAND]/Views/VideoCommentsFilter", false, Current.DispositionSide);
            }
        }

        /// <summary>
        /// Adds a list section with one always-enabled item ahead of the base toolbar entries, and
        /// returns whatever base.FillToolbar returns.
        /// </summary>
        public override int FillToolbar()
        {
            Toolbar toolbar = ToolbarController.Current.Toolbar;
            ToolbarSection toolbarSection = toolbar.AddSection(AppDictionary.Instance[":VideoCommentsControllerToolbarList"]);

            toolbarSection.AddItem(AppDictionary.Instance[":VideoCommentsControllerToolbarListChange"],
                                    "[BRAND]/Ui/Toolbar/ChangePlaylist", true, delegate
                                    {
                                        OnStartChangePlayList();
                                    }, false);
            return base.FillToolbar();
        }
        #endregion
    }
}

/*
 * Drives the single disposition panel, including the deferred close-then-open used when a screen
 * moves to the other side. CloseAndShowNext stores the next path, side and parameters and closes
 * the current page. Each Update then opens the stored screen once the view has no children, ends
 * the switch when the panel is fully visible again, and shows the main overlay only while the
 * panel is fully hidden.
 */
using Microsoft.Xna.Framework;
using Sitana.Framework.Diagnostics;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.DefinitionFiles;
using Welralin.CommonUi.Views;

namespace Welralin.CommonUi
{
    public class DispositionController: DispositionNavigationController
    {
        private bool _showOverlay = true;
        /// <summary>
        /// Set by the constructor, which throws on a second instance, so only one controller can
        /// exist.
        /// </summary>
        public static DispositionController Current
        {
            get;
            private set;
        }
        /// <summary>
        /// Reports 1 while a switch is pending so the overlay is not shown during the gap between
        /// closing and reopening.
        /// </summary>
        internal float DispositionVisibility
        {
            get  {
                if (_showNext)
                {
                    return 1;
                }

                return (View as Welralin.CommonUi.Views.UiDispositionNavigation).DispositionVisibility;
            }
        }

        public DispositionController
            ()
            : base()
        {
            if (Current != null)
            {
                throw new System.Exception("Only one DispositionController is allowed.");
            }

            Current = this;
        }

        protected override void Update(float time)
        {
            base.Update(time);

            UiDispositionNavigation dn = View as UiDispositionNavigation;

            // The stored screen is opened only after the old page has left the view, and the path
            // is cleared so it opens once.
            if (_nextPath != null && _showNext && (!dn.HasChildren))
            {
                var dnac = Current.View.Parent as UiDispositionAndContent;

                dn.UpdateWidth(_nextSide == UiDispositionAndContent.Side.Right);

                dnac.DispositionSide = _nextSide;
                NavigateTo(_nextPath, _nextParams);

                _nextPath = null;
            }

            // The switch ends only when the new screen is fully visible (1.0).
            if (_nextPath == null && _showNext && dn.DispositionVisibility == 1.0f)
            {
                _showNext = false;
            }

            // _showOverlay tracks the last value written, so ShowOverlay is set only when
            // visibility crosses zero.
            if (DispositionVisibility == 0 && !_showOverlay)
            {
                _showOverlay = true;
                MainController.Current.ShowOverlay.Value = true;
            }

            if (DispositionVisibility > 0 && _showOverlay)
            {
                _showOverlay = false;
                MainController.Current.ShowOverlay.Value = false;
            }
        }

        string _nextPath;
        UiDispositionAndContent.Side _nextSide;

        bool _showNext = false;

        InvokeParam[] _nextParams;
        /// <summary>
        /// Navigating to null closes the current page; Update performs the rest of the switch.
        /// </summary>
        internal void CloseAndShowNext(string path, UiDispositionAndContent.Side side, params InvokeParam[] parameters)
        {
            _nextPath = path;
            _nextSide = side;
            _showNext = true;
            _nextParams = parameters;
            Current.NavigateTo(null);
        }
    }
}

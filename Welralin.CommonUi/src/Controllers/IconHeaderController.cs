/*
 * Abstract header controller that exposes an icon, title texts and display flags to a bound view,
 * with subclasses filling the protected setters. ShowIcon is true when Icon is non-empty, and
 * HasSubtitle is true when either subtitle string is set.
 */
using Microsoft.Xna.Framework.Graphics;

using Sitana.Framework.Cs;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Controllers;
using Sitana.Framework.Ui.Misc;
using Sitana.Framework.Content;
using Sitana.Framework.Ui.Views;
using System;

namespace Welralin.CommonUi.Controllers
{
    public abstract class IconHeaderController : UiController
    {
        public string Icon { get; protected set; }
        public SharedString Title { get; protected set; }
        public SharedString Subtitle { get; protected set; }
        public SharedString SubtitlePostfix { get; protected set; }

        public bool ShowSubtitleButton { get; protected set; }

        public bool ShowSeparator { get; protected set; } = true;

        public bool ShowIcon { get { return !String.IsNullOrEmpty(Icon); } }
        public bool HasSubtitle { get { return Subtitle != null || SubtitlePostfix != null; } }

        /// <summary>
        /// Searches for "SubtitleStack" on every read.
        /// </summary>
        public UiStackPanel GetSubtitleStackPanel { get { return this.Find<UiStackPanel>("SubtitleStack"); } }

        /// <summary>
        /// Does nothing unless overridden.
        /// </summary>
        public virtual void OnSubtitleButton()
        {

        }
    }
}

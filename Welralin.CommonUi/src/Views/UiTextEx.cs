/*
 * Extends UiText in two ways: an optional shared string that rewrites the text whenever it
 * changes, and a cap on how many lines are kept. Init resolves both attributes, copies the shared
 * string into Text once and subscribes to its changes, and OnRemoved unsubscribes. SetText trims
 * the line list that the base class keeps down to MaxLines.
 */
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Xml;
using System;
using Sitana.Framework.Cs;
using Microsoft.Xna.Framework;

namespace Welralin.CommonUi.Views
{
    /// <summary>
    /// Extended text control
    /// </summary>
    class UiTextEx : UiText
    {
        #region loading / saving

        /// <summary>
        /// Parse control definition
        /// </summary>
        /// <param name="node">Definition node</param>
        /// <param name="file">Definition file</param>
        public new static void Parse(XNode node, DefinitionFile file)
        {
            UiText.Parse(node, file);
            DefinitionParser parser = new DefinitionParser(node);

            file["TextRefreshAble"] = parser.ParseString("TextRefreshAble");
            file["MaxLines"] = parser.ParseInt("MaxLines");
        }

        protected override bool Init(object controller, object binding, DefinitionFile definition)
        {
            base.Init(controller, binding, definition);
            DefinitionFileWithStyle style = new DefinitionFileWithStyle(definition, typeof(UiTextEx));

            TextRefreshAble = DefinitionResolver.GetSharedString(Controller, Binding, style["TextRefreshAble"]);
            // Without MaxLines the limit is Int32.MaxValue, so no lines are ever removed.
            _maxLines = DefinitionResolver.Get(Controller, Binding, style["MaxLines"], Int32.MaxValue);

            // This direct call shows the initial shared value before any change event fires. It
            // does nothing when no shared string is defined.
            TextRefreshAble_ValueChanged();

            if (TextRefreshAble != null)
            {
                // Only a defined shared string is subscribed to, which matches the null check in
                // OnRemoved.
                TextRefreshAble.ValueChanged += new Sitana.Framework.Cs.EmptyArgsVoidDelegate(TextRefreshAble_ValueChanged);
            }

            return true;
        }

        protected override void OnRemoved()
        {
            base.OnRemoved();

            if (TextRefreshAble != null)
            {
                TextRefreshAble.ValueChanged -= new Sitana.Framework.Cs.EmptyArgsVoidDelegate(TextRefreshAble_ValueChanged);
            }
        }

        #endregion

        #region Overrides

        protected override void SetText(string value)
        {
            base.SetText(value);

            // Example: with MaxLines 2 and five lines, RemoveRange(2, 3) drops the last three
            // lines and keeps the first two.
            if (_lines.Count > _maxLines)
            {
                _lines.RemoveRange(_maxLines, _lines.Count - _maxLines);
            }
        }

        #endregion

        /// <summary>
        /// Text that refresh itself on change
        /// </summary>
        public SharedString TextRefreshAble;

        private int _maxLines = Int32.MaxValue;

        #region private methods
        /// <summary>
        /// Callback for refreshable text value change
        /// </summary>
        private void TextRefreshAble_ValueChanged()
        {
            // Without a shared string the text set by the base definition is left untouched.
            if (TextRefreshAble != null)
            {
                Text = TextRefreshAble.StringValue;
                SetForceRecalcFlag();
            }
        }
        #endregion
    }
}

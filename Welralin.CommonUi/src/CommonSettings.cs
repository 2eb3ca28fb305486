/*
 * Stores app-wide display options (long names, continuous highlight, theme and last message id) as
 * a settings singleton. The long-names, highlight and theme setters raise their change event and
 * save only when the value actually changes. Saving is held back until Init has run. Init also
 * imports options from an older XML settings file and then deletes that file, so the import
 * happens once.
 */
#region Usings

using System.IO;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.IO;
using Sitana.Framework.Serialization;
using Sitana.Framework.Settings;
using Sitana.Framework.Xml;

using SitanaFrameworkSettings = Sitana.Framework.Settings;

#endregion Usings

namespace Welralin.CommonUi
{
    public class CommonSettings : SitanaFrameworkSettings.SingletonSettings<CommonSettings>
    {
        #region Private fields

        private bool _continuousHighlight;
        private bool _inited;
        private int _theme;

        #endregion Private fields

        #region Public fields

        [XSerializable]
        public int LastMessageId { get; set; }

        [XSerializable]
        public bool ContinuousHighlight
        {
            get { return _continuousHighlight; }
            set
            {
                // Comparing with the old value stops repeated assignments, as in a Reset with
                // unchanged values, from raising events or rewriting the file.
                bool oldVal = _continuousHighlight;
                _continuousHighlight = value;
                if(oldVal != value)
                {
                    this.ContinuousHighlightChanged?.Invoke();
                    Save();
                }
            }
        }

        [XSerializable]
        public bool LongNames
        {
            get { return _longNames; }
            set
            {
                bool oldValue = _longNames;
                _longNames = value;

                if(oldValue != value)
                {
                    this.LongNamesChanged?.Invoke();
                    Save();
                }
            }
        }

        [XSerializable]
        public int Theme
        {
            get { return _theme; }
            set
            {
                int oldValue = _theme;
                _theme = value;

                if(oldValue != value)
                {
                    this.ThemeChanged?.Invoke();
                    Save();
                }
            }
        }

        #endregion Public fields

        #region Public events

        public event EmptyArgsVoidDelegate ContinuousHighlightChanged;
        public event EmptyArgsVoidDelegate LongNamesChanged;
        public event EmptyArgsVoidDelegate ThemeChanged;

        #endregion Public events

        #region Protected methods

        protected override void Init()
        {
            // _inited is set first so the values imported by DeserializeOldVersion are written
            // through Save.
            _inited = true;
            DeserializeOldVersion();
        }

        #endregion Protected methods

        #region Private fields

        /// <summary>
        /// Defaults to true, matching the fallback for the old file and the value Reset sets.
        /// </summary>
        private bool _longNames = true;

        #endregion Private fields

        #region Private methods

        /// <summary>
        /// Reads the old file's LongNames node (true when absent) and its NoLock node, which maps
        /// to ContinuousHighlight (false when absent); each value is lowercased and compared with
        /// "true".
        /// </summary>
        private void DeserializeOldVersion()
        {
            try
            {
                var manager = new IsolatedStorageManager();

                using(var stream = manager.OpenFile("MainSettings__(Nom2).xml", OpenFileMode.Read))
                {
                    XNode node = XFile.Create(stream, "MainSettings__(Nom2).xml");

                    if(node.Tag == "MainSettings")
                    {
                        XNode namesNode = node.Nodes.Find(n => { return n.Tag == "LongNames"; });
                        LongNames = (namesNode != null) ? namesNode.Value.ToLowerInvariant() == "true" : true;

                        XNode nolockNode = node.Nodes.Find(n => { return n.Tag == "NoLock"; });
                        ContinuousHighlight = (nolockNode != null) ? nolockNode.Value.ToLowerInvariant() == "true" : false;
                    }
                }

                // Deletion runs only if everything before it succeeded; any exception, including a
                // missing file, is swallowed and leaves the old file in place.
                manager.DeleteFile("MainSettings__(Nom2).xml");
            }
            catch{ }
        }

        #endregion Private methods

        #region Public methods

        /// <summary>
        /// Each setter saves on its own, so a reset can write the file up to three times, once per
        /// changed option.
        /// </summary>
        public void Reset()
        {
            LongNames = true;
            ContinuousHighlight = false;
            Theme = 0;
        }

        private void Save()
        {
            if(_inited)
            {
                Serialize();
            }
        }

        #endregion Public methods
    }
}

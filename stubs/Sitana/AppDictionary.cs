// Stand-in for the Sitana framework's text dictionary (Sitana.Framework.Ui.Core.AppDictionary
// and StringsManager): texts by ":Key", read from dictionary files under the content root.
using System;
using System.Collections.Generic;
using System.IO;
using Sitana.Framework.IO;

namespace Sitana.Framework.Ui.Core
{
    public class AppDictionary
    {
        private static readonly StringsManager _instance = new StringsManager();

        private readonly Dictionary<string, string> _texts = new Dictionary<string, string>();

        public static AppDictionary Instance => _instance;

        /// <summary>
        /// The text for ":Key" (the leading ':' is optional); an unknown key gives the key itself.
        /// </summary>
        public string this[string id]
        {
            get
            {
                if (string.IsNullOrEmpty(id))
                    return id;
                lock (_texts)
                    return _texts.TryGetValue(id.TrimStart(':'), out string text) ? text : id;
            }
        }

        /// <summary>
        /// Replaces the texts by those of the files (paths under the content root; later files
        /// override earlier ones). A line is "Key text": the key (':' optional) ends at the first
        /// separator character, the rest without leading separators is the text, "\n" in it is a
        /// line break. Empty lines and lines starting with '#' or "//" are skipped.
        /// </summary>
        public void Load(string separators, string[] files)
        {
            var texts = new Dictionary<string, string>();
            char[] separatorChars = separators.ToCharArray();

            foreach (string file in files)
            {
                using (var reader = new StreamReader(ContentFiles.Open(file)))
                {
                    string line;
                    while ((line = reader.ReadLine()) != null)
                    {
                        if (line.Trim().Length == 0 || line.StartsWith("#", StringComparison.Ordinal) || line.StartsWith("//", StringComparison.Ordinal))
                            continue;

                        int split = line.IndexOfAny(separatorChars);
                        string key = (split < 0 ? line : line.Substring(0, split)).TrimStart(':');
                        string text = split < 0 ? string.Empty : line.Substring(split).TrimStart(separatorChars).TrimEnd('\r');
                        texts[key] = text.Replace("\\n", "\n");
                    }
                }
            }

            lock (_texts)
            {
                _texts.Clear();
                foreach (var entry in texts)
                    _texts[entry.Key] = entry.Value;
            }
        }
    }
}

// Stand-in for the Sitana framework's ColorWrapper and ColorsManager (named colours read from
// colour files under the content root).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using Microsoft.Xna.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.IO;

namespace Sitana.Framework
{
    /// <summary>
    /// Named colours. A colour file holds lines "Name value" (":Name" also accepted; lines starting
    /// with '#' or "//" are comments); the value is #RRGGBB, #RRGGBBAA, "R,G,B[,A]", a colour name
    /// (White, Red, ...) or another ":Name".
    /// Appending a file again (another theme) updates the wrappers already handed out.
    /// </summary>
    public class ColorsManager
    {
        private readonly Dictionary<string, ColorWrapper> _colors = new Dictionary<string, ColorWrapper>();

        public static ColorsManager Instance => Singleton<ColorsManager>.Instance;

        /// <summary>The wrapper for ":Name" (or "Name"); an unknown name gets a wrapper that a later Append fills.</summary>
        public ColorWrapper this[string id]
        {
            get
            {
                lock (_colors)
                {
                    string key = id.TrimStart(':');
                    if (!_colors.TryGetValue(key, out ColorWrapper wrapper))
                        _colors[key] = wrapper = new ColorWrapper();
                    return wrapper;
                }
            }
        }

        public void Append(string path)
        {
            using (var reader = new StreamReader(ContentFiles.Open(path)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line[0] == '#' || line.StartsWith("//", StringComparison.Ordinal))
                        continue;

                    int split = line.IndexOfAny(new[] { ' ', '\t', '=' });
                    if (split < 0)
                        continue;

                    string name = line.Substring(0, split);
                    string value = line.Substring(split + 1).Trim(' ', '\t', '=');
                    this[name].Value = value.StartsWith(":", StringComparison.Ordinal) ? this[value].Value : Parse(value);
                }
            }
        }

        private static Color Parse(string value)
        {
            if (value.StartsWith("#", StringComparison.Ordinal))
            {
                uint v = uint.Parse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return value.Length == 9 ? new Color((int)(v >> 24), (int)(v >> 16 & 0xff), (int)(v >> 8 & 0xff), (int)(v & 0xff))
                                         : new Color((int)(v >> 16 & 0xff), (int)(v >> 8 & 0xff), (int)(v & 0xff));
            }

            if (!value.Contains(','))
            {
                PropertyInfo named = typeof(Color).GetProperty(value, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                return named != null ? (Color)named.GetValue(null) : throw new FormatException("Unknown colour " + value);
            }

            string[] parts = value.Split(',');
            int part(int i) => int.Parse(parts[i].Trim(), CultureInfo.InvariantCulture);
            return new Color(part(0), part(1), part(2), parts.Length > 3 ? part(3) : 255);
        }
    }
}

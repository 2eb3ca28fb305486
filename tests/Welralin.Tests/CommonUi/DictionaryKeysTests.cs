/*
 * Scans the listed modules' C# sources and content XML for dictionary keys and checks each key
 * against the files that the module's brands load. Every miss goes into one sorted report, so a
 * single run shows them all. Root climbs from the test assembly's folder to the folder holding the
 * module folders. Keys turns a dictionary or colour file into a set of key names for the lookups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ElteVex.Enums;
using Xunit;

namespace Welralin.Tests.CommonUi
{
    // The ":Key" texts and colours that the modules' building sources and views read: a text is
    // in Common-Dictionary.txt or in the dictionary of each brand that builds the module, a colour
    // in each theme's colour file of each of those brands.
    public class DictionaryKeysTests
    {
        /// <summary>
        /// Five folders up from the test assembly's output folder, so the test relies on that
        /// folder sitting at a fixed depth under the root.
        /// </summary>
        static readonly string Root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));

        /// <summary>
        /// Each brand name maps to its content folder relative to Root; its dictionary is found
        /// under Ui there and its colour files under Styles.
        /// </summary>
        static readonly Dictionary<string, string> BrandContent = new Dictionary<string, string>
        {
            ["Norsavan"] = "Welralin.FenveTec/Content/Norsavan",
            ["Tornera"] = "Welralin.ZalviZa/Content/Tornera",
        };

        /// <summary>
        /// Each module folder maps to the brands that build it. A text key must be held by every
        /// brand listed unless the common dictionary has it.
        /// </summary>
        static readonly Dictionary<string, string[]> Modules = new Dictionary<string, string[]>
        {
            ["AlertsModule"] = new[] { "Norsavan", "Tornera" },
            ["EvroMex"] = new[] { "Norsavan" },
            ["Welralin.FenveTec"] = new[] { "Norsavan" },
            ["Welralin.CommonUi"] = new[] { "Norsavan", "Tornera" },
            ["Welralin.ZalviZa"] = new[] { "Tornera" },
            ["ElteVex"] = new[] { "Norsavan", "Tornera" },
            ["RSQLClient"] = new[] { "Norsavan", "Tornera" },
            ["WasClient"] = new[] { "Norsavan" },
        };

        [Fact]
        public void EveryKeyReadIsInALoadedDictionaryOrColourFile()
        {
            var common = Keys(Path.Combine(Root, "Welralin.CommonUi/Content/Ui/Common-Dictionary.txt"));
            var texts = BrandContent.ToDictionary(b => b.Key, b => Keys(Path.Combine(Root, b.Value, "Ui", b.Key + "-Dictionary.txt")));
            // Each brand keeps one key set per Colors*.txt file, because a colour must be in every
            // theme's file, not in just one.
            var colours = BrandContent.ToDictionary(b => b.Key, b => Directory.GetFiles(Path.Combine(Root, b.Value, "Styles"), "Colors*.txt").Select(Keys).ToList());
            var missing = new SortedSet<string>();

            foreach (var module in Modules)
            {
                string dir = Path.Combine(Root, module.Key);
                // Files left out of the build by Compile Remove are skipped, matched by full path.
                // The first .csproj in the folder is used, and a module with none throws here.
                var removed = Regex.Matches(File.ReadAllText(Directory.GetFiles(dir, "*.csproj")[0]), "Compile Remove=\"([^\"]+)\"")
                    .Select(m => Path.GetFullPath(Path.Combine(dir, m.Groups[1].Value))).ToHashSet();
                var reads = new List<(string Key, bool Colour)>();

                // Lines starting with // are skipped, but a key after code on a line is read. A
                // key is a quoted literal that starts with ':' and holds at least one letter, such
                // as ":Menu.Title"; a bare ":" or ":123" is not one. It counts as a colour when
                // the same line mentions ColorsManager.
                foreach (string file in Directory.GetFiles(Path.Combine(dir, "src"), "*.cs", SearchOption.AllDirectories).Where(f => !removed.Contains(f)))
                    foreach (string line in File.ReadLines(file).Where(l => !l.TrimStart().StartsWith("//")))
                    {
                        // A literal followed by '+' is the start of a key, not a key.
                        reads.AddRange(Regex.Matches(line, @"""(:\w*[A-Za-z][\w.]*)""(?! *\+)").Select(m => (m.Groups[1].Value, line.Contains("ColorsManager"))));
                        // nameof(A.B).Localized() reads the key B with no colon; only the last
                        // name of a dotted chain counts.
                        reads.AddRange(Regex.Matches(line, @"nameof\((?:\w+\.)*(\w+)\)\.Localized\(\)").Select(m => (m.Groups[1].Value, false)));
                    }

                // In XML, an attribute whose value is such a key is read, and it counts as a
                // colour when the attribute name ends in Color, as in TextColor=":Accent".
                if (Directory.Exists(Path.Combine(dir, "Content")))
                    foreach (string file in Directory.GetFiles(Path.Combine(dir, "Content"), "*.xml", SearchOption.AllDirectories))
                        reads.AddRange(Regex.Matches(File.ReadAllText(file), @"([\w.]+)=""(:\w*[A-Za-z][\w.]*)""").Select(m => (m.Groups[2].Value, m.Groups[1].Value.EndsWith("Color"))));

                // NomStringsHelper reads ":SymbolStatus_" and a SymbolStatus name.
                if (module.Key == "Welralin.CommonUi")
                    reads.AddRange(Enum.GetNames(typeof(SymbolStatus)).Select(n => ("SymbolStatus_" + n, false)));

                // After the colon is trimmed, a colour read in a module built by two brands with
                // two theme files each must be in all four files, while a text passes if the
                // common dictionary or every brand's dictionary has it.
                foreach (var (key, colour) in reads)
                {
                    string name = key.TrimStart(':');
                    bool held = colour ? module.Value.All(b => colours[b].All(c => c.Contains(name)))
                                       : common.Contains(name) || module.Value.All(b => texts[b].Contains(name));
                    // Each miss is reported with its module; the SortedSet drops a repeat of the
                    // same key from another file of that module.
                    if (!held)
                        missing.Add((colour ? "colour " : "") + ":" + name + " (" + module.Key + ")");
                }
            }

            Assert.True(missing.Count == 0, missing.Count + " keys held by no dictionary that loads:\n" + string.Join("\n", missing));
        }

        // The keys of a dictionary or colour file: each line's first word, less its ':'.
        static HashSet<string> Keys(string file)
        {
            // Blank lines and lines starting with # or // are skipped. Splitting on space or tab
            // keeps the first word, so a line ":Ok  Okay" gives the key Ok.
            return File.ReadLines(file).Where(l => l.Trim().Length > 0 && !l.StartsWith("#") && !l.StartsWith("//"))
                .Select(l => l.Trim().Split(' ', '\t')[0].TrimStart(':')).ToHashSet();
        }
    }
}

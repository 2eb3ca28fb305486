/*
 * Prepares one row of the asset chooser list: the symbol's short name, ellipsized long name and
 * market, each with a per-character color array so the first case-insensitive match of the search
 * text can be highlighted. The three static colors are fetched from ColorsManager on the first
 * construction and shared by all later rows. Enabled rows use the normal text color for short name
 * and market, disabled rows use the disabled color throughout; the long name is always drawn in
 * the disabled color except for a highlighted match.
 */
using Microsoft.Xna.Framework;
using ElteVex;
using ElteVex.Provider;
using Sitana.Framework;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using System;

namespace Welralin.CommonUi
{
    public class ChooseAssetItem
    {
        /// <summary>
        /// Maximum character length of the displayed long name before it is ellipsized.
        /// </summary>
        public const int ChooseAssetNameLength = 30;

        public static ColorWrapper TextColor;
        public static ColorWrapper MatchColor;
        public static ColorWrapper DisabledColor;

        public readonly string ShortName;
        public readonly string Name;
        public readonly string Market;
        public readonly bool ShowSeparator;
        public readonly Symbol Symbol;
        public readonly bool Enabled;

        /// <summary>
        /// One color per character of ShortName, so the arrays always match the displayed string
        /// lengths.
        /// </summary>
        public readonly Color[] ShortNameColors;
        public readonly Color[] NameColors;
        public readonly Color MarketColor;
        public ChooseAssetItem(string searchText, Symbol symbol, bool enabled, bool last)
        {
            if (TextColor == null)
            {
                TextColor = Singleton<ColorsManager>.Instance[":AssetsListText"];
                MatchColor = Singleton<ColorsManager>.Instance[":AssetsListTextHighlight"];
                DisabledColor = Singleton<ColorsManager>.Instance[":AssetsListTextDisabled"];
            }

            Color textColor = TextColor.Value;
            Color disabledTextColor = DisabledColor.Value;
            Color matchColor = MatchColor.Value;

            // The last row of the list gets no separator below it.
            ShowSeparator = !last;
            Symbol = symbol;
            Enabled = enabled;

            Name = NomStringsHelper.Ellipsis(symbol.LongName, ChooseAssetNameLength);
            ShortName = symbol.ShortName;
            Market = symbol.Market.ShortName;

            MarketColor = enabled ? textColor : disabledTextColor;

            // Sized from the ellipsized Name, so only a match inside the visible text can be
            // highlighted.
            NameColors = new Color[Name.Length];
            for (int i = 0; i < Name.Length; ++i)
            {
                NameColors[i] = disabledTextColor;
            }

            ShortNameColors = new Color[ShortName.Length];
            for (int i = 0; i < ShortName.Length; ++i)
            {
                ShortNameColors[i] = enabled ? textColor : disabledTextColor;
            }

            if (enabled)
            {
                // searchText must be non-null, or IndexOf throws; an empty searchText matches at 0
                // and colors nothing. Example: ShortName "ABCD", search "bc" gives index 1, so
                // characters 1 and 2 get matchColor; with an ordinal comparison the match never
                // runs past the array end.
                int index = ShortName.IndexOf(searchText, StringComparison.OrdinalIgnoreCase);
                if (index >= 0)
                {
                    for (int i = 0; i < searchText.Length; ++i)
                    {
                        ShortNameColors[i + index] = matchColor;
                    }
                }

                // Only the first occurrence in each string is highlighted.
                index = Name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase);
                if (index >= 0)
                {
                    for (int i = 0; i < searchText.Length; ++i)
                    {
                        NameColors[i + index] = matchColor;
                    }
                }
            }
        }
    }
}

/*
 * Supplies chart colors for technical indicators and for numbered chart views, taken from named
 * entries in the color manager. ParticularPointerColors pairs an indicator type with the colors of
 * its series. PointersColors is a singleton that builds both lookup lists once in its constructor.
 * GetColorsForPointer searches the indicator list, and GetColorForView indexes the view list.
 */
using System.Collections.Generic;
using ElteVex.Pointers;
using Sitana.Framework;
using Sitana.Framework.Cs;

namespace Welralin.CommonUi
{
    public class ParticularPointerColors
    {
        /// <summary>
        /// Entries are matched on this type's Value by GetColorsForPointer.
        /// </summary>
        public PointerType PointerType;
        /// <summary>
        /// One color per drawn series in this setup: one for the moving averages and SAR, three for
        /// Bollinger Bands, four for MACD and two for STOCH.
        /// </summary>
        public List<ColorWrapper> SeriesColors;
    }

    public class PointersColors : Singleton<PointersColors>
    {
        #region Public methods

        public ParticularPointerColors GetColorsForPointer(PointerType pointerType)
        {
            // Matches on PointerType.Value rather than on the instance, and returns null when no
            // entry has that Value.
            return _pointersSettings.Find((ParticularPointerColors settings) => { return settings.PointerType.Value == pointerType.Value; });
        }

        public ColorWrapper GetColorForView(int viewIndex)
        {
            // Only three view colors exist, so valid indexes are 0 to 2; any other index makes the
            // list indexer throw ArgumentOutOfRangeException.
            return _colorsToViewIndex[viewIndex];
        }

        #endregion Public methods


        List<ColorWrapper> _colorsToViewIndex;
        List<ParticularPointerColors> _pointersSettings;

        #region Public constructors

        public PointersColors()
        {
            // Position in this list is the view index used by GetColorForView, so order matters.
            _colorsToViewIndex = new List<ColorWrapper>
            {
                ColorsManager.Instance[":PointerFirstColor"],
                ColorsManager.Instance[":PointerSecondColor"],
                ColorsManager.Instance[":PointerThirdColor"],
            };

            // Ten entries, searched in order by Find, so a duplicate type added here would be
            // shadowed by the earlier entry. Bollinger Bands use one color for all three series,
            // and MACD lists its two line colors followed by separate increase and decrease
            // colors.
            _pointersSettings = new List<ParticularPointerColors>
            {
                new ParticularPointerColors()
                {
                    // The moving averages cycle through three shared colors: EMA and VIDYA use the
                    // first, SMA and MAMA the second, WMA and FAMA the third.
                    PointerType = PointerType.EMA,
                    SeriesColors = new List<ColorWrapper>
                    {
                        ColorsManager.Instance[":PointerSmaEma1Color"]
                    },
                },
                new ParticularPointerColors()
                {
                    PointerType = PointerType.SMA,
                    SeriesColors = new List<ColorWrapper>
                    {
                        ColorsManager.Instance[":PointerSmaEma2Color"]
                    },
                },
                new ParticularPointerColors()
                {
                    PointerType = PointerType.WMA,
                    SeriesColors = new List<ColorWrapper>
                    {
                        ColorsManager.Instance[":PointerSmaEma3Color"]
                    },
                },
                new ParticularPointerColors()
                {
                    PointerType = PointerType.VIDYA,
                    SeriesColors = new List<ColorWrapper>
                    {
                        ColorsManager.Instance[":PointerSmaEma1Color"]
                    },
                },
                new ParticularPointerColors()
                {
                    PointerType = PointerType.MAMA,
                    SeriesColors = new List<ColorWrapper>
                    {
                        ColorsManager.Instance[":PointerSmaEma2Color"]
                    },
                },
                new ParticularPointerColors()
                {
                    PointerType = PointerType.FAMA,
                    SeriesColors = new List<ColorWrapper>
                    {
                        ColorsManager.Instance[":PointerSmaEma3Color"]
                    },
                },
                new ParticularPointerColors()
                {
                    PointerType = PointerType.SAR,
                    SeriesColors = new List<ColorWrapper>
                    {
                        ColorsManager.Instance[":PointerSarColor"],
                    },
                },
                new ParticularPointerColors()
                {
                    PointerType = PointerType.BollingerBands,
                    SeriesColors = new List<ColorWrapper>
                    {
                        ColorsManager.Instance[":PointerBBandsColor"],
                        ColorsManager.Instance[":PointerBBandsColor"],
                        ColorsManager.Instance[":PointerBBandsColor"],
                    },
                },
                new ParticularPointerColors()
                {
                    PointerType = PointerType.MACD,
                    SeriesColors = new List<ColorWrapper>
                    {
                        ColorsManager.Instance[":PointerMacd1"],
                        ColorsManager.Instance[":PointerMacd2"],
                        ColorsManager.Instance[":PointerMacd3Increase"],
                        ColorsManager.Instance[":PointerMacd3Decrease"],
                    },
                },
                new ParticularPointerColors()
                {
                    PointerType = PointerType.STOCH,
                    SeriesColors = new List<ColorWrapper>
                    {
                        ColorsManager.Instance[":PointerStochF1Color"],
                        ColorsManager.Instance[":PointerStochF2Color"],
                    },
                },
            };
        }

        #endregion Public constructors
    }
}

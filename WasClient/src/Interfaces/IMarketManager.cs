/*
 * Lookups between market codes and markets: market time, series ids, and whether a category's
 * metadata has no volume.
 */
using System;
using ElteVex;
using ElteVex.Enums;

namespace WasClient.Interfaces
{
    internal interface IMarketManager
    {
        DateTime? GetMarketTime(string marketCode);
        Market GetMarket(string marketCode);
        string GetMarketCode(Market market);
        SeriesId[] GetSeriesIds(string marketCode, AssetCategory.CategoryValue category);
        bool IsNoVolumeInMetadata(string marketCode, AssetCategory.CategoryValue category);
    }
}

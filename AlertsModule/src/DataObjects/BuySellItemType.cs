namespace AlertsModule.DataObjects
{
    /// <summary>
    /// The quantity an alert side compares; sent as an int. None (Nothing) marks an inactive side.
    /// The editor's names (MeanValue, MarketValue, DifferenceValue, TradeValue, DifferencePercent,
    /// ChangePercent, VolumeInUnit, TradesCount) are the labelled kinds under the names its default
    /// values give them.
    /// </summary>
    public enum BuySellItemType
    {
        None,
        Label,
        Value,
        BuyOffer,
        SellOffer,
        ChangePt,
        ChangePtABS,
        ChangePrc,
        ChangePrcABS,
        Volume,
        Deal,
        BuyVolume,
        SellVolume,
        Spread,
        Rel_PriceToStart,
        Rel_PriceToPrevClose,
        NG,
        LowestPriceOrder,
        HighestPriceOrder,
        Nothing = None,
        Bid = BuyOffer,
        Ask = SellOffer,
        MeanValue = BuyOffer,
        MarketValue = SellOffer,
        DifferenceValue = ChangePt,
        TradeValue = ChangePtABS,
        DifferencePercent = ChangePrc,
        ChangePercent = ChangePrcABS,
        VolumeInUnit = Volume,
        TradesCount = Deal
    }
}

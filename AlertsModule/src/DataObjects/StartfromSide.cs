namespace AlertsModule.DataObjects
{
    /// <summary>
    /// The side an alert watches first; an event's side is Buy or Sell. Sent as an int.
    /// </summary>
    public enum StartfromSide
    {
        Buy,
        Sell,
        Both,
        Cont,
        eBuy = Buy,
        Event = Cont,
        Neutral = Both
    }
}

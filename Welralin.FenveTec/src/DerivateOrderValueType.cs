namespace Welralin.FenveTec
{
    /// <summary>
    /// Four bases for a derivatives order value, numbered 0 to 3, from symbol or offer amount to
    /// cumulative offers.
    /// </summary>
    public enum DerivateOrderValueType
    {
        AmountSymbolsOrOffers = 0,
        Amount = 1,
        AmountOffers = 2,
        AmountOffersCumulative = 3,
    }
}

namespace Welralin.FenveTec.DataObjects
{
    /// <summary>
    /// Valuation currency choice: settlement is 0 and quote is 1.
    /// </summary>
    public enum ValuationCurrencyType
    {
        Settlement = 0,
        Quote = 1,
    }
}

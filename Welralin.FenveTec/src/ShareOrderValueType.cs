namespace Welralin.FenveTec
{
    /// <summary>
    /// Four bases for a share order value, numbered 0 to 3, from account balance to cumulative
    /// offers value.
    /// </summary>
    public enum ShareOrderValueType
    {
        AccountBalance = 0,
        OrderValue = 1,
        OffersValue = 2,
        OffersValueCumulative = 3,
    }
}

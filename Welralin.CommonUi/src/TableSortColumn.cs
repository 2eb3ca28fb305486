/*
 * Columns a table can be sorted by: name, value, change, time, turnover, and buy or sell volume
 * and value.
 */
namespace Welralin.CommonUi
{
    public enum TableSortColumn
    {
        Name,
        Value,
        Change,
        Time,
        Turnover,
        VolumeBuy,
        ValueBuy,
        ValueSell,
        VolumeSell
    }
}

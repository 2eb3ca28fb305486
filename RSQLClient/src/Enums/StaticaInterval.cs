/*
 * Interval values count minutes: Hour is 60, EoD 1440, and EndOfDay equals EoD.
 */
namespace RSQLClient.Enums
{
    internal enum StaticaInterval
    {
        Tick = 0,
        Minute = 1,
        TenMinutes = 10,
        Hour = 60,
        EoD = 1440,
        EndOfDay = EoD
    }
}

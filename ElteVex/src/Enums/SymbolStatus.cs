/*
 * Trading session states of a symbol, with explicit codes 0 to 20; Unknow at 0 is also the value
 * of an unset field.
 */
namespace ElteVex.Enums
{
	public enum SymbolStatus
	{
		Unknow = 0,
		MorningMonitoring = 1,
		BeforeOpen = 2,
		Open = 3,
        IntermediateStatus = 4,
        InterventionMaker = 5,
        Session = 6,
        PlayOff = 7,
        BasicMonitoring = 8,
        EveningMonitoring = 9,
        TradingSuspension = 10,
        SystemClosed = 11,
        AfterSession = 12,
        Balancing = 13,
        GBalansing = 14,
        DBalansing = 15,
        Suspended = 16,
        OSuspended = 17,
        TradingResumption = 18,
        BeforeClosing = 19,
        Close = 20
	}
}

/*
 * Panel kinds as bit flags, each a distinct power of two, so kinds, device flags and the alerts
 * flag can be combined.
 */
using System;

namespace Welralin.CommonUi
{
	[Flags]
	public enum PanelType
	{
		None		= 0x00,
		Table		= 0x01,
		Chart		= 0x02,
		Details		= 0x04,
        Operational = 0x08,
        Messages    = 0x10,
        Statistics  = 0x20,
        InformationsServices = 0x40,
        Mobile      = 0x80,
        Tablet      = 0x100,
        AlertsManager = 0x200,
        // Names the brand panels use for the same kinds
        Instrument  = Operational,
        Small       = Operational,
        MessageCenter = Messages,
        InformationCenter = InformationsServices,
        STS         = InformationsServices,
        StraightFromMarket = InformationsServices
    }
}

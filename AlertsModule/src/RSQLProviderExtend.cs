/*
 * Treats the provider as connected when MainStatus is none of the four failure or stopping states,
 * so any other status counts as connected.
 */
using ElteVex.Enums;
using RSQLClient;

namespace AlertsModule;

public static class RSQLProviderExtend
{
    public static bool IsConnected(this RSQLProvider Provider) => (Provider.MainStatus != MainServerStatus.STD_FailedCheck) &&
           (Provider.MainStatus != MainServerStatus.STD_NotStarted) &&
           (Provider.MainStatus != MainServerStatus.STD_SocketConnectionFailed) &&
           (Provider.MainStatus != MainServerStatus.STD_ProcessIsStopping);
}

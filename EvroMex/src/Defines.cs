/*
 * Shared connection settings for the broker server and timer values. The port is a static field
 * that can be changed at run time; every other value is a constant.
 */
namespace EvroMex
{
    public class Defines
    {
        public const string NorsavanServerIp = "akcept.api.broker.example";
        public static int NorsavanServerPort = 1581;
        public const int IntervalResponseOperation = 60000;
        public const int IntervalHeartbeat = 10000;
        public const int IntervalTestRequest = 10000;
        public const double DisconnectSecondTime = 30;
        public const int IntervalWaitingForAnswer = 15000;
        public const int IntervalPreventStarting = -1;
    }
}

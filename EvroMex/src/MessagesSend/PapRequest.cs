/*
 * Keeps a PAP News (B) request open and forwards each PapNews reply to the
 * InformationServicesManager given to GeneratePapRequest. It reports that it can be removed, after
 * processing or after a disconnect, only once StopProcess is set. It is processed again after a
 * reconnect, a missing response is ignored, and GetIntervalWaitForAnswer returns -1 instead of the
 * base interval.
 */
namespace EvroMex.MessagesSend
{
    internal class PapRequest : NewsRequestEx
    {
        private InformationServicesManager _informationServicesManager;

        internal bool StopProcess;

        internal override bool CanProcessAfterReconnect { get { return true; } }

        internal override bool CanRemoveAfterDisconnection { get { return StopProcess; } }

        internal override bool CanRemoveAfterProcess { get { return StopProcess; } }

        internal override bool NeedConfirmation { get { return true; } }

        public static PapRequest GeneratePapRequest(InformationServicesManager informationServicesManager)
        {
            var res = new PapRequest { _informationServicesManager = informationServicesManager, NewsType = NewsType.NewsTypeValue.Pap, NewsState = NewsState.NewsStateValue.Request };
            return res;
        }

        protected override void OnLackResponse()
        {
        }

        protected override int GetIntervalWaitForAnswer()
        {
            return -1;
        }

        internal override void OnPapNews(MessagesReceived.PapNews papNews)
        {
            _informationServicesManager.OnPapNews(papNews);
        }
    }
}

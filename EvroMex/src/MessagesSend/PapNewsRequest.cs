/*
 * Sends a "U22" request carrying the user request id, the news id and the PapType. On the answer
 * it passes the news first to the InformationServicesManager and then to PanNewsEventHandler
 * subscribers. The manager is supplied through SetInformationServicesManager and is called
 * directly in OnPapNews, so it has to be set before the response arrives.
 */
using System;
using EvroMex.MessagesReceived;
using ElteVex.EnumTools;

namespace EvroMex.MessagesSend
{
    /// <summary>
    /// Fetches one news item by NorsavanId and PapType.
    /// </summary>
    public class PapNewsRequest : Request
    {
        private InformationServicesManager _informationServicesManager;

        public event EventHandler<PapNewsEventArgs> PanNewsEventHandler;

        protected override bool RequireRequestId { get { return true; } }

        public RequestId UserRequestId;

        /// <summary>
        /// RequestId reads and writes the public UserRequestId field, so both names refer to the
        /// same id.
        /// </summary>
        public override RequestId RequestId { get { return UserRequestId; } protected set { UserRequestId = value; } }

        public int NorsavanId;

        public PapType PapType;

        internal override bool NeedConfirmation { get { return true; } }

        internal override bool CanProcessAfterReconnect { get { return true; } }

        public PapNewsRequest() : base("U22")
        {}


        protected override void CreateFixMessageBody()
        {
            AddFixValue(923, UserRequestId);
            AddFixValue(10667, NorsavanId);
            AddFixValue(10632, PapType.ValueToString());
        }

        /// <summary>
        /// Empty override: a disconnect raises no event for this request.
        /// </summary>
        internal override void OnDisconnect()
        {
        }

        internal override void OnPapNews(PapNews papNews)
        {
            _informationServicesManager.OnPapNews(papNews);
            PanNewsEventHandler?.Invoke(this, new PapNewsEventArgs(papNews));
        }
        
        internal void SetInformationServicesManager(InformationServicesManager informationServicesManager)
        {
            _informationServicesManager = informationServicesManager;
        }
    }
}

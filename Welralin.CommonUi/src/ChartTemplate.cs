/*
 * Describes one chart setup: the bar interval, how many sessions to load, the indicators drawn and
 * the series view type. CreateSubscribeTypeInterval turns it into a bar subscription request.
 * Clone copies it, which lets ChartSettings keep its stored default apart from callers.
 */
using System.Collections.Generic;
using System.Linq;

using Sitana.Framework;
using Sitana.Framework.Serialization;

namespace Welralin.CommonUi
{
    public class ChartTemplate : IXSerializable
    {

        #region Public fields
        [XSerializable]
        public int SessionCount;

        public List<ElteVex.Pointers.PointerDescription> Pointers;

        [XSerializable]
        public ElteVex.Containers.IntervalData IntervalData = RSQLClient.IntervalHelper.IntervalTick;

        [XSerializable]
        public CommonUi.Charts.SeriesView.ViewType ViewType;
        #endregion


        public ChartTemplate()
        {
            // The field initializer runs before this body, so SessionCount starts as the helper's
            // default for the tick interval, adjusted for tablets.
            SessionCount = RSQLClient.IntervalHelper.GetDefaultDayCountForInterval(IntervalData, Services.Get<Welralin.CommonUi.Logic.AppBehavior>().IsTablet);
        }

        #region Public methods

        public ElteVex.Provider.SubscribeDataTypeAndInterval CreateSubscribeTypeInterval()
        {
            return new ElteVex.Provider.SubscribeDataTypeAndInterval
            {
                SubscribeType = ElteVex.Enums.SubscribeType.Bar,
                IntervalData = IntervalData,
                SessionCount = SessionCount
            };
        }

        /// <summary>
        /// Clones this templete.
        /// </summary>
        /// <returns>Cloned Template.</returns>
        public ChartTemplate Clone()
        {
            // Each pointer description is cloned, so the copy's list and items can change without
            // touching the source; a null list stays null.
            return new ChartTemplate
            {
                IntervalData = IntervalData,
                SessionCount = SessionCount,
                Pointers = Pointers != null ? new List<ElteVex.Pointers.PointerDescription>(Pointers.Select((ElteVex.Pointers.PointerDescription desc) => { return desc.Clone(); })) : null,
                ViewType = ViewType
            };
        }

        #endregion

        void IXSerializable.Serialize(Sitana.Framework.Xml.XNode node)
        {
            XSerializer serializer = new XSerializer(node);
            // Only the Pointers list is written here; of the public fields it is the one without
            // the XSerializable attribute.
            serializer.SerializeList("Pointers", Pointers);
        }

        void IXSerializable.Deserialize(Sitana.Framework.Xml.XNode node)
        {
            XSerializer serializer = new XSerializer(node);
            Pointers = serializer.DeserializeList("Pointers", default(ElteVex.Pointers.PointerDescription), null);
        }
    }
}

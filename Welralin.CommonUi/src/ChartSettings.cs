/*
 * Holds the user's default chart template as a settings singleton and persists it through the
 * IXSerializable methods, tagged with a format version. Callers read the default with
 * GetDefaultTemplate and replace it with SaveDefaultTemplate, which writes the settings at once.
 * Both methods copy the template, so no caller shares the stored instance. Default session counts
 * come from the interval helper and depend on whether the app runs as a tablet.
 */
using System.Xml.Serialization;
using ElteVex.Containers;
using Sitana.Framework;
using Sitana.Framework.Serialization;
using Sitana.Framework.Settings;
using Sitana.Framework.Xml;

namespace Welralin.CommonUi
{
    public class ChartSettings : SingletonSettings<ChartSettings>, IXSerializable
    {
        #region Private fields

        private const int _version = 1;
        private XmlSerializer _chartTemplateSerializer = new XmlSerializer(typeof(ChartTemplate));
        private XmlSerializer _intSerializer = new XmlSerializer(typeof(int));

        private ChartTemplate _defaultChartTemplate = new ChartTemplate();

        #endregion Private fields

        #region Public constructors

        public ChartSettings()
        {
        }

        #endregion Public constructors

        #region Public methods

        /// <summary>
        /// Gets copy of default ChartTemplate.
        /// </summary>
        /// <returns>Copy of default settings.</returns>
        public ChartTemplate GetDefaultTemplate()
        {
            // Because a clone is returned, edits to the result leave the stored default unchanged
            // until SaveDefaultTemplate is called.
            return _defaultChartTemplate.Clone();
        }

        /// <summary>
        /// Gets default session count for interval.
        /// </summary>
        /// <param name="intervalData">Interval</param>
        /// <returns>Default session count.</returns>
        public int GetDefaultSessionCountForSymbol(IntervalData intervalData)
        {
            return RSQLClient.IntervalHelper.GetDefaultDayCountForInterval(
                intervalData,
                Services.Get<Welralin.CommonUi.Logic.AppBehavior>().IsTablet);
        }

        /// <summary>
        /// Saves chart template.
        /// </summary>
        /// <param name="template">Chart template to save.</param>
        public void SaveDefaultTemplate(ChartTemplate template)
        {
            // Cloning keeps later edits to the caller's template out of the stored default; the
            // inherited Serialize then writes the settings.
            _defaultChartTemplate = template.Clone();

            Serialize();
        }

        #endregion Public methods

        #region IXSerializable explicit implementation methods

        /// <summary>
        /// Serializes chart settings.
        /// </summary>
        /// <param name="node">Output node.</param>
        void IXSerializable.Serialize(XNode node)
        {
            var serializer = new XSerializer(node);

            serializer.Serialize("Version", _version);

            serializer.Serialize("DefaultChartTemplate", _defaultChartTemplate);
        }

        /// <summary>
        /// Deserializes chart settings.
        /// </summary>
        /// <param name="node">Input node.</param>
        void IXSerializable.Deserialize(XNode node)
        {
            var serializer = new XSerializer(node);

            // A missing Version node reads as 0, which keeps the default template built at
            // construction; only version 1 reads a stored template, and any other number throws
            // InvalidOperationException.
            int version = serializer.Deserialize<int>("Version", 0);
            switch(version)
            {
            case 0:
                break;

            case _version:

                // The current template is passed as the fallback for when the node is absent.
                _defaultChartTemplate = serializer.Deserialize("DefaultChartTemplate", _defaultChartTemplate);
                break;

            default:
                throw new System.InvalidOperationException("Nie rozpoznano wersji pliku");
            }
        }
        #endregion IXSerializable explicit implementation methods

    }
}

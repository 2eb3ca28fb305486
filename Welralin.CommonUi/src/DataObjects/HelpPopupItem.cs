using Welralin.CommonUi.Controllers;
using Sitana.Framework;
using Sitana.Framework.Cs;

namespace Welralin.CommonUi.DataObjects
{
    /// <summary>
    /// Model for Item in help popup in titled list.
    /// </summary>
    public class HelpPopupItem : ChoosePopupController.Item
    {
        /// <summary>
        /// Location data used as item id.
        /// </summary>
        public class HelpPopupItemLoc
        {
            /// <summary>
            /// Url to open.
            /// </summary>
            public readonly SharedString Url = new SharedString();

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="url">Url to open</param>
            public HelpPopupItemLoc(string url)
            {
                Url.StringValue = url;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="id">Item id.</param>
        public HelpPopupItem(object id) : base(id)
        {
        }

        /// <summary>
        /// On target item.
        /// </summary>
        /// <param name="id">Item id.</param>
        public void OnItem(object id)
        {
            // Id must be a HelpPopupItemLoc; any other id gives null after the cast and throws a
            // NullReferenceException.
            Platform.OpenWebsite((this.Id as HelpPopupItemLoc).Url.StringValue);
        }
    }
}

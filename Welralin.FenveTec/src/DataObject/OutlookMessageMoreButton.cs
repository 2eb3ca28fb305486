/*
 * Subclasses OutlookMessage with no added members, so it differs from its base only in its runtime
 * type.
 */
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Core;
using ElteVex.EnumTools;
using ElteVex.Enums;
using ElteVex;
using Welralin.CommonUi.DataObjects;
using Welralin.CommonUi;
using ElteVex.Provider;
using EvroMex;
using Sitana.Framework;

namespace Welralin.FenveTec.DataObject
{
    public class OutlookMessageMoreButton: OutlookMessage
    {
    }
}

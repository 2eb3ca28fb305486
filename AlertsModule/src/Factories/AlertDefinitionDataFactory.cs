/*
 * Builds the payloads for creating or modifying an alert definition from an existing one. Each
 * result is a fresh copy with a new UniqueId and no SymbolName. A side not marked active has its
 * item type reset to None, and only the modification path keeps the source Id.
 */
using AlertsModule.DataObjects;

namespace AlertsModule.Factories
{
    public static class AlertDefinitionDataFactory
    {
        public static AlertDefinitionData ForCreate(AlertDefinitionData DataFrom)
        {
            return InternalCreate(DataFrom, null, true, true);
        }

        public static AlertDefinitionData ForCreate(AlertDefinitionData DataFrom, bool BuySideActive, bool SellSideActive)
        {
            return InternalCreate(DataFrom, null, BuySideActive, SellSideActive);
        }

        public static AlertDefinitionData ForModification(AlertDefinitionData DataFrom, bool BuySideActive, bool SellSideActive)
        {
            return InternalCreate(DataFrom, DataFrom.Id, BuySideActive, SellSideActive);
        }

        /// <summary>
        /// The object initializer runs after the copy constructor's CopyFrom, so its Id, SymbolName
        /// and item-type values override the copied ones. For example, BuySideActive false turns
        /// BuyItemType into None, while BuyOperator and BuyValue are still copied.
        /// </summary>
        private static AlertDefinitionData InternalCreate(AlertDefinitionData DataFrom, int? Id, bool BuySideActive, bool SellSideActive)
        {
            return new AlertDefinitionData(DataFrom, true)
            {
                Id = Id,  
                SymbolName = null,
                BuyItemType = BuySideActive ? DataFrom.BuyItemType : BuySellItemType.None,
                SellItemType = SellSideActive ? DataFrom.SellItemType : BuySellItemType.None,
            };
        }
    }
}

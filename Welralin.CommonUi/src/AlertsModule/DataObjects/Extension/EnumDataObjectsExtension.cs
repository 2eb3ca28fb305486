/*
 * Turns StartfromSide and BuySellItemType values into display text looked up from AppDictionary.
 * Four static tables are filled once, when the class is first used, so each label holds the
 * dictionary text read at that moment. Each public extension method picks one table and hands it
 * to GetStringValueFromDict, which returns the stored text, or an empty string for a value with no
 * entry. BuySellItemType has three tables with the same keys, holding the standard, long and short
 * wording.
 */
using Sitana.Framework.Ui.Core;
using System.Collections.Generic;

namespace AlertsModule.DataObjects.Extension
{
    public static class EnumDataObjectsExtension
    {
        #region - Enum.Labels -
        /// <summary>
        /// Keys must stay distinct: a repeated key in a collection initializer throws during type
        /// initialization, and after that every method of this class fails.
        /// </summary>
        private static readonly Dictionary<StartfromSide, string> StartfromSideLabels = new Dictionary<StartfromSide, string>()
        {
            {StartfromSide.Buy , AppDictionary.Instance[":OrderSideBuy"] },
            {StartfromSide.Both , AppDictionary.Instance[":StartOrderSideBoth"]},
            {StartfromSide.Cont , AppDictionary.Instance[":StartOrderSideCont"]},
            {StartfromSide.Sell , AppDictionary.Instance[":OrderSideSell"]}
        };

        /// <summary>
        /// The regular, long and short tables list the same ten keys. A key added to only one of
        /// them makes the other getters return an empty string for it.
        /// </summary>
        private static readonly Dictionary<BuySellItemType, string> BuySellItemTypeLabels = new Dictionary<BuySellItemType, string>()
        {
            {BuySellItemType.Label, AppDictionary.Instance[""]},
            {BuySellItemType.Value, AppDictionary.Instance[":BuyItemTypeLabelRate"]},
            {BuySellItemType.BuyOffer, AppDictionary.Instance[":BuyItemTypeLabelBuyOffer"]},
            {BuySellItemType.SellOffer, AppDictionary.Instance[":BuyItemTypeLabelSellOffer"]},
            {BuySellItemType.ChangePt, AppDictionary.Instance[":BuyItemTypeLabelChangePt"]},
            {BuySellItemType.ChangePtABS, AppDictionary.Instance[":BuyItemTypeLabelChangePtABS"]},
            {BuySellItemType.ChangePrc, AppDictionary.Instance[":BuyItemTypeLabelChangePrc"]},
            {BuySellItemType.ChangePrcABS, AppDictionary.Instance[":BuyItemTypeLabelChangePrcABS"]},
            {BuySellItemType.Volume, AppDictionary.Instance[":BuyItemTypeLabelVolume"]},
            {BuySellItemType.Deal, AppDictionary.Instance[":BuyItemTypeLabelDealing"]}
        };

        private static readonly Dictionary<BuySellItemType, string> BuySellItemTypeLongLabels = new Dictionary<BuySellItemType, string>()
        {
            {BuySellItemType.Label, AppDictionary.Instance[""]},
            {BuySellItemType.Value, AppDictionary.Instance[":BuyItemTypeLongLabelRate"]},
            {BuySellItemType.BuyOffer, AppDictionary.Instance[":BuyItemTypeLongLabelBuyOffer"]},
            {BuySellItemType.SellOffer, AppDictionary.Instance[":BuyItemTypeLongLabelSellOffer"]},
            {BuySellItemType.ChangePt, AppDictionary.Instance[":BuyItemTypeLongLabelChangePt"]},
            {BuySellItemType.ChangePtABS, AppDictionary.Instance[":BuyItemTypeLongLabelChangePtABS"]},
            {BuySellItemType.ChangePrc, AppDictionary.Instance[":BuyItemTypeLongLabelChangePrc"]},
            {BuySellItemType.ChangePrcABS, AppDictionary.Instance[":BuyItemTypeLongLabelChangePrcABS"]},
            {BuySellItemType.Volume, AppDictionary.Instance[":BuyItemTypeLongLabelVolume"]},
            {BuySellItemType.Deal, AppDictionary.Instance[":BuyItemTypeLongLabelDealing"]}
        };

        private static readonly Dictionary<BuySellItemType, string> BuySellItemTypeShortLabels = new Dictionary<BuySellItemType, string>()
        {
            {BuySellItemType.Label, AppDictionary.Instance[""]},
            {BuySellItemType.Value, AppDictionary.Instance[":BuyItemTypeShortLabelRate"]},
            {BuySellItemType.BuyOffer, AppDictionary.Instance[":BuyItemTypeShortLabelBuyOffer"]},
            {BuySellItemType.SellOffer, AppDictionary.Instance[":BuyItemTypeShortLabelSellOffer"]},
            {BuySellItemType.ChangePt, AppDictionary.Instance[":BuyItemTypeShortLabelChangePt"]},
            {BuySellItemType.ChangePtABS, AppDictionary.Instance[":BuyItemTypeShortLabelChangePtABS"]},
            {BuySellItemType.ChangePrc, AppDictionary.Instance[":BuyItemTypeShortLabelChangePrc"]},
            {BuySellItemType.ChangePrcABS, AppDictionary.Instance[":BuyItemTypeShortLabelChangePrcABS"]},
            {BuySellItemType.Volume, AppDictionary.Instance[":BuyItemTypeShortLabelVolume"]},
            {BuySellItemType.Deal, AppDictionary.Instance[":BuyItemTypeShortLabelDealing"]}
        };
        #endregion

        /// <summary>
        /// Method to get a startform side type label for cureent type
        /// </summary>
        /// <param name="Value">type to get label</param>
        /// <returns></returns>
        public static string GetLabel(this StartfromSide Value)
        {
            // For example, StartfromSide.Cont returns the text stored under :StartOrderSideCont
            // when the class was first touched.
            return GetStringValueFromDict<StartfromSide>(StartfromSideLabels, Value);
        }

        /// <summary>
        /// Method to get a Buy side type label for cureent type
        /// </summary>
        /// <param name="Value">type to get label</param>
        /// <returns></returns>
        public static string GetLabel(this BuySellItemType Value)
        {
            // Reads the standard-length table; GetLongLabel and GetShortLabel give the same item
            // types from their own tables.
            return GetStringValueFromDict<BuySellItemType>(BuySellItemTypeLabels, Value);
        }

        /// <summary>
        /// Method to get a Buy side type long label for cureent type
        /// </summary>
        /// <param name="Value">type to get label</param>
        /// <returns></returns>
        public static string GetLongLabel(this BuySellItemType Value)
        {
            // Same keys as GetLabel, but read from the long-label table.
            return GetStringValueFromDict<BuySellItemType>(BuySellItemTypeLongLabels, Value);
        }

        /// <summary>
        /// Method to get a Buy side type short label for cureent type
        /// </summary>
        /// <param name="Value">type to get label</param>
        /// <returns></returns>
        public static string GetShortLabel(this BuySellItemType Value)
        {
            // Same keys as GetLabel, but read from the short-label table.
            return GetStringValueFromDict<BuySellItemType>(BuySellItemTypeShortLabels, Value);
        }

        /// <summary>
        /// Shared lookup for all four tables, where T is the enum type of the table's keys.
        /// </summary>
        private static string GetStringValueFromDict<T>(Dictionary<T, string> Dict, T Value)
        {
            // TryGetValue avoids the KeyNotFoundException that the indexer would throw for a value
            // with no entry, such as an integer cast to the enum.
            if(Dict.TryGetValue(Value, out string stringValue))
            {
                return stringValue;
            }

            // Unmapped values get an empty string rather than null, so the result can go straight
            // into text without a null check.
            return string.Empty;
        }
    }
}

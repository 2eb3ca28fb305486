/*
 * Aggregates total value and profit or loss per currency across positions and exposes them as a
 * sorted, bound list. Positions call AddData to accumulate into a pending dictionary. CommitData
 * then merges the pending totals into Items, updating rows whose currency Value matches and adding
 * the rest. It then empties the pending dictionary, so each commit starts from zero. ClearData
 * resets both the pending totals and the displayed rows.
 */
using System.Collections.Generic;

namespace Welralin.FenveTec.DataObjects
{
    public class PaperSummaryItem : PaperItem
    {
        /// <summary>
        /// The lock guards _calcData across concurrent AddData and CommitData calls.
        /// </summary>
        private object _lockData = new object();
        private Dictionary<CommonUi.DataObjects.Currency, SummaryItemData> _calcData = new Dictionary<CommonUi.DataObjects.Currency, SummaryItemData>();

        public readonly Sitana.Framework.Ui.Binding.ItemsList<SummaryItemBinding> Items = new Sitana.Framework.Ui.Binding.ItemsList<SummaryItemBinding>();

        public PaperSummaryItem()
        {
        }

        public void ClearData()
        {
            Items.Clear();
            _calcData.Clear();
        }

        public void AddData(CommonUi.DataObjects.Currency currency, double totalValue, double totalProffLoss)
        {
            lock (_lockData)
            {
                if (_calcData.TryGetValue(currency, out SummaryItemData itemData))
                {
                    // SummaryItemData is a class, so changing itemData updates the stored entry in
                    // place.
                    itemData.TotalValue += totalValue;
                    itemData.TotalProffLoss += totalProffLoss;
                }
                else
                {
                    _calcData.Add(currency, new SummaryItemData
                    {
                        TotalValue = totalValue,
                        TotalProffLoss = totalProffLoss
                    });
                }
            }
        }

        public void CommitData()
        {
            lock (_lockData)
            {
                foreach (var item in _calcData)
                {
                    // Rows are matched by currency Value, so an existing row is updated rather
                    // than duplicated.
                    var existItem = Items.Find(p => p.Currency.Value == item.Key.Value);
                    if (existItem != null)
                    {
                        existItem.UpdateValues(item.Value);
                    }
                    else
                    {
                        Items.Add(new SummaryItemBinding(item.Key, item.Value));
                    }

                    // The list is kept ordered by the currency comparison in the helper.
                    Items.Sort((l, r) => Logic.NorsavanDataHelper.CurrencyCompareTo(l.Currency, r.Currency));
                }

                // Clearing the pending totals means the next round of AddData calls builds fresh
                // sums instead of adding to the committed ones.
                _calcData.Clear();
            }
        }

        public class SummaryItemData
        {
            public double TotalValue { get; set; }
            public double TotalProffLoss { get; set; }
        }

        public class SummaryItemBinding
        {
            public CommonUi.DataObjects.Currency Currency { get; }
            public readonly Sitana.Framework.Cs.SharedString CurrencyDesc = new Sitana.Framework.Cs.SharedString();
            public readonly CommonUi.DataObjects.SharedFieldValue TotalValueDesc = new CommonUi.DataObjects.SharedFieldValue(Logic.NorsavanDataHelper.DefaultPrec);
            public readonly CommonUi.DataObjects.SharedFieldValue TotalProffLossDesc = new CommonUi.DataObjects.SharedFieldValue(Logic.NorsavanDataHelper.DefaultPrec);

            public SummaryItemBinding(CommonUi.DataObjects.Currency currency, SummaryItemData itemData)
            {
                Currency = currency;
                // The currency text is fixed when the row is created, since later updates change
                // only the numbers.
                CurrencyDesc = new Sitana.Framework.Cs.SharedString(CommonUi.DataObjects.Currency.GetSafeValueDesc(currency));

                UpdateValues(itemData);
            }

            public void UpdateValues(SummaryItemData itemData)
            {
                TotalValueDesc.Set(itemData.TotalValue);
                TotalProffLossDesc.Set(itemData.TotalProffLoss);
            }
        }
    }
}

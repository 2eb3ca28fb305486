using Welralin.CommonUi.Views;
using System;
using System.Collections.Generic;
using Welralin.CommonUi.Logic;
using Sitana.Framework.Ui.Binding;

namespace Welralin.CommonUi.DataObjects
{
    /// <summary>
    /// Element used in history range selector on real-time graph.
    /// </summary>
    public class SelectorDateElement : UiHorizontalSelector.ITitleElement
    {
        /// <summary>
        /// Element short title.
        /// </summary>
        public string Title { get; private set; }

        /// <summary>
        /// Element date.
        /// </summary>
        public DateTime Date { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="date">Element date.</param>
        public SelectorDateElement( DateTime date )
        {
            Title = DateTimeHelper.FormatShortDateNumeric( date );
            Date = date;
        }

        /// <summary>
        /// Re-calculate list of elements.
        /// </summary>
        /// <param name="items">Items list to recalculate</param>
        /// <param name="dates">List of dates to have in list.</param>
        /// <param name="dateToSelect">Date to select.</param>
        /// <returns>Element to select.</returns>
        public static SelectorDateElement Recalculate(ItemsList<SelectorDateElement> items, List<DateTime> dates, DateTime dateToSelect)
        {
            // Missing dates are inserted before the first later date, so a list that is already in
            // date order stays sorted.
            foreach (var date in dates)
            {
                if (items.Find((el) => el.Date == date ) == null )
                {
                    int i = 0;
                    for (; i < items.Count; ++i)
                    {
                        if (items[i].Date > date)
                        {
                            items.Insert(i, new SelectorDateElement(date));
                            break;
                        }
                    }

                    if( i == items.Count )
                    {
                        items.Add( new SelectorDateElement( date ) );
                    }
                }
            }

            // The index moves forward only when nothing is removed, so the element after a removed
            // one is not skipped.
            for (int i = 0; i < items.Count;)
            {
                var item = items[i];

                if (dates.IndexOf(item.Date) < 0)
                {
                    items.RemoveAt(i);
                }
                else
                {
                    ++i;
                }
            }

            // Returns null when dateToSelect is not in the list.
            return items.Find((v) => v.Date == dateToSelect );
        }
    }
}

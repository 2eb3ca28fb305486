/*
 * Adds a List-style Find to ItemsList: a linear scan that returns the first element the predicate
 * accepts, or default(T) when none does.
 */
using Sitana.Framework.Ui.Binding;
using System;

namespace Welralin.CommonUi.Controllers.Alerts
{
	public static class ItemsListExt
    {
		public static T Find<T>(this ItemsList<T> itemsList, Predicate<T> match)
        {
			T result = default(T);
			for (int i = 0; i < itemsList.Count; i++)
            {
				T res = itemsList[i];
				if (match(res))
                {
					result = res;
					break;
                }
            }
			return result;
        }
	}
}

/*
 * Static shortcut that forwards an anchored option list to the single ChoosePopupController
 * instance; Current must already exist, since only that controller's constructor sets it.
 */
using System.Collections.Generic;
using Sitana.Framework.Ui;
using Sitana.Framework.Ui.Views;

namespace Welralin.CommonUi.Controllers
{
    public static class ChooseOption
    {
        public static void ShowPopup(List<ChoosePopupController.Item> items, UiView position, ChoosePopupController.OnItemDelegate onItem, VerticalAlignment alignment = VerticalAlignment.Top, Length verticalOffset = default (Length))
        {
            ChoosePopupController.Current.Show(items, position, onItem, alignment, verticalOffset);
        }
    }
}

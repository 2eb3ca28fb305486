/*
 * Opens the asset-choosing screen with an extra "any" choice. Show passes the asset callback, the
 * any callback, CloseOnAsset set to true and the initial symbols as named parameters. InitPage
 * reads OnAny before the base page setup runs. OnAny runs that callback and then closes the
 * screen.
 */
using System.Collections.Generic;
using Welralin.CommonUi;
using static Welralin.CommonUi.Views.UiDispositionAndContent;
using Sitana.Framework.Cs;
using Sitana.Framework.Ui.Binding;
using Sitana.Framework.Ui.DefinitionFiles;
using Sitana.Framework.Ui.Views;
using Sitana.Framework.Ui.Bindings;

namespace Welralin.FenveTec.Controllers
   {
   public class ChooseAssetControllerFilter : ChooseAssetController
      {
      private EmptyArgsVoidDelegate  _onAny;

      public override void InitPage(InvokeParameters parameters)
         {
         _onAny                                    = parameters.Get<EmptyArgsVoidDelegate>("OnAny");

         base.InitPage(parameters);
         }

      public void OnAny()
         {
         // The callback runs before Close, so it fires while the screen is still open.
         _onAny();
         Close();
         }

      public static void Show(Side side, OnAssetDelegate onAsset, EmptyArgsVoidDelegate onAny, IEnumerable<ElteVex.Provider.Symbol> initialSymbolList)
         {
         Disposition.ShowScreen("[BRAND]/Views/ChooseAssetFilter", false, side, 
                                new InvokeParam("OnAsset", onAsset),
                                new InvokeParam("OnAny", onAny),
                                new InvokeParam("CloseOnAsset",     true),
                                new InvokeParam("InitialSymbolList", initialSymbolList));
         }
      }
   }
